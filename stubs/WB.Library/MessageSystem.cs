// Stand-in for the host SDK's mail store. Each user has a folder <DomainPath>\Mailbox\Users\<user>
// holding the index Msgs.mdb (an SQLite file, tables Messages and Folders) and one <ID>.msg file of
// raw RFC 822 text per message. Mail to relay is queued as <DomainPath>\Mailbox\SmtpOut\<Guid>.msg.
using System;
using System.Collections.Generic;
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
		/// <summary>The ID of a message read from the index.</summary>
		public Guid ID;
		public string Folder = "";
		public string From = "";
		public string To = "";
		public string Topic = "";
		public DateTime Date = DateTime.Now;
		/// <summary>The size of the raw message in bytes.</summary>
		public long Size;
		public MessageStatus Status;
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

		/// <summary>The flag is not used: the callers make the folders with MakeSure.</summary>
		public MessageSystem(string user, string domain, bool flag) : this(user, domain)
		{
		}

		public QuotaManager QuotaManager { get { return new QuotaManager(this); } }

		public FolderManager FolderManager { get { return new FolderManager(this); } }

		public bool UserFoldersExist { get { return File.Exists(Folder + "\\Msgs.mdb"); } }

		public void CreateUserFolders() { MakeSure(); }

		private static readonly string[] DomainFolders = { "Mailbox", "Mailbox\\Retry", "Mailbox\\SmtpOut", "Mailbox\\Users" };

		/// <summary>Whether the domain's Mailbox folder and its Retry, SmtpOut and Users folders exist.</summary>
		public static bool IsDomainFoldersOK(string domain)
		{
			foreach (string folder in DomainFolders)
				if (!Directory.Exists(DomainUtility.GetDomainPath(domain) + "\\" + folder)) return false;
			return true;
		}

		public static void CreateDomainFolders(string domain)
		{
			foreach (string folder in DomainFolders)
				Directory.CreateDirectory(DomainUtility.GetDomainPath(domain) + "\\" + folder);
		}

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
						"Topic TEXT, Date DATETIME, Size INTEGER, Status INTEGER); " +
						"CREATE TABLE IF NOT EXISTS Folders (Name TEXT PRIMARY KEY); " +
						"INSERT OR IGNORE INTO Folders (Name) VALUES ('Inbox'), ('Sent'), ('Trash')";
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

		/// <summary>The messages of one folder of the mailbox, oldest first.</summary>
		public MailMessage[] GetMails(string folder)
		{
			return Select("WHERE Folder = @folder", folder, 0);
		}

		/// <summary>All the messages of the mailbox, oldest first.</summary>
		public MailMessage[] GetMails()
		{
			return Select("", null, 0);
		}

		/// <summary>The messages of one folder whose status is exactly the given one.</summary>
		public MailMessage[] GetMails(MessageStatus status, string folder)
		{
			return Select("WHERE Folder = @folder AND Status = @status", folder, (int)status);
		}

		private MailMessage[] Select(string where, string folder, int status)
		{
			List<MailMessage> list = new List<MailMessage>();
			system.MakeSure();
			lock (MessageSystem.Sync)
			{
				using (SqliteConnection connection = system.Open())
				using (SqliteCommand command = connection.CreateCommand())
				{
					command.CommandText =
						"SELECT ID, Folder, [From], Topic, Date, Size, Status FROM Messages " + where + " ORDER BY rowid";
					command.Parameters.AddWithValue("@folder", folder);
					command.Parameters.AddWithValue("@status", status);
					using (SqliteDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							MailMessage msg = new MailMessage();
							msg.ID = new Guid(reader.GetString(0));
							msg.Folder = reader.GetString(1);
							msg.From = reader.GetString(2);
							msg.Topic = reader.GetString(3);
							msg.Date = reader.GetDateTime(4);
							msg.Size = reader.GetInt64(5);
							msg.Status = (MessageStatus)reader.GetInt32(6);
							list.Add(msg);
						}
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>The raw text of a message, or null when there is no such message.</summary>
		public byte[] ReadMessage(string id)
		{
			return ReadMessage(new Guid(id));
		}

		public byte[] ReadMessage(Guid id)
		{
			string file = system.Folder + "\\" + id + ".msg";
			lock (MessageSystem.Sync)
				return File.Exists(file) ? File.ReadAllBytes(file) : null;
		}

		/// <summary>
		/// Moves the given messages of a folder to Trash; from Trash it removes them for good. False
		/// when one of them was not there.
		/// </summary>
		public bool DeleteMails(string[] ids, string folder)
		{
			if (!string.Equals(folder, "Trash", StringComparison.OrdinalIgnoreCase))
				return Update(ids, "Folder = @value", "Trash", " AND Folder = @folder", folder);
			return Remove(ids, folder);
		}

		/// <summary>Removes the given messages of a folder, index rows and files; false when one of them was not there.</summary>
		internal bool Remove(string[] ids, string folder)
		{
			bool all = true;
			system.MakeSure();
			lock (MessageSystem.Sync)
			{
				using (SqliteConnection connection = system.Open())
				{
					foreach (string id in ids)
					{
						Guid guid = new Guid(id);
						using (SqliteCommand command = connection.CreateCommand())
						{
							command.CommandText = "DELETE FROM Messages WHERE ID = @id AND Folder = @folder";
							command.Parameters.AddWithValue("@id", guid.ToString());
							command.Parameters.AddWithValue("@folder", folder);
							if (command.ExecuteNonQuery() == 0)
							{
								all = false;
								continue;
							}
						}
						File.Delete(system.Folder + "\\" + guid + ".msg");
					}
				}
			}
			return all;
		}

		/// <summary>The size in bytes of all the messages of the mailbox.</summary>
		public long GetMailsSize()
		{
			system.MakeSure();
			lock (MessageSystem.Sync)
			{
				using (SqliteConnection connection = system.Open())
				using (SqliteCommand command = connection.CreateCommand())
				{
					command.CommandText = "SELECT COALESCE(SUM(Size), 0) FROM Messages";
					return Convert.ToInt64(command.ExecuteScalar());
				}
			}
		}

		/// <summary>Removes the messages of a folder dated before the given time; returns how many.</summary>
		public int DeletePermanently(string folder, DateTime olderThan)
		{
			List<string> ids = new List<string>();
			foreach (MailMessage msg in GetMails(folder))
				if (msg.Date < olderThan) ids.Add(msg.ID.ToString());
			Remove(ids.ToArray(), folder);
			return ids.Count;
		}

		/// <summary>The folder of a message, or null when there is no such message.</summary>
		public string GetMailFolder(string id)
		{
			system.MakeSure();
			lock (MessageSystem.Sync)
			{
				using (SqliteConnection connection = system.Open())
				using (SqliteCommand command = connection.CreateCommand())
				{
					command.CommandText = "SELECT Folder FROM Messages WHERE ID = @id";
					command.Parameters.AddWithValue("@id", new Guid(id).ToString());
					return command.ExecuteScalar() as string;
				}
			}
		}

		/// <summary>The number of unread messages of each folder that has any.</summary>
		public Dictionary<string, int> GetUnreadMailsFolderInfo()
		{
			Dictionary<string, int> info = new Dictionary<string, int>();
			foreach (MailMessage msg in GetMails())
				if ((msg.Status & MessageStatus.NotSeen) != 0)
					info[msg.Folder] = info.ContainsKey(msg.Folder) ? info[msg.Folder] + 1 : 1;
			return info;
		}

		public bool MarkAsRead(string[] ids)
		{
			return Update(ids, "Status = (Status & ~1) | 2", null, "", null);
		}

		public bool MarkAsUnread(string[] ids)
		{
			return Update(ids, "Status = (Status & ~2) | 1", null, "", null);
		}

		public bool MarkAsFlag(string[] ids)
		{
			return Update(ids, "Status = Status | 4", null, "", null);
		}

		public bool MarkAsUnflag(string[] ids)
		{
			return Update(ids, "Status = Status & ~4", null, "", null);
		}

		/// <summary>Moves the given messages to a folder; false when there is no folder or one of them was not there.</summary>
		public bool MoveMails(string[] ids, string toFolder)
		{
			if (string.IsNullOrEmpty(toFolder)) return false;
			return Update(ids, "Folder = @value", toFolder, "", null);
		}

		/// <summary>Moves all the messages of a folder to another folder that does not exist yet.</summary>
		public bool MoveMails(string fromFolder, string toFolder)
		{
			if (Array.Exists(system.FolderManager.GetFolders(), f => string.Equals(f, toFolder, StringComparison.OrdinalIgnoreCase)))
				return false;
			List<string> ids = new List<string>();
			foreach (MailMessage msg in GetMails(fromFolder)) ids.Add(msg.ID.ToString());
			return Update(ids.ToArray(), "Folder = @value", toFolder, "", null);
		}

		/// <summary>Sets "set" on the index rows of the given messages (and "where"); false when one of them was not there.</summary>
		private bool Update(string[] ids, string set, string value, string where, string folder)
		{
			bool all = true;
			system.MakeSure();
			lock (MessageSystem.Sync)
			{
				using (SqliteConnection connection = system.Open())
				{
					foreach (string id in ids)
					{
						using (SqliteCommand command = connection.CreateCommand())
						{
							command.CommandText = "UPDATE Messages SET " + set + " WHERE ID = @id" + where;
							command.Parameters.AddWithValue("@id", new Guid(id).ToString());
							command.Parameters.AddWithValue("@value", value);
							command.Parameters.AddWithValue("@folder", folder);
							if (command.ExecuteNonQuery() == 0) all = false;
						}
					}
				}
			}
			return all;
		}

		public bool PutMessageInMailBox(string from, string subject, string body)
		{
			return PutMessageInMailBox(from, subject, body, null);
		}

		/// <summary>Puts a new HTML message, with the given files attached, into the Inbox of the mailbox.</summary>
		public bool PutMessageInMailBox(string from, string subject, string body, string[] attachFiles)
		{
			try
			{
				MimeKit.BodyBuilder builder = new MimeKit.BodyBuilder { HtmlBody = body };
				foreach (string file in attachFiles ?? new string[0])
					builder.Attachments.Add(Path.GetFileName(file.Replace('\\', Path.DirectorySeparatorChar)), File.ReadAllBytes(file));
				MimeKit.MimeMessage message = new MimeKit.MimeMessage();
				message.From.Add(MimeKit.MailboxAddress.Parse(from));
				message.To.Add(MimeKit.MailboxAddress.Parse(system.User + "@" + system.Domain));
				message.Subject = subject;
				message.Body = builder.ToMessageBody();
				MemoryStream raw = new MemoryStream();
				message.WriteTo(raw);
				SaveMessage(new MailMessage(new MimeParser(raw.ToArray())), "Inbox", MessageStatus.Unread);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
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

	/// <summary>
	/// Hands a message on to its receivers: a receiver of the domain whose account exists gets it in
	/// the Inbox (without the Bcc header), the others are reached through one copy queued in SmtpOut.
	/// </summary>
	public class MailDistributer
	{
		private readonly MimeParser parser;
		private readonly string[] receivers;
		private readonly IWBServer wb;
		private readonly string domain;

		public MailDistributer(MimeParser parser, string[] receivers, IWBServer wb, string domain)
		{
			this.parser = parser;
			this.receivers = receivers;
			this.wb = wb;
			this.domain = domain;
		}

		/// <summary>For the plug-in of the session, in the session's domain.</summary>
		public MailDistributer(MimeParser parser, string[] receivers, IWBServer wb, WB.Library.Service.Session session)
			: this(parser, receivers, wb, session.Domain)
		{
		}

		/// <summary>The plug-in is not needed to hand the message on.</summary>
		public MailDistributer(MimeParser parser, string[] receivers, IWBServer wb, WB.Library.Service.Session session, WB.Library.Service.WBPluginBase plugin)
			: this(parser, receivers, wb, session.Domain)
		{
		}

		/// <summary>The receivers the message was delivered or queued for.</summary>
		public string[] Sent { get; private set; } = new string[0];

		public void Distribute()
		{
			List<string> sent = new List<string>();
			List<string> remote = new List<string>();
			foreach (string receiver in receivers)
			{
				EAddress address = new EAddress(receiver);
				if (!string.Equals(address.Domain, domain, StringComparison.OrdinalIgnoreCase))
					remote.Add(address.Email);
				else if (wb.Management.User.AuthUser(1, address.Mailbox, "", domain))
				{
					MimeKit.MimeMessage message = MimeKit.MimeMessage.Load(new MemoryStream(parser.Buffer));
					message.Bcc.Clear();
					MemoryStream raw = new MemoryStream();
					message.WriteTo(raw);
					MailMessage mail = new MailMessage(parser);
					mail.Body = raw.ToArray();
					new MessageSystem(address.Mailbox, domain).MailManager.SaveMessage(mail, "Inbox", MessageStatus.Unread);
					sent.Add(address.Email);
				}
			}
			if (remote.Count > 0 && new MessageSystem(parser.From, domain).MailManager.SaveSmtpOut(new MemoryStream(parser.Buffer)) != null)
				sent.AddRange(remote);
			Sent = sent.ToArray();
		}

		/// <summary>Sends the message to receivers outside the domain (queued in SmtpOut) as Distribute does, and to local ones.</summary>
		public void SendInternetEmails()
		{
			Distribute();
		}
	}

	/// <summary>The folders of a mailbox, kept in the index; Inbox, Sent and Trash always exist.</summary>
	public class FolderManager
	{
		private readonly MessageSystem system;

		internal FolderManager(MessageSystem system)
		{
			this.system = system;
		}

		/// <summary>The folder names, Inbox, Sent and Trash first, then in the order they were made.</summary>
		public string[] GetFolders()
		{
			List<string> folders = new List<string>();
			system.MakeSure();
			lock (MessageSystem.Sync)
			{
				using (SqliteConnection connection = system.Open())
				using (SqliteCommand command = connection.CreateCommand())
				{
					command.CommandText = "SELECT Name FROM Folders ORDER BY rowid";
					using (SqliteDataReader reader = command.ExecuteReader())
						while (reader.Read()) folders.Add(reader.GetString(0));
				}
			}
			return folders.ToArray();
		}

		public bool Create(string name)
		{
			return Execute("INSERT OR IGNORE INTO Folders (Name) VALUES (@name)", name, null) > 0;
		}

		public bool Rename(string oldName, string newName)
		{
			return Execute("UPDATE Folders SET Name = @new WHERE Name = @name", oldName, newName) > 0;
		}

		/// <summary>Removes the messages of the folder for good.</summary>
		public bool Empty(string name)
		{
			List<string> ids = new List<string>();
			foreach (MailMessage msg in system.MailManager.GetMails(name)) ids.Add(msg.ID.ToString());
			return system.MailManager.Remove(ids.ToArray(), name);
		}

		/// <summary>Removes the folder with its messages.</summary>
		public bool Delete(string name)
		{
			Empty(name);
			return Execute("DELETE FROM Folders WHERE Name = @name", name, null) > 0;
		}

		private int Execute(string sql, string name, string newName)
		{
			system.MakeSure();
			lock (MessageSystem.Sync)
			{
				using (SqliteConnection connection = system.Open())
				using (SqliteCommand command = connection.CreateCommand())
				{
					command.CommandText = sql;
					command.Parameters.AddWithValue("@name", name);
					command.Parameters.AddWithValue("@new", newName);
					return command.ExecuteNonQuery();
				}
			}
		}
	}

	/// <summary>The mailbox quota of a user: the account's MailboxSize, in KB.</summary>
	public class QuotaManager
	{
		private readonly MessageSystem system;

		internal QuotaManager(MessageSystem system)
		{
			this.system = system;
		}

		/// <summary>The quota in KB; 0 for a user without an account.</summary>
		public long GetMailboxSize()
		{
			UserAccount account = new Accounting(system.Domain).GetUser(system.User);
			return account == null ? 0 : account.MailboxSize;
		}
	}
}
