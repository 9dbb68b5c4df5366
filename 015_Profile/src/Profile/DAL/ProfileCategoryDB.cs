/*
 * Reads and writes rows of the Categories table, mapping its access, noaccess and coop columns to
 * a category's AccessKey, DeniedKey and SysopKey. Each method gets its SQL from the inherited Get*
 * helpers and binds values by position, so the SetParameter calls follow the column order and the
 * [id] key comes last in updates. The read methods turn NULL key columns into empty strings and
 * drop any exception, returning null or the rows read before the failure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data;

namespace Profile.DAL
{
	class ProfileCategoryDB : WB.Library.Data.OleDbDomainBase, IProfileCategoryDB
	{
		public ProfileCategoryDB(ProfileConnectionManager cnn)
			: base(cnn.Manager)
		{
		}

		/// <summary>
		/// Returns null when no row matches. As in List, null key columns become empty strings.
		/// </summary>
		public Data.Category Read(int index)
		{
			string where = GetWhere("[id]");
			// Priority is read with GetInt16, which matches the SmallInt binding used by Update
			// and SetPriority.
			OleDbCommand cmd = base.GetSelect("[Categories]", where, "[name]", "[description]", "[access]", "[noaccess]", "[coop]", "[priority]");
			SetParameter(ref cmd, OleDbType.Integer, index);
			OleDbDataReader r = null;
			Data.Category cat = null;
			try
			{
				r = cmd.ExecuteReader();
				if (r.Read())
				{
					// Name and Description are read without a DBNull check. A NULL in either
					// throws, the catch drops it, and the method returns null.
					cat = new Profile.DAL.Data.Category(r.GetString(0));
					cat.Description = r.GetString(1);
					cat.AccessKey = r.IsDBNull(2) ? "" : r.GetString(2);
					cat.DeniedKey = r.IsDBNull(3) ? "" : r.GetString(3);
					cat.SysopKey = r.IsDBNull(4) ? "" : r.GetString(4);
					cat.Priority = r.GetInt16(5);
					cat.ID = index;
				}
			}
			catch { }
			finally
			{
				if (r != null && !r.IsClosed) r.Close();
			}
			return cat;
		}

		public List<Data.Category> List()
		{
			List<Data.Category> ret = new List<Profile.DAL.Data.Category>();
			// A null where clause selects every category. The query has no ORDER BY, so rows come
			// back in whatever order the database returns them.
			OleDbCommand cmd = base.GetSelect("[Categories]", null, "[name]", "[description]", "[access]", "[noaccess]", "[coop]", "[priority]", "[id]");
			OleDbDataReader r = null;
			Data.Category cat = null;
			try
			{
				r = cmd.ExecuteReader();
				// If a row fails partway through, reading stops there and only the categories
				// already added are returned.
				while (r.Read())
				{
					cat = new Profile.DAL.Data.Category(r.GetString(0));
					cat.Description = r.GetString(1);
					cat.AccessKey = r.IsDBNull(2) ? "" : r.GetString(2);
					cat.DeniedKey = r.IsDBNull(3) ? "" : r.GetString(3);
					cat.SysopKey = r.IsDBNull(4) ? "" : r.GetString(4);
					cat.Priority = r.GetInt16(5);
					cat.ID = r.GetInt32(6);
					ret.Add(cat);
				}
			}
			catch { }
			finally
			{
				if (r != null && !r.IsClosed) r.Close();
			}
			return ret;
		}

		public bool Create(Data.Category cat)
		{
			OleDbCommand cmd = base.GetInsert("[Categories]", "[name]", "[description]", "[access]", "[noaccess]", "[coop]", "[priority]");
			SetParameter(ref cmd, OleDbType.Char, 50, cat.Name);
			// Description is bound with size 255 and the other text columns with size 50, the same
			// as in Update.
			SetParameter(ref cmd, OleDbType.Char, 255, cat.Description);
			SetParameter(ref cmd, OleDbType.Char, 50, cat.AccessKey);
			SetParameter(ref cmd, OleDbType.Char, 50, cat.DeniedKey);
			SetParameter(ref cmd, OleDbType.Char, 50, cat.SysopKey);
			SetParameter(ref cmd, OleDbType.Integer, cat.Priority);
			return ExeCommand(cmd);
		}

		public bool Exist(int index)
		{
			string where = GetWhere("[id]");
			OleDbCommand cmd = base.GetSelect("[Categories]", where, "[id]");
			SetParameter(ref cmd, OleDbType.Integer, index);
			return base.Exist(cmd);
		}

		public bool Remove(int index)
		{
			string where = GetWhere("[id]");
			OleDbCommand cmd = base.GetDelete("[Categories]", where);
			SetParameter(ref cmd, OleDbType.Integer, index);
			return ExeCommand(cmd);
		}

		public bool SetPriority(int catid, int pri)
		{
			string where = GetWhere("[id]");
			OleDbCommand cmd = base.GetUpdate("[Categories]", where, "[priority]");
			// The priority is bound before the id because the SET placeholder comes before the
			// WHERE placeholder.
			SetParameter(ref cmd, OleDbType.SmallInt, pri);
			SetParameter(ref cmd, OleDbType.Integer, catid);
			return ExeCommand(cmd);
		}

		public bool Update(Data.Category cat)
		{
			string where = GetWhere("[id]");
			OleDbCommand cmd = base.GetUpdate("[Categories]", where, "[name]", "[description]", "[access]", "[noaccess]", "[coop]", "[priority]");
			SetParameter(ref cmd, OleDbType.Char, 50, cat.Name);
			SetParameter(ref cmd, OleDbType.Char, 255, cat.Description);
			SetParameter(ref cmd, OleDbType.Char, 50, cat.AccessKey);
			SetParameter(ref cmd, OleDbType.Char, 50, cat.DeniedKey);
			SetParameter(ref cmd, OleDbType.Char, 50, cat.SysopKey);
			SetParameter(ref cmd, OleDbType.SmallInt, cat.Priority);
			// The category's ID fills the final WHERE placeholder, after the six SET values.
			SetParameter(ref cmd, OleDbType.Integer, cat.ID);
			return ExeCommand(cmd);
		}
	}
}
