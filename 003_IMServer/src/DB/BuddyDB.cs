/*
 * Reads and changes the Buddies table for one user; each row links that user to another person
 * with a boolean buddy flag. Lookups and deletes match on user, person and flag together. Update
 * finds the row by user and person alone and rewrites only the flag. The two list methods read the
 * table from opposite sides: the persons this user lists, and the users who list this user. Each
 * method binds values in the order of the columns named to the builder, because OleDb parameters
 * are positional.
 */
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using WB.Library.Data;

namespace IMServer.DB
{
    public class BuddyDB : OleDbDomainBase
    {
        private string _userid;

        public BuddyDB(string userid, ConnectionManager mngr)
            : base(mngr.Manager)
        {
            _userid = userid;
        }

        /// <summary>
        /// Matches all three columns, so a row with the same person but the other flag value does
        /// not count.
        /// </summary>
        public bool exist(string person, bool buddy)
        {
            string where = base.GetWhere("AND", new string[] { TableSchema_Buddies.TABLE_FIELD_USERID, TableSchema_Buddies.TABLE_FIELD_PERSON, TableSchema_Buddies.TABLE_FIELD_BUDDY});
            OleDbCommand com = base.GetSelect(TableSchema_Buddies.TABLE_NAME, where, new string[] {
                TableSchema_Buddies.TABLE_FIELD_PERSON
            });

            base.SetParameter(ref com, TableSchema_Buddies.TABLE_FIELD_TYPE_USERID, TableSchema_Buddies.TABLE_FIELD_SIZE, _userid);
            base.SetParameter(ref com, TableSchema_Buddies.TABLE_FIELD_TYPE_PERSON, TableSchema_Buddies.TABLE_FIELD_SIZE, person);
            base.SetParameter(ref com, TableSchema_Buddies.TABLE_FIELD_TYPE_BUDDY, buddy);

            return base.Exist(com);
        }

        /// <summary>
        /// Inserts directly with no existence check. Calling it twice for the same person writes a
        /// second row unless the table itself refuses it.
        /// </summary>
        public bool add(string person, bool buddy)
        {
            OleDbCommand com = base.GetInsert(TableSchema_Buddies.TABLE_NAME, new string[] { 
                TableSchema_Buddies.TABLE_FIELD_USERID,
                TableSchema_Buddies.TABLE_FIELD_PERSON,
                TableSchema_Buddies.TABLE_FIELD_BUDDY});

            base.SetParameter(ref com, TableSchema_Buddies.TABLE_FIELD_TYPE_USERID, TableSchema_Buddies.TABLE_FIELD_SIZE, _userid);
            base.SetParameter(ref com, TableSchema_Buddies.TABLE_FIELD_TYPE_PERSON, TableSchema_Buddies.TABLE_FIELD_SIZE, person);
            base.SetParameter(ref com, TableSchema_Buddies.TABLE_FIELD_TYPE_BUDDY, buddy);

            return base.ExeCommand(com);
        }

        /// <summary>
        /// The SET value is bound before the two WHERE values because positional parameters follow
        /// statement order: first buddy, then userid and person.
        /// </summary>
        public bool update(string person, bool buddy)
        {
            string where = base.GetWhere("AND", new string[] { TableSchema_Buddies.TABLE_FIELD_USERID, TableSchema_Buddies.TABLE_FIELD_PERSON });
            OleDbCommand com = base.GetUpdate(TableSchema_Buddies.TABLE_NAME, where, new string[] { TableSchema_Buddies.TABLE_FIELD_BUDDY });

            base.SetParameter(ref com, TableSchema_Buddies.TABLE_FIELD_TYPE_BUDDY, buddy);

            base.SetParameter(ref com, TableSchema_Buddies.TABLE_FIELD_TYPE_USERID, TableSchema_Buddies.TABLE_FIELD_SIZE, _userid);
            base.SetParameter(ref com, TableSchema_Buddies.TABLE_FIELD_TYPE_PERSON, TableSchema_Buddies.TABLE_FIELD_SIZE, person);

            return base.ExeCommand(com);
        }

        /// <summary>
        /// The flag is part of the match, so a row whose flag differs from buddy is left untouched.
        /// </summary>
        public bool remove(string person, bool buddy)
        {
            string where = base.GetWhere("AND", new string[] { TableSchema_Buddies.TABLE_FIELD_USERID, TableSchema_Buddies.TABLE_FIELD_PERSON, TableSchema_Buddies.TABLE_FIELD_BUDDY });
            OleDbCommand com = base.GetDelete(TableSchema_Buddies.TABLE_NAME, where);

            base.SetParameter(ref com, TableSchema_Buddies.TABLE_FIELD_TYPE_USERID, TableSchema_Buddies.TABLE_FIELD_SIZE, _userid);
            base.SetParameter(ref com, TableSchema_Buddies.TABLE_FIELD_TYPE_PERSON, TableSchema_Buddies.TABLE_FIELD_SIZE, person);
            base.SetParameter(ref com, TableSchema_Buddies.TABLE_FIELD_TYPE_BUDDY, buddy);

            return base.ExeCommand(com);
        }

        /// <summary>
        /// Returns the person column of every row owned by this user with the given flag, in reader
        /// order. No rows give an empty array, not null.
        /// </summary>
        public string[] getAllBuddies(bool buddy)
        {
            List<string> entry = new List<string>();

            string where = base.GetWhere("AND", new string[] { TableSchema_Buddies.TABLE_FIELD_USERID, TableSchema_Buddies.TABLE_FIELD_BUDDY });
            OleDbCommand com = base.GetSelect(TableSchema_Buddies.TABLE_NAME, where, new string[] { TableSchema_Buddies.TABLE_FIELD_PERSON });

            base.SetParameter(ref com, TableSchema_Buddies.TABLE_FIELD_TYPE_USERID, TableSchema_Buddies.TABLE_FIELD_SIZE, _userid);
            base.SetParameter(ref com, TableSchema_Buddies.TABLE_FIELD_TYPE_BUDDY, buddy);

            OleDbDataReader rd = com.ExecuteReader();

            while (rd.Read())
            {
                entry.Add(rd.GetString(0));
            }

            rd.Close();

            return entry.ToArray();
        }

        /// <summary>
        /// Filters on the person column but binds this user's id to it, so the result lists the
        /// users whose rows name this user. The id is bound with the userid type, which has the
        /// same Char type and size of 50 as person.
        /// </summary>
        public string[] getWhoIAmBuddy(bool buddy)
        {
            List<string> entry = new List<string>();

            string where = base.GetWhere("AND", new string[] { TableSchema_Buddies.TABLE_FIELD_PERSON, TableSchema_Buddies.TABLE_FIELD_BUDDY });
            OleDbCommand com = base.GetSelect(TableSchema_Buddies.TABLE_NAME, where, new string[] { TableSchema_Buddies.TABLE_FIELD_USERID });

            base.SetParameter(ref com, TableSchema_Buddies.TABLE_FIELD_TYPE_USERID, TableSchema_Buddies.TABLE_FIELD_SIZE, _userid);
            base.SetParameter(ref com, TableSchema_Buddies.TABLE_FIELD_TYPE_BUDDY, buddy);

            OleDbDataReader rd = com.ExecuteReader();

            while (rd.Read())
            {
                entry.Add(rd.GetString(0));
            }

            rd.Close();

            return entry.ToArray();
        }
    }
}
