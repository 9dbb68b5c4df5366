/*
 * Stores per-user FTP virtual directory entries (alias, path, flags, size) in the VDIRS table of
 * the ftp.mdb database for a domain. Rows are keyed by a user id, an iskey boolean and the alias.
 * FtpAccessManager is the entry point: each call builds a FtpAccessConnectionManager for the
 * domain, opens it, and wraps it in a FtpAccessDB bound to the user name and key flag. It then
 * runs one or two queries and disposes both objects. FtpAccessDB builds parameterized SQL through
 * the base helpers and binds the values positionally, in the same order as the columns it names.
 */
namespace FtpServer {
	using System.Collections.Generic;
	using System.Data.OleDb;

	using WB.Library.Data;

	#region internal class FtpAccessConnectionManager : OleDbDomainBase

	/// <summary>
	/// Owns the connection to ftp.mdb for one domain. The OleDbConnectionManager it creates is
	/// registered with the base through SetConnectionManager. Manager exposes that same instance,
	/// so FtpAccessDB objects are built over this connection rather than opening their own.
	/// </summary>
	internal class FtpAccessConnectionManager : OleDbDomainBase {
		public const string DBName = "ftp.mdb";

		private string _domain;
		/// <summary>
		/// This is the same instance handed to SetConnectionManager and returned by Manager.
		/// Open(bool) pushes the base transaction onto it.
		/// </summary>
		private OleDbConnectionManager ccnn = null;

		public OleDbConnectionManager Manager {
			get { return ccnn; }
		}

		#region constructor

		public FtpAccessConnectionManager(string domain)
			: base(DBName, domain) {
			_domain = domain;
			ccnn = new OleDbConnectionManager(_domain, null, DBName);
			SetConnectionManager(ccnn);
		}

		#endregion
		#region public methods

		/// <summary>
		/// Opens through the base and then copies the base Transaction onto the shared connection
		/// manager. Any FtpAccessDB built from Manager afterwards sees that transaction. The copy
		/// happens even when the base open returns false.
		/// </summary>
		public bool Open(bool multiTable) {
			bool result = base.Open(multiTable);
			ccnn.Transaction = this.Transaction;
			return result;
		}
		public void Close(bool submitChages) {
			base.Close(submitChages);
		}

		/// <summary>
		/// Hides the base Open() so it is visible on this type. Unlike Open(bool), it does not copy
		/// the transaction onto the connection manager. FtpAccessManager uses this overload.
		/// </summary>
		public new bool Open() {
			return base.Open();
		}
		public new void Close() {
			base.Close();
		}

		#endregion
	}

	#endregion

	#region public class FtpAccessData

	/// <summary>
	/// One VDIRS row as plain fields. The constants are the column names FtpAccessDB passes to the
	/// SQL builders, so renaming a column means changing only these strings.
	/// </summary>
	public class FtpAccessData {
		public const string TABLE_NAME = "VDIRS";
		public const string TABLE_FIELD_NAME = "userid";
		public const string TABLE_FIELD_ALIAS = "alias";
		public const string TABLE_FIELD_PATH = "path";
		public const string TABLE_FIELD_FLAG = "flags";
		/// <summary>
		/// The brackets quote the identifier inside the generated SQL. The bracketed form is used
		/// both as the column in SELECT and UPDATE lists and in the INSERT.
		/// </summary>
		public const string TABLE_FIELD_SIZE = "[size]";
		public const string TABLE_FIELD_ISKEY = "iskey";

		public string Name;
		public string Alias;
		public string Path;
		/// <summary>
		/// Read from a SmallInt column via GetInt16 and widened to int. The bits follow EHomeFlag.
		/// </summary>
		public int Flags;
		/// <summary>
		/// Read with GetInt32 per row. GetSize() adds these into a long, so a user's total can
		/// exceed int range.
		/// </summary>
		public int Size;
		public bool IsKey;

		public FtpAccessData() {

		}
		public FtpAccessData(string name, bool isKey, string alias, string path, int flags, int size) {
			Name = name;
			Alias = alias;
			IsKey = isKey;
			Path = path;
			Flags = flags;
			Size = size;
		}
	}

