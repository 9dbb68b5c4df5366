/*
 * A typed DataSet, serialized under the XML root KeysDS, with one table type, KeysQuotaDataTable,
 * whose columns are id, Key and Quota. It also declares row-change event arguments that carry the
 * affected row and the action. XML serialization takes its schema from GetTypedDataSetSchema,
 * which accepts any element in the dataset's namespace. Warning 1591 (missing XML comment) is
 * turned off here and restored at the end.
 */
#pragma warning disable 1591

namespace FTPServer.Quota {
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.Xml.Serialization.XmlRootAttribute("KeysDS")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    public partial class dsQuota : System.Data.DataSet {
        
        /// <summary>
        /// Backing field returned unchanged by the KeysQuota property.
        /// </summary>
        private KeysQuotaDataTable tableKeysQuota;
        
        /// <summary>
        /// IncludeSchema makes binary serialization write the table schema along with the data.
        /// </summary>
        private System.Data.SchemaSerializationMode _schemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public KeysQuotaDataTable KeysQuota {
            get {
                return this.tableKeysQuota;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        [global::System.ComponentModel.Browsable(true)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public System.Data.SchemaSerializationMode SchemaSerializationMode {
            get {
                return this._schemaSerializationMode;
            }
            set {
                this._schemaSerializationMode = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerStepThroughAttribute()]
        public static global::System.Xml.Schema.XmlSchemaComplexType GetTypedDataSetSchema(global::System.Xml.Schema.XmlSchemaSet xs) {
            dsQuota ds = new dsQuota();
            global::System.Xml.Schema.XmlSchemaComplexType type = new global::System.Xml.Schema.XmlSchemaComplexType();
            global::System.Xml.Schema.XmlSchemaSequence sequence = new global::System.Xml.Schema.XmlSchemaSequence();
            sequence.Items.Add(new global::System.Xml.Schema.XmlSchemaAny() { Namespace = ds.Namespace });
            type.Particle = sequence;
            return type;
        }

        /// <summary>
        /// Signature for handlers of row change events on KeysQuota rows.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public delegate void KeysQuotaRowChangeEventHandler(object sender, KeysQuotaRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class KeysQuotaDataTable : System.Data.DataTable, global::System.Collections.IEnumerable {
            
            /// <summary>
            /// The column fields are declared in the order id, Key, Quota.
            /// </summary>
            private System.Data.DataColumn columnid;
            
            private System.Data.DataColumn columnKey;
            
            private System.Data.DataColumn columnQuota;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.ComponentModel.Browsable(false)]
            [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
            public int Count {
                // Same value as Rows.Count.
                get {
                    return this.Rows.Count;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public FTPServer.Quota.dsQuota.KeysQuotaRow this[int index] {
                get {
                    // The DataRowCollection indexer throws for an index outside 0 to Count - 1,
                    // and the cast throws if the row is not a KeysQuotaRow.
                    return ((FTPServer.Quota.dsQuota.KeysQuotaRow)(this.Rows[index]));
                }
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerStepThroughAttribute()]
        public partial class KeysQuotaRowChangeEvent : global::System.EventArgs {
            
            private KeysQuotaRow eventRow;
            
            private global::System.Data.DataRowAction eventAction;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public KeysQuotaRow Row {
                // Returns the row stored in eventRow.
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public global::System.Data.DataRowAction Action {
                // Tells handlers what happened to the row, such as add, change or delete.
                get {
                    return this.eventAction;
                }
            }
        }
    }
}

#pragma warning restore 1591
