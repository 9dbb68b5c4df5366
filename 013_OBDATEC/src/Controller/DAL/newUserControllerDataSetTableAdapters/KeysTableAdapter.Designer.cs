namespace OBDATEC.Controller.DAL.newUserControllerDataSetTableAdapters {
    using System;
    
    
    /// <summary>
    ///Represents the connection and commands used to retrieve and save the keys of the accounts waiting for activation.
    ///</summary>
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public class KeysTableAdapter : global::System.ComponentModel.Component {
        
        private global::System.Data.OleDb.OleDbDataAdapter m_adapter;
        
        private global::System.Data.OleDb.OleDbConnection m_connection;
        
        private global::System.Data.OleDb.OleDbCommand[] m_commandCollection;

        public KeysTableAdapter(string domain)
        {
            Connection.ConnectionString=getCnn(domain);
        }

        string getCnn(string domain)
        {
            string result="Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Persist Security Info=True";
            
            string domainpath=WB.Library.DomainUtility.GetDomainPath(domain);

            return string.Format(result, domainpath + "\\newusercontroller.mdb");
        }
        
        /// <summary>
        ///Gets adapter used to fill DataTables and send updates to the database.
        ///</summary>
        private global::System.Data.OleDb.OleDbDataAdapter Adapter {
            get {
                if ((this.m_adapter == null)) {
                    this.InitAdapter();
                }
                return this.m_adapter;
            }
        }
        
        /// <summary>
        ///Gets connection used by adapters to retreive and save data.
        ///</summary>
        internal global::System.Data.OleDb.OleDbConnection Connection {
            get {
                if ((this.m_connection == null)) {
                    this.m_connection = new global::System.Data.OleDb.OleDbConnection();
                }
                return this.m_connection;
            }
        }
        
        /// <summary>
        ///Returns array of objects used to select and delete data.
        ///</summary>
        protected global::System.Data.OleDb.OleDbCommand[] CommandCollection {
            get {
                if ((this.m_commandCollection == null)) {
                    this.InitCommandCollection();
                }
                return this.m_commandCollection;
            }
        }
        
        /// <summary>
        ///Method used to set up data access objects.
        ///</summary>
        private void InitAdapter() {
            this.m_adapter = new global::System.Data.OleDb.OleDbDataAdapter();
            global::System.Data.Common.DataTableMapping tableMapping = new global::System.Data.Common.DataTableMapping();
            tableMapping.SourceTable = "Table";
            tableMapping.DataSetTable = "Keys";
            tableMapping.ColumnMappings.Add("userid", "userid");
            tableMapping.ColumnMappings.Add("key", "key");
            this.m_adapter.TableMappings.Add(tableMapping);
            this.m_adapter.InsertCommand = new global::System.Data.OleDb.OleDbCommand();
            this.m_adapter.InsertCommand.Connection = this.Connection;
            this.m_adapter.InsertCommand.CommandText = "INSERT INTO `Keys` (`userid`, `key`) VALUES (?, ?)";
            this.m_adapter.InsertCommand.CommandType = global::System.Data.CommandType.Text;
            this.m_adapter.InsertCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p1", global::System.Data.OleDb.OleDbType.VarWChar, 0, global::System.Data.ParameterDirection.Input, 0, 0, "userid", global::System.Data.DataRowVersion.Current, false, null));
            this.m_adapter.InsertCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p2", global::System.Data.OleDb.OleDbType.VarWChar, 0, global::System.Data.ParameterDirection.Input, 0, 0, "key", global::System.Data.DataRowVersion.Current, false, null));
        }
        
        /// <summary>
        ///Used to create collection of objects that are used during select and delete operations.
        ///</summary>
        private void InitCommandCollection() {
            this.m_commandCollection = new global::System.Data.OleDb.OleDbCommand[2];
            this.m_commandCollection[0] = new global::System.Data.OleDb.OleDbCommand();
            this.m_commandCollection[0].Connection = this.Connection;
            this.m_commandCollection[0].CommandText = "SELECT userid, `key` FROM `Keys` where [userid]=?";
            this.m_commandCollection[0].CommandType = global::System.Data.CommandType.Text;
            this.m_commandCollection[0].Parameters.Add(new global::System.Data.OleDb.OleDbParameter("userid", global::System.Data.OleDb.OleDbType.WChar, 50, global::System.Data.ParameterDirection.Input, 0, 0, "userid", global::System.Data.DataRowVersion.Current, false, null));
            this.m_commandCollection[1] = new global::System.Data.OleDb.OleDbCommand();
            this.m_commandCollection[1].Connection = this.Connection;
            this.m_commandCollection[1].CommandText = "DELETE FROM `Keys` WHERE (`userid` = ?)";
            this.m_commandCollection[1].CommandType = global::System.Data.CommandType.Text;
            this.m_commandCollection[1].Parameters.Add(new global::System.Data.OleDb.OleDbParameter("userid", global::System.Data.OleDb.OleDbType.WChar, 50, global::System.Data.ParameterDirection.Input, 0, 0, "userid", global::System.Data.DataRowVersion.Original, false, null));
        }
        
        /// <summary>
        ///Get data to populate the KeysDataTable.
        ///</summary>
        public virtual newUserControllerDataSet.KeysDataTable GetDataByUserID(string userid) {
            this.Adapter.SelectCommand = this.CommandCollection[0];
            if ((userid == null)) {
                throw new global::System.ArgumentNullException("userid");
            }
            else {
                this.Adapter.SelectCommand.Parameters[0].Value = ((string)(userid));
            }
            newUserControllerDataSet.KeysDataTable dataTable = new newUserControllerDataSet.KeysDataTable();
            this.Adapter.Fill(dataTable);
            return dataTable;
        }
        
        /// <summary>
        ///Insert rows in the database.
        ///</summary>
        public virtual int Insert(string p1, string p2) {
            if ((p1 == null)) {
                this.Adapter.InsertCommand.Parameters[0].Value = ((object)(global::System.DBNull.Value));
            }
            else {
                this.Adapter.InsertCommand.Parameters[0].Value = ((object)(p1));
            }
            if ((p2 == null)) {
                this.Adapter.InsertCommand.Parameters[1].Value = global::System.DBNull.Value;
            }
            else {
                this.Adapter.InsertCommand.Parameters[1].Value = ((object)(p2));
            }
            global::System.Data.ConnectionState previousConnectionState = this.Adapter.InsertCommand.Connection.State;
            this.Adapter.InsertCommand.Connection.Open();
            int returnValue;
            try {
                returnValue = this.Adapter.InsertCommand.ExecuteNonQuery();
            }
            finally {
                if ((previousConnectionState == global::System.Data.ConnectionState.Closed)) {
                    this.Adapter.InsertCommand.Connection.Close();
                }
            }
            return returnValue;
        }
        
        /// <summary>
        ///Delete rows in the database.
        ///</summary>
        public virtual int DeleteUserID(string userid) {
            global::System.Data.OleDb.OleDbCommand command = this.CommandCollection[1];
            if ((userid == null)) {
                throw new global::System.ArgumentNullException("userid");
            }
            else {
                command.Parameters[0].Value = ((string)(userid));
            }
            global::System.Data.ConnectionState previousConnectionState = command.Connection.State;
            command.Connection.Open();
            int returnValue;
            try {
                returnValue = command.ExecuteNonQuery();
            }
            finally {
                if ((previousConnectionState == global::System.Data.ConnectionState.Closed)) {
                    command.Connection.Close();
                }
            }
            return returnValue;
        }
    }
}
