/*
 * Declares create, existence check, removal, update, read by index and full listing for category
 * records.
 */
using System.ComponentModel;
using System.Runtime;
using System.Data.Common;
using Profile.DAL.Data;
using Profile.DAL.Manager;

namespace Profile.DAL
{
    /// <summary>
    /// Database interface table for PROFILE_CATEGORY
    /// </summary>
    public interface IProfileCategoryDB
    {
        bool Create(Category cat);
        bool Exist(int index);
        bool Remove(int index);
        bool Update(Category cat);

        /// <summary>
        /// Returns every category, while Read fetches a single category by its index.
        /// </summary>
        System.Collections.Generic.List<Category> List();
        Category Read(int index);
    }
}
