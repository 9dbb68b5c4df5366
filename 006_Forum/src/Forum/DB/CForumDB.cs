/*
 * Opens the forum database, exposes the connection manager that the table classes share, and reads
 * and writes rows of the Forums table. CConnectionManager builds one OleDbConnectionManager for a
 * domain and the database file. CForumDB, like the category and attachment classes, takes that
 * manager in its constructor, so their commands go through the same manager. Each command uses '?'
 * placeholders filled by SetParameter in placeholder order: SET or insert columns in list order,
 * then WHERE values. MakeThread and MakePost read a forum's counters and write them back raised,
 * with the new message as last active thread and the current time as last activity.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;

using WB.Library.Data;
using Forum.Data;

namespace Forum.DB
{
    class CConnectionManager : OleDbDomainBase
    {
        string _domain;
        /// <summary>
        /// The single manager handed out through Manager; every table object built from this
        /// instance shares it.
        /// </summary>
        OleDbConnectionManager ccnn;
        public OleDbConnectionManager Manager
        {
            get { return ccnn; }
        }

        /// <summary>
        /// The base is set up on the database file for the domain. A second manager on the same
        /// domain and file is built and registered through SetConnectionManager.
        /// </summary>
        public CConnectionManager(string domain)
            : base(CForumCommon.DBName, domain)
        {
            _domain = domain;
            this.ccnn = new OleDbConnectionManager(_domain, null, CForumCommon.DBName);
            SetConnectionManager(ccnn);
        }

        /// <summary>
        /// Declared with new, so it hides the base method: a call through an OleDbDomainBase
        /// reference skips it. After the base opens, the transaction it holds is copied into the
        /// shared manager that table objects were built on.
        /// </summary>
        public new bool Open(bool multiTable)
        {
            bool ret = base.Open(multiTable);
            ccnn.Transaction = this.Transaction;
            return ret;
        }

        public new void Close(bool submitChages)
        {
            base.Close(submitChages);
        }

        /// <summary>
        /// Unlike Open(bool), this does not copy any transaction into the shared manager.
        /// </summary>
        public new bool Open()
        {
            return base.Open();
        }

        public new void Close()
        {
            base.Close();
        }
    }

    class CForumDB : WB.Library.Data.OleDbDomainBase
    {
        public CForumDB(CConnectionManager mngr) 
            : base(mngr.Manager) { }

        #region table
        public const string TABLE_NAME = "[Forums]";
        public const string TABLE_FIELD_FORUMID = "[forumid]";
        public const string TABLE_FIELD_CATEGORYID = "[categoryid]";
        public const string TABLE_FIELD_PERMISSIONID = "[permissionid]";
        public const string TABLE_FIELD_NAME = "[name]";
        public const string TABLE_FIELD_DESCRIPTION = "[description]";
        public const string TABLE_FIELD_CREATEDDATE = "[createddate]";
        public const string TABLE_FIELD_LASTACTIVITY = "[lastactivity]";
        public const string TABLE_FIELD_THREADCOUNT = "[threadcount]";
        public const string TABLE_FIELD_POSTCOUNT = "[postcount]";
        public const string TABLE_FIELD_LASTACTIVETHREAD = "[lastactivethread]";
        public const string TABLE_FIELD_FLAGS = "[flags]";

        public const int TABLE_FIELD_SIZE_NAME = 100;
        public const int TABLE_FIELD_SIZE_DESCRIPTION = 254;

        public const OleDbType TABLE_FIELD_TYPE_NUMBER = OleDbType.BigInt;
        public const OleDbType TABLE_FIELD_TYPE_TEXT = OleDbType.Char;
        public const OleDbType TABLE_FIELD_TYPE_DATE = OleDbType.Date;
        #endregion

        // insert
        public bool Create(CForum forum)
        {
            // The forum id column is left out, so ForumID on the object is not written.
            OleDbCommand comd = GetInsert(TABLE_NAME, new string[] {TABLE_FIELD_CATEGORYID, TABLE_FIELD_PERMISSIONID, 
            TABLE_FIELD_NAME, TABLE_FIELD_DESCRIPTION, TABLE_FIELD_CREATEDDATE, TABLE_FIELD_LASTACTIVITY, 
            TABLE_FIELD_THREADCOUNT, TABLE_FIELD_POSTCOUNT, TABLE_FIELD_LASTACTIVETHREAD, TABLE_FIELD_FLAGS});
            // Binding order matches the ten columns listed above, one SetParameter each.
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, forum.CategoryID);
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, forum.PermissionID);
            SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_NAME, forum.Name);
            SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_DESCRIPTION, forum.Description);
            SetParameter(ref comd, TABLE_FIELD_TYPE_DATE, forum.CreatedDate);
            SetParameter(ref comd, TABLE_FIELD_TYPE_DATE, forum.LastActivity);
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, forum.ThreadCount);
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, forum.PostCount);
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, forum.LastActiveThread);
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, forum.Flags);
            return ExeCommand(comd);
        }

        public bool Delete(int id)
        {
            OleDbCommand comd = GetDelete(TABLE_NAME, GetWhere(null, new string[] { TABLE_FIELD_FORUMID }));
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, id);
            return ExeCommand(comd);
        }

        /// <summary>
        /// Counts a new thread. For a forum with 3 threads and 10 posts this writes 4 and 11, sets
        /// last active thread to messageID, and sets last activity to now.
        /// </summary>
        public bool MakeThread(int forumID, int messageID)
        {
            DateTime lastActiv = DateTime.MinValue;
            // These starting values are always overwritten, because getStatistic resets its
            // outputs before reading.
            int threadCount = -1, postCount = -1, lastActiveThread = -1;
            getStatistic(forumID, ref lastActiv, ref threadCount, ref postCount, ref lastActiveThread);
            // If the forum row is missing, getStatistic leaves both counts at 0, so this writes 1
            // and 1 through an update whose WHERE matches no row.
            return Update(forumID, DateTime.Now, threadCount + 1, postCount + 1, messageID);
        }

        /// <summary>
        /// Counts a reply. It works like MakeThread but keeps the thread count, so 3 threads and 10
        /// posts become 3 and 11.
        /// </summary>
        public bool MakePost(int forumID, int messageID)
        {
            DateTime lastActiv = DateTime.MinValue;
            int threadCount = -1, postCount = -1, lastActiveThread = -1;
            getStatistic(forumID, ref lastActiv, ref threadCount, ref postCount, ref lastActiveThread);
            return Update(forumID, DateTime.Now, threadCount, postCount + 1, messageID);
        }

        // exist
        public bool Exist(int id)
        {
            // The id is formatted straight into the condition text, so id 7 gives [forumid]=7,
            // which is passed to the base Exist overload taking a table and a condition.
            return Exist(TABLE_NAME, TABLE_FIELD_FORUMID + string.Format("={0}", id));
        }

        public bool Exist(string name)
        {
            OleDbCommand comd = GetSelect(TABLE_NAME, GetWhere(null, new string[] { TABLE_FIELD_NAME }), new string[] { TABLE_FIELD_NAME });
            SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_NAME, name);
            return Exist(comd);
        }

        // operation methods
        #region 
        void getStatistic(int forumID, ref DateTime lastActivity, ref int threadCount, ref int postCount, ref int lastActiveThread)
        {
            // These are the values returned when no row matches: MinValue, zero counts and -1 for
            // the last active thread.
            lastActivity = DateTime.MinValue;
            threadCount = postCount = 0;
            lastActiveThread = -1;

            OleDbCommand comd = base.GetSelect(TABLE_NAME, TABLE_FIELD_FORUMID + "=?", new string[] {
                TABLE_FIELD_LASTACTIVITY, TABLE_FIELD_THREADCOUNT, TABLE_FIELD_POSTCOUNT, TABLE_FIELD_LASTACTIVETHREAD });
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, forumID);
            OleDbDataReader rdr = comd.ExecuteReader();
            if (rdr.Read())
            {
                // Indexes follow the selected columns: last activity, thread count, post count,
                // last active thread.
                lastActivity = rdr.GetDateTime(0);
                threadCount = rdr.GetInt32(1);
                postCount = rdr.GetInt32(2);
                lastActiveThread = rdr.GetInt32(3);
            }
            rdr.Close();
        }

        /// <summary>
        /// Writes only the four activity columns. The four SET values bind first and forumID binds
        /// last for the WHERE placeholder.
        /// </summary>
        bool Update(int forumID, DateTime lastActivity, int threadCount, int postCount, int lastActiveThread)
        {
            OleDbCommand comd = base.GetUpdate(TABLE_NAME, TABLE_FIELD_FORUMID + "=?", new string[] {
                TABLE_FIELD_LASTACTIVITY, TABLE_FIELD_THREADCOUNT, TABLE_FIELD_POSTCOUNT, TABLE_FIELD_LASTACTIVETHREAD});
            SetParameter(ref comd, TABLE_FIELD_TYPE_DATE, lastActivity);
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, threadCount);
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, postCount);
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, lastActiveThread);
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, forumID);
            return ExeCommand(comd);
        }
        #endregion

        // update
        public bool Update(CForum forum)
        {
            // Rewrites all ten data columns from the object. ForumID binds last for the WHERE
            // placeholder, so it must hold the stored row's id or nothing is updated.
            OleDbCommand comd = base.GetUpdate(TABLE_NAME, TABLE_FIELD_FORUMID + "=?", new string[] {
                TABLE_FIELD_CATEGORYID, TABLE_FIELD_PERMISSIONID, TABLE_FIELD_NAME, TABLE_FIELD_DESCRIPTION,
                TABLE_FIELD_CREATEDDATE, TABLE_FIELD_LASTACTIVITY, TABLE_FIELD_THREADCOUNT, TABLE_FIELD_POSTCOUNT,
                TABLE_FIELD_LASTACTIVETHREAD, TABLE_FIELD_FLAGS});
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, forum.CategoryID);
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, forum.PermissionID);
            SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_NAME, forum.Name);
            SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_DESCRIPTION, forum.Description);
            SetParameter(ref comd, TABLE_FIELD_TYPE_DATE, forum.CreatedDate);
            SetParameter(ref comd, TABLE_FIELD_TYPE_DATE, forum.LastActivity);
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, forum.ThreadCount);
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, forum.PostCount);
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, forum.LastActiveThread);
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, forum.Flags);
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, forum.ForumID);
            return ExeCommand(comd);
        }

        // select
        public int GetID(string forumName)
        {
            // Stays -1 when no forum has this name; if several share it, the first row's id is
            // returned.
            int forumID = -1;
            OleDbCommand comd = GetSelect(TABLE_NAME, TABLE_FIELD_NAME + "=?", new string[] { TABLE_FIELD_FORUMID });
            SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_NAME, forumName);
            OleDbDataReader rdr = comd.ExecuteReader();
            if (rdr.Read())
            {
                forumID = rdr.GetInt32(0);
            }
            rdr.Close();
            return forumID;
        }

        public CForum GetForum(string forumName)
        {
            CForum forum = null;
            OleDbCommand comd = GetSelect(TABLE_NAME, TABLE_FIELD_NAME + "=?", 
                new string[] { TABLE_FIELD_FORUMID, TABLE_FIELD_CATEGORYID, TABLE_FIELD_PERMISSIONID, TABLE_FIELD_NAME, 
                    TABLE_FIELD_DESCRIPTION, TABLE_FIELD_CREATEDDATE, TABLE_FIELD_LASTACTIVITY, TABLE_FIELD_THREADCOUNT,
                    TABLE_FIELD_POSTCOUNT, TABLE_FIELD_LASTACTIVETHREAD, TABLE_FIELD_FLAGS });
            SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_NAME, forumName);
            OleDbDataReader rdr = comd.ExecuteReader();
            if (rdr.Read())
            {
                // The constructor takes category, permission, name and description from columns 1
                // to 4. The remaining fields are then set from their own indexes.
                forum = new CForum(rdr.GetInt32(1), rdr.GetInt32(2), rdr.GetString(3), rdr.GetString(4));
                forum.ForumID = rdr.GetInt32(0);
                forum.CreatedDate = rdr.GetDateTime(5);
                forum.LastActivity = rdr.GetDateTime(6);
                forum.ThreadCount = rdr.GetInt32(7);
                forum.PostCount = rdr.GetInt32(8);
                forum.LastActiveThread = rdr.GetInt32(9);
                forum.Flags = rdr.GetInt32(10);
            }
            rdr.Close();
            return forum;
        }

        public CForum[] GetForumsList()
        {
            // Only eight columns are read, so CreatedDate, LastActivity and LastActiveThread are
            // not loaded into the listed forums. An empty table gives an empty array.
            OleDbCommand comd = GetSelect(TABLE_NAME, null,
                new string[] { TABLE_FIELD_FORUMID, TABLE_FIELD_NAME, TABLE_FIELD_DESCRIPTION, TABLE_FIELD_PERMISSIONID,
                TABLE_FIELD_CATEGORYID, TABLE_FIELD_THREADCOUNT, TABLE_FIELD_POSTCOUNT, TABLE_FIELD_FLAGS });
            OleDbDataReader rdr = comd.ExecuteReader();
            List<CForum> result = new List<CForum>();
            while (rdr.Read())
            {
                CForum forum = new CForum();
                forum.ForumID = rdr.GetInt32(0);
                forum.Name = rdr.GetString(1);
                forum.Description = rdr.GetString(2);
                forum.PermissionID = rdr.GetInt32(3);
                forum.CategoryID = rdr.GetInt32(4);
                forum.ThreadCount = rdr.GetInt32(5);
                forum.PostCount = rdr.GetInt32(6);
                forum.Flags = rdr.GetInt32(7);
                result.Add(forum);
            }
            rdr.Close();
            return result.ToArray();
        }

        public CForum GetForum(int forumID)
        {
            CForum forum = null;
            // Same column list and mapping as the lookup by name, but filtered on the forum id.
            OleDbCommand comd = GetSelect(TABLE_NAME, TABLE_FIELD_FORUMID + "=?",
                new string[] { TABLE_FIELD_FORUMID, TABLE_FIELD_CATEGORYID, TABLE_FIELD_PERMISSIONID, TABLE_FIELD_NAME, 
                    TABLE_FIELD_DESCRIPTION, TABLE_FIELD_CREATEDDATE, TABLE_FIELD_LASTACTIVITY, TABLE_FIELD_THREADCOUNT,
                    TABLE_FIELD_POSTCOUNT, TABLE_FIELD_LASTACTIVETHREAD, TABLE_FIELD_FLAGS });
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, forumID);
            OleDbDataReader rdr = comd.ExecuteReader();
            if (rdr.Read())
            {
                forum = new CForum(rdr.GetInt32(1), rdr.GetInt32(2), rdr.GetString(3), rdr.GetString(4));
                forum.ForumID = rdr.GetInt32(0);
                forum.CreatedDate = rdr.GetDateTime(5);
                forum.LastActivity = rdr.GetDateTime(6);
                forum.ThreadCount = rdr.GetInt32(7);
                forum.PostCount = rdr.GetInt32(8);
                forum.LastActiveThread = rdr.GetInt32(9);
                forum.Flags = rdr.GetInt32(10);
            }
            rdr.Close();
            return forum;

        }

        // flags manipulation
        public bool ToggleForumStatus(int forumid, bool sticky, bool freeze)
        {
            // suppose the huge 8 bytes space cannot be enough, free this column for future use
            // now we use: 2 bits for sticky and thread freezen toggle
            int status = CForum.GetForumStatus(sticky, freeze);
            // Replaces the whole flags value with the status code rather than merging it, so any
            // other bits already stored in the column are overwritten.
            OleDbCommand comd = GetUpdate(TABLE_NAME, TABLE_FIELD_FORUMID + "=?", new string[] { TABLE_FIELD_FLAGS});
            // The status fills the SET placeholder and the forum id fills the WHERE placeholder,
            // in that order.
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, status);
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, forumid);
            return ExeCommand(comd);
        }
    }
}