	#endregion
	#region internal class FtpAccessDB : OleDbDomainBase

	/// <summary>
	/// Runs the VDIRS queries for one user and key flag given at construction. Every per-alias
	/// method filters on user id, iskey and alias. OleDb binds parameters by position, so each
	/// method adds SET values first and then the three filter values in the order getWhere names
	/// them.
	/// </summary>
	internal class FtpAccessDB : OleDbDomainBase {
		private string _name;
		private bool _iskey;

		public FtpAccessDB(FtpAccessConnectionManager mngr, string name, bool key)
			: base(mngr.Manager) {
			_name = name;
			_iskey = key;
		}

		/// <summary>
		/// Builds an AND filter over userid, iskey and alias. Callers must append exactly three
		/// parameters in that order: _name, _iskey, alias.
		/// </summary>
		private string getWhere() {
			return GetWhere("AND",
							FtpAccessData.TABLE_FIELD_NAME,
							FtpAccessData.TABLE_FIELD_ISKEY,
							FtpAccessData.TABLE_FIELD_ALIAS);
		}

		/// <summary>
		/// Inserts one row with the six columns in the order listed, and the parameters follow that
		/// same order. No duplicate check is made here; FtpAccessManager calls ExistAlias first.
		/// </summary>
		public bool AddDirectoryAlias(string alias, string path, int flags, int size) {
			var insert = GetInsert(FtpAccessData.TABLE_NAME,
								   FtpAccessData.TABLE_FIELD_NAME,
								   FtpAccessData.TABLE_FIELD_ISKEY,
								   FtpAccessData.TABLE_FIELD_ALIAS,
								   FtpAccessData.TABLE_FIELD_PATH,
								   FtpAccessData.TABLE_FIELD_FLAG,
								   FtpAccessData.TABLE_FIELD_SIZE);
			SetParameter(ref insert, OleDbType.WChar, 50, _name);
			SetParameter(ref insert, OleDbType.Boolean, _iskey);
			SetParameter(ref insert, OleDbType.WChar, 50, alias);
			SetParameter(ref insert, OleDbType.WChar, 150, path);
			SetParameter(ref insert, OleDbType.SmallInt, flags);
			SetParameter(ref insert, OleDbType.Integer, size);
			return ExeCommand(insert);
		}
		/// <summary>
		/// Deletes every row matching user, key flag and alias. ExeCommand's result is returned
		/// unchanged.
		/// </summary>
		public bool RemoveDirectoryAlias(string alias) {
			string where = getWhere();
			var delete = GetDelete(FtpAccessData.TABLE_NAME, where);
			SetParameter(ref delete, OleDbType.WChar, 50, _name);
			SetParameter(ref delete, OleDbType.Boolean, _iskey);
			SetParameter(ref delete, OleDbType.Char, 50, alias);
			return ExeCommand(delete);
		}

