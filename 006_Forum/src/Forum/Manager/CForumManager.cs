using System;
using Forum.DB;
using Forum.Data;

namespace Forum.Manager
{
    /// <summary>
    /// provides operations as managing forums in a category
    /// </summary>
    public class CForumManager
    {
        string domain = null;

        /// <summary>
        /// A manager created for one category and permission assigns both to every forum it
        /// creates.
        /// </summary>
        int catid = -1;

        int perid = -1;

        /// <summary>
        /// forum manager
        /// </summary>
        /// <param name="domain">domain</param>
        /// <param name="categoryID">category id</param>
        /// <param name="permissionID">permission id</param>
        public CForumManager(string domain, int categoryID, int permissionID)
        {
            this.domain = domain;
            catid = categoryID;
            perid = permissionID;

        }//eom

        /// <summary>
        /// create a forum in forums table
        /// </summary>
        /// <param name="name">forum name</param>
        /// <param name="description">forum description</param>
        /// <returns>true if success</returns>
        public bool Create(string name, string description)
        {
            bool res = false;

            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                if (!mngr.Open())
                    return false;
                CForumDB forumDB = new CForumDB(mngr);

                try
                {
                    //defensive programming
                    if (!forumDB.Exist(name))
                    {
                        res = forumDB.Create(new CForum(catid, perid, name, description));
                    }
                }
                finally
                {
                    if (forumDB != null)
                        forumDB.Dispose();
                }
            }//eo using 

            return res;
        }//eom

        /// <summary>
        /// deletes the given forum
        /// </summary>
        /// <param name="id">forum id</param>
        /// <returns>true if success</returns>
        public bool Delete(int id)
        {
            bool res = false;

            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                // Opened with true so that all the deletes below can be committed together through
                // Close(true).
                if (!mngr.Open(true))
                    return false;
                CForumDB forumDB = new CForumDB(mngr);
                CThreadDB threadDB = null;
                CMessageDB messageDB = null;

                try
                {
                    threadDB = new CThreadDB(mngr);
                    messageDB = new CMessageDB(mngr);
                    //1. get the forum's threads
                    int[] threadIDs = threadDB.GetThreadsID(id);

                    if (threadIDs != null && threadIDs.Length > 0)
                    {
                        //2. delete the threads and their posts
                        for (int i = 0; i < threadIDs.Length; i++)
                        {
                            //1. delete messages
                            res = messageDB.DeleteAll(threadIDs[i]);
                            //2. then delete thread
                            if (res)
                                res = threadDB.Delete(threadIDs[i]);
                            // This early return skips the commit. Any rows deleted earlier in the
                            // loop depend on what disposing the connection manager does with
                            // uncommitted work.
                            if (!res)
                                return false;
                        }//eo for
                        //again!
                        res = true;
                    }//eo if threads exist
                    else
                    {
                        // A forum with no threads (GetThreadsID returned null) goes straight to
                        // deleting the forum row.
                        res = true;
                    }
                    //3. delete forum
                    if (res)
                    {
                        //delete actual forum
                        res = forumDB.Delete(id);

                        // The connection is closed with true only after every step has succeeded.
                        if (res)
                            mngr.Close(res);

                    }//eo delete forum
                }
                finally
                {
                    if (messageDB != null)
                        messageDB.Dispose();
                    if (threadDB != null)
                        threadDB.Dispose();
                    if (forumDB != null)
                        forumDB.Dispose();
                }
            }//eo using mngr

