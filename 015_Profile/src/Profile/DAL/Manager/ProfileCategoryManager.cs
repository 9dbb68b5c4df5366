/*
 * Wraps category storage for one domain. Each public method opens its own
 * ProfileConnectionManager, builds a ProfileCategoryDB on it and forwards a single call, returning
 * null or false when the connection fails to open. The user-specific List narrows the stored
 * categories by the caller's account keys and orders them by descending priority. The
 * parameterless List returns every category in the order the database layer gives. Nothing is kept
 * between calls except the domain string, so the methods can be called in any order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Profile.DAL.Data;

namespace Profile.DAL.Manager
{
    public class ProfileCategoryManager
    {
        /// <summary>
        /// Domain passed to every connection and to the Accounting lookup; set once in the
        /// constructor and never changed.
        /// </summary>
        private string _domain;
        public ProfileCategoryManager(string domain)
        {
            _domain = domain;
        }

        public string Domain
        {
            get { return _domain; }
        }

        public Category Read(int index)
        {
            // The DB object is built before Open is checked, and both are disposed by the using
            // blocks, inner first, on every exit path including the early null return.
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileCategoryDB db = new ProfileCategoryDB(mgr))
                {
                    if(!mgr.Open())
                        return null;
                    return db.Read(index);
                }
            }
        }

        /// <summary>
        /// Returns the categories userid may see, highest priority first, or null when the
        /// connection cannot be opened. A master-key holder gets every category; anyone else is
        /// filtered by their keys.
        /// </summary>
        public Category[] List(string userid)
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileCategoryDB db = new ProfileCategoryDB(mgr))
                {
                    if (!mgr.Open())
                        return null;
                    List<Category> cats = db.List();
                    Category[] res = null;
                    WB.Library.Accounting act = new WB.Library.Accounting(_domain);
                    if (act.HasMasterKey(userid))
                    {
                        res = cats.ToArray();
                        Array.Sort(res, new ProfileCategorySort());
                    }
                    else
                    {
                        // Filter rule: a DeniedKey found in the user's keys excludes the category
                        // even when its AccessKey also matches. Otherwise an empty AccessKey or a
                        // matched one admits it. Example: with keys {"A","B"}, a category with
                        // AccessKey "b" and DeniedKey "c" is kept, and the same category with
                        // DeniedKey "a" is dropped. Category keys are upper-cased before the
                        // lookup, but the user's keys are compared as returned.
                        string[] keys = act.GetUserAllKeys(userid);
                        List<Category> res2 = new List<Category>();
                        for (int i = 0; i < cats.Count; i++)
                        {
                            Category cat = cats[i];
                            if (Array.IndexOf(keys, cat.DeniedKey.ToUpper()) != -1)                            
                                continue;
                            if (cat.AccessKey == "" || Array.IndexOf(keys, cat.AccessKey.ToUpper()) != -1)
                                res2.Add(cat);
                        }
                        res = res2.ToArray();
                        Array.Sort(res, new ProfileCategorySort());
                    }
                    return res;
                }
            }
        }
       

        /// <summary>
        /// Unfiltered and unsorted: returns every category in database order without any key check.
        /// </summary>
        public Category[] List()
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileCategoryDB db = new ProfileCategoryDB(mgr))
                {
                    if (!mgr.Open())
                        return null;
                    return db.List().ToArray();
                }
            }
        }

        public bool Create(Category cat)
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileCategoryDB db = new ProfileCategoryDB(mgr))
                {
                    if (!mgr.Open())
                        return false;
                    return db.Create(cat);
                }
            }
        }

        public bool Exist(int index)
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileCategoryDB db = new ProfileCategoryDB(mgr))
                {
                    if (!mgr.Open())
                        return false;
                    return db.Exist(index);
                }
            }
        }

        public bool Remove(int index)
        {
            using(ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileCategoryDB db = new ProfileCategoryDB(mgr))
                {
                    if (!mgr.Open())
                        return false;
                    return db.Remove(index);
                }
            }
        }

        public bool SetPriority(int catid, int priority)
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileCategoryDB db = new ProfileCategoryDB(mgr))
                {
                    if (!mgr.Open())
                        return false;
                    return db.SetPriority(catid, priority);
                }
            }
        }

        public bool Update(Category cat)
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileCategoryDB db = new ProfileCategoryDB(mgr))
                {
                    if (!mgr.Open())
                        return false;
                    return db.Update(cat);
                }
            }
        }

        /// <summary>
        /// Orders categories by descending Priority. Example: priorities 1 and 5 give Compare(p1,
        /// p5) = 4, so the priority-5 category sorts first. Array.Sort is not stable, so categories
        /// with equal priority have no guaranteed relative order.
        /// </summary>
        private class ProfileCategorySort : IComparer
        {
            public ProfileCategorySort()
            {
            }

            #region IComparer Members

            public int Compare(object x, object y)
            {
                Category resX = x as Category;
                Category resY = y as Category;
                return resY.Priority - resX.Priority;
            }

            #endregion
        }
    }
}
