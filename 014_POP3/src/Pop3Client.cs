using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using WB.Library;
using WB.Library.Service;

namespace POP3.Library
{
	/// <summary>
	/// One POP3 session (RFC 1939) on one channel. The host's reader thread hands in the received
	/// bytes through AddData. After USER/PASS the session works on the Inbox of the user's mailbox
	/// as it was at sign-in; messages marked with DELE are removed only at QUIT.
	/// </summary>
	public class Pop3Client : IDisposable
	{
		private const string Inbox = "Inbox";

		private readonly ServerChannel channel;
		private readonly WBPluginBase plugin;
		private readonly string domain;

		private bool closed;
		/// <summary>The start of a line whose end has not come yet.</summary>
		private MemoryStream pending = new MemoryStream();

		/// <summary>The name given with USER; null until then.</summary>
		private string user;
		private MessageSystem store;
		private MailMessage[] messages;
		private bool[] deleted;

		public Pop3Client(ServerChannel channel, WBPluginBase plugin)
		{
			this.channel = channel;
			this.plugin = plugin;
			this.domain = channel.ServerName.Domain;
			Reply("+OK " + domain + " POP3 server ready");
		}

		/// <summary>True once USER/PASS succeeded.</summary>
		public bool Authenticated { get; private set; }

		/// <summary>The signed-in user; still readable after Dispose.</summary>
		public string UserID { get; private set; }

		/// <summary>Takes one received chunk; lines may be split across chunks.</summary>
		public void AddData(byte[] data)
		{
			int start = 0;
			for (int i = 0; i < data.Length && !closed; i++)
			{
				if (data[i] != '\n')
					continue;
				pending.Write(data, start, i - start);
				start = i + 1;
				string line = Encoding.UTF8.GetString(pending.ToArray()).TrimEnd('\r');
				pending.SetLength(0);
				Command(line);
			}
			if (!closed)
				pending.Write(data, start, data.Length - start);
		}

		/// <summary>Ends the session; marked messages stay in the mailbox unless QUIT removed them.</summary>
		public void Dispose()
		{
			closed = true;
			pending = null;
			store = null;
			messages = null;
			deleted = null;
		}

		#region Commands

		private void Command(string line)
		{
			string verb = line.Trim();
			string args = "";
			int space = verb.IndexOf(' ');
			if (space >= 0)
			{
				args = verb.Substring(space + 1).Trim();
				verb = verb.Substring(0, space);
			}
			verb = verb.ToUpperInvariant();

			if (verb == "QUIT")
			{
				Quit();
				return;
			}
			if (!Authenticated)
			{
				switch (verb)
				{
					case "USER":
						User(args);
						break;
					case "PASS":
						Pass(args);
						break;
					default:
						Reply("-ERR Sign in first with USER and PASS");
						break;
				}
				return;
			}
			switch (verb)
			{
				case "STAT":
					Stat();
					break;
				case "LIST":
					List(args);
					break;
				case "UIDL":
					Uidl(args);
					break;
				case "RETR":
					Retr(args);
					break;
				case "TOP":
					Top(args);
					break;
				case "DELE":
					Dele(args);
					break;
				case "RSET":
					for (int i = 0; i < deleted.Length; i++)
						deleted[i] = false;
					Reply("+OK " + messages.Length + " messages");
					break;
				case "NOOP":
					Reply("+OK");
					break;
				case "USER":
				case "PASS":
					Reply("-ERR Already signed in");
					break;
				default:
					Reply("-ERR Command unrecognized");
					break;
			}
		}

		private void User(string args)
		{
			if (args.Length == 0)
			{
				Reply("-ERR Syntax: USER name");
				return;
			}
			user = args;
			Reply("+OK Send PASS");
		}

		/// <summary>
		/// Checks the password with the host's accounts. The name is a user of the served domain,
		/// given as user or user@domain.
		/// </summary>
		private void Pass(string args)
		{
			if (user == null)
			{
				Reply("-ERR Send USER first");
				return;
			}
			string name = user;
			user = null;
			int at = name.LastIndexOf('@');
			if (at >= 0 && string.Equals(name.Substring(at + 1), domain, StringComparison.OrdinalIgnoreCase))
				name = name.Substring(0, at);
			if (name.Length == 0 || !plugin.WB.Management.User.AuthUser(2, name, args, domain))
			{
				Reply("-ERR Invalid user name or password");
				return;
			}
			store = new MessageSystem(name, domain);
			store.MakeSure();
			messages = store.MailManager.GetMails(Inbox);
			deleted = new bool[messages.Length];
			UserID = name;
			Authenticated = true;
			plugin.WB.Management.User.SignIn(UserID, domain, plugin.Info.Name);
			Reply("+OK " + messages.Length + " messages");
		}

