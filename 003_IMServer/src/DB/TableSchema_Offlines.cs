/*
 * Names the Offlines table, its columns and the OleDb types used for them. The bracketed names
 * keep words such as to, date and read quoted in SQL.
 */
using System;
using System.Data.OleDb;

namespace IMServer.DB
{
    public class TableSchema_Offlines
    {
        public const string TABLE_NAME = "[Offlines]";

        public const string TABLE_FIELD_MSGID = "[msgid]";
        public const string TABLE_FIELD_USERID = "[userid]";
        public const string TABLE_FIELD_TO = "[to]";
        public const string TABLE_FIELD_DATE = "[date]";
        public const string TABLE_FIELD_MESSAGE = "[message]";
        public const string TABLE_FIELD_READ = "[read]";

        public const OleDbType TABLE_FIELD_TYPE_MSGID = OleDbType.Integer;
        public const OleDbType TABLE_FIELD_TYPE_USERID = OleDbType.Char;
        public const OleDbType TABLE_FIELD_TYPE_TO = OleDbType.Char;
        public const OleDbType TABLE_FIELD_TYPE_DATE = OleDbType.Date;
        /// <summary>
        /// Message text uses LongVarWChar and is bound without a size, unlike the 50-character id
        /// columns.
        /// </summary>
        public const OleDbType TABLE_FIELD_TYPE_MESSAGE = OleDbType.LongVarWChar;
        public const OleDbType TABLE_FIELD_TYPE_READ = OleDbType.Boolean;

        public const int TABLE_FIELD_SIZE = 50;
    }
}
