/*
 * Names the Blocks table, its columns and the OleDb parameter types that BlocksDB binds to them.
 * The names are wrapped in square brackets so they are quoted in the generated SQL.
 */
namespace IMServer.DB
{
    public class TableSchema_Blocks
    {
        public const string TABLE_NAME = "[Blocks]";

        public const string TABLE_FIELD_CHANNEL = "[chnid]";
        public const string TABLE_FIELD_TYPE = "[type]";
        public const string TABLE_FIELD_DATETIME = "[datetime]";
        public const string TABLE_FIELD_REASON = "[reason]";
        public const string TABLE_FIELD_WHO = "[who]";
        public const string TABLE_FIELD_FIELD = "[field]";


        public const System.Data.OleDb.OleDbType TABLE_FIELD_TYPE_CHANNEL = System.Data.OleDb.OleDbType.Integer;
        /// <summary>
        /// BlocksDB casts BlockType to int for this single-byte column, so the enum values must fit
        /// in the range 0 to 255.
        /// </summary>
        public const System.Data.OleDb.OleDbType TABLE_FIELD_TYPE_TYPE = System.Data.OleDb.OleDbType.UnsignedTinyInt;
        public const System.Data.OleDb.OleDbType TABLE_FIELD_TYPE_DATETIME = System.Data.OleDb.OleDbType.Date;
        public const System.Data.OleDb.OleDbType TABLE_FIELD_TYPE_REASON = System.Data.OleDb.OleDbType.WChar;
        public const System.Data.OleDb.OleDbType TABLE_FIELD_TYPE_WHO = System.Data.OleDb.OleDbType.WChar;
        public const System.Data.OleDb.OleDbType TABLE_FIELD_TYPE_FIELD = System.Data.OleDb.OleDbType.WChar;


        /// <summary>
        /// Parameter size for the who and field text values. The reason column is bound with its
        /// own size of 255 in BlocksDB.
        /// </summary>
        public const int TABLE_FIELD_SIZE = 50;
    }
}