		/// <summary>
		/// Changes only the size column. The size parameter fills the SET placeholder and is
		/// followed by the three filter values.
		/// </summary>
		public bool UpdateDirectoryAlias(string alias, int size) {
			string where = getWhere();
			var update = GetUpdate(FtpAccessData.TABLE_NAME,
								  where,
								  FtpAccessData.TABLE_FIELD_SIZE);
			SetParameter(ref update, OleDbType.Integer, size);
			SetParameter(ref update, OleDbType.WChar, 50, _name);
			SetParameter(ref update, OleDbType.Boolean, _iskey);
			SetParameter(ref update, OleDbType.Char, 50, alias);
			return ExeCommand(update);
		}
		public bool UpdateDirectoryAlias(string alias, string path, int flags) {
			string where = getWhere();
			var update = GetUpdate(FtpAccessData.TABLE_NAME,
								   where,
								   FtpAccessData.TABLE_FIELD_PATH,
								   FtpAccessData.TABLE_FIELD_FLAG);
			SetParameter(ref update, OleDbType.Char, 150, path);
			SetParameter(ref update, OleDbType.SmallInt, flags);
			SetParameter(ref update, OleDbType.WChar, 50, _name);
			SetParameter(ref update, OleDbType.Boolean, _iskey);
			SetParameter(ref update, OleDbType.Char, 50, alias);
			return ExeCommand(update);
		}
		/// <summary>
		/// The enum is cast to int and stored as SmallInt. For example, ReadFile | List is 0x41,
		/// which stores 65.
		/// </summary>
		public bool UpdateDirectoryAlias(string alias, EHomeFlag flags) {
			string where = getWhere();
			var update = GetUpdate(FtpAccessData.TABLE_NAME,
								   where,
								   FtpAccessData.TABLE_FIELD_FLAG);
			SetParameter(ref update, OleDbType.SmallInt, (int)flags);
			SetParameter(ref update, OleDbType.WChar, 50, _name);
			SetParameter(ref update, OleDbType.Boolean, _iskey);
			SetParameter(ref update, OleDbType.Char, 50, alias);
			return ExeCommand(update);
		}
		/// <summary>
		/// Renames an alias. newAlias fills the SET placeholder, and the old alias goes last to
		/// match the filter.
		/// </summary>
		public bool UpdateDirectoryAlias(string alias, string newAlias) {
			string where = getWhere();
			var update = GetUpdate(FtpAccessData.TABLE_NAME,
								   where,
								   FtpAccessData.TABLE_FIELD_ALIAS);
			SetParameter(ref update, OleDbType.Char, 50, newAlias);
			SetParameter(ref update, OleDbType.WChar, 50, _name);
			SetParameter(ref update, OleDbType.Boolean, _iskey);
			SetParameter(ref update, OleDbType.Char, 50, alias);
			return ExeCommand(update);
		}
		/// <summary>
		/// Sets alias, path and flags in one statement. Parameters follow that column order and are
		/// then followed by the filter values.
		/// </summary>
		public bool UpdateDirectoryAlias(string alias, string newAlias, string path, int flags) {
			string where = getWhere();
			var update = GetUpdate(FtpAccessData.TABLE_NAME,
								   where,
								   FtpAccessData.TABLE_FIELD_ALIAS,
								   FtpAccessData.TABLE_FIELD_PATH,
								   FtpAccessData.TABLE_FIELD_FLAG);
			SetParameter(ref update, OleDbType.Char, 50, newAlias);
			SetParameter(ref update, OleDbType.Char, 150, path);
			SetParameter(ref update, OleDbType.SmallInt, flags);
			SetParameter(ref update, OleDbType.WChar, 50, _name);
			SetParameter(ref update, OleDbType.Boolean, _iskey);
			SetParameter(ref update, OleDbType.Char, 50, alias);
			return ExeCommand(update);
		}

		/// <summary>
		/// Selects the alias column under the three-key filter and lets the base Exist decide from
		/// that command whether a row matched.
		/// </summary>
		public bool ExistAlias(string alias) {
			var where = getWhere();
			var select = GetSelect(FtpAccessData.TABLE_NAME, where, FtpAccessData.TABLE_FIELD_ALIAS);
			SetParameter(ref select, OleDbType.WChar, 50, _name);
			SetParameter(ref select, OleDbType.Boolean, _iskey);
			SetParameter(ref select, OleDbType.Char, 50, alias);
			return Exist(select);
		}

