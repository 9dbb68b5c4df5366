/*
 * Names the Buddies table, its three columns and their OleDb types. BuddyDB binds both user ids as
 * Char values of TABLE_FIELD_SIZE and the flag as a Boolean.
 */
using System;

namespace IMServer.DB
{
    public class TableSchema_Buddies
    {
        public const string TABLE_NAME = "[Buddies]";

        public const string TABLE_FIELD_USERID = "[userid]";
        public const string TABLE_FIELD_PERSON = "[person]";
        public const string TABLE_FIELD_BUDDY = "[buddy]";


        public const System.Data.OleDb.OleDbType TABLE_FIELD_TYPE_USERID = System.Data.OleDb.OleDbType.Char;
        public const System.Data.OleDb.OleDbType TABLE_FIELD_TYPE_PERSON = System.Data.OleDb.OleDbType.Char;
        public const System.Data.OleDb.OleDbType TABLE_FIELD_TYPE_BUDDY = System.Data.OleDb.OleDbType.Boolean;
        


        public const int TABLE_FIELD_SIZE = 50;
    }
}
