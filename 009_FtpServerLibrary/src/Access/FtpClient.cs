/*
 * Runs one FTP control connection. AddData splits incoming bytes into lines, and Command parses
 * each line into a verb and an argument, lets the CommandStarted listeners veto it, and then
 * dispatches it to one handler per verb, each of which answers through Reply. USER and PASS fill
 * user, signedOn and dirs. The path helpers turn a client path into an absolute virtual path
 * (Combine), map it onto a folder and a local path (Resolve), and check the folder's rights
 * (Target). PASV or PORT stores one pending data endpoint; a transfer replies 150, OpenData
 * connects and clears that endpoint, and the handler closes the socket before the final reply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using FtpServer.Library;
using WB.Library;
using WB.Library.Service;

namespace FtpServer.Access
{
	/// <summary>
	/// The FTP session of one control connection. The root of a signed-on user lists his virtual
	/// folders (his own VDIRS rows and those of the keys he holds); "/alias/rest" is the folder's
	/// path plus rest. Each command that touches a folder needs its right (EHomeFlag). Transfers run
	/// on a PASV or PORT data connection while the control connection waits.
	/// </summary>
	public class FtpClient
	{
		private readonly ServerChannel channel;
		private readonly WBPluginBase module;
		private readonly IFtpEventsRaiser raiser;
		private readonly FtpConfig config;
		private readonly string domain;
		/// <summary>
		/// Holds a partial line until its newline arrives.
		/// </summary>
		private readonly StringBuilder received = new StringBuilder();

		private string user;
		private bool signedOn;
		/// <summary>
		/// The virtual folders of the signed-on user; the array is empty until PASS succeeds.
		/// </summary>
		private FtpAccessData[] dirs = new FtpAccessData[0];
		/// <summary>
		/// Always an absolute virtual path built by Combine.
		/// </summary>
		private string cwd = "/";
		/// <summary>
		/// The virtual path stored by RNFR. Command clears it for every verb but RNTO, so RNTO must
		/// come right after RNFR.
		/// </summary>
		private string renameFrom;
		/// <summary>
		/// At most one of passive and active is set at a time; CloseData clears both.
		/// </summary>
		private TcpListener passive;
		private IPEndPoint active;

		public FtpClient(ServerChannel channel, WBPluginBase module, IFtpEventsRaiser raiser, FtpConfig config)
		{
			this.channel = channel;
			this.module = module;
			this.raiser = raiser;
			this.config = config;
			domain = module.Session.Domain;
			// The greeting is sent as soon as the session exists.
			Reply(220, config.Welcome);
		}

		/// <summary>Bytes of the control connection: each complete line is one command.</summary>
		public void AddData(byte[] data)
		{
			received.Append(Encoding.UTF8.GetString(data));
			string text = received.ToString();
			int end;
			// The remainder after each full line is put back before the command runs. For example,
			// "NOOP\r\nPW" runs NOOP and keeps "PW" for the next packet.
			while ((end = text.IndexOf('\n')) >= 0)
			{
				string line = text.Substring(0, end).TrimEnd('\r');
				text = text.Substring(end + 1);
				received.Length = 0;
				received.Append(text);
				Command(line);
				// After QUIT or a reset, any lines still buffered are not run.
				if (channel.IsReset)
					return;
			}
		}

		/// <summary>The connection is gone: closes the data listener and signs the user off.</summary>
		public void ChannelReseted()
		{
			CloseData();
			// SignOff does nothing when nobody is signed on, so a reset after QUIT signs the user
			// off only once.
			SignOff();
		}

		private void Reply(int code, string text)
		{
			channel.Send(Encoding.UTF8.GetBytes(code + " " + text + "\r\n"));
		}

		// A listener's failure does not end the session.
		private void Raise(Action raise)
		{
			try
			{
				raise();
			}
			catch
			{
			}
		}

		private void Command(string line)
		{
			string verb = line, arg = "";
			int space = line.IndexOf(' ');
			if (space >= 0)
			{
				verb = line.Substring(0, space);
				arg = line.Substring(space + 1);
			}
			// Verbs match regardless of case, and an empty line is dropped without a reply.
			verb = verb.ToUpperInvariant();
			if (verb.Length == 0)
				return;

			// A listener may set Cancel and replace ReturnedMessage. That text is sent as it is,
			// so it must carry its own reply code. A cancelled command returns before renameFrom
			// is cleared.
			var started = new CommandStartedEventArgs(domain, verb, arg, "550 Command refused.");
			Raise(() => raiser.OnCommandStarted(channel, started));
			if (started.Cancel)
			{
				channel.Send(Encoding.UTF8.GetBytes(started.ReturnedMessage + "\r\n"));
				return;
			}

			if (verb != "RNTO")
				renameFrom = null;

			switch (verb)
			{
				case "USER": User(arg); return;
				case "PASS": Pass(arg); return;
				case "QUIT":
					Reply(221, "Goodbye.");
					SignOff();
					channel.ResetChannel();
					return;
				case "SYST": Reply(215, "UNIX Type: L8"); return;
				case "NOOP": Reply(200, "OK."); return;
			}
			// Only USER, PASS, QUIT, SYST and NOOP work before sign-on.
			if (!signedOn)
			{
				Reply(530, "Please log in with USER and PASS.");
				return;
			}
			switch (verb)
			{
				case "PWD":
				case "XPWD": Reply(257, "\"" + cwd + "\" is the current directory."); break;
				case "CWD":
				case "XCWD": Cwd(arg); break;
				case "CDUP":
				case "XCUP": Cwd(".."); break;
				// TYPE is only acknowledged; RETR and STOR copy bytes unchanged whatever type was
				// set.
				case "TYPE": Reply(200, "Type set to " + arg + "."); break;
				case "PASV": Pasv(); break;
				case "PORT": Port(arg); break;
				case "LIST": List(arg, true); break;
				case "NLST": List(arg, false); break;
				case "RETR": Retr(arg); break;
				case "STOR": Stor(arg, false); break;
				case "APPE": Stor(arg, true); break;
				case "DELE": Dele(arg); break;
				case "MKD":
				case "XMKD": Mkd(arg); break;
				case "RMD":
				case "XRMD": Rmd(arg); break;
				case "RNFR": Rnfr(arg); break;
				case "RNTO": Rnto(arg); break;
				default: Reply(502, "Command not implemented."); break;
			}
		}

		#region sign on and off

		private void User(string name)
		{
			// A new USER ends any earlier sign-on, so PASS always checks the latest name.
			SignOff();
			user = name;
			Reply(331, "Password required for " + name + ".");
		}

		private void Pass(string password)
		{
			if (user == null)
			{
				Reply(503, "Login with USER first.");
				return;
			}
			if (!module.WB.Management.User.AuthUser(2, user, password, domain))
			{
				Reply(530, "Login incorrect.");
				return;
			}

			// The user's own folders, then those of his keys whose alias he does not have yet.
			var list = new List<FtpAccessData>(new FtpAccessManager(domain, user, false).GetUserDirectory() ?? new FtpAccessData[0]);
			string[] keys = new Accounting(domain).GetUserAllKeys(user) ?? new string[0];
			foreach (string key in keys)
				foreach (FtpAccessData d in new FtpAccessManager(domain, key, true).GetUserDirectory() ?? new FtpAccessData[0])
					if (list.Find(x => string.Equals(x.Alias, d.Alias, StringComparison.OrdinalIgnoreCase)) == null)
						list.Add(d);
			dirs = list.ToArray();
			// Each sign-on starts at the root.
			cwd = "/";
			signedOn = true;
			module.WB.Management.User.SignIn(user, domain, module.Info.Name);
			Raise(() => raiser.OnSignedOn(channel, new SignedOnEventArgs(user, domain, dirs)));
			Reply(230, "User " + user + " logged in.");
		}

		private void SignOff()
		{
			// This guard prevents a second sign-out and a sign-out before any sign-on.
			if (!signedOn)
				return;
			signedOn = false;
			module.WB.Management.User.SignOut(user, domain, module.Info.Name);
			Raise(() => raiser.OnSignedOff(channel, new SignedOffEventArgs(user, domain)));
		}

		#endregion

		#region paths

		/// <summary>The absolute virtual path of an argument; ".." never climbs above the root.</summary>
		private string Combine(string arg)
		{
			// For example, with cwd "/docs" the argument "../a/./b" becomes "/docs/../a/./b". The
			// parts then go docs, then ".." drops docs, then a and b, so the result is "/a/b".
			// "/../x" gives "/x". Backslashes also count as separators.
			string path = arg.StartsWith("/") ? arg : cwd + "/" + arg;
			var parts = new List<string>();
			foreach (string part in path.Replace('\\', '/').Split('/'))
			{
				if (part.Length == 0 || part == ".")
					continue;
				if (part == "..")
				{
					if (parts.Count > 0)
						parts.RemoveAt(parts.Count - 1);
				}
				else
					parts.Add(part);
			}
			return "/" + string.Join("/", parts.ToArray());
		}

		/// <summary>
		/// The folder a virtual path lies in and its local path; false at the root or for an unknown
		/// alias. rest is the path inside the folder ("" for the folder itself).
		/// </summary>
		private bool Resolve(string path, out FtpAccessData dir, out string local, out string rest)
		{
			dir = null;
			local = null;
			rest = "";
			// The root is the list of aliases, not a folder.
			if (path == "/")
				return false;
			string[] parts = path.Substring(1).Split('/');
			// When several entries match the alias, the last one wins.
			foreach (FtpAccessData d in dirs)
				if (string.Equals(d.Alias, parts[0], StringComparison.OrdinalIgnoreCase))
					dir = d;
			if (dir == null)
				return false;
			// For example, "/Docs/a/b" matches alias "docs", rest becomes "a\b", and local is the
			// folder path, without a trailing slash, followed by "\a\b".
			rest = string.Join("\\", parts, 1, parts.Length - 1);
			local = rest.Length == 0 ? dir.Path : dir.Path.TrimEnd('\\', '/') + "\\" + rest;
			return true;
		}

		private static bool Has(FtpAccessData dir, EHomeFlag right)
		{
			// Every bit of right must be set, and only the low byte of Flags counts.
			return ((EHomeFlag)(byte)dir.Flags & right) == right;
		}

		/// <summary>Resolves a path inside a folder the user holds the right on; otherwise replies 550.</summary>
		private bool Target(string arg, EHomeFlag right, out string path, out FtpAccessData dir, out string local, out string rest)
		{
			path = Combine(arg);
			if (!Resolve(path, out dir, out local, out rest))
			{
				Reply(550, arg + ": No such file or directory.");
				return false;
			}
			if (!Has(dir, right))
			{
				Reply(550, arg + ": Permission denied.");
				return false;
			}
			return true;
		}

		#endregion

		#region data connection

		private void Pasv()
		{
			CloseData();
			// Listens on any free loopback port with a backlog of one.
			passive = new TcpListener(IPAddress.Loopback, 0);
			passive.Start(1);
			int port = ((IPEndPoint)passive.LocalEndpoint).Port;
			// The port is sent as its high byte and its low byte: 50000 goes out as 195,80, since
			// 195 * 256 + 80 = 50000.
			Reply(227, "Entering Passive Mode (127,0,0,1," + (port >> 8) + "," + (port & 0xFF) + ").");
		}

		private void Port(string arg)
		{
			CloseData();
			string[] n = arg.Split(',');
			try
			{
				// The argument has the form h1,h2,h3,h4,p1,p2: the first four parts form the
				// address and the port is p1 * 256 + p2, so 7,138 gives 1930. Too few parts or bad
				// numbers end in the catch.
				active = new IPEndPoint(IPAddress.Parse(n[0] + "." + n[1] + "." + n[2] + "." + n[3]), int.Parse(n[4]) * 256 + int.Parse(n[5]));
				Reply(200, "PORT command successful.");
			}
			catch
			{
				Reply(501, "Syntax error in parameters or arguments.");
			}
		}

		private bool HasData()
		{
			if (passive != null || active != null)
				return true;
			Reply(425, "Use PORT or PASV first.");
			return false;
		}

		/// <summary>Connects the data connection after the 150 reply; null when the client does not come.</summary>
		private Socket OpenData()
		{
			Socket socket = null;
			try
			{
				if (passive != null)
				{
					// Waits at most 10 seconds for the client to connect, since the Poll timeout
					// is in microseconds.
					if (passive.Server.Poll(10000000, SelectMode.SelectRead))
						socket = passive.AcceptSocket();
				}
				else if (active != null)
				{
					socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					socket.Connect(active);
				}
			}
			catch
			{
				socket = null;
			}
			// This one transfer uses up the endpoint, so the next transfer needs a new PASV or
			// PORT.
			CloseData();
			if (socket == null)
				Reply(425, "Can't open data connection.");
			return socket;
		}

		private void CloseData()
		{
			if (passive != null)
				passive.Stop();
			passive = null;
			active = null;
		}

		private static void CloseSocket(Socket socket)
		{
			// Shutdown may throw on a socket the peer has already dropped; Close runs regardless.
			try { socket.Shutdown(SocketShutdown.Both); } catch { }
			socket.Close();
		}

		#endregion

		#region commands

		private void Cwd(string arg)
		{
			string path = Combine(arg);
			FtpAccessData dir;
			string local, rest;
			// The root is always accepted; elsewhere the local folder must exist. No right is
			// checked here.
			if (path == "/" || (Resolve(path, out dir, out local, out rest) && Directory.Exists(local)))
			{
				cwd = path;
				Reply(250, "CWD command successful.");
			}
			else
				Reply(550, arg + ": No such file or directory.");
		}

		private void List(string arg, bool details)
		{
			// Options such as "-la" are not paths.
			if (arg.StartsWith("-"))
			{
				int space = arg.IndexOf(' ');
				// "-la docs" becomes "docs", and "-la" alone becomes "", which is the current
				// directory.
				arg = space < 0 ? "" : arg.Substring(space + 1);
			}
			var lines = new List<string>();
			string path = Combine(arg);
			if (path == "/")
			{
				// At the root, each alias is listed as a folder of size 0 dated now, and no List
				// right is needed.
				foreach (FtpAccessData d in dirs)
					lines.Add(details ? Entry(true, 0, DateTime.Now, d.Alias) : d.Alias);
			}
			else
			{
				FtpAccessData dir;
				string local, rest;
				// Target works out the path again from arg and checks the List right on the
				// folder.
				if (!Target(arg, EHomeFlag.List, out path, out dir, out local, out rest))
					return;
				if (Directory.Exists(local))
				{
					var info = new DirectoryInfo(local);
					foreach (DirectoryInfo d in info.GetDirectories())
						lines.Add(details ? Entry(true, 0, d.LastWriteTime, d.Name) : d.Name);
					foreach (FileInfo f in info.GetFiles())
						lines.Add(details ? Entry(false, f.Length, f.LastWriteTime, f.Name) : f.Name);
				}
				else if (File.Exists(local))
				{
					var f = new FileInfo(local);
					lines.Add(details ? Entry(false, f.Length, f.LastWriteTime, f.Name) : f.Name);
				}
				else
				{
					Reply(550, arg + ": No such file or directory.");
					return;
				}
			}
			// The listing is built before the data connection is checked, so a path error is
			// answered with 550 first.
			if (!HasData())
				return;
			Reply(150, "Opening data connection for file list.");
			Socket data = OpenData();
			if (data == null)
				return;
			var text = new StringBuilder();
			foreach (string l in lines)
				text.Append(l + "\r\n");
			try
			{
				data.Send(Encoding.UTF8.GetBytes(text.ToString()));
			}
			catch
			{
			}
			CloseSocket(data);
			Reply(226, "Transfer complete.");
		}

		private static string Entry(bool folder, long size, DateTime time, string name)
		{
			// Builds a Unix ls style line: type and mode, link count, owner, group, the size
			// padded to 12 characters, the invariant month name with day and time, then the name.
			return (folder ? "drwxr-xr-x" : "-rw-r--r--") + " 1 ftp ftp " + size.ToString().PadLeft(12) + " " +
				time.ToString("MMM dd HH:mm", CultureInfo.InvariantCulture) + " " + name;
		}

		private void Retr(string arg)
		{
			string path, local, rest;
			FtpAccessData dir;
			if (!Target(arg, EHomeFlag.ReadFile, out path, out dir, out local, out rest))
				return;
			if (!File.Exists(local))
			{
				Reply(550, arg + ": No such file.");
				return;
			}
			if (!HasData())
				return;
			Reply(150, "Opening data connection for " + arg + ".");
			Socket data = OpenData();
			if (data == null)
				return;
			bool done = true;
			try
			{
				using (FileStream file = File.OpenRead(local))
				{
					byte[] buffer = new byte[8192];
					int n;
					// The file is sent in chunks of 8192 bytes; any read or send error turns the
					// final reply into 426.
					while ((n = file.Read(buffer, 0, buffer.Length)) > 0)
						data.Send(buffer, n, SocketFlags.None);
				}
			}
			catch
			{
				done = false;
			}
			CloseSocket(data);
			if (done)
				Reply(226, "Transfer complete.");
			else
				Reply(426, "Connection closed; transfer aborted.");
		}

		private void Stor(string arg, bool append)
		{
			string path, local, rest;
			FtpAccessData dir;
			if (!Target(arg, EHomeFlag.WriteFile, out path, out dir, out local, out rest))
				return;
			// Three cases are refused: the folder itself (empty rest), a name that is an existing
			// folder, and a file whose parent folder does not exist. GetDirectoryName is given the
			// path with forward slashes.
			if (rest.Length == 0 || Directory.Exists(local) || !Directory.Exists(Path.GetDirectoryName(local.Replace('\\', '/'))))
			{
				Reply(553, arg + ": File name not allowed.");
				return;
			}
			if (!HasData())
				return;

			// Asked once before any data flows, then before each packet is written.
			var check = new UploadingEventArgs(user, domain, path, 0, 0);
			// This first check carries 0 for both the packet size and the bytes saved.
			Raise(() => raiser.OnUploading(channel, check));
			if (!check.Continue)
			{
				CloseData();
				Reply(552, "Exceeded storage allocation.");
				return;
			}
			// The replaced file's bytes leave the folder as a delete does.
			if (!append && File.Exists(local) && !Delete(dir, path, local))
			{
				CloseData();
				return;
			}

			Reply(150, "Opening data connection for " + arg + ".");
			Socket data = OpenData();
			if (data == null)
				return;
			long saved = 0;
			bool refused = false, failed = false;
			try
			{
				// Create starts an empty file; append adds to the end of an existing one.
				using (FileStream file = new FileStream(local, append ? FileMode.Append : FileMode.Create, FileAccess.Write))
				{
					byte[] buffer = new byte[8192];
					int n;
					while ((n = data.Receive(buffer)) > 0)
					{
						// After a refusal the rest is read and dropped, so the client gets the 552 reply.
						if (refused)
							continue;
						// Each packet is offered with its length and the bytes already written. If
						// the first two packets held 8192 bytes each, the third comes with saved
						// 16384.
						var packet = new UploadingEventArgs(user, domain, path, n, saved);
						Raise(() => raiser.OnUploading(channel, packet));
						if (!packet.Continue)
						{
							refused = true;
							continue;
						}
						file.Write(buffer, 0, n);
						saved += n;
					}
				}
			}
			catch
			{
				failed = true;
			}
			CloseSocket(data);
			// OnUploaded reports the bytes written in every outcome after the data connection
			// opened, refusals and failures included.
			Raise(() => raiser.OnUploaded(channel, new UploadedEventArgs(user, domain, dir.Alias, path, saved)));
			if (refused)
				Reply(552, "Exceeded storage allocation.");
			else if (failed)
				Reply(426, "Connection closed; transfer aborted.");
			else
				Reply(226, "Transfer complete.");
		}

		/// <summary>Deletes a file after FileDeleting, then raises FileDeleted; replies 550 when it cannot.</summary>
		private bool Delete(FtpAccessData dir, string path, string local)
		{
			// The size is read before the file is removed, so both events can carry it.
			long size = new FileInfo(local).Length;
			var deleting = new DeletingEventArgs(user, domain, dir.Alias, path, size);
			Raise(() => raiser.OnFileDeleting(channel, deleting));
			if (deleting.Cancel)
			{
				// These replies name the virtual path, not the client's argument.
				Reply(550, path + ": Delete refused.");
				return false;
			}
			try
			{
				File.Delete(local);
			}
			catch
			{
				Reply(550, path + ": Cannot delete.");
				return false;
			}
			Raise(() => raiser.OnFileDeleted(channel, new DeletedEventArgs(user, domain, dir.Alias, path, size)));
			return true;
		}

		private void Dele(string arg)
		{
			string path, local, rest;
			FtpAccessData dir;
			if (!Target(arg, EHomeFlag.DeleteFile, out path, out dir, out local, out rest))
				return;
			if (!File.Exists(local))
			{
				Reply(550, arg + ": No such file.");
				return;
			}
			// Delete sends its own 550 when it fails, so only success is answered here.
			if (Delete(dir, path, local))
				Reply(250, "DELE command successful.");
		}

		private void Mkd(string arg)
		{
			string path, local, rest;
			FtpAccessData dir;
			if (!Target(arg, EHomeFlag.CreateFolder, out path, out dir, out local, out rest))
				return;
			// Refuses the folder root itself and any name that already exists.
			if (rest.Length == 0 || Directory.Exists(local) || File.Exists(local))
			{
				Reply(550, arg + ": File exists.");
				return;
			}
			try
			{
				// CreateDirectory also makes any missing parent folders, so MKD a/b works even
				// when a does not exist.
				Directory.CreateDirectory(local);
				Reply(257, "\"" + path + "\" created.");
			}
			catch
			{
				Reply(550, arg + ": Cannot create.");
			}
		}

		private void Rmd(string arg)
		{
			string path, local, rest;
			FtpAccessData dir;
			if (!Target(arg, EHomeFlag.DeleteFolder, out path, out dir, out local, out rest))
				return;
			if (rest.Length == 0 || !Directory.Exists(local))
			{
				Reply(550, arg + ": No such directory.");
				return;
			}
			try
			{
				// The delete is not recursive: a folder with content throws, and every failure is
				// reported as not empty.
				Directory.Delete(local);
				Reply(250, "RMD command successful.");
			}
			catch
			{
				Reply(550, arg + ": Directory not empty.");
			}
		}

		private void Rnfr(string arg)
		{
			string path, local, rest;
			FtpAccessData dir;
			// Renaming away from a name needs the DeleteFile right; RNTO then needs WriteFile on
			// the new name.
			if (!Target(arg, EHomeFlag.DeleteFile, out path, out dir, out local, out rest))
				return;
			if (rest.Length == 0 || !(File.Exists(local) || Directory.Exists(local)))
			{
				Reply(550, arg + ": No such file or directory.");
				return;
			}
			// Stored as a virtual path, which RNTO resolves again.
			renameFrom = path;
			Reply(350, "Ready for RNTO.");
		}

		/// <summary>Renames within one folder (the quota counts bytes per folder).</summary>
		private void Rnto(string arg)
		{
			string from = renameFrom;
			// The stored path is used up at once, so a failed RNTO needs a new RNFR.
			renameFrom = null;
			if (from == null)
			{
				Reply(503, "RNFR required first.");
				return;
			}
			string path, local, rest, fromLocal, fromRest;
			FtpAccessData dir, fromDir;
			if (!Target(arg, EHomeFlag.WriteFile, out path, out dir, out local, out rest))
				return;
			Resolve(from, out fromDir, out fromLocal, out fromRest);
			// dir and fromDir are the same dirs entry only when both paths lie in one folder. An
			// existing target and the folder root are also refused.
			if (rest.Length == 0 || dir != fromDir || File.Exists(local) || Directory.Exists(local))
			{
				Reply(553, arg + ": File name not allowed.");
				return;
			}
			try
			{
				// Folders and files are moved with separate calls.
				if (Directory.Exists(fromLocal))
					Directory.Move(fromLocal, local);
				else
					File.Move(fromLocal, local);
				Reply(250, "RNTO command successful.");
			}
			catch
			{
				Reply(553, arg + ": Cannot rename.");
			}
		}

		#endregion
	}
}