            return res;
        }//eom

        /// <summary>
        /// update the forum spec
        /// </summary>
        /// <param name="forum">forum</param>
        /// <returns>true if success</returns>
        public bool Update(CForum forum)
        {
            bool res = false;

            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                if (!mngr.Open())
                    return false;
                CForumDB forumDB = new CForumDB(mngr);

                try
                {
                    //defensive programming
                    if (forumDB.Exist(forum.ForumID))
                    {
                        res = forumDB.Update(forum);
                    }
                }
                finally
                {
                    if (forumDB != null)
                        forumDB.Dispose();
                }
            }//eo using mngr

            return res;
        }//eom

        /// <summary>
        /// get forum id of given forum name
        /// </summary>
        /// <param name="forumName">forum name</param>
        /// <returns>forum id</returns>
        public int GetID(string forumName)
        {
            int ret = -1;

            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                if (!mngr.Open())
                    return -1;
                CForumDB forumDB = new CForumDB(mngr);
                try
                {
                    // The existence check makes a missing name return -1 without calling GetID.
                    if (forumDB.Exist(forumName))
                    {
                        ret = forumDB.GetID(forumName);
                    }
                }
                finally
                {
                    if (forumDB != null)
                        forumDB.Dispose();
                }
            }//eo using

            return ret;
        }//eom

        /// <summary>
        /// returns specify forum info
        /// </summary>
        /// <param name="forumID">forum id</param>
        /// <returns>forum info</returns>
        public CForum GetForum(int forumID)
        {
            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                if (!mngr.Open())
                    return null;
                CForumDB forumDB = new CForumDB(mngr);

                try
                {
                    return forumDB.GetForum(forumID);
                }
                finally
                {
                    if (forumDB != null)
                        forumDB.Dispose();
                }
            }//eo using mngr
        }//eom

        /// <summary>
        /// returns specified forum info
        /// </summary>
        /// <param name="forumName">string</param>
        /// <returns>forum info</returns>
        public CForum GetForum(string forumName)
        {
            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                if (!mngr.Open())
                    return null;
                CForumDB forumDB = new CForumDB(mngr);

                try
                {
                    return forumDB.GetForum(forumName);
                }
                finally
                {
                    if (forumDB != null)
                        forumDB.Dispose();
                }
            }//eo using mngr
        }//eom

        /// <summary>
        /// gets all forums, sorted by category id
        /// </summary>
        /// <returns>array of CForum</returns>
        public CForum[] GetForumsList()
        {
            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                if (!mngr.Open())
                    return null;
                CForumDB forumDB = new CForumDB(mngr);
                try
                {
                    CForum[] forums = forumDB.GetForumsList();
                    // The sort is skipped for null or single-element results, and null is passed
                    // on as it is.
                    if (forums != null && forums.Length > 1)
                        Array.Sort(forums, sortit);

                    return forums;
                }
                finally
                {
                    if (forumDB != null)
                        forumDB.Dispose();
                }
            }//eo using
        }//eom

        int sortit(CForum x, CForum y)
        {
            // Sorts by category id ascending. Plain subtraction is fine for ids that are not
            // negative but could overflow for extreme values of opposite sign. Array.Sort is not
            // stable, so forums in the same category can come out in any order.
            return x.CategoryID - y.CategoryID;
        }//eom
        /// <summary>
        /// deletes all messages in the given forum
        /// </summary>
        /// <param name="forumid">forumid</param>
        /// <returns>true if success</returns>
        public bool MakeEmpty(int forumid)
        {
            bool res = false;

            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                // Same transactional pattern as Delete, but the forum row is kept and its counters
                // are reset instead.
                if (!mngr.Open(true))
                    return false;
                CForumDB forumDB = new CForumDB(mngr);
                CThreadDB threadDB = null;
                CMessageDB messageDB = null;

                try
                {
                    threadDB = new CThreadDB(mngr);
                    messageDB = new CMessageDB(mngr);
                    //1. get the forum's threads
                    int[] threadIDs = threadDB.GetThreadsID(forumid);

                    if (threadIDs != null && threadIDs.Length > 0)
                    {
                        //2. delete the threads and their posts
                        for (int i = 0; i < threadIDs.Length; i++)
                        {
                            //1. delete messages
                            res = messageDB.DeleteAll(threadIDs[i]);
                            //2. then delete thread
                            if (res)
                                res = threadDB.Delete(threadIDs[i]);
                            if (!res)
                                return false;
                        }//eo for
                        //again!
                        res = true;
                    }//eo if threads exist
                    else
                    {
                        res = true;
                    }
                    //3. reset forum counters
                    if (res)
                    {
                        // If the forum does not exist and GetForum returns null, the next line
                        // throws.
                        CForum forum = forumDB.GetForum(forumid);
                        forum.ThreadCount = 0;
                        forum.PostCount = 0;
                        // -1 marks that the forum has no last active thread.
                        forum.LastActiveThread = -1;
                        res = forumDB.Update(forum);

                        // Commits only after all threads and messages are gone and the forum
                        // counters are saved.
                        if (res)
                            mngr.Close(res);

                    }//eo reset forum
                }
                finally
                {
                    if (messageDB != null)
                        messageDB.Dispose();
                    if (threadDB != null)
                        threadDB.Dispose();
                    if (forumDB != null)
                        forumDB.Dispose();
                }
            }//eo using mngr

            return res;
        }//eom
    }//eoc
}//eon
