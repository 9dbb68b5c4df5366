/*
 * Reads and writes forum threads in the Threads table through OleDb commands built by the
 * inherited OleDbDomainBase helpers, using the connection held by the CConnectionManager passed to
 * the constructor. Most statements use "?" placeholders, and OleDb binds those by position, so
 * each method adds its SetParameter values in the same order as the fields and where clause it
 * named. The listing and single-thread reads join Messages to the row whose inreplyto is -1, which
 * is how a thread gets the author and flags of its opening post. CForumManager calls GetThreadsID,
 * then deletes each thread's messages before calling Delete(int) on the thread, inside a
 * connection opened with Open(true).
 */
using System;
using System.Collections.Generic;
using WB.Library.Data;
using System.Data.OleDb;
using Forum.Data;
using System.Data;

namespace Forum.DB
{
    /// <summary>
    /// Provides database operations of threads
    /// 
    /// Threads [forumid,createddate,lastactivity,totalpost,subject,view]
    /// </summary>
    class CThreadDB : OleDbDomainBase
    {
        //Table Field
        public const string TABLE_NAME = "[Threads]";

        /// <summary>
        /// Identity column: it is used in where clauses and reads but is never among the fields
        /// Create inserts.
        /// </summary>
        public const string TABLE_FIELD_THREADID = "[threadid]";

        public const string TABLE_FIELD_FORUMID = "[forumid]";

        public const string TABLE_FIELD_CREATEDDATE = "[createddate]";

        public const string TABLE_FIELD_LASTACTIVITY = "[lastactivity]";

        public const string TABLE_FIELD_TOTALPOST = "[totalpost]";

        public const string TABLE_FIELD_SUBJECT = "[subject]";

        public const string TABLE_FIELD_VIEW = "[view]";

        /// <summary>
        /// Size given to the subject text parameter in Create, Exist(string), GetID, Delete(string)
        /// and Update.
        /// </summary>
        public const int TABLE_FIELD_SIZE_SUBJECT = 100;

        //for ID and ForumID and TotalPost
        public const OleDbType TABLE_FIELD_TYPE_NUMBER = OleDbType.BigInt;

        /// <summary>
        /// Char is the OleDb type for the subject text; Date below carries createddate and
        /// lastactivity.
        /// </summary>
        public const OleDbType TABLE_FIELD_TYPE_TEXT = OleDbType.Char;
        public const OleDbType TABLE_FIELD_TYPE_DATE = OleDbType.Date;

        /// <summary>
        /// Hands mngr.Manager to the base class, so every command here runs on that manager's
        /// connection and is governed by whatever Open mode the caller chose.
        /// </summary>
        public CThreadDB(CConnectionManager mngr)
            : base(mngr.Manager)
        {
        }//eo constructor

        /// <summary>
        /// create a new thread
        /// </summary>
        /// <param name="thread">new thread spec</param>
        /// <returns>true if success</returns>
        public bool Create(CThread thread)
        {
            // Five placeholders are built in this field order, and the five SetParameter calls
            // that follow must add their values in the same order.
            OleDbCommand comm = base.GetInsert(TABLE_NAME,
                TABLE_FIELD_FORUMID, TABLE_FIELD_CREATEDDATE, TABLE_FIELD_LASTACTIVITY, TABLE_FIELD_TOTALPOST,
                TABLE_FIELD_SUBJECT);
            base.SetParameter(ref comm, TABLE_FIELD_TYPE_NUMBER, thread.ForumID);
            base.SetParameter(ref comm, TABLE_FIELD_TYPE_DATE, thread.CreatedDate);
            base.SetParameter(ref comm, TABLE_FIELD_TYPE_DATE, thread.LastActivity);
            base.SetParameter(ref comm, TABLE_FIELD_TYPE_NUMBER, thread.TotalPost);
            base.SetParameter(ref comm, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_SUBJECT, thread.Subject);

            return base.ExeCommand(comm);
        }//eom

        /// <summary>
        /// whether given thread exists or not
        /// </summary>
        /// <param name="threadID">thread id</param>
        /// <returns>true if exists</returns>
        public bool Exist(int threadID)
        {
            // The id is written into the condition text rather than bound as a parameter; this is
            // safe only because an int formats to digits only.
            return base.Exist(TABLE_NAME, TABLE_FIELD_THREADID + "=" + threadID.ToString());
        }//eom