		private void Stat()
		{
			int count = 0;
			long size = 0;
			for (int i = 0; i < messages.Length; i++)
			{
				if (deleted[i])
					continue;
				count++;
				size += messages[i].Size;
			}
			Reply("+OK " + count + " " + size);
		}

		private void List(string args)
		{
			if (args.Length > 0)
			{
				int i = Number(args);
				if (i >= 0)
					Reply("+OK " + (i + 1) + " " + messages[i].Size);
				return;
			}
			StringBuilder text = new StringBuilder("+OK\r\n");
			for (int i = 0; i < messages.Length; i++)
				if (!deleted[i])
					text.Append((i + 1) + " " + messages[i].Size + "\r\n");
			text.Append(".");
			Reply(text.ToString());
		}

		private void Uidl(string args)
		{
			if (args.Length > 0)
			{
				int i = Number(args);
				if (i >= 0)
					Reply("+OK " + (i + 1) + " " + messages[i].ID.ToString("N"));
				return;
			}
			StringBuilder text = new StringBuilder("+OK\r\n");
			for (int i = 0; i < messages.Length; i++)
				if (!deleted[i])
					text.Append((i + 1) + " " + messages[i].ID.ToString("N") + "\r\n");
			text.Append(".");
			Reply(text.ToString());
		}

		private void Retr(string args)
		{
			int i = Number(args);
			if (i >= 0)
				SendMessage(i, -1);
		}

		private void Top(string args)
		{
			string[] parts = args.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			int lines;
			if (parts.Length != 2 || !int.TryParse(parts[1], out lines) || lines < 0)
			{
				Reply("-ERR Syntax: TOP msg n");
				return;
			}
			int i = Number(parts[0]);
			if (i >= 0)
				SendMessage(i, lines);
		}

		private void Dele(string args)
		{
			int i = Number(args);
			if (i < 0)
				return;
			deleted[i] = true;
			Reply("+OK message " + (i + 1) + " deleted");
		}

		/// <summary>Outside a signed-in session just closes; inside, removes the marked messages first (UPDATE state).</summary>
		private void Quit()
		{
			if (!Authenticated)
			{
				Reply("+OK " + domain + " POP3 server signing off");
				Close();
				return;
			}
			List<string> ids = new List<string>();
			for (int i = 0; i < messages.Length; i++)
				if (deleted[i])
					ids.Add(messages[i].ID.ToString());
			bool removed = ids.Count == 0 || store.MailManager.DeleteMails(ids.ToArray(), Inbox);
			Reply(removed ? "+OK " + domain + " POP3 server signing off" : "-ERR Some deleted messages not removed");
			Close();
		}

		#endregion

		#region Helpers

		/// <summary>
		/// The index of the message numbered by args, or -1 after answering -ERR when there is no
		/// such message or it is marked as deleted.
		/// </summary>
		private int Number(string args)
		{
			int n;
			if (!int.TryParse(args, out n) || n < 1 || n > messages.Length)
			{
				Reply("-ERR No such message");
				return -1;
			}
			if (deleted[n - 1])
			{
				Reply("-ERR Message " + n + " already deleted");
				return -1;
			}
			return n - 1;
		}

		/// <summary>
		/// Sends a message as a multi-line reply: all of it, or its header and the first bodyLines
		/// lines of its body (bodyLines &gt;= 0). Lines starting with '.' get one more.
		/// </summary>
		private void SendMessage(int i, int bodyLines)
		{
			byte[] raw = store.MailManager.ReadMessage(messages[i].ID);
			if (raw == null)
			{
				Reply("-ERR Message " + (i + 1) + " is gone");
				return;
			}
			MemoryStream text = new MemoryStream();
			Write(text, "+OK " + raw.Length + " octets\r\n");
			bool body = false;
			int start = 0;
			while (start < raw.Length)
			{
				int end = Array.IndexOf(raw, (byte)'\n', start);
				int next = end < 0 ? raw.Length : end + 1;
				int length = (end < 0 ? raw.Length : end) - start;
				if (length > 0 && raw[start + length - 1] == '\r')
					length--;
				if (body && bodyLines >= 0 && bodyLines-- == 0)
					break;
				if (length > 0 && raw[start] == '.')
					text.WriteByte((byte)'.');
				text.Write(raw, start, length);
				Write(text, "\r\n");
				if (length == 0)
					body = true;
				start = next;
			}
			Write(text, ".\r\n");
			channel.Send(text.ToArray());
		}

		private static void Write(MemoryStream stream, string text)
		{
			byte[] data = Encoding.ASCII.GetBytes(text);
			stream.Write(data, 0, data.Length);
		}

		private void Reply(string text)
		{
			channel.Send(text + "\r\n");
		}

		private void Close()
		{
			closed = true;
			channel.ResetChannel();
		}

		#endregion
	}
}
