// Stand-in for the host SDK's mail store. Each user has a folder <DomainPath>\Mailbox\Users\<user>
// holding the index Msgs.mdb (an SQLite file, table Messages) and one <ID>.msg file of raw
// RFC 822 text per message. Mail to relay is queued as <DomainPath>\Mailbox\SmtpOut\<Guid>.msg.
using System;
using System.IO;
using Mono.Data.Sqlite;
using WB.Library.Mime;

namespace WB.Library
{
	[Flags]
	public enum MessageStatus
	{
		NotSeen = 1,
		Unread = NotSeen,
		Read = 2,
		SeenMask = Read,
		Flagged = 4
	}

	/// <summary>The index row of one stored message, and its raw text.</summary>
	public class MailMessage
	{
		public string From = "";
		public string To = "";
		public string Topic = "";
		public DateTime Date = DateTime.Now;
		/// <summary>The raw message.</summary>
		public byte[] Body;
		/// <summary>The ID the store gave the message when it was saved.</summary>
		public Guid MsgID;

		public MailMessage()
		{
		}

		public MailMessage(MimeParser parser)
		{
			From = parser.From;
			To = string.Join(";", parser.To);
			Topic = parser.Subject;
			Body = parser.Buffer;
		}
	}

	/// <summary>One user's mailbox in one domain.</summary>
	public class MessageSystem
	{
		/// <summary>Taken around every change of a store, so sessions on other threads do not collide.</summary>
		internal static readonly object Sync = new object();

		/// <summary>The user may be given as user@domain; only the local part is kept.</summary>
		public MessageSystem(string user, string domain)
		{
			int at = user.IndexOf('@');
			User = at >= 0 ? user.Substring(0, at) : user;
			Domain = domain;
			MailManager = new MailManager(this);
		}

		public string User { get; private set; }

		public string Domain { get; private set; }

		public MailManager MailManager { get; private set; }

		/// <summary>The user's folder. User ids are case-insensitive, so the folder name is lower case.</summary>
		public static string GetMailFolder(string user, string domain)
		{
			return DomainUtility.GetDomainPath(domain) + "\\Mailbox\\Users\\" + user.ToLowerInvariant();
		}

		public string Folder
		{
			get { return GetMailFolder(User, Domain); }
		}

		/// <summary>Creates the user's folder and its index if they do not exist yet.</summary>
		public void MakeSure()
		{
			lock (Sync)
			{
				Directory.CreateDirectory(Folder);
				using (SqliteConnection connection = Open())
				using (SqliteCommand command = connection.CreateCommand())
				{
					command.CommandText =
						"CREATE TABLE IF NOT EXISTS Messages (ID TEXT PRIMARY KEY, Folder TEXT, [From] TEXT, " +
						"Topic TEXT, Date DATETIME, Size INTEGER, Status INTEGER)";
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Opens the index. SQLite is native code and does not see Mono's path mapping, so the
		/// path gets the platform's separator.
		/// </summary>
		internal SqliteConnection Open()
		{
			string path = (Folder + "\\Msgs.mdb").Replace('\\', Path.DirectorySeparatorChar);
			SqliteConnection connection = new SqliteConnection("Data Source=" + path);
			connection.Open();
			return connection;
		}
	}

	public class MailManager
	{
		private readonly MessageSystem system;

		internal MailManager(MessageSystem system)
		{
			this.system = system;
		}

		/// <summary>Stores the message's raw text in the given folder of the mailbox and returns its new ID.</summary>
		public Guid SaveMessage(MailMessage msg, string folder, MessageStatus status)
		{
			Guid id = Guid.NewGuid();
			byte[] body = msg.Body ?? new byte[0];
			system.MakeSure();
			lock (MessageSystem.Sync)
			{
				File.WriteAllBytes(system.Folder + "\\" + id + ".msg", body);
				using (SqliteConnection connection = system.Open())
				using (SqliteCommand command = connection.CreateCommand())
				{
					command.CommandText =
						"INSERT INTO Messages (ID, Folder, [From], Topic, Date, Size, Status) " +
						"VALUES (@id, @folder, @from, @topic, @date, @size, @status)";
					command.Parameters.AddWithValue("@id", id.ToString());
					command.Parameters.AddWithValue("@folder", folder);
					command.Parameters.AddWithValue("@from", msg.From ?? "");
					command.Parameters.AddWithValue("@topic", msg.Topic ?? "");
					command.Parameters.AddWithValue("@date", msg.Date);
					command.Parameters.AddWithValue("@size", (long)body.Length);
					command.Parameters.AddWithValue("@status", (int)status);
					command.ExecuteNonQuery();
				}
			}
			return id;
		}

		/// <summary>
		/// Queues a raw message for the relay as <DomainPath>\Mailbox\SmtpOut\<Guid>.msg and
		/// returns that path, or null when it could not be written.
		/// </summary>
		public string SaveSmtpOut(Stream stream)
		{
			try
			{
				string folder = DomainUtility.GetDomainPath(system.Domain) + "\\Mailbox\\SmtpOut";
				Directory.CreateDirectory(folder);
				string name = folder + "\\" + Guid.NewGuid();
				// Written under another name first, so the relay never picks up half a message.
				using (FileStream file = File.Create(name + ".tmp"))
					stream.CopyTo(file);
				File.Move(name + ".tmp", name + ".msg");
				return name + ".msg";
			}
			catch (IOException)
			{
				return null;
			}
			catch (UnauthorizedAccessException)
			{
				return null;
			}
		}
	}
}