        /// <summary>
        /// whether given thread exists or not
        /// </summary>
        /// <param name="subject">thread subject</param>
        /// <returns>true if exists</returns>
        public bool Exist(string subject)
        {
            // The condition is built with a subject placeholder, and the one parameter added below
            // fills it.
            string where = base.GetWhere(null, TABLE_FIELD_SUBJECT);
            OleDbCommand comm = base.GetSelect(TABLE_NAME, where,
                TABLE_FIELD_SUBJECT);
            base.SetParameter(ref comm, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_SUBJECT, subject);

            return base.Exist(comm);
        }//eom

        /// <summary>
        /// Deletes the thread
        /// </summary>
        /// <param name="threadid">threadid</param>
        /// <returns>true if success</returns>
        public bool Delete(int threadid)
        {
            string where = base.GetWhere(null, TABLE_FIELD_THREADID);
            //do delete
            OleDbCommand comm = base.GetDelete(TABLE_NAME, where);
            base.SetParameter(ref comm, TABLE_FIELD_TYPE_NUMBER, threadid);

            return base.ExeCommand(comm);
        }//eom

        /// <summary>
        /// Gets thread ID 
        /// </summary>
        /// <param name="subject">thread subject</param>
        /// <returns>ID</returns>
        public int GetID(string subject)
        {
            // -1 is returned when no thread has this subject; if several share it, only the first
            // row read is used.
            int ret = -1;
            // Writes the condition by hand rather than through GetWhere, so the subject is the
            // single positional parameter.
            OleDbCommand comm = base.GetSelect(TABLE_NAME, "[subject]=?",
                TABLE_FIELD_THREADID);
            base.SetParameter(ref comm, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_SUBJECT, subject);

            OleDbDataReader reader = comm.ExecuteReader();
            if (reader.Read())
            {
                ret = reader.GetInt32(0);
            }
            reader.Close();
            return ret;
        }//eom

        /// <summary>
        /// Deletes the thread
        /// </summary>
        /// <param name="subject">thread subject</param>
        /// <returns>true if success</returns>
        public bool Delete(string subject)
        {
            // Every row with this exact subject is matched, so duplicate subjects are all deleted
            // by one call.
            string where = base.GetWhere(null, TABLE_FIELD_SUBJECT);
            //do delete
            OleDbCommand comm = base.GetDelete(TABLE_NAME, where);
            base.SetParameter(ref comm, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_SUBJECT, subject);
            

            return base.ExeCommand(comm);
        }//eom

        /// <summary>
        /// get threads defined in given forum
        /// </summary>
        /// <param name="forumid">forum id</param>
        /// <returns>array of threads</returns>
        public CThread[] GetThreads(int forumid)
        {
            List<CThread> list = new List<CThread>();
            CThread thread = null;

            //JOIN Threads and Messages Tables
            //Threads.threadid=Messages.threadid
            //AND Threads.forumid=123
            //AND Messages.inreplyto=-1
            string sqlAddon = base.GetField("[Messages]", TABLE_FIELD_THREADID) + "=" +
                base.GetField(TABLE_NAME, TABLE_FIELD_THREADID) + " AND " +
                base.GetField(TABLE_NAME, TABLE_FIELD_FORUMID) + "=" + forumid.ToString() + " AND " +
                base.GetField("[Messages]", "[inreplyto]") + "=-1";//not reply!
            //select
            OleDbCommand comm = base.GetSelect(
                new string[] { TABLE_NAME, "[Messages]" }, sqlAddon,
                base.GetField(TABLE_NAME, TABLE_FIELD_THREADID),
                base.GetField(TABLE_NAME, TABLE_FIELD_FORUMID),
                base.GetField(TABLE_NAME, TABLE_FIELD_CREATEDDATE),
                base.GetField(TABLE_NAME, TABLE_FIELD_LASTACTIVITY),
                base.GetField(TABLE_NAME, TABLE_FIELD_TOTALPOST),
                base.GetField(TABLE_NAME, TABLE_FIELD_SUBJECT),
                base.GetField("[Messages]", "[from]"),
                base.GetField(TABLE_NAME, TABLE_FIELD_VIEW),
                base.GetField("[Messages]", "[flags]")
                );

            // Column indexes below follow the select list above: threadid 0 through flags 8, with
            // from at 6 and flags at 8 coming from Messages.
            OleDbDataReader reader = comm.ExecuteReader();
            while (reader.Read())
            {
                thread = new CThread();
                thread.ThreadID = reader.GetInt32(0);
                thread.ForumID = reader.GetInt32(1);
                thread.CreatedDate = reader.GetDateTime(2);
                thread.LastActivity = reader.GetDateTime(3);
                thread.TotalPost = reader.GetInt32(4);
                thread.Subject = reader.GetString(5);
                thread.From = reader.GetString(6);
                thread.Views = reader.GetInt32(7);
                thread.Flags = reader.GetInt32(8);

                list.Add(thread);
            }
            reader.Close();

            // Returns an empty array, never null, when the forum has no matching threads.
            return list.ToArray();
        }//eom

