/*
 * Defines the typed data set that CQuotaManager.KeysQuota fills: a data set named KeysDS that
 * holds a single KeysQuota table with the columns id, Key and Quota. The table creates its rows
 * through its own row type, so the cast in AddKeysQuotaRow holds.
 */
namespace FTPServer.Quota {

    /// <summary>
    /// The parts of the typed data set the designer file lacks: the table with its columns
    /// (id, Key, Quota, in this order) and its typed row.
    /// </summary>
    public partial class dsQuota {

        public dsQuota() {
            this.DataSetName = "KeysDS";
            this.tableKeysQuota = new KeysQuotaDataTable();
            // The table is created together with the data set and added to its Tables.
            this.Tables.Add(this.tableKeysQuota);
        }

        public partial class KeysQuotaDataTable {

            public KeysQuotaDataTable() {
                this.TableName = "KeysQuota";
                this.columnid = new System.Data.DataColumn("id", typeof(int));
                this.columnKey = new System.Data.DataColumn("Key", typeof(string));
                this.columnQuota = new System.Data.DataColumn("Quota", typeof(long));
                this.Columns.Add(this.columnid);
                this.Columns.Add(this.columnKey);
                // AddKeysQuotaRow's ItemArray relies on this column order.
                this.Columns.Add(this.columnQuota);
            }

            /// <summary>
            /// Lets foreach run directly over the table's rows.
            /// </summary>
            public global::System.Collections.IEnumerator GetEnumerator() {
                return this.Rows.GetEnumerator();
            }

            public KeysQuotaRow AddKeysQuotaRow(int id, string key, long quota) {
                // The cast holds because NewRowFromBuilder creates a KeysQuotaRow.
                KeysQuotaRow row = (KeysQuotaRow)this.NewRow();
                // Values go in column order: id, Key, Quota. For example, a quota stored as 5
                // arrives from CQuotaManager as 5120.
                row.ItemArray = new object[] { id, key, quota };
                this.Rows.Add(row);
                return row;
            }

            /// <summary>
            /// Together with GetRowType, this makes the table create and report KeysQuotaRow rows.
            /// </summary>
            protected override System.Data.DataRow NewRowFromBuilder(System.Data.DataRowBuilder builder) {
                return new KeysQuotaRow(builder);
            }

            protected override System.Type GetRowType() {
                return typeof(KeysQuotaRow);
            }
        }

        public partial class KeysQuotaRow : System.Data.DataRow {

            internal KeysQuotaRow(System.Data.DataRowBuilder rb) : base(rb) {
            }
        }
    }
}
