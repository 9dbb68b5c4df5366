/*
 * Reads and writes category rows (id, name, description) in the Categories table through
 * parameterised OleDb commands built by the base class. Parameters bind by position, so each
 * SetParameter sequence follows the listed columns and then the WHERE column. GetID and Exist find
 * categories by name. Update returns false for an object whose id is the -1 that GetID gives for
 * an unknown name.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;

using Forum.Data;

namespace Forum.DB
{
    class CCategoryDB : WB.Library.Data.OleDbDomainBase
    {
        public const string TABLE_NAME = "[Categories]";
        public const string TABLE_FIELD_ID = "[categoryid]";
        public const string TABLE_FIELD_NAME = "[Name]";
        public const string TABLE_FIELD_DESC = "[Description]";

        /// <summary>
        /// Parameter sizes used for name and description on every insert, update and lookup.
        /// </summary>
        public const int TABLE_FIELD_SIZE_NAME = 100;
        public const int TABLE_FIELD_SIZE_DESC = 254;

        public const OleDbType TABLE_FIELD_TYPE_TEXT = OleDbType.Char;
        public const OleDbType TABLE_FIELD_TYPE_NUMBER = OleDbType.Integer;

        public CCategoryDB(CConnectionManager mngr)
            : base(mngr.Manager) { }

        // insert
        public bool Create(CCategory cat)
        {
            // The id column is not written, so any CategoryID on the object is ignored here.
            OleDbCommand comd = GetInsert(TABLE_NAME, new string[] { TABLE_FIELD_NAME, TABLE_FIELD_DESC });
            SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_NAME, cat.Name);
            SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_DESC, cat.Description);
            return ExeCommand(comd);
        }

        // select
        public CCategory[] GetCategories()
        {
            // A null condition selects all rows; an empty table yields an empty array, not null.
            OleDbCommand comd = GetSelect(TABLE_NAME, null, new string[] { TABLE_FIELD_ID, TABLE_FIELD_NAME, TABLE_FIELD_DESC });
            OleDbDataReader rdr = comd.ExecuteReader();
            List<CCategory> cats = new List<CCategory>();
            while (rdr.Read())
            {
                // Indexes 0 to 2 follow the column array order: id, name, description.
                cats.Add(new CCategory(rdr.GetInt32(0), rdr.GetString(1), rdr.GetString(2)));
            }
            rdr.Close();
            return cats.ToArray();
        }

        /// <summary>
        /// Returns -1 when no category has this name, and the first row's id if several share it.
        /// </summary>
        public int GetID(string catName)
        {
            OleDbCommand comd = GetSelect(TABLE_NAME, TABLE_FIELD_NAME + "=?", new string[] { TABLE_FIELD_ID });
            SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_NAME, catName);
            OleDbDataReader rdr = comd.ExecuteReader();
            int catID = -1;
            if (rdr.Read())
            {
                catID = rdr.GetInt32(0);
            }
            rdr.Close();
            return catID;
        }

        public CCategory GetCategory(int id)
        {
            CCategory cat = null;
            OleDbCommand comd = GetSelect(TABLE_NAME, TABLE_FIELD_ID + "=?", new string[] { TABLE_FIELD_NAME, TABLE_FIELD_DESC });
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, id);
            OleDbDataReader rdr = comd.ExecuteReader();
            if (rdr.Read())
            {
                // The id is taken from the argument because only name and description were
                // selected.
                cat = new CCategory(id, rdr.GetString(0), rdr.GetString(1));
            }
            rdr.Close();
            return cat;
        }

        // update
        public bool Update(CCategory cat)
        {
            // Rejects the -1 not-found id with false, without running any command.
            if (cat.CategoryID == -1) return false;

            OleDbCommand comd = GetUpdate(TABLE_NAME, GetWhere(null, new string[] { TABLE_FIELD_ID }), new string[] { TABLE_FIELD_NAME, TABLE_FIELD_DESC });
            SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_NAME, cat.Name);
            SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_DESC, cat.Description);
            // The id binds last because it fills the WHERE placeholder after the two SET values.
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, cat.CategoryID);
            return ExeCommand(comd);
        }

        // delete
        public bool Delete(int id)
        {
            OleDbCommand comd = GetDelete(TABLE_NAME, GetWhere(null, new string[] { TABLE_FIELD_ID }));
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, id);
            return ExeCommand(comd);
        }

        // exsit
        public bool Exist(string catName)
        {
            // Selects the name column filtered by that same name, so the base Exist overload
            // decides on whether any row comes back.
            OleDbCommand comd = GetSelect(TABLE_NAME, GetWhere(null, new string[] { TABLE_FIELD_NAME }), new string[] { TABLE_FIELD_NAME });
            SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_NAME, catName);
            return Exist(comd);
        }
    }
}