		/// <summary>
		/// Returns the size of the last matching row, since the loop overwrites result on each
		/// read. The result is -1 when no row matches or when reading throws. A DBNull size throws
		/// in GetInt32 and therefore also yields -1.
		/// </summary>
		public int GetSize(string alias) {
			var where = getWhere();
			var select = GetSelect(FtpAccessData.TABLE_NAME, where, FtpAccessData.TABLE_FIELD_SIZE);
			SetParameter(ref select, OleDbType.WChar, 50, _name);
			SetParameter(ref select, OleDbType.Boolean, _iskey);
			SetParameter(ref select, OleDbType.Char, 50, alias);
			int result = -1;
			OleDbDataReader reader = null;
			try {
				reader = select.ExecuteReader();
				while (reader.Read()) {
					result = reader.GetInt32(0);
				}
			} catch {
				result = -1;
			} finally {
				if (reader != null)
					reader.Close();
			}
			return result;
		}
		/// <summary>
		/// Sums size over every alias of this user and key flag. For example, rows of 100 and 250
		/// give 350, and no rows give 0. Any exception during reading makes the whole result -1,
		/// discarding the partial sum.
		/// </summary>
		public long GetSize() {
			string where = GetWhere("AND",
									FtpAccessData.TABLE_FIELD_NAME,
									FtpAccessData.TABLE_FIELD_ISKEY);
			var select = GetSelect(FtpAccessData.TABLE_NAME,
								   where,
								   FtpAccessData.TABLE_FIELD_SIZE);
			SetParameter(ref select, OleDbType.WChar, 50, _name);
			SetParameter(ref select, OleDbType.Boolean, _iskey);
			long result = 0L;
			OleDbDataReader reader = null;
			try {
				reader = select.ExecuteReader();
				while (reader.Read()) {
					result += reader.GetInt32(0);
				}
			} catch {
				result = -1L;
			} finally {
				if (reader != null)
					reader.Close();
			}
			return result;
		}

		/// <summary>
		/// Lists every alias of this user. Columns are read by position 0 to 3, matching the order
		/// passed to GetSelect. An exception stops reading, and the rows collected so far are still
		/// returned.
		/// </summary>
		public FtpAccessData[] GetUserDirectory() {
			var rows = new List<FtpAccessData>();
			string where = GetWhere("AND",
									FtpAccessData.TABLE_FIELD_NAME,
									FtpAccessData.TABLE_FIELD_ISKEY);
			var select = GetSelect(FtpAccessData.TABLE_NAME,
								   where,
								   FtpAccessData.TABLE_FIELD_ALIAS,
								   FtpAccessData.TABLE_FIELD_PATH,
								   FtpAccessData.TABLE_FIELD_FLAG,
								   FtpAccessData.TABLE_FIELD_SIZE);
			SetParameter(ref select, OleDbType.WChar, 50, _name);
			SetParameter(ref select, OleDbType.Boolean, _iskey);
			OleDbDataReader reader = null;
			try {
				reader = select.ExecuteReader();
				while (reader.Read()) {
					rows.Add(new FtpAccessData(_name,
											   _iskey,
											   reader.GetString(0),
											   reader.GetString(1),
											   reader.GetInt16(2),
											   reader.GetInt32(3)));

				}
			} catch {
			} finally {
				if (reader != null)
					reader.Close();
			}
			return rows.ToArray();
		}
		/// <summary>
		/// Filters on iskey only, so it returns rows for all users with that key flag. The user id
		/// comes from column 0, so the _name given at construction plays no part here.
		/// </summary>
		public FtpAccessData[] GetDirectories() {
			var rows = new List<FtpAccessData>();
			string where = GetWhere("AND",
									FtpAccessData.TABLE_FIELD_ISKEY);
			var select = GetSelect(FtpAccessData.TABLE_NAME,
								   where,
								   FtpAccessData.TABLE_FIELD_NAME,
								   FtpAccessData.TABLE_FIELD_ALIAS,
								   FtpAccessData.TABLE_FIELD_PATH,
								   FtpAccessData.TABLE_FIELD_FLAG,
								   FtpAccessData.TABLE_FIELD_SIZE);
			SetParameter(ref select, OleDbType.Boolean, _iskey);
			OleDbDataReader reader = null;
			try {
				reader = select.ExecuteReader();
				while (reader.Read()) {
					rows.Add(new FtpAccessData(reader.GetString(0),
											   _iskey,
											   reader.GetString(1),
											   reader.GetString(2),
											   reader.GetInt16(3),
											   reader.GetInt32(4)));

				}
			} catch {
			} finally {
				if (reader != null)
					reader.Close();
			}
			return rows.ToArray();
		}

