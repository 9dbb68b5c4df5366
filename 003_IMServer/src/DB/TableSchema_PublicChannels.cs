/*
 * Names the PublicChannels table, its columns and their OleDb types as TeleRoomDB uses them. chnid
 * is the integer key that updates, deletes and single-room lookups filter on.
 */
using System.Data.OleDb;

namespace IMServer.DB
{
    public class TableSchema_PublicChannels
    {
        public const string TABLE_NAME = "[PublicChannels]";

        public const string TABLE_FIELD_ID = "[chnid]";
        public const string TABLE_FIELD_NAME = "[name]";
        public const string TABLE_FIELD_DESCRIPTION = "[description]";
        public const string TABLE_FIELD_LISTKEY = "[listkey]";
        public const string TABLE_FIELD_ENTERKEY = "[enterkey]";
        public const string TABLE_FIELD_MODKEY = "[modkey]";
        public const string TABLE_FIELD_PASSWORD = "[pw]";
        public const string TABLE_FIELD_DATETIME = "[datetime]";

        public const OleDbType TABLE_FIELD_TYPE_ID = OleDbType.Integer;
        public const OleDbType TABLE_FIELD_TYPE_NAME = OleDbType.WChar;
        public const OleDbType TABLE_FIELD_TYPE_DESCRIPTION = OleDbType.WChar;
        public const OleDbType TABLE_FIELD_TYPE_LISTKEY = OleDbType.WChar;
        public const OleDbType TABLE_FIELD_TYPE_ENTERKEY = OleDbType.WChar;
        public const OleDbType TABLE_FIELD_TYPE_MODKEY = OleDbType.WChar;
        public const OleDbType TABLE_FIELD_TYPE_PASSWORD = OleDbType.WChar;
        public const OleDbType TABLE_FIELD_TYPE_DATETIME = OleDbType.Date;

        

        /// <summary>
        /// Parameter size for the name, the three keys and the password.
        /// </summary>
        public const int TABLE_FIELD_SIZE = 50;
        /// <summary>
        /// Larger size, used only for the description column.
        /// </summary>
        public const int TABLE_FIELD_SIZE2 = 255;
    }
}
