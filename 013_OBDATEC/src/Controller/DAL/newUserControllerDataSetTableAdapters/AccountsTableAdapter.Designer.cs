namespace OBDATEC.Controller.DAL.newUserControllerDataSetTableAdapters {
    using System;
    
    
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.ComponentModel.DataObjectAttribute(true)]
    [global::System.ComponentModel.DesignerAttribute("Microsoft.VSDesigner.DataSource.Design.TableAdapterDesigner, Microsoft.VSDesigner" +
        ", Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.TableAdapter")]
    public class AccountsTableAdapter : global::System.ComponentModel.Component {
        
        private global::System.Data.OleDb.OleDbDataAdapter m_adapter;
        
        private global::System.Data.OleDb.OleDbConnection m_connection;
        
        private global::System.Data.OleDb.OleDbCommand[] m_commandCollection;
        
        private bool m_clearBeforeFill;

        public AccountsTableAdapter(string domain) : this()
        {
            Connection.ConnectionString=getCnn(domain);
        }

        string getCnn(string domain)
        {
            string result="Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Persist Security Info=True";
            
            string domainpath=WB.Library.DomainUtility.GetDomainPath(domain);

            return string.Format(result, domainpath + "\\newusercontroller.mdb");
        }
        
        public AccountsTableAdapter() {
            this.m_clearBeforeFill = true;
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
        ///Gets or sets connection used by adapters to retreive and save data.
        ///</summary>
        internal global::System.Data.OleDb.OleDbConnection Connection {
            get {
                if ((this.m_connection == null)) {
                    this.InitConnection();
                }
                return this.m_connection;
            }
            set {
                this.m_connection = value;
                if ((this.Adapter.InsertCommand != null)) {
                    this.Adapter.InsertCommand.Connection = value;
                }
                if ((this.Adapter.DeleteCommand != null)) {
                    this.Adapter.DeleteCommand.Connection = value;
                }
                if ((this.Adapter.UpdateCommand != null)) {
                    this.Adapter.UpdateCommand.Connection = value;
                }
                for (int i = 0; (i < this.CommandCollection.Length); i = (i + 1)) {
                    if ((this.CommandCollection[i] != null)) {
                        ((global::System.Data.OleDb.OleDbCommand)(this.CommandCollection[i])).Connection = value;
                    }
                }
            }
        }
        
        /// <summary>
        ///Returns array of objects used to select, insert, update and delete data.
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
        ///Gets or sets a value indicating whether DataTables should be cleared before being filled when using the TableAdapter's Fill method.
        ///</summary>
        public bool ClearBeforeFill {
            get {
                return this.m_clearBeforeFill;
            }
            set {
                this.m_clearBeforeFill = value;
            }
        }
        
        /// <summary>
        ///Method used to set up data access objects.
        ///</summary>
        private void InitAdapter() {
            this.m_adapter = new global::System.Data.OleDb.OleDbDataAdapter();
            global::System.Data.Common.DataTableMapping tableMapping = new global::System.Data.Common.DataTableMapping();
            tableMapping.SourceTable = "Table";
            tableMapping.DataSetTable = "Accounts";
            tableMapping.ColumnMappings.Add("userid", "userid");
            tableMapping.ColumnMappings.Add("id", "id");
            tableMapping.ColumnMappings.Add("class", "class");
            tableMapping.ColumnMappings.Add("free", "free");
            tableMapping.ColumnMappings.Add("paied", "paied");
            this.m_adapter.TableMappings.Add(tableMapping);
            this.m_adapter.DeleteCommand = new global::System.Data.OleDb.OleDbCommand();
            this.m_adapter.DeleteCommand.Connection = this.Connection;
            this.m_adapter.DeleteCommand.CommandText = "DELETE FROM `Accounts` WHERE ((`userid` = ?) AND ((? = 1 AND `id` IS NULL) OR (`id"+
                "` = ?)) AND ((? = 1 AND `class` IS NULL) OR (`class` = ?)) AND ((? = 1 AND `free"+
                "` IS NULL) OR (`free` = ?)) AND ((? = 1 AND `paied` IS NULL) OR (`paied` = ?)))" +
                "";
            this.m_adapter.DeleteCommand.CommandType = global::System.Data.CommandType.Text;
            this.m_adapter.DeleteCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p1", global::System.Data.OleDb.OleDbType.VarWChar, 0, global::System.Data.ParameterDirection.Input, 0, 0, "userid", global::System.Data.DataRowVersion.Original, false, null));
            this.m_adapter.DeleteCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p2", global::System.Data.OleDb.OleDbType.Integer, 0, global::System.Data.ParameterDirection.Input, 0, 0, "id", global::System.Data.DataRowVersion.Original, true, null));
            this.m_adapter.DeleteCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p3", global::System.Data.OleDb.OleDbType.Guid, 0, global::System.Data.ParameterDirection.Input, 0, 0, "id", global::System.Data.DataRowVersion.Original, false, null));
            this.m_adapter.DeleteCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p4", global::System.Data.OleDb.OleDbType.Integer, 0, global::System.Data.ParameterDirection.Input, 0, 0, "class", global::System.Data.DataRowVersion.Original, true, null));
            this.m_adapter.DeleteCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p5", global::System.Data.OleDb.OleDbType.VarWChar, 0, global::System.Data.ParameterDirection.Input, 0, 0, "class", global::System.Data.DataRowVersion.Original, false, null));
            this.m_adapter.DeleteCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p6", global::System.Data.OleDb.OleDbType.Integer, 0, global::System.Data.ParameterDirection.Input, 0, 0, "free", global::System.Data.DataRowVersion.Original, true, null));
            this.m_adapter.DeleteCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p7", global::System.Data.OleDb.OleDbType.Integer, 0, global::System.Data.ParameterDirection.Input, 0, 0, "free", global::System.Data.DataRowVersion.Original, false, null));
            this.m_adapter.DeleteCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p8", global::System.Data.OleDb.OleDbType.Integer, 0, global::System.Data.ParameterDirection.Input, 0, 0, "paied", global::System.Data.DataRowVersion.Original, true, null));
            this.m_adapter.DeleteCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p9", global::System.Data.OleDb.OleDbType.Integer, 0, global::System.Data.ParameterDirection.Input, 0, 0, "paied", global::System.Data.DataRowVersion.Original, false, null));
            this.m_adapter.InsertCommand = new global::System.Data.OleDb.OleDbCommand();
            this.m_adapter.InsertCommand.Connection = this.Connection;
            this.m_adapter.InsertCommand.CommandText = "INSERT INTO `Accounts` (`userid`, `id`, `class`, `free`, `paied`) VALUES (?, ?, ?" +
                ", ?, ?)";
            this.m_adapter.InsertCommand.CommandType = global::System.Data.CommandType.Text;
            this.m_adapter.InsertCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p1", global::System.Data.OleDb.OleDbType.VarWChar, 0, global::System.Data.ParameterDirection.Input, 0, 0, "userid", global::System.Data.DataRowVersion.Current, false, null));
            this.m_adapter.InsertCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p2", global::System.Data.OleDb.OleDbType.Guid, 0, global::System.Data.ParameterDirection.Input, 0, 0, "id", global::System.Data.DataRowVersion.Current, false, null));
            this.m_adapter.InsertCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p3", global::System.Data.OleDb.OleDbType.VarWChar, 0, global::System.Data.ParameterDirection.Input, 0, 0, "class", global::System.Data.DataRowVersion.Current, false, null));
            this.m_adapter.InsertCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p4", global::System.Data.OleDb.OleDbType.Integer, 0, global::System.Data.ParameterDirection.Input, 0, 0, "free", global::System.Data.DataRowVersion.Current, false, null));
            this.m_adapter.InsertCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p5", global::System.Data.OleDb.OleDbType.Integer, 0, global::System.Data.ParameterDirection.Input, 0, 0, "paied", global::System.Data.DataRowVersion.Current, false, null));
            this.m_adapter.UpdateCommand = new global::System.Data.OleDb.OleDbCommand();
            this.m_adapter.UpdateCommand.Connection = this.Connection;
            this.m_adapter.UpdateCommand.CommandText = "UPDATE `Accounts` SET `userid` = ?, `id` = ?, `class` = ?, `free` = ?, `paied` ="+
                " ? WHERE ((`userid` = ?) AND ((? = 1 AND `id` IS NULL) OR (`id` = ?)) AND ((? = " +
                "1 AND `class` IS NULL) OR (`class` = ?)) AND ((? = 1 AND `free` IS NULL) OR (`f" +
                "ree` = ?)) AND ((? = 1 AND `paied` IS NULL) OR (`paied` = ?)))";
            this.m_adapter.UpdateCommand.CommandType = global::System.Data.CommandType.Text;
            this.m_adapter.UpdateCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p1", global::System.Data.OleDb.OleDbType.VarWChar, 0, global::System.Data.ParameterDirection.Input, 0, 0, "userid", global::System.Data.DataRowVersion.Current, false, null));
            this.m_adapter.UpdateCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p2", global::System.Data.OleDb.OleDbType.Guid, 0, global::System.Data.ParameterDirection.Input, 0, 0, "id", global::System.Data.DataRowVersion.Current, false, null));
            this.m_adapter.UpdateCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p3", global::System.Data.OleDb.OleDbType.VarWChar, 0, global::System.Data.ParameterDirection.Input, 0, 0, "class", global::System.Data.DataRowVersion.Current, false, null));
            this.m_adapter.UpdateCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p4", global::System.Data.OleDb.OleDbType.Integer, 0, global::System.Data.ParameterDirection.Input, 0, 0, "free", global::System.Data.DataRowVersion.Current, false, null));
            this.m_adapter.UpdateCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p5", global::System.Data.OleDb.OleDbType.Integer, 0, global::System.Data.ParameterDirection.Input, 0, 0, "paied", global::System.Data.DataRowVersion.Current, false, null));
            this.m_adapter.UpdateCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p6", global::System.Data.OleDb.OleDbType.VarWChar, 0, global::System.Data.ParameterDirection.Input, 0, 0, "userid", global::System.Data.DataRowVersion.Original, false, null));
            this.m_adapter.UpdateCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p7", global::System.Data.OleDb.OleDbType.Integer, 0, global::System.Data.ParameterDirection.Input, 0, 0, "id", global::System.Data.DataRowVersion.Original, true, null));
            this.m_adapter.UpdateCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p8", global::System.Data.OleDb.OleDbType.Guid, 0, global::System.Data.ParameterDirection.Input, 0, 0, "id", global::System.Data.DataRowVersion.Original, false, null));
            this.m_adapter.UpdateCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p9", global::System.Data.OleDb.OleDbType.Integer, 0, global::System.Data.ParameterDirection.Input, 0, 0, "class", global::System.Data.DataRowVersion.Original, true, null));
            this.m_adapter.UpdateCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p10", global::System.Data.OleDb.OleDbType.VarWChar, 0, global::System.Data.ParameterDirection.Input, 0, 0, "class", global::System.Data.DataRowVersion.Original, false, null));
            this.m_adapter.UpdateCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p11", global::System.Data.OleDb.OleDbType.Integer, 0, global::System.Data.ParameterDirection.Input, 0, 0, "free", global::System.Data.DataRowVersion.Original, true, null));
            this.m_adapter.UpdateCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p12", global::System.Data.OleDb.OleDbType.Integer, 0, global::System.Data.ParameterDirection.Input, 0, 0, "free", global::System.Data.DataRowVersion.Original, false, null));
            this.m_adapter.UpdateCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p13", global::System.Data.OleDb.OleDbType.Integer, 0, global::System.Data.ParameterDirection.Input, 0, 0, "paied", global::System.Data.DataRowVersion.Original, true, null));
            this.m_adapter.UpdateCommand.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("p14", global::System.Data.OleDb.OleDbType.Integer, 0, global::System.Data.ParameterDirection.Input, 0, 0, "paied", global::System.Data.DataRowVersion.Original, false, null));
        }
        
        /// <summary>
        ///Method used to open the connection.
        ///</summary>
        private void InitConnection() {
            this.m_connection = new global::System.Data.OleDb.OleDbConnection();
            this.m_connection.ConnectionString = global::OBDATEC.Controller.Properties.Settings.Default.newusercontrollerConnectionString2;
        }
        
        /// <summary>
        ///Used to create collection of objects that are used during select, insert, update and delete operations.
        ///</summary>
        private void InitCommandCollection() {
            this.m_commandCollection = new global::System.Data.OleDb.OleDbCommand[4];
            this.m_commandCollection[0] = new global::System.Data.OleDb.OleDbCommand();
            this.m_commandCollection[0].Connection = this.Connection;
            this.m_commandCollection[0].CommandText = "SELECT userid, id, class, free, paied FROM Accounts";
            this.m_commandCollection[0].CommandType = global::System.Data.CommandType.Text;
            this.m_commandCollection[1] = new global::System.Data.OleDb.OleDbCommand();
            this.m_commandCollection[1].Connection = this.Connection;
            this.m_commandCollection[1].CommandText = "SELECT userid, id, class, free, paied FROM Accounts where id=?";
            this.m_commandCollection[1].CommandType = global::System.Data.CommandType.Text;
            this.m_commandCollection[1].Parameters.Add(new global::System.Data.OleDb.OleDbParameter("id", global::System.Data.OleDb.OleDbType.Guid, 0, global::System.Data.ParameterDirection.Input, 0, 0, "id", global::System.Data.DataRowVersion.Current, false, null));
            this.m_commandCollection[2] = new global::System.Data.OleDb.OleDbCommand();
            this.m_commandCollection[2].Connection = this.Connection;
            this.m_commandCollection[2].CommandText = "SELECT userid, id, class, free, paied FROM Accounts where [userid]=?";
            this.m_commandCollection[2].CommandType = global::System.Data.CommandType.Text;
            this.m_commandCollection[2].Parameters.Add(new global::System.Data.OleDb.OleDbParameter("userid", global::System.Data.OleDb.OleDbType.WChar, 50, global::System.Data.ParameterDirection.Input, 0, 0, "userid", global::System.Data.DataRowVersion.Current, false, null));
            this.m_commandCollection[3] = new global::System.Data.OleDb.OleDbCommand();
            this.m_commandCollection[3].Connection = this.Connection;
            this.m_commandCollection[3].CommandText = "DELETE FROM `Accounts` WHERE (`userid` = ?)";
            this.m_commandCollection[3].CommandType = global::System.Data.CommandType.Text;
            this.m_commandCollection[3].Parameters.Add(new global::System.Data.OleDb.OleDbParameter("userid", global::System.Data.OleDb.OleDbType.WChar, 50, global::System.Data.ParameterDirection.Input, 0, 0, "userid", global::System.Data.DataRowVersion.Original, false, null));
        }
        
        /// <summary>
        ///Fill a AccountsDataTable with data.
        ///</summary>
        [global::System.ComponentModel.DataObjectMethodAttribute(global::System.ComponentModel.DataObjectMethodType.Fill, true)]
        public virtual int Fill(newUserControllerDataSet.AccountsDataTable dataTable) {
            this.Adapter.SelectCommand = this.CommandCollection[0];
            if ((this.m_clearBeforeFill == true)) {
                dataTable.Clear();
            }
            int returnValue = this.Adapter.Fill(dataTable);
            return returnValue;
        }
        
        /// <summary>
        ///Get data to populate the AccountsDataTable.
        ///</summary>
        [global::System.ComponentModel.DataObjectMethodAttribute(global::System.ComponentModel.DataObjectMethodType.Select, true)]
        public virtual newUserControllerDataSet.AccountsDataTable GetData() {
            this.Adapter.SelectCommand = this.CommandCollection[0];
            newUserControllerDataSet.AccountsDataTable dataTable = new newUserControllerDataSet.AccountsDataTable();
            this.Adapter.Fill(dataTable);
            return dataTable;
        }
        
        /// <summary>
        ///Get data to populate the AccountsDataTable.
        ///</summary>
        [global::System.ComponentModel.DataObjectMethodAttribute(global::System.ComponentModel.DataObjectMethodType.Select, false)]
        public virtual newUserControllerDataSet.AccountsDataTable GetDataById(object id) {
            this.Adapter.SelectCommand = this.CommandCollection[1];
            if ((id == null)) {
                throw new global::System.ArgumentNullException("id");
            }
            else {
                this.Adapter.SelectCommand.Parameters[0].Value = ((object)(id));
            }
            newUserControllerDataSet.AccountsDataTable dataTable = new newUserControllerDataSet.AccountsDataTable();
            this.Adapter.Fill(dataTable);
            return dataTable;
        }
        
        /// <summary>
        ///Get data to populate the AccountsDataTable.
        ///</summary>
        [global::System.ComponentModel.DataObjectMethodAttribute(global::System.ComponentModel.DataObjectMethodType.Select, false)]
        public virtual newUserControllerDataSet.AccountsDataTable GetDataByUserID(string userid) {
            this.Adapter.SelectCommand = this.CommandCollection[2];
            if ((userid == null)) {
                throw new global::System.ArgumentNullException("userid");
            }
            else {
                this.Adapter.SelectCommand.Parameters[0].Value = ((string)(userid));
            }
            newUserControllerDataSet.AccountsDataTable dataTable = new newUserControllerDataSet.AccountsDataTable();
            this.Adapter.Fill(dataTable);
            return dataTable;
        }
        
        /// <summary>
        ///Update rows in the database.
        ///</summary>
        public virtual int Update(newUserControllerDataSet.AccountsDataTable dataTable) {
            return this.Adapter.Update(dataTable);
        }

        /// <summary>
        ///Update rows in the database.
        ///</summary>
        public virtual int Update(newUserControllerDataSet dataSet) {
            return this.Adapter.Update(dataSet, "Accounts");
        }

        /// <summary>
        ///Update rows in the database.
        ///</summary>
        public virtual int Update(global::System.Data.DataRow dataRow) {
            return this.Adapter.Update(new global::System.Data.DataRow[] {
                        dataRow});
        }
        
        /// <summary>
        ///Update rows in the database.
        ///</summary>
        public virtual int Update(global::System.Data.DataRow[] dataRows) {
            return this.Adapter.Update(dataRows);
        }
        
        /// <summary>
        ///Delete rows in the database.
        ///</summary>
        [global::System.ComponentModel.DataObjectMethodAttribute(global::System.ComponentModel.DataObjectMethodType.Delete, true)]
        public virtual int Delete(string p1, System.Nullable<global::System.Guid> p3, string p5, System.Nullable<int> p7, System.Nullable<int> p9) {
            if ((p1 == null)) {
                this.Adapter.DeleteCommand.Parameters[0].Value = ((object)(global::System.DBNull.Value));
            }
            else {
                this.Adapter.DeleteCommand.Parameters[0].Value = ((object)(p1));
            }
            if ((p3.HasValue == true)) {
                this.Adapter.DeleteCommand.Parameters[1].Value = ((object)(0));
                this.Adapter.DeleteCommand.Parameters[2].Value = ((object)(p3.Value));
            }
            else {
                this.Adapter.DeleteCommand.Parameters[1].Value = ((object)(1));
                this.Adapter.DeleteCommand.Parameters[2].Value = global::System.DBNull.Value;
            }
            if ((p5 == null)) {
                this.Adapter.DeleteCommand.Parameters[3].Value = ((object)(1));
                this.Adapter.DeleteCommand.Parameters[4].Value = ((object)(global::System.DBNull.Value));
            }
            else {
                this.Adapter.DeleteCommand.Parameters[3].Value = ((object)(0));
                this.Adapter.DeleteCommand.Parameters[4].Value = ((object)(p5));
            }
            if ((p7.HasValue == true)) {
                this.Adapter.DeleteCommand.Parameters[5].Value = ((object)(0));
                this.Adapter.DeleteCommand.Parameters[6].Value = ((object)(p7.Value));
            }
            else {
                this.Adapter.DeleteCommand.Parameters[5].Value = ((object)(1));
                this.Adapter.DeleteCommand.Parameters[6].Value = global::System.DBNull.Value;
            }
            if ((p9.HasValue == true)) {
                this.Adapter.DeleteCommand.Parameters[7].Value = ((object)(0));
                this.Adapter.DeleteCommand.Parameters[8].Value = ((object)(p9.Value));
            }
            else {
                this.Adapter.DeleteCommand.Parameters[7].Value = ((object)(1));
                this.Adapter.DeleteCommand.Parameters[8].Value = global::System.DBNull.Value;
            }
            global::System.Data.ConnectionState previousConnectionState = this.Adapter.DeleteCommand.Connection.State;
            this.Adapter.DeleteCommand.Connection.Open();
            int returnValue;
            try {
                returnValue = this.Adapter.DeleteCommand.ExecuteNonQuery();
            }
            finally {
                if ((previousConnectionState == global::System.Data.ConnectionState.Closed)) {
                    this.Adapter.DeleteCommand.Connection.Close();
                }
            }
            return returnValue;
        }
        
        /// <summary>
        ///Insert rows in the database.
        ///</summary>
        [global::System.ComponentModel.DataObjectMethodAttribute(global::System.ComponentModel.DataObjectMethodType.Insert, true)]
        public virtual int Insert(string p1, System.Nullable<global::System.Guid> p2, string p3, System.Nullable<int> p4, System.Nullable<int> p5) {
            if ((p1 == null)) {
                this.Adapter.InsertCommand.Parameters[0].Value = ((object)(global::System.DBNull.Value));
            }
            else {
                this.Adapter.InsertCommand.Parameters[0].Value = ((object)(p1));
            }
            if ((p2.HasValue == true)) {
                this.Adapter.InsertCommand.Parameters[1].Value = ((object)(p2.Value));
            }
            else {
                this.Adapter.InsertCommand.Parameters[1].Value = global::System.DBNull.Value;
            }
            if ((p3 == null)) {
                this.Adapter.InsertCommand.Parameters[2].Value = global::System.DBNull.Value;
            }
            else {
                this.Adapter.InsertCommand.Parameters[2].Value = ((object)(p3));
            }
            if ((p4.HasValue == true)) {
                this.Adapter.InsertCommand.Parameters[3].Value = ((object)(p4.Value));
            }
            else {
                this.Adapter.InsertCommand.Parameters[3].Value = global::System.DBNull.Value;
            }
            if ((p5.HasValue == true)) {
                this.Adapter.InsertCommand.Parameters[4].Value = ((object)(p5.Value));
            }
            else {
                this.Adapter.InsertCommand.Parameters[4].Value = global::System.DBNull.Value;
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
        ///Update rows in the database.
        ///</summary>
        [global::System.ComponentModel.DataObjectMethodAttribute(global::System.ComponentModel.DataObjectMethodType.Update, true)]
        public virtual int Update(string p1, System.Nullable<global::System.Guid> p2, string p3, System.Nullable<int> p4, System.Nullable<int> p5, string p6, System.Nullable<global::System.Guid> p8, string p10, System.Nullable<int> p12, System.Nullable<int> p14) {
            if ((p1 == null)) {
                this.Adapter.UpdateCommand.Parameters[0].Value = ((object)(global::System.DBNull.Value));
            }
            else {
                this.Adapter.UpdateCommand.Parameters[0].Value = ((object)(p1));
            }
            if ((p2.HasValue == true)) {
                this.Adapter.UpdateCommand.Parameters[1].Value = ((object)(p2.Value));
            }
            else {
                this.Adapter.UpdateCommand.Parameters[1].Value = global::System.DBNull.Value;
            }
            if ((p3 == null)) {
                this.Adapter.UpdateCommand.Parameters[2].Value = global::System.DBNull.Value;
            }
            else {
                this.Adapter.UpdateCommand.Parameters[2].Value = ((object)(p3));
            }
            if ((p4.HasValue == true)) {
                this.Adapter.UpdateCommand.Parameters[3].Value = ((object)(p4.Value));
            }
            else {
                this.Adapter.UpdateCommand.Parameters[3].Value = global::System.DBNull.Value;
            }
            if ((p5.HasValue == true)) {
                this.Adapter.UpdateCommand.Parameters[4].Value = ((object)(p5.Value));
            }
            else {
                this.Adapter.UpdateCommand.Parameters[4].Value = global::System.DBNull.Value;
            }
            if ((p6 == null)) {
                this.Adapter.UpdateCommand.Parameters[5].Value = global::System.DBNull.Value;
            }
            else {
                this.Adapter.UpdateCommand.Parameters[5].Value = ((object)(p6));
            }
            if ((p8.HasValue == true)) {
                this.Adapter.UpdateCommand.Parameters[6].Value = ((object)(0));
                this.Adapter.UpdateCommand.Parameters[7].Value = ((object)(p8.Value));
            }
            else {
                this.Adapter.UpdateCommand.Parameters[6].Value = ((object)(1));
                this.Adapter.UpdateCommand.Parameters[7].Value = global::System.DBNull.Value;
            }
            if ((p10 == null)) {
                this.Adapter.UpdateCommand.Parameters[8].Value = ((object)(1));
                this.Adapter.UpdateCommand.Parameters[9].Value = ((object)(global::System.DBNull.Value));
            }
            else {
                this.Adapter.UpdateCommand.Parameters[8].Value = ((object)(0));
                this.Adapter.UpdateCommand.Parameters[9].Value = ((object)(p10));
            }
            if ((p12.HasValue == true)) {
                this.Adapter.UpdateCommand.Parameters[10].Value = ((object)(0));
                this.Adapter.UpdateCommand.Parameters[11].Value = ((object)(p12.Value));
            }
            else {
                this.Adapter.UpdateCommand.Parameters[10].Value = ((object)(1));
                this.Adapter.UpdateCommand.Parameters[11].Value = global::System.DBNull.Value;
            }
            if ((p14.HasValue == true)) {
                this.Adapter.UpdateCommand.Parameters[12].Value = ((object)(0));
                this.Adapter.UpdateCommand.Parameters[13].Value = ((object)(p14.Value));
            }
            else {
                this.Adapter.UpdateCommand.Parameters[12].Value = ((object)(1));
                this.Adapter.UpdateCommand.Parameters[13].Value = global::System.DBNull.Value;
            }
            global::System.Data.ConnectionState previousConnectionState = this.Adapter.UpdateCommand.Connection.State;
            this.Adapter.UpdateCommand.Connection.Open();
            int returnValue;
            try {
                returnValue = this.Adapter.UpdateCommand.ExecuteNonQuery();
            }
            finally {
                if ((previousConnectionState == global::System.Data.ConnectionState.Closed)) {
                    this.Adapter.UpdateCommand.Connection.Close();
                }
            }
            return returnValue;
        }
        
        /// <summary>
        ///Delete rows in the database.
        ///</summary>
        [global::System.ComponentModel.DataObjectMethodAttribute(global::System.ComponentModel.DataObjectMethodType.Delete, false)]
        public virtual int DeleteUserID(string userid) {
            global::System.Data.OleDb.OleDbCommand command = this.CommandCollection[3];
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