		public string GetPath(string alias) {
			var where = getWhere();
			var select = GetSelect(FtpAccessData.TABLE_NAME, where, FtpAccessData.TABLE_FIELD_PATH);
			SetParameter(ref select, OleDbType.WChar, 50, _name);
			SetParameter(ref select, OleDbType.Boolean, _iskey);
			SetParameter(ref select, OleDbType.Char, 50, alias);
			string result = null;
			OleDbDataReader reader = null;
			try {
				reader = select.ExecuteReader();
				while (reader.Read()) {
					result = reader.GetString(0);
				}
			} catch {
				result = null;
			} finally {
				if (reader != null)
					reader.Close();
			}
			return result;
		}
	}

	#endregion

	#region public class FtpAccessManager : IFtpAccess

	/// <summary>
	/// Each method opens a fresh connection, runs the work through FtpAccessDB and disposes both in
	/// nested using blocks. A failed Open is reported as false, -1 or null, depending on the return
	/// type.
	/// </summary>
	public class FtpAccessManager : IFtpAccess {
		private string _domain;
		private string _name;
		private bool _iskey;

		public FtpAccessManager(string domain, string name, bool isKey) {
			_domain = domain;
			_name = name;
			_iskey = isKey;
		}

		public bool AddDirectoryAlias(string alias, string path, int flags, int size) {
			using (var ccnn = new FtpAccessConnectionManager(_domain)) {
				if (!ccnn.Open())
					return false;

				using (var db = new FtpAccessDB(ccnn, _name, _iskey)) {
					// The && short-circuits, so the insert runs only when the alias is absent. A
					// duplicate alias returns false without writing.
					return !db.ExistAlias(alias) && db.AddDirectoryAlias(alias, path, flags, size);
				}
			}
		}
		public bool RemoveDirectoryAlias(string alias) {
			using (var ccnn = new FtpAccessConnectionManager(_domain)) {
				if (!ccnn.Open())
					return false;

				using (var db = new FtpAccessDB(ccnn, _name, _iskey)) {
					// Returns false without deleting when the alias does not exist.
					return db.ExistAlias(alias) && db.RemoveDirectoryAlias(alias);
				}
			}
		}

		public bool UpdateDirectoryAlias(string alias, int size) {
			using (var ccnn = new FtpAccessConnectionManager(_domain)) {
				if (!ccnn.Open())
					return false;

				using (var db = new FtpAccessDB(ccnn, _name, _iskey)) {
					// Like every update below, this one requires the alias to exist first. A
					// missing alias gives false and no statement is run.
					return db.ExistAlias(alias) && db.UpdateDirectoryAlias(alias, size);
				}
			}
		}
		public bool UpdateDirectoryAlias(string alias, string path, int flags) {
			using (var ccnn = new FtpAccessConnectionManager(_domain)) {
				if (!ccnn.Open())
					return false;

				using (var db = new FtpAccessDB(ccnn, _name, _iskey)) {
					return db.ExistAlias(alias) && db.UpdateDirectoryAlias(alias, path, flags);
				}
			}
		}
		public bool UpdateDirectoryAlias(string alias, EHomeFlag flags) {
			using (var ccnn = new FtpAccessConnectionManager(_domain)) {
				if (!ccnn.Open())
					return false;

				using (var db = new FtpAccessDB(ccnn, _name, _iskey)) {
					return db.ExistAlias(alias) && db.UpdateDirectoryAlias(alias, flags);
				}
			}
		}
		public bool UpdateDirectoryAlias(string alias, string newAlias) {
			using (var ccnn = new FtpAccessConnectionManager(_domain)) {
				if (!ccnn.Open())
					return false;

				using (var db = new FtpAccessDB(ccnn, _name, _iskey)) {
					return db.ExistAlias(alias) && db.UpdateDirectoryAlias(alias, newAlias);
				}
			}
		}
		public bool UpdateDirectoryAlias(string alias, string newAlias, string path, int flags) {
			using (var ccnn = new FtpAccessConnectionManager(_domain)) {
				if (!ccnn.Open())
					return false;

				using (var db = new FtpAccessDB(ccnn, _name, _iskey)) {
					return db.ExistAlias(alias) && db.UpdateDirectoryAlias(alias, newAlias, path, flags);
				}
			}
		}