        /// <summary>
        /// get threads' ids defined in given forum
        /// </summary>
        /// <param name="forumid">forum id</param>
        /// <returns>array of threads' ids</returns>
        public int[] GetThreadsID(int forumid)
        {
            // Uses the same join and filter as GetThreads, so it lists the ids of the same
            // threads.
            List<int> list = new List<int>();
            int threadid = -1;

            //JOIN Threads and Messages Tables
            //Threads.threadid=Messages.threadid
            //AND Threads.forumid=123
            //AND Messages.inreplyto=-1
            string sqlAddon = base.GetField("[Messages]", TABLE_FIELD_THREADID) + "=" +
                base.GetField(TABLE_NAME, TABLE_FIELD_THREADID) + " AND " +
                base.GetField(TABLE_NAME, TABLE_FIELD_FORUMID) + "=" + forumid.ToString() + " AND " +
                base.GetField("[Messages]", "[inreplyto]") + "=-1";//not reply!
            //select
            OleDbCommand comm = base.GetSelect(
                new string[] { TABLE_NAME, "[Messages]" }, sqlAddon,
                base.GetField(TABLE_NAME, TABLE_FIELD_THREADID));

            OleDbDataReader reader = comm.ExecuteReader();
            while (reader.Read())
            {
                threadid = reader.GetInt32(0);
                list.Add(threadid);
            }
            reader.Close();
            // Null rather than an empty array stands for no threads; CForumManager checks for null
            // and treats it as nothing to delete.
            if (list.Count == 0)
                return null;

            return list.ToArray();
        }//eom

        /// <summary>
        /// get the given thread
        /// </summary>
        /// <param name="threadID">thread id</param>
        /// <returns>thread</returns>
        public CThread GetThread(int threadID)
        {
            CThread thread = null;

            //JOIN Threads and Messages Tables
            //Threads.threadid=123
            //AND Messages.threadid=123
            //AND Messages.inreplyto=-1
            string sqlAddon = base.GetField(TABLE_NAME, TABLE_FIELD_THREADID) + "=" + threadID.ToString() + " AND " +
                base.GetField("[Messages]", TABLE_FIELD_THREADID) + "=" + threadID.ToString() + " AND " +
                base.GetField("[Messages]", "[inreplyto]") + "=-1"; //not reply!
            //select
            OleDbCommand comm = base.GetSelect(
                new string[] { TABLE_NAME, "[Messages]" }, sqlAddon,
                base.GetField(TABLE_NAME, TABLE_FIELD_FORUMID),
                base.GetField(TABLE_NAME, TABLE_FIELD_CREATEDDATE),
                base.GetField(TABLE_NAME, TABLE_FIELD_LASTACTIVITY),
                base.GetField(TABLE_NAME, TABLE_FIELD_TOTALPOST),
                base.GetField(TABLE_NAME, TABLE_FIELD_SUBJECT),
                base.GetField(TABLE_NAME, TABLE_FIELD_THREADID),
                base.GetField(TABLE_NAME, TABLE_FIELD_VIEW),
                base.GetField("[Messages]", "[flags]")
                );

            // The column order differs from GetThreads: forumid is at 0 and threadid at 5, so the
            // indexes here must track this select list, not the other one.
            OleDbDataReader reader = comm.ExecuteReader();
            if (reader.Read())
            {
                thread = new CThread();
                thread.ForumID = reader.GetInt32(0);
                thread.CreatedDate = reader.GetDateTime(1);
                thread.LastActivity = reader.GetDateTime(2);
                thread.TotalPost = reader.GetInt32(3);
                thread.Subject = reader.GetString(4);
                thread.ThreadID = reader.GetInt32(5);
                thread.Views = reader.GetInt32(6);
                thread.Flags = reader.GetInt32(7);
            }
            reader.Close();
            // Null is returned when the thread does not exist or has no message with inreplyto -1.
            if (thread == null)
                return null;

            return thread;
        }//eom

