/*
 * Drives the FTP plug-in over raw control connections and passive data connections. Tests check
 * reply codes, the effects on disk and the events the plug-in raises, against folders registered
 * in the domain's access store. Start builds a host with the FTP plug-in, and optionally the quota
 * plug-in, and signs bob up. Folder maps an alias to a disk folder with given rights, and SignIn,
 * Data, Get and Put carry out the protocol steps. The settings and quota windows run on their own
 * thread, so they are driven through Invoke. WaitForm, WaitGone and CloseForms keep a window left
 * open from blocking later steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using FtpServer;
using FtpServer.Library;
using WB.Library;
using WB.Library.Service;
using Xunit;

public class FtpTests
{
	/// <summary>
	/// All combines every folder right, for folders where a test wants no refusal.
	/// </summary>
	private const EHomeFlag All = EHomeFlag.ReadFile | EHomeFlag.WriteFile | EHomeFlag.DeleteFile |
		EHomeFlag.CreateFolder | EHomeFlag.DeleteFolder | EHomeFlag.List;

	/// <summary>Starts the host with the FTP plug-in (and the quota plug-in) and signs up bob (password pw) with the keys.</summary>
	private static TestHost Start(out int port, bool quota, params string[] keys)
	{
		// The quota plug-in is loaded after the FTP plug-in. bob is signed up on the test domain
		// through the FTP plug-in's management access, and his keys later decide which key folders
		// and quotas apply to him.
		port = TestHost.FreePort();
		var plugins = new List<string> { "ftpserver.dll 127.0.0.1 " + port };
		if (quota)
			plugins.Add("ftpserver.quota.dll");
		var t = new TestHost(plugins.ToArray());
		Ftp(t).WB.Management.User.SignUp(new UserAccount { UserID = "bob", Password = "pw", Keys = keys }, "example.com");
		return t;
	}

	/// <summary>
	/// Finds the FTP plug-in by its display name. Single throws unless it is loaded exactly once.
	/// </summary>
	private static WBPluginBase Ftp(TestHost t) { return t.Host.Plugins.Single(p => p.Info.Name == "FTP Server"); }

	/// <summary>A folder of bob's (or of a key's) in ftp.mdb, made under the test folder.</summary>
	private static string Folder(TestHost t, string owner, bool isKey, string alias, EHomeFlag rights)
	{
		// Folders live under files/<alias> in the host folder, so a file placed directly in files
		// lies outside every alias.
		string path = Path.Combine(t.Folder, "files", alias);
		Directory.CreateDirectory(path);
		// The owner is a user, or a key when isKey is set, and the rights are passed as the
		// EHomeFlag bits in an int.
		Assert.True(new FtpAccessManager("example.com", owner, isKey).AddDirectoryAlias(alias, path, (int)rights, 0));
		return path;
	}

	private static LineClient SignIn(int port)
	{
		// Expects the 220 greeting, then 331 for USER and 230 once the password is accepted.
		var c = new LineClient(port);
		Assert.StartsWith("220", c.Read());
		Assert.StartsWith("331", c.Send("USER bob"));
		Assert.StartsWith("230", c.Send("PASS pw"));
		return c;
	}

	/// <summary>Opens a passive data connection and sends the command on the control connection.</summary>
	private static TcpClient Data(LineClient c, string command, out string reply)
	{
		// PASV answers (h1,h2,h3,h4,p1,p2), and the data port is p1*256+p2. For example,
		// (127,0,0,1,195,80) gives 195*256+80 = 50000.
		Match m = Regex.Match(c.Send("PASV"), @"\((\d+),(\d+),(\d+),(\d+),(\d+),(\d+)\)");
		Assert.True(m.Success);
		// The data connection is opened before the command is sent, so the server already has a
		// peer when it answers 150.
		var data = new TcpClient(string.Join(".", m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value),
			int.Parse(m.Groups[5].Value) * 256 + int.Parse(m.Groups[6].Value));
		reply = c.Send(command);
		return data;
	}

	/// <summary>The text a command sends on the data connection (LIST, NLST, RETR); null when refused.</summary>
	private static string Get(LineClient c, string command)
	{
		string reply;
		using (TcpClient data = Data(c, command, out reply))
		{
			// Any reply other than 150 means the command was refused before a transfer. The data
			// connection is closed unread and null is returned.
			if (!reply.StartsWith("150"))
				return null;
			// Reads until the server closes the data connection, then expects 226 on the control
			// connection.
			string text = new StreamReader(data.GetStream(), Encoding.UTF8).ReadToEnd();
			Assert.StartsWith("226", c.Read());
			return text;
		}
	}

	/// <summary>Uploads with STOR or APPE; returns the closing reply (or the refusal).</summary>
	private static string Put(LineClient c, string command, byte[] content)
	{
		string reply;
		using (TcpClient data = Data(c, command, out reply))
		{
			if (!reply.StartsWith("150"))
				return reply;
			// A refusal during the upload, such as the quota's 552, can break the stream while
			// writing. The IOException is swallowed so the closing reply can still be read.
			try
			{
				data.GetStream().Write(content, 0, content.Length);
			}
			catch (IOException)
			{
			}
			// Closing the data connection marks the end of the file, after which the server's
			// reply arrives on the control connection.
			data.Close();
			return c.Read();
		}
	}

	/// <summary>Closes the windows a failed step left open, so the window thread goes on.</summary>
	private static void CloseForms(params string[] texts)
	{
		// Each matching form is closed on its own thread through Invoke. A form that is already
		// gone throws, and that is ignored.
		foreach (string text in texts)
			foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Text == text).ToList())
				try { f.Invoke((Action)f.Close); } catch { }
	}

	private static void WaitGone(string text)
	{
		// Polls up to 100 times, 100 ms apart (about 10 s), and returns without failing when the
		// time runs out.
		for (int i = 0; i < 100 && Application.OpenForms.Cast<Form>().Any(f => f.Text == text); i++)
			Thread.Sleep(100);
	}

	[Fact]
	public void ServesTheFoldersOfAUserWithTheEventsAtTheirSteps()
	{
		int port;
		using (var t = Start(out port, false))
		{
			string pub = Folder(t, "bob", false, "pub", All);
			File.WriteAllText(Path.Combine(pub, "a.txt"), "hello");
			var events = new List<string>();
			var ftp = (IFtpEvents)Ftp(t);
			// Cancelling SITE in CommandStarted makes the server answer 550 without running it.
			ftp.CommandStarted += (s, e) => { if (e.Command == "SITE") e.Cancel = true; };
			// The count is the number of folders in bob's access data, which is one here.
			ftp.SignedOn += (s, e) => events.Add("SignedOn " + e.User + " " + ((FtpAccessData[])e.FtpAccessData).Length);
			ftp.Uploading += (s, e) => events.Add("Uploading " + e.Path + " " + e.PacketSize);
			ftp.Uploaded += (s, e) => events.Add("Uploaded " + e.VDir + " " + e.Path + " " + e.SavedSize);
			ftp.FileDeleting += (s, e) => events.Add("FileDeleting " + e.VDir + " " + e.What + " " + e.Size);
			ftp.FileDeleted += (s, e) => events.Add("FileDeleted " + e.VDir + " " + e.What + " " + e.Size);
			ftp.SignedOff += (s, e) => events.Add("SignedOff " + e.User);

			using (var c = new LineClient(port))
			{
				Assert.StartsWith("220", c.Read());
				// Before sign-on, PWD is refused with 530, and so is a wrong password.
				Assert.StartsWith("530", c.Send("PWD"));
				Assert.StartsWith("331", c.Send("USER bob"));
				Assert.StartsWith("530", c.Send("PASS wrong"));
			}
			using (var c = SignIn(port))
			{
				Assert.StartsWith("215", c.Send("SYST"));
				Assert.StartsWith("200", c.Send("NOOP"));
				Assert.StartsWith("550", c.Send("SITE CHMOD 777 pub"));
				Assert.StartsWith("257 \"/\"", c.Send("PWD"));
				Assert.Contains("pub", Get(c, "LIST"));
				Assert.StartsWith("250", c.Send("CWD pub"));
				Assert.StartsWith("257 \"/pub\"", c.Send("PWD"));
				Assert.StartsWith("200", c.Send("TYPE I"));
				// STOR writes 10 bytes and APPE adds 3, making a 13-byte file, which is also the
				// size LIST shows.
				Assert.StartsWith("226", Put(c, "STOR b.txt", Encoding.ASCII.GetBytes("0123456789")));
				Assert.StartsWith("226", Put(c, "APPE b.txt", Encoding.ASCII.GetBytes("abc")));
				Assert.Equal("0123456789abc", File.ReadAllText(Path.Combine(pub, "b.txt")));
				Assert.Equal("hello", Get(c, "RETR a.txt"));
				Assert.Equal(new[] { "a.txt", "b.txt" }, Get(c, "NLST").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).OrderBy(n => n));
				Assert.Contains(" 13 ", Get(c, "LIST b.txt"));
				Assert.StartsWith("350", c.Send("RNFR b.txt"));
				Assert.StartsWith("250", c.Send("RNTO c.txt"));
				Assert.True(File.Exists(Path.Combine(pub, "c.txt")));
				Assert.StartsWith("250", c.Send("DELE c.txt"));
				Assert.False(File.Exists(Path.Combine(pub, "c.txt")));
				Assert.StartsWith("257", c.Send("MKD sub"));
				Assert.StartsWith("250", c.Send("CWD sub"));
				Assert.StartsWith("250", c.Send("CDUP"));
				Assert.StartsWith("250", c.Send("RMD sub"));
				Assert.False(Directory.Exists(Path.Combine(pub, "sub")));
				Assert.StartsWith("221", c.Send("QUIT"));
			}
			// SignedOff arrives after QUIT on another thread, so the test waits up to 5 s for it.
			for (int i = 0; i < 50 && !events.Contains("SignedOff bob"); i++)
				Thread.Sleep(100);
			// Each upload raises Uploading at 0 and at its byte count, then Uploaded with the
			// folder alias. Deleting the renamed 13-byte file raises FileDeleting and FileDeleted.
			// The cancelled SITE and the failed sign-on add no events.
			Assert.Equal(new[]
			{
				"SignedOn bob 1",
				"Uploading /pub/b.txt 0", "Uploading /pub/b.txt 10", "Uploaded pub /pub/b.txt 10",
				"Uploading /pub/b.txt 0", "Uploading /pub/b.txt 3", "Uploaded pub /pub/b.txt 3",
				"FileDeleting pub /pub/c.txt 13", "FileDeleted pub /pub/c.txt 13",
				"SignedOff bob"
			}, events);
		}
	}

	[Fact]
	public void EachCommandNeedsItsRight()
	{
		int port;
		// bob holds STAFF, so the drop folder registered for that key shows up at his root beside
		// his own read folder.
		using (var t = Start(out port, false, "STAFF"))
		{
			string read = Folder(t, "bob", false, "read", EHomeFlag.ReadFile | EHomeFlag.List);
			File.WriteAllText(Path.Combine(read, "a.txt"), "a");
			Directory.CreateDirectory(Path.Combine(read, "old"));
			string drop = Folder(t, "STAFF", true, "drop", EHomeFlag.WriteFile);
			File.WriteAllText(Path.Combine(drop, "d.txt"), "d");
			using (var c = SignIn(port))
			{
				Assert.Equal(new[] { "drop", "read" }, Get(c, "NLST").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).OrderBy(n => n));
				// read has only ReadFile and List, so store, delete, make folder, remove folder
				// and rename are all refused with 550, while retrieval works.
				Assert.StartsWith("550", Put(c, "STOR read/new.txt", new byte[] { 1 }));
				Assert.StartsWith("550", c.Send("DELE read/a.txt"));
				Assert.StartsWith("550", c.Send("MKD read/sub"));
				Assert.StartsWith("550", c.Send("RMD read/old"));
				Assert.StartsWith("550", c.Send("RNFR read/a.txt"));
				Assert.Equal("a", Get(c, "RETR read/a.txt"));

				// drop has only WriteFile, so listing and reading are refused (Get returns null)
				// and storing works, but deleting is refused.
				Assert.Null(Get(c, "LIST drop"));
				Assert.Null(Get(c, "RETR drop/d.txt"));
				Assert.StartsWith("226", Put(c, "STOR drop/e.txt", new byte[] { 1 }));
				Assert.StartsWith("550", c.Send("DELE drop/d.txt"));
				// The root is no folder of its own, so storing there is refused.
				Assert.StartsWith("550", Put(c, "STOR nofolder.txt", new byte[] { 1 }));
			}
			Assert.False(File.Exists(Path.Combine(read, "new.txt")));
			Assert.True(File.Exists(Path.Combine(drop, "e.txt")));
			Assert.True(File.Exists(Path.Combine(drop, "d.txt")));
		}
	}

	[Fact]
	public void PathsCannotLeaveTheRoot()
	{
		int port;
		using (var t = Start(out port, false))
		{
			string pub = Folder(t, "bob", false, "pub", All);
			File.WriteAllText(Path.Combine(t.Folder, "files", "secret.txt"), "secret");
			using (var c = SignIn(port))
			{
				Assert.StartsWith("250", c.Send("CWD pub"));
				// Climbing past the root stays at the root: the CWD succeeds and PWD still reports
				// /.
				Assert.StartsWith("250", c.Send("CWD ../../.."));
				Assert.StartsWith("257 \"/\"", c.Send("PWD"));
				Assert.StartsWith("250", c.Send("CDUP"));
				Assert.StartsWith("257 \"/\"", c.Send("PWD"));
				// Reads through .. or backslashes that would reach the secret file beside the
				// alias folders are refused.
				Assert.Null(Get(c, "RETR pub/../secret.txt"));
				Assert.Null(Get(c, "RETR /pub/..\\..\\secret.txt"));
				// The disk folder's name is no alias, so it cannot be entered.
				Assert.StartsWith("550", c.Send("CWD /files"));
				Assert.StartsWith("550", Put(c, "STOR ../../evil.txt", new byte[] { 1 }));
				Assert.StartsWith("550", c.Send("MKD ../../x"));
				// The extra .. at the root is dropped, so the path ends in /pub.
				Assert.StartsWith("250", c.Send("CWD /pub/../../pub"));
				Assert.StartsWith("257 \"/pub\"", c.Send("PWD"));
			}
			Assert.False(File.Exists(Path.Combine(t.Folder, "evil.txt")));
		}
	}

	[Fact]
	public void TheSettingsWindowAddsChangesAndRemovesFolders()
	{
		int port;
		using (var t = Start(out port, false))
		{
			string path = Path.Combine(t.Folder, "files", "docs");
			// The finally closes the window if a step fails, so it cannot block later forms on the
			// window thread.
			try
			{
				Directory.CreateDirectory(path);
				File.WriteAllText(Path.Combine(path, "a.txt"), "a");
				var events = new List<string>();
				var ftp = (IFtpEvents)Ftp(t);
				ftp.VirtualDirectoryCreated += (s, e) => events.Add("Created " + e.User + " " + e.Alias + " " + e.Access);
				ftp.VirtualDirectoryDeleted += (s, e) => events.Add("Deleted " + e.User + " " + e.Alias);

				Assert.StartsWith("showing", t.Host.Execute("setting FTP Server"));
				Form form = TestHost.WaitForm("FTP Server - example.com");
				// Controls are set and the button clicked on the window's own thread, and Invoke
				// waits until that has finished.
				form.Invoke((Action)(() =>
				{
					form.Controls.Find("owner", true)[0].Text = "bob";
					form.Controls.Find("alias", true)[0].Text = "docs";
					form.Controls.Find("path", true)[0].Text = path;
					((CheckBox)form.Controls.Find("read", true)[0]).Checked = true;
					((CheckBox)form.Controls.Find("list", true)[0]).Checked = true;
					((Button)form.Controls.Find("add", true)[0]).PerformClick();
				}));
				// Add raised VirtualDirectoryCreated with the rights as an int: ReadFile | List.
				Assert.Equal(new[] { "Created bob docs " + (int)(EHomeFlag.ReadFile | EHomeFlag.List) }, events);
				using (var c = SignIn(port))
				{
					Assert.Equal("a", Get(c, "RETR docs/a.txt"));
					Assert.StartsWith("550", Put(c, "STOR docs/b.txt", new byte[] { 1 }));
				}

				form.Invoke((Action)(() =>
				{
					var list = (ListView)form.Controls.Find("vdirs", true)[0];
					Assert.Single(list.Items);
					// Selecting the row loads its fields into the form, so alias reads docs before
					// it is changed.
					list.Items[0].Selected = true;
					Assert.Equal("docs", form.Controls.Find("alias", true)[0].Text);
					((CheckBox)form.Controls.Find("write", true)[0]).Checked = true;
					form.Controls.Find("alias", true)[0].Text = "papers";
					((Button)form.Controls.Find("update", true)[0]).PerformClick();
				}));
				using (var c = SignIn(port))
				{
					// After the update the alias is papers, with write added, and docs can no
					// longer be entered.
					Assert.StartsWith("226", Put(c, "STOR papers/b.txt", new byte[] { 1 }));
					Assert.StartsWith("550", c.Send("CWD docs"));
				}

				form.Invoke((Action)(() =>
				{
					var list = (ListView)form.Controls.Find("vdirs", true)[0];
					list.Items[0].Selected = true;
					((Button)form.Controls.Find("remove", true)[0]).PerformClick();
					Assert.Empty(list.Items);
					form.Close();
				}));
				Assert.Equal("Deleted bob papers", events.Last());
				// Remove cleared the alias from the access store as well as from the list.
				Assert.Empty(new FtpAccessManager("example.com", "bob", false).GetUserDirectory());
			}
			finally
			{
				CloseForms("FTP Server - example.com");
			}
		}
	}

	/// <summary>Sets a quota through the quota window: Add, then the key (or user) and megabytes in frmKeys.</summary>
	private static void AddQuota(TestHost t, string key, bool user, int megabytes)
	{
		// Opens the quota window by console command and drives it. The finally closes both the Add
		// dialog and the list window even after a failure, and then waits for the list to go.
		Assert.StartsWith("showing", t.Host.Execute("setting FTP Server Quota Controller"));
		Form list = TestHost.WaitForm("Available Keys");
		try
		{
			AddQuota(list, key, user, megabytes);
		}
		finally
		{
			CloseForms("Add", "Available Keys");
		}
		WaitGone("Available Keys");
	}

	private static void AddQuota(Form list, string key, bool user, int megabytes)
	{
		// BeginInvoke is used because the click opens Add as a dialog whose handler goes on only
		// after the dialog closes. Invoke would block on it.
		list.BeginInvoke((Action)(() => ((Button)list.Controls.Find("bAdd", true)[0]).PerformClick()));
		Form add = TestHost.WaitForm("Add");
		add.Invoke((Action)(() =>
		{
			add.Controls.Find("key", true)[0].Text = key;
			((CheckBox)add.Controls.Find("isuser", true)[0]).Checked = user;
			add.Controls.Find("quota", true)[0].Text = megabytes.ToString();
			((Button)add.Controls.Find("ok", true)[0]).PerformClick();
		}));
		WaitGone("Add");
		// The Add button's handler fills the list again after the dialog; then the window closes.
		bool listed = false;
		// Polls up to 50 times, 100 ms apart, until a row with the key's text appears.
		for (int i = 0; i < 50 && !listed; i++)
		{
			Thread.Sleep(100);
			list.Invoke((Action)(() => listed = ((ListView)list.Controls.Find("lvKey", true)[0]).Items.Cast<ListViewItem>().Any(it => it.Text == key)));
		}
		Assert.True(listed);
	}

	[Fact]
	public void AnUploadPastTheQuotaIsRefusedAndSizesAreKept()
	{
		int port;
		// bob holds Quota and FTPUSERS, and the 1 M quota is set on FTPUSERS.
		using (var t = Start(out port, true, "Quota", "FTPUSERS"))
		{
			string pub = Folder(t, "bob", false, "pub", All);
			string other = Folder(t, "bob", false, "other", All);
			AddQuota(t, "FTPUSERS", false, 1);
			var access = new FtpAccessManager("example.com", "bob", false);
			// The test uses 600 KB chunks: one fits in 1 M (1,048,576 bytes), but two make
			// 1,228,800 and pass it.
			byte[] part = new byte[600 * 1024];
			using (var c = SignIn(port))
			{
				Assert.StartsWith("226", Put(c, "STOR pub/one.bin", part));
				// GetSize reads the usage the plug-in keeps for each folder in the access store.
				Assert.Equal(part.Length, access.GetSize("pub"));
				Assert.StartsWith("226", Put(c, "STOR other/small.bin", new byte[1000]));
				Assert.Equal(1000, access.GetSize("other"));
				// The second chunk passes the quota and gets 552. The part written before the
				// refusal stays on disk and is counted in pub's size.
				Assert.StartsWith("552", Put(c, "STOR pub/two.bin", part));
				long kept = new FileInfo(Path.Combine(pub, "two.bin")).Length;
				Assert.True(kept < part.Length);
				Assert.Equal(part.Length + kept, access.GetSize("pub"));

				// Each delete subtracts the file's size from its own folder only.
				Assert.StartsWith("250", c.Send("DELE pub/one.bin"));
				Assert.Equal(kept, access.GetSize("pub"));
				Assert.Equal(1000, access.GetSize("other"));
				Assert.StartsWith("250", c.Send("DELE pub/two.bin"));
				Assert.Equal(0, access.GetSize("pub"));
				Assert.StartsWith("221", c.Send("QUIT"));
			}
			// Signed on before the quota plug-in started: no session, the sizes are still kept.
			WBPluginBase quota = t.Host.Plugins.Single(p => p.Info.Name == "FTP Server Quota Controller");
			// Stopping the quota plug-in before sign-on and restarting it afterwards leaves this
			// connection without a quota session.
			quota.OnStop();
			using (var c = SignIn(port))
			{
				quota.OnStart();
				Assert.StartsWith("226", Put(c, "STOR other/late.bin", new byte[1000]));
				Assert.Equal(2000, access.GetSize("other"));
				Assert.StartsWith("250", c.Send("DELE other/late.bin"));
				Assert.Equal(1000, access.GetSize("other"));
			}
			// A new sign-on starts from the stored sizes: 1000 bytes used of 1 M; a second
			// connection's sign-off leaves the session to the first.
			using (var c = SignIn(port))
			{
				// The second connection signs on and off while the first stays. Its QUIT closes
				// only its own connection, so Read returns null.
				using (var d = SignIn(port))
				{
					Assert.StartsWith("221", d.Send("QUIT"));
					Assert.Null(d.Read());
				}
				// Usage starts from the stored 1000 bytes: 1000 + 614,400 fits in 1 M, while
				// another 614,400 reaches 1,229,800 and is refused.
				Assert.StartsWith("226", Put(c, "STOR pub/three.bin", part));
				Assert.Equal(part.Length, access.GetSize("pub"));
				Assert.StartsWith("552", Put(c, "STOR pub/four.bin", part));
			}
		}
	}

	/// <summary>In the quota window: lists the quotas, edits bob's to 2 M, deletes FTPUSERS'.</summary>
	private static void EditAndDelete(Form form)
	{
		// Selects the domain's first child node, whose quotas fill lvKey. Each row holds the key,
		// and its size sits in the third column.
		ListView list = null;
		form.Invoke((Action)(() =>
		{
			var tree = (TreeView)form.Controls.Find("tvUsers", true)[0];
			Assert.Equal("example.com", tree.Nodes[0].Text);
			tree.SelectedNode = tree.Nodes[0].Nodes[0];
			list = (ListView)form.Controls.Find("lvKey", true)[0];
			Assert.Equal(new[] { "FTPUSERS 5 M", "bob 1 M" }, list.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[2].Text));
			list.Items[1].Selected = true;
		}));
		// BeginInvoke is used, as for Add, because Edit opens a dialog that blocks its handler.
		form.BeginInvoke((Action)(() => ((Button)form.Controls.Find("bEdit", true)[0]).PerformClick()));
		Form edit = TestHost.WaitForm("Edit");
		edit.Invoke((Action)(() =>
		{
			// The dialog loads bob's entry: a user entry of 1 M.
			Assert.True(((CheckBox)edit.Controls.Find("isuser", true)[0]).Checked);
			Assert.Equal("1", edit.Controls.Find("quota", true)[0].Text);
			edit.Controls.Find("quota", true)[0].Text = "2";
			((Button)edit.Controls.Find("ok", true)[0]).PerformClick();
		}));
		WaitGone("Edit");
		// The list is filled again once the Edit button's handler goes on after the dialog.
		string bob = null;
		for (int i = 0; i < 50 && bob != "2 M"; i++)
		{
			Thread.Sleep(100);
			form.Invoke((Action)(() => bob = list.Items.Cast<ListViewItem>().Where(it => it.Text == "bob").Select(it => it.SubItems[2].Text).FirstOrDefault()));
		}
		Assert.Equal("2 M", bob);
		form.Invoke((Action)(() =>
		{
			// Delete refills the list at once, leaving only bob.
			list.Items.Cast<ListViewItem>().Single(i => i.Text == "FTPUSERS").Selected = true;
			((Button)form.Controls.Find("bDel", true)[0]).PerformClick();
			Assert.Equal(new[] { "bob" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
			form.Close();
		}));
	}

	[Fact]
	public void TheQuotaWindowListsEditsAndDeletesQuotasOfKeysAndUsers()
	{
		int port;
		using (var t = Start(out port, true, "Quota", "FTPUSERS"))
		{
			Folder(t, "bob", false, "pub", All);
			// FTPUSERS gets 5 M and bob himself 1 M. EditAndDelete then raises bob to 2 M and
			// drops FTPUSERS.
			AddQuota(t, "FTPUSERS", false, 5);
			AddQuota(t, "bob", true, 1);

			Assert.StartsWith("showing", t.Host.Execute("setting FTP Server Quota Controller"));
			Form form = TestHost.WaitForm("Available Keys");
			try
			{
				EditAndDelete(form);
			}
			finally
			{
				CloseForms("Edit", "Available Keys");
			}
			WaitGone("Available Keys");

			// bob's own quota (2 M) counts, not his key's.
			using (var c = SignIn(port))
			{
				// 1.5 M fits in 2 M. Another 1 M would make 2.5 M, so it is refused.
				Assert.StartsWith("226", Put(c, "STOR pub/a.bin", new byte[1536 * 1024]));
				Assert.StartsWith("552", Put(c, "STOR pub/b.bin", new byte[1024 * 1024]));
			}
		}
	}

	[Fact]
	public void InstallUninstallAndAbout()
	{
		int port;
		using (var t = Start(out port, true))
		{
			string domain = t.DomainPath("example.com");
			// Installing put the access store, the message file and the quota store into the
			// domain folder.
			Assert.True(File.Exists(Path.Combine(domain, "ftp.mdb")));
			Assert.True(File.Exists(Path.Combine(domain, "ftpserver.wbmsg")));
			Assert.True(File.Exists(Path.Combine(domain, "ftp.quota.mdb")));
			using (var c = new LineClient(port))
				Assert.Equal("220 FTP Server ready.", c.Read());

			// Each about window is closed on its own thread and waited for before the next one
			// opens.
			foreach (string name in new[] { "FTP Server", "FTP Server Quota Controller" })
			{
				Assert.StartsWith("showing", t.Host.Execute("about " + name));
				Form about = TestHost.WaitForm("About " + name);
				about.Invoke((Action)about.Close);
				WaitGone("About " + name);
			}

			// Uninstalling each plug-in removes its store from the domain folder.
			Assert.StartsWith("uninstalled", t.Host.Execute("uninstall FTP Server Quota Controller"));
			Assert.False(File.Exists(Path.Combine(domain, "ftp.quota.mdb")));
			Assert.StartsWith("uninstalled", t.Host.Execute("uninstall FTP Server"));
			Assert.False(File.Exists(Path.Combine(domain, "ftp.mdb")));
			Assert.Equal("", new MessageFile("example.com", "FtpServer.wbmsg").GetString(OptionType.Service, "welcome"));
			// The listener is closed, so connecting to the port throws.
			Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
			// The plug-in's entry is gone from the host's settings.
			Assert.DoesNotContain("ftpserver", File.ReadAllText(t.SettingsFile));
		}
	}
}
