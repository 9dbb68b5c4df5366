/*
 * Opens the chitchatter.mdb database for a domain. It hands its OleDbConnectionManager to the DB
 * classes through Manager, so they all run commands on this one connection.
 */
using WB.Library.Data;
using System.Data.OleDb;

namespace IMServer.DB
{
    public class ConnectionManager : WB.Library.Data.OleDbDomainBase
    {
        public const string DBName = "chitchatter.mdb";

        private string _domain;

        // database
        private WB.Library.Data.OleDbConnectionManager ccnn;

        /// <summary>
        /// Passed to each DB class's base constructor. Those objects share this connection and rely
        /// on it staying open while they are used.
        /// </summary>
        public WB.Library.Data.OleDbConnectionManager Manager
        {
            get
            {
                return ccnn;
            }
        }

        public ConnectionManager(string domain)
            : base(DBName, domain)
        {
            _domain = domain;

            ccnn = new OleDbConnectionManager(_domain, null, DBName);
            SetConnectionManager(ccnn);
        }

        /// <summary>
        /// After the base opens, copies its transaction onto the shared manager so that commands
        /// built by the DB classes enlist in it.
        /// </summary>
        public bool Open(bool multiTable)
        {
            bool res = base.Open(multiTable);

            // chichatter
            ccnn.Transaction = Transaction;

            return res;
        }
        public void Close(bool submitChages)
        {
            base.Close(submitChages);
        }

        /// <summary>
        /// Unlike Open(bool), this overload leaves ccnn.Transaction unchanged.
        /// </summary>
        public bool Open()
        {
            return base.Open();
        }

        public void Close()
        {
            base.Close();
        }
    }
}
