/*
 * Runs one SMTP server session on a channel. The host feeds received bytes to AddData, which cuts
 * them into lines and routes each one by state to command handling, body collection or an AUTH
 * exchange. Each command gets a default reply and passes through the CommandStarted event, which
 * may refuse it. Handlers then enforce the HELO, MAIL, RCPT, DATA order, the option limits and the
 * validation events. At the final dot the mail goes to local Inboxes and/or the SmtpOut queue. The
 * timers call back on other threads, so every entry point takes the same lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;

using SmtpServer;
using WB.Library;
using WB.Library.Mime;
using WB.Library.Service;

namespace SmtpServer.Library
{
	/// <summary>
	/// One SMTP session on one channel. The host's reader thread hands in the received bytes
	/// through AddData; the two timers run on other threads, so all state is changed under one lock.
	/// Mail for the served domain goes into each recipient's Inbox, other mail into the domain's
	/// SmtpOut queue for the message service to relay.
	/// </summary>
	public class SmtpClient : IDisposable
	{
		/// <summary>
		/// Decides how Line treats the next line. Command parses a verb, Data appends body bytes,
		/// and each Auth state reads one base64 response.
		/// </summary>
		private enum State
		{
			Command,
			Data,
			AuthPlain,
			AuthLoginUser,
			AuthLoginPassword
		}

		/// <summary>
		/// Appended after each stored body line, so stored lines always end in CRLF even when the
		/// client sent a bare LF.
		/// </summary>
		private static readonly byte[] CRLF = { 13, 10 };

		private readonly object sync = new object();
		private readonly ServerChannel channel;
		private readonly WBPluginBase plugin;
		private readonly ISmtpEventsRaiser raiser;
		private readonly SmtpOptions options;
		private readonly string domain;

		private Timer sessionTimer;
		private Timer commandTimer;
		/// <summary>
		/// Set by Close and Dispose. It stops AddData's loop and turns a late timer callback into a
		/// no-op.
		/// </summary>
		private bool closed;
		/// <summary>The start of a line whose end has not come yet.</summary>
		private MemoryStream pending = new MemoryStream();

		private State state = State.Command;
		/// <summary>
		/// Counts replies sent through Bad over the whole session. Nothing resets it, so RSET or a
		/// new HELO does not clear it.
		/// </summary>
		private int badCommands;
		/// <summary>The HELO/EHLO argument; null until the client has sent one.</summary>
		private string helo;
		private bool authenticated;
		/// <summary>
		/// Holds the LOGIN user name between its two steps, then the signed-in name. It is cleared
		/// when a login fails.
		/// </summary>
		private string authUser;

		/// <summary>The reverse-path of the current mail: null outside a mail, "" for the null reverse-path.</summary>
		private string mailFrom;
		/// <summary>
		/// Addresses are compared case-insensitively on add, so the same recipient given twice is
		/// stored once.
		/// </summary>
		private List<string> recipients = new List<string>();
		private MemoryStream message;
		/// <summary>
		/// Set once the body passes the size limit; the lines that follow are dropped until the
		/// final dot.
		/// </summary>
		private bool tooBig;

		public SmtpClient(ServerChannel channel, WBPluginBase plugin, ISmtpEventsRaiser raiser, SmtpOptions options)
		{
			this.channel = channel;
			this.plugin = plugin;
			this.raiser = raiser;
			// The module has no options before its OnStart; such a session runs without limits.
			this.options = options ?? new SmtpOptions();
			this.domain = channel.ServerName.Domain;
			// The timers are created inside the lock, so a callback that fires early waits until
			// the greeting has been sent.
			lock (sync)
			{
				if (this.options.ValidateIncomingIP)
				{
					ValidateIncomingIPEventArgs e = new ValidateIncomingIPEventArgs(domain, channel.ClientIP, true);
					raiser.OnValidateIncomingIP(channel, e);
					// A refused IP gets 554, and the channel is reset before any timer exists, so
					// nothing fires afterwards.
					if (!e.Allow)
					{
						Reply("554 " + domain + " Access denied");
						Close();
						return;
					}
				}
				if (this.options.SessionTimeout > 0)
					sessionTimer = new Timer(SessionExpired, null, this.options.SessionTimeout * 1000L, Timeout.Infinite);
				if (this.options.CommandTimeout > 0)
					commandTimer = new Timer(CommandExpired, null, this.options.CommandTimeout * 1000L, Timeout.Infinite);
				Reply("220 " + domain + " SMTP service ready");
			}
		}

		/// <summary>Takes one received chunk; lines may be split across chunks.</summary>
		public void AddData(byte[] data)
		{
			// Bytes are cut only at LF, and the part after the last LF waits in pending. For
			// example, chunks "HE" and "LO x\r\n" make one line, "HELO x".
			lock (sync)
			{
				int start = 0;
				// Checking closed ends the loop once a line closes the session, so anything after
				// it in the same chunk (such as commands sent after QUIT) is ignored.
				for (int i = 0; i < data.Length && !closed; i++)
				{
					if (data[i] != '\n')
						continue;
					pending.Write(data, start, i - start);
					start = i + 1;
					byte[] line = pending.ToArray();
					pending.SetLength(0);
					int length = line.Length;
					// Only one trailing CR is dropped. The array is passed with a length instead
					// of being copied again.
					if (length > 0 && line[length - 1] == '\r')
						length--;
					Line(line, length);
				}
				if (!closed)
					pending.Write(data, start, data.Length - start);
			}
		}

		public void Dispose()
		{
			lock (sync)
			{
				// Set under the lock, so a timer callback that was waiting on the lock sees closed
				// and returns.
				closed = true;
				StopTimers();
				pending = null;
				message = null;
			}
		}

		#region Lines

		private void Line(byte[] line, int length)
		{
			// Any line, body lines included, restarts the idle countdown.
			if (commandTimer != null)
				commandTimer.Change(options.CommandTimeout * 1000L, Timeout.Infinite);
			if (state == State.Data)
			{
				DataLine(line, length);
				return;
			}
			// Body lines stay as bytes; only command and AUTH lines are decoded as UTF-8.
			string text = Encoding.UTF8.GetString(line, 0, length);
			if (state == State.Command)
				Command(text);
			else
				AuthLine(text.Trim());
		}

		private void Command(string line)
		{
			// The verb is the text before the first space, upper-cased, and args is the trimmed
			// rest. For example, "mail FROM:<a@b>" gives MAIL and "FROM:<a@b>".
			string verb = line.Trim();
			string args = "";
			int space = verb.IndexOf(' ');
			if (space >= 0)
			{
				args = verb.Substring(space + 1).Trim();
				verb = verb.Substring(0, space);
			}
			verb = verb.ToUpperInvariant();
			// AUTH arguments carry credentials, so only the mechanism is logged.
			if (options.FullLog)
				Log(4, "SMTP command", verb == "AUTH" ? "AUTH " + args.Split(' ')[0] : line);

			// The success reply is built before the event so handlers can see it. A handler
			// refuses the command by setting Cancel and may supply its own reply text.
			string reply = DefaultReply(verb, args);
			CommandStartedEventArgs e = new CommandStartedEventArgs(domain, verb, args, reply);
			raiser.OnCommandStarted(channel, e);
			if (e.Cancel)
			{
				// The handler's text is used only when it is not empty and differs from the
				// default; otherwise the reply is 550. A refused command goes through Reply and
				// does not count as bad.
				Reply(e.ReturnedMessage != reply && !string.IsNullOrEmpty(e.ReturnedMessage) ? e.ReturnedMessage : "550 Command refused");
				return;
			}

			switch (verb)
			{
				case "HELO":
				case "EHLO":
					Helo(verb, args, reply);
					break;
				case "MAIL":
					Mail(args, reply);
					break;
				case "RCPT":
					Rcpt(args, reply);
					break;
				case "DATA":
					Data(reply);
					break;
				case "RSET":
					ResetMail();
					Reply(reply);
					break;
				case "NOOP":
					Reply(reply);
					break;
				case "QUIT":
					Reply(reply);
					Close();
					break;
				case "AUTH":
					Auth(args);
					break;
				default:
					Bad(reply);
					break;
			}
		}

		/// <summary>The reply a command gets when it succeeds; handlers of CommandStarted see it.</summary>
		private string DefaultReply(string verb, string args)
		{
			switch (verb)
			{
				case "HELO":
					return "250 " + domain;
				case "EHLO":
					// Every line but the last starts with "250-" and the last with "250 ". For
					// example, with a 10240 KB limit and AUTH on, the lines are "250-domain Hello
					// x", "250-SIZE 10485760" and "250 AUTH PLAIN LOGIN".
					List<string> lines = new List<string>();
					lines.Add(domain + " Hello " + args);
					if (options.MaxMessageSize > 0)
						lines.Add("SIZE " + options.MaxMessageSize * 1024L);
					if (options.AuthenticationNeed)
						lines.Add("AUTH PLAIN LOGIN");
					StringBuilder text = new StringBuilder();
					for (int i = 0; i < lines.Count; i++)
						text.Append(i < lines.Count - 1 ? "250-" + lines[i] + "\r\n" : "250 " + lines[i]);
					return text.ToString();
				case "MAIL":
				case "RCPT":
				case "RSET":
				case "NOOP":
					return "250 OK";
				case "DATA":
					return "354 Start mail input; end with <CRLF>.<CRLF>";
				case "QUIT":
					return "221 " + domain + " Service closing transmission channel";
				case "AUTH":
					return "235 Authentication successful";
				default:
					return "500 Command unrecognized";
			}
		}

		#endregion

		#region Commands

		private void Helo(string verb, string args, string reply)
		{
			if (args.Length == 0)
			{
				Bad("501 Syntax: " + verb + " hostname");
				return;
			}
			helo = args;
			// A new HELO or EHLO drops any mail transaction in progress.
			ResetMail();
			Reply(reply);
		}

		private void Mail(string args, string reply)
		{
			if (helo == null)
			{
				Bad("503 Send HELO or EHLO first");
				return;
			}
			if (mailFrom != null)
			{
				Bad("503 Sender already specified");
				return;
			}
			// Answered with 530 through Reply, not Bad, so it does not count toward the
			// bad-command limit.
			if (options.AuthenticationNeed && !authenticated)
			{
				Reply("530 Authentication required");
				return;
			}
			string parameters = "";
			// Without "FROM:" the address is null and the command gets a syntax error. "<>" parses
			// to "", which passes as the null reverse-path.
			string address = args.StartsWith("FROM:", StringComparison.OrdinalIgnoreCase) ? ParsePath(args.Substring(5), out parameters) : null;
			if (address == null || (address.Length > 0 && !IsAddress(address)))
			{
				Bad("501 Syntax: MAIL FROM:<address>");
				return;
			}
			// SIZE is the only parameter checked. A declared size over the limit is refused before
			// any data arrives; a size that does not parse is ignored.
			foreach (string parameter in parameters.Split(' '))
			{
				long size;
				if (parameter.StartsWith("SIZE=", StringComparison.OrdinalIgnoreCase)
					&& long.TryParse(parameter.Substring(5), out size) && TooBig(size))
				{
					Reply("552 Message size exceeds fixed maximum message size");
					return;
				}
			}
			// The null reverse-path has no address for the subscribers to check.
			if (address.Length > 0)
			{
				ValidateSenderEventArgs e = new ValidateSenderEventArgs(domain, address);
				raiser.OnValidateSender(channel, e);
				if (!e.Allow)
				{
					Reply("550 Sender refused");
					return;
				}
			}
			// The sender is fixed only after every check passes, and the recipient list starts
			// empty for this mail.
			mailFrom = address;
			recipients.Clear();
			Reply(reply);
		}

		private void Rcpt(string args, string reply)
		{
			if (mailFrom == null)
			{
				Bad("503 Need MAIL before RCPT");
				return;
			}
			string parameters = "";
			string address = args.StartsWith("TO:", StringComparison.OrdinalIgnoreCase) ? ParsePath(args.Substring(3), out parameters) : null;
			// A bare local part (such as "postmaster") is a user of the served domain.
			if (address != null && address.Length > 0 && address.IndexOf('@') < 0)
				address = address + "@" + domain;
			if (address == null || !IsAddress(address))
			{
				Bad("501 Syntax: RCPT TO:<address>");
				return;
			}
			// Counts accepted recipients with duplicates already excluded. The 452 goes through
			// Reply, so it does not count as a bad command.
			if (options.MaxRcpt > 0 && recipients.Count >= options.MaxRcpt)
			{
				Reply("452 Too many recipients");
				return;
			}
			// The subscribers split the sender on '@', so the null reverse-path is given to them
			// as the mailer daemon of the client's host.
			string sender = mailFrom.Length > 0 ? mailFrom : "MAILER-DAEMON@" + helo;
			ValidateReceiverEventArgs e = new ValidateReceiverEventArgs(domain, sender, address);
			raiser.OnValidateReceiver(channel, e);
			if (!e.Allow)
			{
				Reply("550 Recipient refused");
				return;
			}
			// A recipient that the receiver check accepted is then checked for mailbox space, and
			// a full mailbox gets 452.
			ValidateMailBoxSizeEventArgs size = new ValidateMailBoxSizeEventArgs(domain, address);
			raiser.OnValidateMailBoxSize(channel, size);
			if (!size.Allow)
			{
				Reply("452 Mailbox full");
				return;
			}
			if (!recipients.Exists(r => string.Equals(r, address, StringComparison.OrdinalIgnoreCase)))
				recipients.Add(address);
			Reply(reply);
		}

		private void Data(string reply)
		{
			if (mailFrom == null)
			{
				Bad("503 Need MAIL before DATA");
				return;
			}
			if (recipients.Count == 0)
			{
				Bad("503 Need RCPT before DATA");
				return;
			}
			// Each DATA gets a fresh buffer. The state switches before the 354 reply goes out, so
			// the next line is read as body.
			message = new MemoryStream();
			tooBig = false;
			state = State.Data;
			Reply(reply);
		}

		private void DataLine(byte[] line, int length)
		{
			// A line holding only "." ends the body, and the state returns to Command before
			// delivery starts.
			if (length == 1 && line[0] == '.')
			{
				state = State.Command;
				EndOfData();
				return;
			}
			if (tooBig)
				return;
			// A leading dot is removed from any other line, so "..x" is stored as ".x" and ".x" as
			// "x".
			int skip = length > 0 && line[0] == '.' ? 1 : 0;
			message.Write(line, skip, length - skip);
			message.Write(CRLF, 0, 2);
			// An over-size message is read to its end and then refused.
			if (TooBig(message.Length))
			{
				tooBig = true;
				// The buffer is emptied at once, so an oversize body does not keep growing in
				// memory.
				message.SetLength(0);
			}
		}

		private void EndOfData()
		{
			byte[] raw = message.ToArray();
			message = null;
			if (tooBig)
				Reply("552 Message size exceeds fixed maximum message size");
			else
			{
				try
				{
					// false, meaning every part was cancelled, gives 554. An exception, such as a
					// failed SmtpOut write, goes to the audit log and gives 451.
					Reply(Deliver(raw) ? "250 OK" : "554 Transaction failed");
				}
				catch (Exception ex)
				{
					plugin.WB.Audit.WriteError(plugin, 6, "smtpserver.dll", "SMTP on " + domain + ": mail not stored", ex.Message);
					Reply("451 Requested action aborted: local error in processing");
				}
			}
			// Runs on every path, so the next mail needs a new MAIL command.
			ResetMail();
		}

		/// <summary>Stores the mail; false when subscribers cancelled every part of it.</summary>
		private bool Deliver(byte[] raw)
		{
			MimeParser mime = new MimeParser(raw);
			List<string> local = new List<string>();
			List<string> remote = new List<string>();
			foreach (string rcpt in recipients)
			{
				if (string.Equals(rcpt.Substring(rcpt.LastIndexOf('@') + 1), domain, StringComparison.OrdinalIgnoreCase))
					local.Add(rcpt);
				else
					remote.Add(rcpt);
			}

			bool stored = false;
			// The local and remote parts are handled separately. A cancelled local save does not
			// stop the relay copy, and stored is true when either part was saved.
			if (local.Count > 0)
			{
				CancelEventArgs e = new CancelEventArgs();
				raiser.OnMailSavingForLocal(mime, e);
				if (!e.Cancel)
				{
					foreach (string rcpt in local)
					{
						// Each local recipient gets its own store and its own MailMessage built
						// from the shared parse.
						MessageSystem store = new MessageSystem(rcpt, domain);
						store.MakeSure();
						store.MailManager.SaveMessage(new MailMessage(mime), "Inbox", MessageStatus.Unread);
					}
					stored = true;
					raiser.OnMailSavedForLocal(mime, EventArgs.Empty);
				}
			}
			if (remote.Count > 0)
			{
				CancelEventArgs e = new CancelEventArgs();
				raiser.OnMailSavingForRelay(mime, e);
				if (!e.Cancel)
				{
					using (MemoryStream stream = new MemoryStream(raw))
					{
						// The raw bytes are queued once for all remote recipients, under the
						// sender's store. A null result is turned into an exception so that
						// EndOfData answers 451.
						if (new MessageSystem(mailFrom, domain).MailManager.SaveSmtpOut(stream) == null)
							throw new IOException("The mail could not be queued in SmtpOut.");
					}
					stored = true;
					raiser.OnMailSavedForRelay(mime, EventArgs.Empty);
				}
			}
			return stored;
		}

		private void Auth(string args)
		{
			// AUTH is offered only when authentication is required; otherwise it counts as a bad
			// command.
			if (!options.AuthenticationNeed)
			{
				Bad("502 Command not implemented");
				return;
			}
			if (helo == null)
			{
				Bad("503 Send EHLO first");
				return;
			}
			if (authenticated)
			{
				Bad("503 Already authenticated");
				return;
			}
			if (mailFrom != null)
			{
				Bad("503 AUTH not permitted during a mail transaction");
				return;
			}
			// An initial response after the mechanism, as in "PLAIN <base64>", is handled at once,
			// just as if it had come on the next line.
			string[] parts = args.Split(new char[] { ' ' }, 2);
			string initial = parts.Length > 1 ? parts[1].Trim() : null;
			switch (parts[0].ToUpperInvariant())
			{
				case "PLAIN":
					// The state is set before AuthLine runs, so its switch takes the right step.
					state = State.AuthPlain;
					if (initial == null)
						Reply("334 ");
					else
						AuthLine(initial);
					break;
				case "LOGIN":
					state = State.AuthLoginUser;
					if (initial == null)
						Reply("334 " + Convert.ToBase64String(Encoding.ASCII.GetBytes("Username:")));
					else
						AuthLine(initial);
					break;
				default:
					Bad("504 Unrecognized authentication type");
					break;
			}
		}

		/// <summary>One base64 line of an AUTH exchange.</summary>
		private void AuthLine(string text)
		{
			// A lone "*" cancels the exchange and returns to command state without counting as
			// bad.
			if (text == "*")
			{
				state = State.Command;
				Reply("501 Authentication cancelled");
				return;
			}
			string decoded;
			try
			{
				decoded = Encoding.UTF8.GetString(Convert.FromBase64String(text));
			}
			catch (FormatException)
			{
				// Bad base64 ends the exchange and counts toward the bad-command limit.
				state = State.Command;
				Bad("501 Invalid base64 data");
				return;
			}
			switch (state)
			{
				case State.AuthPlain:
					// authorization id, user id and password, separated by NUL
					string[] parts = decoded.Split('\0');
					if (parts.Length != 3)
					{
						state = State.Command;
						Bad("501 Invalid PLAIN credentials");
						return;
					}
					// Only the user id and the password are used; the authorization id is ignored.
					Login(parts[1], parts[2]);
					break;
				case State.AuthLoginUser:
					authUser = decoded;
					state = State.AuthLoginPassword;
					Reply("334 " + Convert.ToBase64String(Encoding.ASCII.GetBytes("Password:")));
					break;
				case State.AuthLoginPassword:
					Login(authUser, decoded);
					break;
			}
		}

		/// <summary>
		/// Accepts the configured post account, or an account of the host (user or user@domain;
		/// a bare user belongs to the served domain).
		/// </summary>
		private void Login(string user, string password)
		{
			// Every outcome returns to command state. After a failure authenticated stays false,
			// so a new AUTH can be tried.
			state = State.Command;
			// The post account's name is compared case-insensitively and its password exactly. An
			// empty PostUserID turns that account off.
			bool ok = !string.IsNullOrEmpty(options.PostUserID)
				&& string.Equals(user, options.PostUserID, StringComparison.OrdinalIgnoreCase)
				&& password == (options.PostPassword ?? "");
			if (!ok)
			{
				int at = user.LastIndexOf('@');
				string name = at >= 0 ? user.Substring(0, at) : user;
				string userDomain = at >= 0 ? user.Substring(at + 1) : domain;
				ok = name.Length > 0 && plugin.WB.Management.User.AuthUser(2, name, password, userDomain);
			}
			if (ok)
			{
				authenticated = true;
				authUser = user;
				Reply("235 Authentication successful");
			}
			else
			{
				authUser = null;
				// Answered through Reply, not Bad, so wrong passwords do not count toward the
				// bad-command limit.
				Reply("535 Authentication credentials invalid");
			}
		}

		#endregion

		#region Helpers

		/// <summary>
		/// The address of "&lt;path&gt; params" or "path params" (a source route is dropped);
		/// null when the brackets are broken.
		/// </summary>
		private static string ParsePath(string text, out string parameters)
		{
			text = text.Trim();
			string path;
			if (text.StartsWith("<"))
			{
				int end = text.IndexOf('>');
				if (end < 0)
				{
					parameters = "";
					return null;
				}
				path = text.Substring(1, end - 1);
				parameters = text.Substring(end + 1).Trim();
			}
			else
			{
				int space = text.IndexOf(' ');
				path = space < 0 ? text : text.Substring(0, space);
				parameters = space < 0 ? "" : text.Substring(space + 1).Trim();
			}
			// Everything up to the last colon is cut off, which drops a source route.
			int colon = path.LastIndexOf(':');
			if (colon >= 0)
				path = path.Substring(colon + 1);
			return path.Trim();
		}

		/// <summary>local@domain with both parts present.</summary>
		private static bool IsAddress(string address)
		{
			// Needs text on both sides of the last '@' and no space. "a@b" passes, while "@b",
			// "a@" and "a b@c" fail.
			int at = address.LastIndexOf('@');
			return at > 0 && at < address.Length - 1 && address.IndexOf(' ') < 0;
		}

		private bool TooBig(long size)
		{
			// MaxMessageSize is in kilobytes, and 0 or less means no limit. For example, 100
			// allows 102400 bytes, and 102401 is too big.
			return options.MaxMessageSize > 0 && size > options.MaxMessageSize * 1024L;
		}

		private void ResetMail()
		{
			mailFrom = null;
			recipients.Clear();
			message = null;
			tooBig = false;
		}

		private void Reply(string text)
		{
			// With full logging every reply is recorded, including the whole multi-line EHLO text.
			if (options.FullLog)
				Log(5, "SMTP reply", text);
			channel.Send(text + "\r\n");
		}

		/// <summary>Replies to an unknown or bad command and closes the session when there were too many.</summary>
		private void Bad(string text)
		{
			Reply(text);
			badCommands++;
			// With MaxBadCommand at 3, the third bad reply is followed by 421 and the session
			// closes.
			if (options.MaxBadCommand > 0 && badCommands >= options.MaxBadCommand)
			{
				Reply("421 " + domain + " Too many bad commands, closing transmission channel");
				Close();
			}
		}

		private void Log(int code, string title, string text)
		{
			plugin.WB.Audit.WriteInformation(plugin, code, "smtpserver.dll", title + " on " + domain, "ip: " + channel.ClientIP + " " + text);
		}

		/// <summary>
		/// Runs on a timer thread. The closed check inside the lock keeps it from replying after
		/// QUIT, Close or Dispose.
		/// </summary>
		private void SessionExpired(object state)
		{
			lock (sync)
			{
				if (closed)
					return;
				Reply("421 " + domain + " Session time limit reached, closing transmission channel");
				Close();
			}
		}

		private void CommandExpired(object state)
		{
			lock (sync)
			{
				if (closed)
					return;
				Reply("421 " + domain + " Timeout waiting for command, closing transmission channel");
				Close();
			}
		}

		private void StopTimers()
		{
			if (sessionTimer != null)
				sessionTimer.Dispose();
			if (commandTimer != null)
				commandTimer.Dispose();
			// Nulling the fields makes Line's null check skip re-arming a disposed command timer.
			sessionTimer = null;
			commandTimer = null;
		}

		private void Close()
		{
			// closed is set first so AddData stops after the current line. The timers are stopped
			// before the channel is reset.
			closed = true;
			StopTimers();
			channel.ResetChannel();
		}

		#endregion
	}
}
