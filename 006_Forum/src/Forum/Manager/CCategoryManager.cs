using System;
using Forum.Data;
using Forum.DB;

namespace Forum.Manager
{
    /// <summary>
    /// Provides operations as managing Category table
    /// </summary>
    public class CCategoryManager
    {
        string domain = null;
        public string Domain
        {
            get { return domain; }
        }

        /// <summary>
        /// Only the domain is kept. Each method builds its own connection and DB object and
        /// disposes them before returning.
        /// </summary>
        public CCategoryManager(string domain)
        {
            //always create a new manager! (coz of sharing DB object!)
            this.domain = domain;
        }//eom

        /// <summary>
        /// create a new category in category table
        /// </summary>
        /// <returns>true if success</returns>
        public bool Create(string name, string description)
        {
            bool res = false;
            // A name of only whitespace is rejected, but an empty description is accepted.
            if (name == null || description == null || name.Trim().Length == 0)
                return res;

            // create connection manager
            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                // A failed open returns false, which callers cannot tell apart from a name that
                // already exists.
                if (!mngr.Open())
                    return res;
                CCategoryDB categoryDB = new CCategoryDB(mngr);
                try
                {
                    // The name is checked first so no second category is created with it. The
                    // check and the insert are separate statements, so this does not hold under
                    // concurrent calls.
                    if (!categoryDB.Exist(name)) //defensive programming
                    {
                        res = categoryDB.Create(new CCategory(name, description));
                    }
                }
                finally
                {
                    if (categoryDB != null)
                        categoryDB.Dispose();
                }
            } //eo using mngr

            return res;
        }//eom

        /// <summary>
        /// updates the given category
        /// </summary>
        /// <param name="name">new name</param>
        /// <param name="description">new description</param>
        /// <returns>true if success</returns>
        public bool Update(int id, string name, string description)
        {
            bool res = false;
            // A negative id is rejected before any connection is opened.
            if (name == null || description == null || name.Trim().Length == 0 || id < 0)
                return res;
            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                if (!mngr.Open())
                    return res;
                CCategoryDB categoryDB = new CCategoryDB(mngr);

                try
                {
                    res = categoryDB.Update(new CCategory(id, name, description));
                }
                finally
                {
                    if (categoryDB != null)
                        categoryDB.Dispose();
                }
            }//eo using mngr

            return res;
        }//eom

        /// <summary>
        /// deletes the given category
        /// </summary>
        /// <param name="id">category id</param>
        /// <returns>true if success</returns>
        public bool Delete(int id)
        {
            bool res = false;
            // Only the category row is deleted here. Forums that carry this category id are not
            // touched.
            if (id < 0)
                return res;
            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                if (!mngr.Open())
                    return res;
                CCategoryDB categoryDB = new CCategoryDB(mngr);

                try
                {
                    res = categoryDB.Delete(id);
                }
                finally
                {
                    if (categoryDB != null)
                        categoryDB.Dispose();
                }
            }//eo using

            return res;
        }//eom

        /// <summary>
        /// gets all category in the table order by id
        /// </summary>
        /// <returns>array of CCategory</returns>
        public CCategory[] GetCategories()
        {
            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                if (!mngr.Open())
                    return null;
                CCategoryDB categoryDB = new CCategoryDB(mngr);

                try
                {
                    // Returning inside try still runs the finally, so the DB object is disposed
                    // before the connection.
                    return categoryDB.GetCategories();
                }
                finally
                {
                    if (categoryDB != null)
                        categoryDB.Dispose();
                }
            }//eo using mngr
        }//eom

        /// <summary>
        /// gets the id of given string..
        /// </summary>
        /// <param name="categoryName">category name</param>
        /// <returns>id, -1 is error!</returns>
        public int GetID(string categoryName)
        {
            //object that will be returned
            int ret = -1;
            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                if (!mngr.Open())
                    return ret;
                CCategoryDB categoryDB = new CCategoryDB(mngr);
                try
                {
                    ret = categoryDB.GetID(categoryName);
                }
                finally
                {
                    if (categoryDB != null)
                        categoryDB.Dispose();
                }
            }//eo using mngr

            return ret;
        }//eom

        /// <summary>
        /// get specify category
        /// </summary>
        /// <param name="categoryID">category id</param>
        /// <returns>category</returns>
        public CCategory GetCategory(int categoryID)
        {
            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                if (!mngr.Open())
                    return null;
                CCategoryDB categoryDB = new CCategoryDB(mngr);

                try
                {
                    return categoryDB.GetCategory(categoryID);
                }
                finally
                {
                    if (categoryDB != null)
                        categoryDB.Dispose();
                }
            }//eo using mngr
        }//eom
    }//eoc
}//eon
