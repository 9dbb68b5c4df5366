/*
 * Names the Colors table and its two Char columns for per-user color records, both described with
 * the shared size of 50.
 */
using System;

namespace IMServer.DB
{
    public class TableSchema_Colors
    {
        public const string TABLE_NAME = "[Colors]";

        public const string TABLE_FIELD_USERID = "[userid]";
        public const string TABLE_FIELD_COLOR = "[color]";

        public const System.Data.OleDb.OleDbType TABLE_FIELD_TYPE_USERID = System.Data.OleDb.OleDbType.Char;
        public const System.Data.OleDb.OleDbType TABLE_FIELD_TYPE_COLOR = System.Data.OleDb.OleDbType.Char;

        public const int TABLE_FIELD_SIZE = 50;
    }
}
