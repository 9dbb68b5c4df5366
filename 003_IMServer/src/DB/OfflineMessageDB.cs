/*
 * Stores and reads offline messages in the Offlines table on behalf of one user given at
 * construction. sendMessage writes an unread row from this user to a recipient, stamped with the
 * current time. getMessages and hasNewMessages look at rows addressed to this user. removeMessage,
 * markMessageAs and readMessage each act on a single row by message id. Values are bound in
 * statement order because OleDb parameters are positional, and read methods map columns by
 * ordinal, so they rely on the table's column order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using WB.Library.Data;

namespace IMServer.DB
{
    public class OfflineMessageDB : OleDbDomainBase, IOfflineMessageDB
    {
        string _userid;

        public OfflineMessageDB(string userid, ConnectionManager mngr)
            : base(mngr.Manager)
        {
            _userid = userid;
        }

        /// <summary>
        /// The message text is bound as LongVarWChar with no size, unlike the 50-character user
        /// ids, so its length is not capped here.
        /// </summary>
        public bool sendMessage(string to, string message)
        {
            OleDbCommand com = base.GetInsert(TableSchema_Offlines.TABLE_NAME, new string[] {
                TableSchema_Offlines.TABLE_FIELD_USERID,
                TableSchema_Offlines.TABLE_FIELD_TO,
                TableSchema_Offlines.TABLE_FIELD_MESSAGE,
                TableSchema_Offlines.TABLE_FIELD_DATE,
                TableSchema_Offlines.TABLE_FIELD_READ});

            base.SetParameter(ref com, TableSchema_Offlines.TABLE_FIELD_TYPE_USERID, TableSchema_Offlines.TABLE_FIELD_SIZE, _userid);
            base.SetParameter(ref com, TableSchema_Offlines.TABLE_FIELD_TYPE_TO, TableSchema_Offlines.TABLE_FIELD_SIZE, to);
            base.SetParameter(ref com, TableSchema_Offlines.TABLE_FIELD_TYPE_MESSAGE, message);
            base.SetParameter(ref com, TableSchema_Offlines.TABLE_FIELD_TYPE_DATE, DateTime.Now);
            base.SetParameter(ref com, TableSchema_Offlines.TABLE_FIELD_TYPE_READ, false);

            return base.ExeCommand(com);
        }

        public bool removeMessage(long msgid)
        {
            string where = base.GetWhere(TableSchema_Offlines.TABLE_FIELD_MSGID);
            OleDbCommand com = base.GetDelete(TableSchema_Offlines.TABLE_NAME, where);
            
            base.SetParameter(ref com, TableSchema_Offlines.TABLE_FIELD_TYPE_MSGID, msgid);

            return base.ExeCommand(com);
        }

        /// <summary>
        /// Binds the new read value first and the id second, matching the SET-before-WHERE order of
        /// the update.
        /// </summary>
        public bool markMessageAs(long msgid, bool read)
        {
            string where = base.GetWhere(TableSchema_Offlines.TABLE_FIELD_MSGID);
            OleDbCommand com = base.GetUpdate(TableSchema_Offlines.TABLE_NAME, where, new string[] {TableSchema_Offlines.TABLE_FIELD_READ});

            base.SetParameter(ref com, TableSchema_Offlines.TABLE_FIELD_TYPE_READ, read);
            base.SetParameter(ref com, TableSchema_Offlines.TABLE_FIELD_TYPE_MSGID, msgid);

            return base.ExeCommand(com);
        }

        /// <summary>
        /// Filters on read flag and recipient. The recipient value is this user's id, bound with
        /// the userid type, which has the same Char type and size as the to column.
        /// </summary>
        public OfflineMessage[] getMessages(bool read)
        {
            List<OfflineMessage> fd = new List<OfflineMessage>();

            string where = base.GetWhere("AND", new string[] {TableSchema_Offlines.TABLE_FIELD_READ, TableSchema_Offlines.TABLE_FIELD_TO});
            OleDbCommand com = base.GetSelect(TableSchema_Offlines.TABLE_NAME, where, new string[] { "*" });

            base.SetParameter(ref com, TableSchema_Offlines.TABLE_FIELD_TYPE_READ, read);
            base.SetParameter(ref com, TableSchema_Offlines.TABLE_FIELD_TYPE_USERID, TableSchema_Offlines.TABLE_FIELD_SIZE, _userid);

            OleDbDataReader rd = com.ExecuteReader();

            // Columns are read by position: 0 id, 1 sender, 2 recipient, 3 date, 4 text, 5 read
            // flag. The id comes from GetInt32 and widens to the long MsgID.
            while (rd.Read())
            {
                OfflineMessage msg = new OfflineMessage();
                msg.MsgID = rd.GetInt32(0);
                msg.From = rd.GetString(1);
                msg.To = rd.GetString(2);
                msg.Date = rd.GetDateTime(3);
                msg.Message = rd.GetString(4);
                msg.Read = rd.GetBoolean(5);

                fd.Add(msg);
            }

            rd.Close();

            // No matching rows give null rather than an empty array, so callers must check for
            // null.
            if (fd.Count == 0) return null;
            return fd.ToArray();
        }

        /// <summary>
        /// Looks up a row by id alone, with no user filter, and returns null when no row has that
        /// id.
        /// </summary>
        public OfflineMessage readMessage(long msgid)
        {
            OfflineMessage msg = null;

            string where = base.GetWhere(TableSchema_Offlines.TABLE_FIELD_MSGID);
            OleDbCommand com = base.GetSelect(TableSchema_Offlines.TABLE_NAME, where, new string[] { "*" });

            base.SetParameter(ref com, TableSchema_Offlines.TABLE_FIELD_TYPE_MSGID, msgid);
            
            OleDbDataReader rd = com.ExecuteReader();

            if (rd.Read())
            {
                msg = new OfflineMessage();

                msg.MsgID = rd.GetInt32(0);
                msg.From = rd.GetString(1);
                msg.To = rd.GetString(2);
                msg.Date = rd.GetDateTime(3);
                msg.Message = rd.GetString(4);
                msg.Read = rd.GetBoolean(5);
            }

            rd.Close();

            return msg;
        }

        /// <summary>
        /// Only the id column is selected because the answer comes from HasRows: true when at least
        /// one unread message is addressed to this user.
        /// </summary>
        public bool hasNewMessages()
        {
            bool has = false;

            string where = base.GetWhere("AND", new string[] { TableSchema_Offlines.TABLE_FIELD_READ, TableSchema_Offlines.TABLE_FIELD_TO });
            OleDbCommand com = base.GetSelect(TableSchema_Offlines.TABLE_NAME, where, new string[] { TableSchema_Offlines.TABLE_FIELD_MSGID });

            base.SetParameter(ref com, TableSchema_Offlines.TABLE_FIELD_TYPE_READ, false);
            base.SetParameter(ref com, TableSchema_Offlines.TABLE_FIELD_TYPE_USERID, TableSchema_Offlines.TABLE_FIELD_SIZE, _userid);

            OleDbDataReader rd = com.ExecuteReader();
            has = rd.HasRows;
            rd.Close();

            return has;
        }
    }
}