		/// <summary>
		/// A failed open also returns false, so callers cannot tell it apart from a missing alias.
		/// </summary>
		public bool ExistAlias(string alias) {
			using (var ccnn = new FtpAccessConnectionManager(_domain)) {
				if (!ccnn.Open())
					return false;

				using (var db = new FtpAccessDB(ccnn, _name, _iskey)) {
					return db.ExistAlias(alias);
				}
			}
		}

		/// <summary>
		/// Returns -1 for a failed open, the same value FtpAccessDB uses for no row or a read
		/// error.
		/// </summary>
		public int GetSize(string alias) {
			using (var ccnn = new FtpAccessConnectionManager(_domain)) {
				if (!ccnn.Open())
					return -1;

				using (var db = new FtpAccessDB(ccnn, _name, _iskey)) {
					return db.GetSize(alias);
				}
			}
		}
		/// <summary>
		/// Returns -1 on a failed open, 0 when the user has no rows, otherwise the summed size.
		/// </summary>
		public long GetSize() {
			using (var ccnn = new FtpAccessConnectionManager(_domain)) {
				if (!ccnn.Open())
					return -1;

				using (var db = new FtpAccessDB(ccnn, _name, _iskey)) {
					return db.GetSize();
				}
			}
		}

		/// <summary>
		/// Returns null when the connection cannot be opened, and an empty array when it opens but
		/// no rows match.
		/// </summary>
		public FtpAccessData[] GetUserDirectory() {
			using (var ccnn = new FtpAccessConnectionManager(_domain)) {
				if (!ccnn.Open())
					return null;

				using (var db = new FtpAccessDB(ccnn, _name, _iskey)) {
					return db.GetUserDirectory();
				}
			}
		}
		public FtpAccessData[] GetDirectories() {
			using (var ccnn = new FtpAccessConnectionManager(_domain)) {
				if (!ccnn.Open())
					return null;

				// Passes null as the name because FtpAccessDB.GetDirectories filters only on the
				// key flag.
				using (var db = new FtpAccessDB(ccnn, null, _iskey)) {
					return db.GetDirectories();
				}
			}
		}

		public string GetPath(string alias) {
			using (var ccnn = new FtpAccessConnectionManager(_domain)) {
				if (!ccnn.Open())
					return null;

				using (var db = new FtpAccessDB(ccnn, _name, _iskey)) {
					return db.GetPath(alias);
				}
			}
		}
	}

	#endregion

	/// <summary>
	/// Bit flags stored in the flags column as SmallInt. Members combine with |; for example,
	/// ReadFile | WriteFile | List is 0x45, which is 69.
	/// </summary>
	[System.Flags]
	public enum EHomeFlag : byte {
		Empty = 0,
		ReadFile = 1,
		WriteFile = 4,
		DeleteFile = 8,
		CreateFolder = 0x10,
		DeleteFolder = 0x20,
		List = 0x40
	}

	/// <summary>
	/// Implemented by FtpAccessManager. GetDirectories is public on that class but is not part of
	/// this contract.
	/// </summary>
	internal interface IFtpAccess {
		bool AddDirectoryAlias(string alias, string path, int flags, int size);
		bool RemoveDirectoryAlias(string alias);
		bool UpdateDirectoryAlias(string alias, int size);
		bool UpdateDirectoryAlias(string alias, string path, int flags);
		bool UpdateDirectoryAlias(string alias, EHomeFlag flags);
		bool UpdateDirectoryAlias(string alias, string newAlias);
		bool UpdateDirectoryAlias(string alias, string newAlias, string path, int flags);
		bool ExistAlias(string alias);
		int GetSize(string alias);
		long GetSize();
		FtpAccessData[] GetUserDirectory();
		string GetPath(string alias);
	}
}
