using System;
using System.Data;
using System.Data.OleDb;
using WB.Library.Data;

namespace FTPServer.Quota
{
	/// <summary>
	/// The quotas of ftp.quota.mdb (table QUOTAS): one row per key or user, the quota in megabytes
	/// as the window shows it. The plug-in multiplies what it reads by 1024, so KeysQuota and
	/// GetUserSize give kilobytes.
	/// </summary>
	public class CQuotaManager : OleDbDomainBase
	{
		public const string DBName = "ftp.quota.mdb";

		public CQuotaManager(string domain)
			: base(DBName, domain)
		{
		}

		/// <summary>Whether the user has a quota of his own.</summary>
		public bool ExistUserID(string user)
		{
			if (!Open())
				return false;
			try
			{
				OleDbCommand select = GetSelect("QUOTAS", GetWhere("AND", "[key]", "isuser"), "id");
				SetParameter(ref select, OleDbType.WChar, 50, user);
				SetParameter(ref select, OleDbType.Boolean, true);
				return Exist(select);
			}
			finally
			{
				Close();
			}
		}

		/// <summary>The user's own quota in kilobytes; 0 without one.</summary>
		public long GetUserSize(string user)
		{
			if (!Open())
				return 0;
			try
			{
				OleDbCommand select = GetSelect("QUOTAS", GetWhere("AND", "[key]", "isuser"), "quota");
				SetParameter(ref select, OleDbType.WChar, 50, user);
				SetParameter(ref select, OleDbType.Boolean, true);
				DataTable table = GetData(select);
				return table.Rows.Count == 0 ? 0 : Convert.ToInt64(table.Rows[0][0]) * 1024;
			}
			finally
			{
				Close();
			}
		}

		/// <summary>The key quotas (id, Key, Quota in kilobytes).</summary>
		public DataTable KeysQuota
		{
			get
			{
				dsQuota ds = new dsQuota();
				foreach (DataRow row in All().Rows)
					if (!Convert.ToBoolean(row["isuser"]))
						ds.KeysQuota.AddKeysQuotaRow(Convert.ToInt32(row["id"]), row["key"].ToString(), Convert.ToInt64(row["quota"]) * 1024);
				return ds.KeysQuota;
			}
		}

		/// <summary>Every quota as the window lists it: key (or user), descr, quota (megabytes), id, isuser.</summary>
		public DataTable KeysQuotaDefault
		{
			get { return All(); }
		}

		private DataTable All()
		{
			if (!Open())
				return new DataTable();
			try
			{
				return GetData(GetSelect("QUOTAS", null, "[key]", "descr", "quota", "id", "isuser"));
			}
			finally
			{
				Close();
			}
		}

		/// <summary>One quota row by id, or null.</summary>
		public DataRow GetQuota(int id)
		{
			DataRow[] rows = All().Select("id=" + id);
			return rows.Length == 0 ? null : rows[0];
		}

		public bool AddQuota(string key, bool isUser, int quota, string descr)
		{
			if (!Open())
				return false;
			try
			{
				OleDbCommand insert = GetInsert("QUOTAS", "[key]", "isuser", "quota", "descr");
				SetParameter(ref insert, OleDbType.WChar, 50, key);
				SetParameter(ref insert, OleDbType.Boolean, isUser);
				SetParameter(ref insert, OleDbType.Integer, quota);
				SetParameter(ref insert, OleDbType.WChar, 100, descr);
				return ExeCommand(insert);
			}
			finally
			{
				Close();
			}
		}

		public bool UpdateQuota(int id, string key, bool isUser, int quota, string descr)
		{
			if (!Open())
				return false;
			try
			{
				OleDbCommand update = GetUpdate("QUOTAS", GetWhere("id"), "[key]", "isuser", "quota", "descr");
				SetParameter(ref update, OleDbType.WChar, 50, key);
				SetParameter(ref update, OleDbType.Boolean, isUser);
				SetParameter(ref update, OleDbType.Integer, quota);
				SetParameter(ref update, OleDbType.WChar, 100, descr);
				SetParameter(ref update, OleDbType.Integer, id);
				return ExeCommand(update);
			}
			finally
			{
				Close();
			}
		}

		/// <summary>Deletes the quota row of the id.</summary>
		public bool DeleteKeysQuota(int id)
		{
			if (!Open())
				return false;
			try
			{
				OleDbCommand delete = GetDelete("QUOTAS", GetWhere("id"));
				SetParameter(ref delete, OleDbType.Integer, id);
				return ExeCommand(delete);
			}
			finally
			{
				Close();
			}
		}
	}
}
