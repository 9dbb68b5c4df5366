using Forum.Data;
using Forum.DB;

namespace Forum.Manager
{
    /// <summary>
    /// provides permission creation and deletion
    /// </summary>
    public class CForumPermissionManager
    {
        string domain = null;

        /// <summary>
        /// creates a new permission manager
        /// </summary>
        /// <param name="domain">domain</param>
        public CForumPermissionManager(string domain)
        {
            this.domain= domain;
        }//eom

        /// <summary>
        /// creates a new permission
        /// </summary>
        /// <param name="access">permission</param>
        /// <returns>true if success</returns>
        public bool Create(CForumPermission access)
        {
            bool res = false;

            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                // Opened with false, since each method here runs a single statement.
                if (!mngr.Open(false))
                    return false;
                CForumPermissionDB permissionDB = new CForumPermissionDB(mngr);

                try
                {
                    //defensive programming
                    if (permissionDB.Exist(access.Name))
                        return false;

                    res = permissionDB.Create(access);

                }
                finally
                {
                    if (permissionDB != null)
                        permissionDB.Dispose();
                }
            }//eo using 

            return res;
        }//eom

        /// <summary>
        /// update a permission
        /// </summary>
        /// <param name="access">permission</param>
        /// <returns>true if success</returns>
        public bool Update(CForumPermission access)
        {
            bool res = false;

            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                if (!mngr.Open(false))
                    return false;
                CForumPermissionDB permissionDB = new CForumPermissionDB(mngr);

                try
                {
                    //defensive programming: the profile must exist, and a new name must be free
                    if (!permissionDB.Exist(access.PermissionID))
                        return false;
                    int id = permissionDB.GetID(access.Name);
                    if (id != -1 && id != access.PermissionID)
                        return false;

                    res = permissionDB.Update(access);

                }
                finally
                {
                    if (permissionDB != null)
                        permissionDB.Dispose();
                }
            }//eo using 

            return res;
        }//eom

        /// <summary>
        /// reads given permission
        /// </summary>
        /// <param name="permissionid">permission id</param>
        /// <returns>access</returns>
        public CForumPermission Read(int permissionid)
        {
            CForumPermission access;

            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                if (!mngr.Open(false))
                    return null;
                CForumPermissionDB permissionDB = new CForumPermissionDB(mngr);

                try
                {
                    // Returns whatever GetAccess returns for an unknown id. Null is returned only
                    // when the connection fails to open.
                    access = permissionDB.GetAccess(permissionid);

                }
                finally
                {
                    if (permissionDB != null)
                        permissionDB.Dispose();
                }
            }//eo using 

            return access;
        }//eom

        /// <summary>
        /// deletes given permission
        /// </summary>
        /// <param name="permissionid">id</param>
        /// <returns>true if success</returns>
        public bool Delete(int permissionid)
        {
            bool res = false;

            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                if (!mngr.Open(false))
                    return false;
                CForumPermissionDB permissionDB = new CForumPermissionDB(mngr);

                try
                {
                
                    //delete actual permission
                    res = permissionDB.Delete(permissionid);

                }
                finally
                {
                    if (permissionDB != null)
                        permissionDB.Dispose();
                }
            }//eo using mngr

            return res;
        }//eom

        /// <summary>
        /// get forum id of given forum permission name
        /// </summary>
        /// <param name="permissionName">permission name</param>
        /// <returns>permission id</returns>
        public int GetID(string permissionName)
        {
            int ret = -1;

            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                if (!mngr.Open(false))
                    return -1;
                CForumPermissionDB permissionDB = new CForumPermissionDB(mngr);
                try
                {
                   // Unlike CForumManager.GetID, there is no existence check first. The not-found
                   // value comes from GetID itself.
                   ret= permissionDB.GetID(permissionName);
                }
                finally
                {
                    if (permissionDB != null)
                        permissionDB.Dispose();
                }
            }//eo using

            return ret;
        }//eom

        /// <summary>
        /// returns all permissions
        /// </summary>
        /// <returns>array of permissions</returns>
        public CForumPermission[] GetPermissions()
        {
            // Null means the connection failed to open, unless GetAllPermissions itself returns
            // null.
            CForumPermission[] perms;

            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                if (!mngr.Open(false))
                    return null;
                CForumPermissionDB permissionDB = new CForumPermissionDB(mngr);

                try
                {
                    perms = permissionDB.GetAllPermissions();

                }
                finally
                {
                    if (permissionDB != null)
                        permissionDB.Dispose();
                }
            }//eo using mngr

            return perms;
        }//eom
    }//eoc
}//eon