        /// <summary>
        /// update thread spec
        /// </summary>
        /// <param name="thread">thread</param>
        /// <returns>true if success</returns>
        public bool Update(CThread thread)
        {
            // The where clause on threadid comes after the SET fields in the statement, so its
            // parameter is added last.
            string where = base.GetWhere(null, TABLE_FIELD_THREADID);
            OleDbCommand comm = base.GetUpdate(TABLE_NAME, where,
                TABLE_FIELD_FORUMID, TABLE_FIELD_CREATEDDATE, TABLE_FIELD_LASTACTIVITY, TABLE_FIELD_TOTALPOST,
                TABLE_FIELD_SUBJECT);

            // SET values in field order: forumid, createddate, lastactivity, totalpost, subject;
            // views are changed only through UpdateViews.
            base.SetParameter(ref comm, TABLE_FIELD_TYPE_NUMBER, thread.ForumID);
            base.SetParameter(ref comm, TABLE_FIELD_TYPE_DATE, thread.CreatedDate);
            base.SetParameter(ref comm, TABLE_FIELD_TYPE_DATE, thread.LastActivity);
            base.SetParameter(ref comm, TABLE_FIELD_TYPE_NUMBER, thread.TotalPost);
            base.SetParameter(ref comm, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_SUBJECT, thread.Subject);

            // Binds the where-clause threadid; if it were added first, every value would shift
            // into the wrong placeholder.
            base.SetParameter(ref comm, TABLE_FIELD_TYPE_NUMBER, thread.ThreadID);

            return base.ExeCommand(comm);
        }//eom

        /// <summary>
        /// gets # of view for given thread
        /// </summary>
        /// <param name="threadid">threadid</param>
        /// <returns># of views</returns>
        public int GetViews(int threadid)
        {
            // Stays -1 when no thread has this id, which lets a caller tell a missing thread from
            // one with zero views.
            int ret = -1;
            string where = base.GetWhere(null, TABLE_FIELD_THREADID);

            OleDbCommand comm = base.GetSelect(TABLE_NAME, where,
                TABLE_FIELD_VIEW);
            base.SetParameter(ref comm, TABLE_FIELD_TYPE_NUMBER, threadid);

            OleDbDataReader reader = comm.ExecuteReader();
            if (reader.Read())
            {
                ret = reader.GetInt32(0);
            }
            reader.Close();

            return ret;
        }//eom

        /// <summary>
        /// sets the # of views for given thread
        /// </summary>
        /// <param name="threadid">thread id to update</param>
        /// <param name="view">new vaue</param>
        /// <returns>true if success</returns>
        public bool UpdateViews(int threadid, int view)
        {
            // UpdateViews writes the given total as is; the increment, if any, is left to callers,
            // for example a GetViews result plus one.
            string where = base.GetWhere(null, TABLE_FIELD_THREADID);

            OleDbCommand comm = base.GetUpdate(TABLE_NAME, where,
                TABLE_FIELD_VIEW);
            // The new view count fills the SET placeholder first, then the thread id fills the
            // where placeholder, matching the order in the statement.
            base.SetParameter(ref comm, TABLE_FIELD_TYPE_NUMBER, view);
            base.SetParameter(ref comm, TABLE_FIELD_TYPE_NUMBER, threadid);

            return base.ExeCommand(comm);
        }//eom
    }//eoc
}//eon
