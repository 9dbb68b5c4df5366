// Stand-in for the host SDK's database base classes (WB.Library.Data) over the OleDb stand-in: a
// part's data class opens an .mdb file (an SQLite file here) of the domain folder or at a full
// path, builds its SQL with positional "?" placeholders (in an UPDATE the SET ones come before the
// WHERE ones), binds values in that order with SetParameter and runs the commands. Open(true)
// starts a transaction that Close(true) commits and Close(false), Close() or Dispose rolls back.
// Several data classes of one part share one connection through an OleDbConnectionManager.
using System;
using System.Data;
using System.Data.OleDb;

namespace WB.Library.Data
{
	/// <summary>The connection to one database file, and the transaction its classes run in.</summary>
	public class OleDbConnectionManager
	{
		/// <param name="reserved">Passed null by every caller.</param>
		public OleDbConnectionManager(string domain, object reserved, string dbFileName)
			: this(DomainUtility.GetDomainPath(domain) + "\\" + dbFileName)
		{
		}

		internal OleDbConnectionManager(string path)
		{
			Connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path);
		}

		internal OleDbConnection Connection { get; }

		/// <summary>Set by the owner after Open(true), so commands of the other classes join it.</summary>
		public OleDbTransaction Transaction { get; set; }
	}

	/// <summary>Data access on one database file given by its full path.</summary>
	public class OleDbBase : IDisposable
	{
		private OleDbConnectionManager manager;
		private OleDbTransaction transaction;
		// The class that opened the file closes it; classes built from a manager leave it open.
		private readonly bool owner;

		public OleDbBase(string path)
		{
			manager = new OleDbConnectionManager(path);
			owner = true;
		}

		internal OleDbBase(OleDbConnectionManager manager)
		{
			this.manager = manager;
		}

		public OleDbTransaction Transaction { get { return transaction; } }

		protected string InitTablePrefix { get { return ""; } }

		/// <summary>Makes this class use the connection of a manager (the one the part's other classes use).</summary>
		public void SetConnectionManager(OleDbConnectionManager manager)
		{
			this.manager = manager;
		}

		public bool Open() { return Open(false); }

		/// <summary>Opens the file; multiTable starts a transaction. False when it cannot be opened.</summary>
		public bool Open(bool multiTable)
		{
			try
			{
				if (manager.Connection.State != ConnectionState.Open) manager.Connection.Open();
				if (multiTable) transaction = manager.Connection.BeginTransaction();
				return true;
			}
			catch
			{
				return false;
			}
		}

		public void Close() { Close(false); }

		/// <summary>Commits (submitChanges) or rolls back the transaction, then closes the file.</summary>
		public void Close(bool submitChanges)
		{
			if (transaction != null)
			{
				if (submitChanges) transaction.Commit();
				else transaction.Rollback();
				if (manager.Transaction == transaction) manager.Transaction = null;
				transaction = null;
			}
			manager.Connection.Close();
		}

		public void Dispose()
		{
			if (owner) Close(false);
		}

		protected OleDbCommand GetCommand(string sql)
		{
			return new OleDbCommand(sql, manager.Connection, transaction ?? manager.Transaction);
		}

		private static string Where(string where)
		{
			return string.IsNullOrEmpty(where) ? "" : " WHERE " + where;
		}

		protected OleDbCommand GetInsert(string table, params string[] fields)
		{
			return GetCommand("INSERT INTO " + table + " (" + string.Join(", ", fields) + ") VALUES (" +
				string.Join(", ", Array.ConvertAll(fields, f => "?")) + ")");
		}

		protected OleDbCommand GetUpdate(string table, string where, params string[] fields)
		{
			return GetCommand("UPDATE " + table + " SET " + string.Join(", ", Array.ConvertAll(fields, f => f + "=?")) + Where(where));
		}

		/// <summary>where null selects all rows.</summary>
		protected OleDbCommand GetSelect(string table, string where, params string[] fields)
		{
			return GetCommand("SELECT " + string.Join(", ", fields) + " FROM " + table + Where(where));
		}

		/// <summary>A join of the tables through the where.</summary>
		protected OleDbCommand GetSelect(string[] tables, string where, params string[] fields)
		{
			return GetSelect(string.Join(", ", tables), where, fields);
		}

		protected OleDbCommand GetDelete(string table, string where)
		{
			return GetCommand("DELETE FROM " + table + Where(where));
		}

		/// <summary>"field=?".</summary>
		protected string GetWhere(string field)
		{
			return field + "=?";
		}

		/// <summary>"f1=? op f2=? ..."; op null is AND.</summary>
		protected string GetWhere(string op, params string[] fields)
		{
			return string.Join(" " + (op ?? "AND") + " ", Array.ConvertAll(fields, GetWhere));
		}

		/// <summary>"table.field".</summary>
		protected string GetField(string table, string field)
		{
			return table + "." + field;
		}

		protected void SetParameter(ref OleDbCommand command, OleDbType type, object value)
		{
			SetParameter(ref command, type, 0, value);
		}

		/// <summary>Binds the next "?" of the command.</summary>
		protected void SetParameter(ref OleDbCommand command, OleDbType type, int size, object value)
		{
			command.Parameters.Add(new OleDbParameter { OleDbType = type, Size = size, Value = value ?? DBNull.Value });
		}

		/// <summary>Runs the command; false when it failed.</summary>
		protected bool ExeCommand(OleDbCommand command)
		{
			try
			{
				command.ExecuteNonQuery();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>True when the command reads a row.</summary>
		protected bool Exist(OleDbCommand command)
		{
			try
			{
				using (OleDbDataReader reader = command.ExecuteReader())
					return reader.Read();
			}
			catch
			{
				return false;
			}
		}

		protected bool Exist(string table, string where)
		{
			return Exist(GetSelect(table, where, "*"));
		}

		protected DataTable GetData(OleDbCommand command)
		{
			var table = new DataTable();
			new OleDbDataAdapter { SelectCommand = command }.Fill(table);
			return table;
		}

		protected DataTable GetData(string table, string fields)
		{
			return GetData(GetSelect(table, null, fields));
		}
	}

	/// <summary>Data access on a database file of a domain's folder, or on the connection of a manager.</summary>
	public class OleDbDomainBase : OleDbBase
	{
		public OleDbDomainBase(string dbFileName, string domain)
			: base(DomainUtility.GetDomainPath(domain) + "\\" + dbFileName)
		{
		}

		public OleDbDomainBase(OleDbConnectionManager manager)
			: base(manager)
		{
		}
	}
}
