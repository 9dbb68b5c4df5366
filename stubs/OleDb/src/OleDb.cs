// Stand-in for System.Data.OleDb (Mono's own throws NotImplementedException): the same class
// names over SQLite (Mono.Data.Sqlite). A Jet connection string's Data Source names an .mdb file,
// which is an SQLite file here; a missing file fails to open, as with Jet. Parameters are
// positional ("?"). Jet SQL that SQLite does not take is translated: "SELECT [DISTINCT] TOP n ..."
// becomes "SELECT [DISTINCT] ... LIMIT n". Projects compile this file as linked source
// (stubs/OleDb/OleDb.props), so these types win over System.Data.dll's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public enum OleDbType
	{
		/// <summary>
		/// These members take the values 0, 1, 2 and on in declaration order, unlike
		/// System.Data.OleDb, where each member carries its OLE DB type code and the enum has many
		/// more members.
		/// </summary>
		BigInt, Boolean, Char, Date, Guid, Integer, LongVarBinary, LongVarWChar, SmallInt, TinyInt,
		UnsignedTinyInt, VarWChar, WChar
	}

	public sealed class OleDbConnection : DbConnection
	{
		private string connectionString = "";
		internal readonly SqliteConnection Inner = new SqliteConnection();

		public OleDbConnection() { }

		public OleDbConnection(string connectionString) { ConnectionString = connectionString; }

		/// <summary>A Jet provider string; its Data Source (with |DataDirectory|) is the SQLite file.</summary>
		public override string ConnectionString
		{
			get { return connectionString; }
			set
			{
				connectionString = value ?? "";
				var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
				object source;
				string path = builder.TryGetValue("Data Source", out source) ? source.ToString() : "";
				if (path.Contains("|DataDirectory|"))
					path = path.Replace("|DataDirectory|", (AppDomain.CurrentDomain.GetData("DataDirectory") as string) ?? AppDomain.CurrentDomain.BaseDirectory);
				// Only Data Source is used and Provider is ignored, unlike the real connection,
				// which loads the named OLE DB provider and rejects a string without one.
				Inner.ConnectionString = "Data Source=" + path.Replace('\\', '/') + ";FailIfMissing=True";
			}
		}

		public override string Database { get { return ""; } }
		public override string DataSource { get { return Inner.DataSource; } }
		public override string ServerVersion { get { return Inner.ServerVersion; } }
		public override ConnectionState State { get { return Inner.State; } }

		public override void Open() { Inner.Open(); }
		public override void Close() { Inner.Close(); }
		public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }

		public new OleDbTransaction BeginTransaction() { return new OleDbTransaction(this, Inner.BeginTransaction()); }

		/// <summary>
		/// The isolation level is dropped here, while the real connection passes it on to the
		/// provider.
		/// </summary>
		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return BeginTransaction(); }

		protected override DbCommand CreateDbCommand() { return new OleDbCommand("", this); }

		protected override void Dispose(bool disposing)
		{
			if (disposing) Inner.Dispose();
			base.Dispose(disposing);
		}
	}

	public sealed class OleDbTransaction : DbTransaction
	{
		private readonly OleDbConnection connection;
		internal readonly SqliteTransaction Inner;

		internal OleDbTransaction(OleDbConnection connection, SqliteTransaction inner)
		{
			this.connection = connection;
			Inner = inner;
		}

		protected override DbConnection DbConnection { get { return connection; } }
		public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
		public override void Commit() { Inner.Commit(); }
		public override void Rollback() { Inner.Rollback(); }
	}

	public sealed class OleDbParameter : DbParameter
	{
		private OleDbType type = OleDbType.VarWChar;

		public OleDbParameter() { }

		public OleDbParameter(string name, OleDbType dataType) : this(name, dataType, 0) { }

		public OleDbParameter(string name, OleDbType dataType, int size)
		{
			ParameterName = name;
			OleDbType = dataType;
			Size = size;
		}

		public OleDbParameter(string name, OleDbType dataType, int size, ParameterDirection direction, byte precision, byte scale,
			string sourceColumn, DataRowVersion sourceVersion, bool sourceColumnNullMapping, object value)
		{
			// Precision and scale are dropped here, while the real parameter keeps them.
			ParameterName = name;
			OleDbType = dataType;
			Size = size;
			Direction = direction;
			SourceColumn = sourceColumn;
			SourceVersion = sourceVersion;
			SourceColumnNullMapping = sourceColumnNullMapping;
			Value = value;
		}

		public OleDbType OleDbType
		{
			get { return type; }
			set { type = value; }
		}

		public override DbType DbType
		{
			get
			{
				switch (type)
				{
					case OleDbType.BigInt: return DbType.Int64;
					case OleDbType.Boolean: return DbType.Boolean;
					case OleDbType.Date: return DbType.DateTime;
					case OleDbType.Guid: return DbType.Guid;
					case OleDbType.Integer: return DbType.Int32;
					case OleDbType.LongVarBinary: return DbType.Binary;
					case OleDbType.SmallInt: return DbType.Int16;
					case OleDbType.TinyInt: return DbType.SByte;
					case OleDbType.UnsignedTinyInt: return DbType.Byte;
					// Char and WChar map to String here, where the real parameter gives
					// AnsiStringFixedLength and StringFixedLength.
					default: return DbType.String;
				}
			}
			// Setting DbType throws here, while the real parameter sets a matching OleDbType.
			set { throw new NotSupportedException(); }
		}

		public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
		public override bool IsNullable { get; set; }
		public override string ParameterName { get; set; } = "";
		public override int Size { get; set; }
		public override string SourceColumn { get; set; } = "";
		public override bool SourceColumnNullMapping { get; set; }
		public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
		public override object Value { get; set; }
		public override void ResetDbType() { type = OleDbType.VarWChar; }
	}

	public sealed class OleDbParameterCollection : DbParameterCollection
	{
		private readonly List<OleDbParameter> list = new List<OleDbParameter>();

		public OleDbParameter Add(OleDbParameter value) { list.Add(value); return value; }

		public new OleDbParameter this[int index]
		{
			get { return list[index]; }
			set { list[index] = value; }
		}

		public override int Count { get { return list.Count; } }
		public override object SyncRoot { get { return list; } }
		public override bool IsFixedSize { get { return false; } }
		public override bool IsReadOnly { get { return false; } }
		public override bool IsSynchronized { get { return false; } }

		public override int Add(object value) { list.Add((OleDbParameter)value); return list.Count - 1; }
		public override void AddRange(Array values) { foreach (object v in values) Add(v); }
		public override void Clear() { list.Clear(); }
		public override bool Contains(object value) { return list.Contains(value as OleDbParameter); }
		public override bool Contains(string value) { return IndexOf(value) >= 0; }
		public override void CopyTo(Array array, int index) { ((ICollection)list).CopyTo(array, index); }
		public override IEnumerator GetEnumerator() { return list.GetEnumerator(); }
		public override int IndexOf(object value) { return list.IndexOf(value as OleDbParameter); }
		public override int IndexOf(string parameterName) { return list.FindIndex(p => p.ParameterName == parameterName); }
		public override void Insert(int index, object value) { list.Insert(index, (OleDbParameter)value); }
		public override void Remove(object value) { list.Remove(value as OleDbParameter); }
		public override void RemoveAt(int index) { list.RemoveAt(index); }
		public override void RemoveAt(string parameterName) { list.RemoveAt(IndexOf(parameterName)); }
		protected override DbParameter GetParameter(int index) { return list[index]; }
		protected override DbParameter GetParameter(string parameterName) { return list[IndexOf(parameterName)]; }
		protected override void SetParameter(int index, DbParameter value) { list[index] = (OleDbParameter)value; }
		protected override void SetParameter(string parameterName, DbParameter value) { list[IndexOf(parameterName)] = (OleDbParameter)value; }
	}

	public sealed class OleDbCommand : DbCommand
	{
		private static readonly Regex Top = new Regex(@"^\s*SELECT\s+(DISTINCT\s+)?TOP\s+(\d+)\s+", RegexOptions.IgnoreCase);
		private readonly OleDbParameterCollection parameters = new OleDbParameterCollection();

		public OleDbCommand() { }

		public OleDbCommand(string cmdText) { CommandText = cmdText; }

		public OleDbCommand(string cmdText, OleDbConnection connection) : this(cmdText) { Connection = connection; }

		public OleDbCommand(string cmdText, OleDbConnection connection, OleDbTransaction transaction) : this(cmdText, connection) { Transaction = transaction; }

		public override string CommandText { get; set; } = "";
		public override int CommandTimeout { get; set; } = 30;
		public override CommandType CommandType { get; set; } = CommandType.Text;
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }
		public new OleDbConnection Connection { get; set; }
		public new OleDbTransaction Transaction { get; set; }
		public new OleDbParameterCollection Parameters { get { return parameters; } }

		protected override DbConnection DbConnection
		{
			get { return Connection; }
			set { Connection = (OleDbConnection)value; }
		}

		protected override DbTransaction DbTransaction
		{
			get { return Transaction; }
			set { Transaction = (OleDbTransaction)value; }
		}

		protected override DbParameterCollection DbParameterCollection { get { return parameters; } }

		/// <summary>The SQLite command for the Jet text, with the parameters in order.</summary>
		private SqliteCommand Sqlite()
		{
			// CommandType and CommandTimeout are never read, so the text always runs as plain SQL;
			// the real command also handles StoredProcedure and TableDirect.
			string sql = CommandText;
			Match top = Top.Match(sql);
			if (top.Success)
				sql = "SELECT " + top.Groups[1].Value + sql.Substring(top.Length).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[2].Value;
			// A null Connection gives a NullReferenceException here, where the real command throws
			// InvalidOperationException.
			var command = new SqliteCommand(sql, Connection.Inner);
			if (Transaction != null) command.Transaction = Transaction.Inner;
			foreach (OleDbParameter p in parameters)
			{
				// Only DbType and Value pass to SQLite, so Direction is ignored and output
				// parameters are never written back, unlike the real command.
				SqliteParameter sp = command.CreateParameter();
				sp.DbType = p.DbType;
				sp.Value = p.Value ?? DBNull.Value;
				command.Parameters.Add(sp);
			}
			return command;
		}

		public new OleDbDataReader ExecuteReader() { return new OleDbDataReader(Sqlite().ExecuteReader()); }

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return new OleDbDataReader(Sqlite().ExecuteReader(behavior)); }

		public override int ExecuteNonQuery()
		{
			using (SqliteCommand command = Sqlite()) return command.ExecuteNonQuery();
		}

		public override object ExecuteScalar()
		{
			using (SqliteCommand command = Sqlite()) return command.ExecuteScalar();
		}

		/// <summary>
		/// Cancel and Prepare do nothing here, while the real command asks the provider to cancel
		/// or to prepare the statement.
		/// </summary>
		public override void Cancel() { }
		public override void Prepare() { }
		protected override DbParameter CreateDbParameter() { return new OleDbParameter(); }
	}

	public sealed class OleDbDataReader : DbDataReader
	{
		private readonly SqliteDataReader inner;

		internal OleDbDataReader(SqliteDataReader inner) { this.inner = inner; }

		public override int Depth { get { return inner.Depth; } }
		public override int FieldCount { get { return inner.FieldCount; } }
		public override bool HasRows { get { return inner.HasRows; } }
		public override bool IsClosed { get { return inner.IsClosed; } }
		public override int RecordsAffected { get { return inner.RecordsAffected; } }
		public override object this[int ordinal] { get { return inner[ordinal]; } }
		public override object this[string name] { get { return inner[name]; } }
		public override bool GetBoolean(int ordinal) { return inner.GetBoolean(ordinal); }
		public override byte GetByte(int ordinal) { return inner.GetByte(ordinal); }
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override char GetChar(int ordinal) { return inner.GetChar(ordinal); }
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override string GetDataTypeName(int ordinal) { return inner.GetDataTypeName(ordinal); }
		public override DateTime GetDateTime(int ordinal) { return inner.GetDateTime(ordinal); }
		public override decimal GetDecimal(int ordinal) { return inner.GetDecimal(ordinal); }
		public override double GetDouble(int ordinal) { return inner.GetDouble(ordinal); }
		public override IEnumerator GetEnumerator() { return inner.GetEnumerator(); }
		public override Type GetFieldType(int ordinal) { return inner.GetFieldType(ordinal); }
		public override float GetFloat(int ordinal) { return inner.GetFloat(ordinal); }
		public override Guid GetGuid(int ordinal) { return inner.GetGuid(ordinal); }
		public override short GetInt16(int ordinal) { return inner.GetInt16(ordinal); }
		public override int GetInt32(int ordinal) { return inner.GetInt32(ordinal); }
		public override long GetInt64(int ordinal) { return inner.GetInt64(ordinal); }
		public override string GetName(int ordinal) { return inner.GetName(ordinal); }
		public override int GetOrdinal(string name) { return inner.GetOrdinal(name); }
		public override DataTable GetSchemaTable() { return inner.GetSchemaTable(); }
		public override string GetString(int ordinal) { return inner.GetString(ordinal); }
		public override object GetValue(int ordinal) { return inner.GetValue(ordinal); }
		public override int GetValues(object[] values) { return inner.GetValues(values); }
		public override bool IsDBNull(int ordinal) { return inner.IsDBNull(ordinal); }
		public override bool NextResult() { return inner.NextResult(); }
		public override bool Read() { return inner.Read(); }
		public override void Close() { inner.Close(); }
	}

	/// <summary>Fill and Update come from DbDataAdapter; the commands are typed as OleDb ones.</summary>
	public sealed class OleDbDataAdapter : DbDataAdapter
	{
		public new OleDbCommand SelectCommand
		{
			get { return (OleDbCommand)base.SelectCommand; }
			set { base.SelectCommand = value; }
		}

		public new OleDbCommand InsertCommand
		{
			get { return (OleDbCommand)base.InsertCommand; }
			set { base.InsertCommand = value; }
		}

		public new OleDbCommand UpdateCommand
		{
			get { return (OleDbCommand)base.UpdateCommand; }
			set { base.UpdateCommand = value; }
		}

		public new OleDbCommand DeleteCommand
		{
			get { return (OleDbCommand)base.DeleteCommand; }
			set { base.DeleteCommand = value; }
		}
	}
}
