namespace OBDATEC.Controller.DAL {
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data: the tables of newusercontroller.mdb.
    ///</summary>
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class newUserControllerDataSet : global::System.Data.DataSet {
        
        public newUserControllerDataSet() {
            this.DataSetName = "newUserControllerDataSet";
            this.Tables.Add(new AccountsDataTable());
            this.Tables.Add(new KeysDataTable());
        }
        
        /// <summary>
        ///Represents the strongly named DataTable class: the accounts waiting for activation.
        ///</summary>
        public partial class AccountsDataTable : global::System.Data.DataTable {
            
            private global::System.Data.DataColumn columnuserid;
            
            public AccountsDataTable() {
                this.TableName = "Accounts";
                this.columnuserid = new global::System.Data.DataColumn("userid", typeof(string));
                this.Columns.Add(this.columnuserid);
                this.Columns.Add(new global::System.Data.DataColumn("id", typeof(global::System.Guid)));
                this.Columns.Add(new global::System.Data.DataColumn("class", typeof(string)));
                this.Columns.Add(new global::System.Data.DataColumn("free", typeof(int)));
                this.Columns.Add(new global::System.Data.DataColumn("paied", typeof(int)));
            }
            
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }
            
            public global::System.Data.DataColumn useridColumn {
                get {
                    return this.columnuserid;
                }
            }
        }
        
        /// <summary>
        ///Represents the strongly named DataTable class: the keys an account gets on activation.
        ///</summary>
        public partial class KeysDataTable : global::System.Data.DataTable {
            
            public KeysDataTable() {
                this.TableName = "Keys";
                this.Columns.Add(new global::System.Data.DataColumn("userid", typeof(string)));
                this.Columns.Add(new global::System.Data.DataColumn("key", typeof(string)));
            }
        }
    }
}
