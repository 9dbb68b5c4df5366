// Stand-in for the host SDK's message relay bookkeeping: the interface of the message service,
// and the "Current" (being delivered) and "Failed" (with the recipients still to reach) lists of a
// domain's outgoing mail, kept in the SQLite file <DomainPath>\Mailbox\MessageRelay.mdb. A queued
// mail is known by its file name, a Guid.
using System;
using System.IO;
using Mono.Data.Sqlite;
using WB.Library.MessageRelay.DAL.Connector;
using WB.Library.MessageRelay.DAL.Data;

namespace WB.Library.MessageRelay
{
	/// <summary>What the message service offers other plug-ins; the sender of both events is the RelayMail.</summary>
	public interface IMessageService
	{
		event EventHandler SentError;
		event EventHandler SentSuccessful;
	}
}

namespace WB.Library.MessageRelay.DAL.Connector
{
	public class RelayConnector
	{
		internal static readonly object Sync = new object();

		/// <summary>Opens the domain's relay lists, making the file and its tables when missing.</summary>
		public static SqliteConnection Open(string domain)
		{
			string folder = (DomainUtility.GetDomainPath(domain) + "\\Mailbox").Replace('\\', Path.DirectorySeparatorChar);
			Directory.CreateDirectory(folder);
			SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "MessageRelay.mdb"));
			connection.Open();
			using (SqliteCommand command = connection.CreateCommand())
			{
				command.CommandText =
					"CREATE TABLE IF NOT EXISTS [Current] (ID TEXT PRIMARY KEY, Start DATETIME, [From] TEXT, Receivers TEXT);" +
					"CREATE TABLE IF NOT EXISTS Failed (ID TEXT PRIMARY KEY, Domain TEXT, Date DATETIME, [From] TEXT, Affected TEXT)";
				command.ExecuteNonQuery();
			}
			return connection;
		}

		/// <summary>Runs one statement with parameters given as name, value, name, value, ...; returns the rows changed.</summary>
		internal static int Execute(string domain, string sql, params object[] parameters)
		{
			lock (Sync)
			using (SqliteConnection connection = Open(domain))
			using (SqliteCommand command = connection.CreateCommand())
			{
				command.CommandText = sql;
				for (int i = 0; i + 1 < parameters.Length; i += 2)
					command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
				return command.ExecuteNonQuery();
			}
		}

		internal static object Scalar(string domain, string sql, string name, object value)
		{
			lock (Sync)
			using (SqliteConnection connection = Open(domain))
			using (SqliteCommand command = connection.CreateCommand())
			{
				command.CommandText = sql;
				command.Parameters.AddWithValue(name, value);
				return command.ExecuteScalar();
			}
		}
	}
}

namespace WB.Library.MessageRelay.DAL.Data
{
	public class CurrentData
	{
		public CurrentData(FileInfo file, DateTime start, string from, string receivers)
		{
			ID = Path.GetFileNameWithoutExtension(file.Name).ToLowerInvariant();
			Start = start;
			From = from;
			Receivers = receivers;
		}

		public string ID { get; private set; }
		public DateTime Start { get; private set; }
		public string From { get; private set; }
		public string Receivers { get; private set; }
	}

	public class FailedData
	{
		public FailedData(FileInfo file, string domain, DateTime date, string from, string[] affectedEmails)
		{
			ID = new Guid(Path.GetFileNameWithoutExtension(file.Name));
			Domain = domain;
			Date = date;
			From = from;
			AffectedEmails = affectedEmails;
		}

		public Guid ID { get; private set; }
		public string Domain { get; private set; }
		public DateTime Date { get; private set; }
		public string From { get; private set; }
		public string[] AffectedEmails { get; private set; }
	}
}

namespace WB.Library.MessageRelay.DAL.Manager
{
	public class CurrentMailManager
	{
		private readonly string domain;

		public CurrentMailManager(string domain) { this.domain = domain; }

		public bool Clear()
		{
			try { RelayConnector.Execute(domain, "DELETE FROM [Current]"); return true; }
			catch { return false; }
		}

		public bool Add(CurrentData data)
		{
			try
			{
				return RelayConnector.Execute(domain, "INSERT OR REPLACE INTO [Current] (ID, Start, [From], Receivers) VALUES (@id, @start, @from, @rcpt)",
					"@id", data.ID, "@start", data.Start, "@from", data.From ?? "", "@rcpt", data.Receivers ?? "") == 1;
			}
			catch { return false; }
		}

		public bool Remove(string id)
		{
			try { return RelayConnector.Execute(domain, "DELETE FROM [Current] WHERE ID = @id", "@id", id) == 1; }
			catch { return false; }
		}
	}

	public class FailedMailManager
	{
		private readonly string domain;

		public FailedMailManager(string domain) { this.domain = domain; }

		public bool Add(FailedData data)
		{
			try
			{
				return RelayConnector.Execute(domain, "INSERT OR REPLACE INTO Failed (ID, Domain, Date, [From], Affected) VALUES (@id, @domain, @date, @from, @affected)",
					"@id", data.ID.ToString(), "@domain", data.Domain ?? "", "@date", data.Date, "@from", data.From ?? "",
					"@affected", string.Join(";", data.AffectedEmails ?? new string[0])) == 1;
			}
			catch { return false; }
		}

		public bool Delete(Guid id)
		{
			try { return RelayConnector.Execute(domain, "DELETE FROM Failed WHERE ID = @id", "@id", id.ToString()) == 1; }
			catch { return false; }
		}

		public bool Exist(Guid id)
		{
			return RelayConnector.Scalar(domain, "SELECT COUNT(*) FROM Failed WHERE ID = @id", "@id", id.ToString()).ToString() != "0";
		}

		/// <summary>The recipients a failed mail has still to reach, or null when it is not in the list.</summary>
		public string[] GetAffectedEmails(Guid id)
		{
			object affected = RelayConnector.Scalar(domain, "SELECT Affected FROM Failed WHERE ID = @id", "@id", id.ToString());
			return affected == null || affected is DBNull ? null : ((string)affected).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
