/*
 * Runs the secure web plug-in inside a TestHost that also loads the web server, and checks its
 * access rules from the outside. Each host test writes accounts and a small WebHome tree into
 * example.com, then stores rules through CSecureWebDB or the administration form. It restarts the
 * plug-in so that the plug-in reads the rules again. It then sends raw HTTP requests, with or
 * without the WebLiteAuth cookie, and checks status codes, page bodies and the audit log. A rule
 * added without a restart is not yet enforced, so every test restarts after changing rules. The
 * last test skips the host and gives CCheckAccess a hand-built table, to show which rule it picks
 * for a file, a folder or the whole site.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WB.Library.Service;
using Xunit;

/// <summary>The secure web plug-in (016) in a host with the web server: rules written through its own
/// CSecureWebDB or its administration window, then requests over a socket with and without the
/// WebLiteAuth cookie.</summary>
public class SecureWebTests
{
	/// <summary>
	/// bob has password secret and key GOLD, and alice has password a1 and no keys. Every case
	/// below depends on this difference: a KEY rule separates the two users, and a USER rule names
	/// bob.
	/// </summary>
	private const string Accounts = "<ArrayOfUserAccount>" +
		"<UserAccount><UserID>bob</UserID><Password>secret</Password><Keys><string>GOLD</string></Keys></UserAccount>" +
		"<UserAccount><UserID>alice</UserID><Password>a1</Password></UserAccount></ArrayOfUserAccount>";

	/// <summary>Starts the host with the accounts bob (key GOLD) and alice and some files in WebHome.</summary>
	private static TestHost Start(out int port, bool secureWebFirst = false)
	{
		// The out value and p hold the same free port, and p goes into the web server's plug-in
		// line.
		int p = port = TestHost.FreePort();
		// TestHost runs this on the example.com folder before the host starts, so the accounts and
		// pages exist at start-up.
		Action<string> prepare = domain =>
		{
			File.WriteAllText(Path.Combine(domain, "accounts.xml"), Accounts);
			// The files cover each kind of rule: a root page with no rule, a folder with a nested
			// subfolder and a single protected file, and one folder each for key, disabled and
			// fallback cases.
			foreach (string file in new[] { "pub.htm", "members/a.htm", "members/vip.htm", "members/inner/b.htm", "gold/g.htm", "off/z.htm", "docs/d.htm" })
			{
				string path = Path.Combine(domain, "WebHome", file);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				// Each page's body is "page " plus its relative path, for example "page
				// members/vip.htm", so an answer can be traced to the file it came from.
				File.WriteAllText(path, "page " + file);
			}
		};
		// The plugin= lines are written in this order, so secureWebFirst puts secureweb.dll ahead
		// of the web server.
		return secureWebFirst ? new TestHost(prepare, "secureweb.dll", "webserver.dll 127.0.0.1 " + p)
			: new TestHost(prepare, "webserver.dll 127.0.0.1 " + p, "secureweb.dll");
	}

	/// <summary>
	/// Single fails the test unless exactly one SecureWeb plug-in is loaded.
	/// </summary>
	private static SecureWeb.SecureWeb Plugin(TestHost t) { return t.Host.Plugins.OfType<SecureWeb.SecureWeb>().Single(); }

	/// <summary>What the running plug-in does on "Restart the plugin": it reads its tables again.</summary>
	private static void Restart(TestHost t)
	{
		// Both steps must return Success, so a failed reload of the tables stops the test at this
		// point.
		Assert.Equal(MethodState.Success, Plugin(t).OnStop());
		Assert.Equal(MethodState.Success, Plugin(t).OnStart());
	}

	/// <summary>The status code of a GET, with the WebLiteAuth cookie of user:pw when given.</summary>
	private static int Get(int port, string path, string user = null, string pw = null)
	{
		// The status line is split at spaces and its second token is taken, so "HTTP/1.1 403
		// Forbidden" gives 403.
		return int.Parse(Answer(port, path, user, pw).Split(' ')[1]);
	}

	private static string Answer(int port, string path, string user = null, string pw = null)
	{
		// The cookie value is the ASCII bytes of "user:pw" in Base64, for example of "bob:secret".
		// When no user is given, no Cookie header is sent and the request is anonymous.
		string cookie = user == null ? "" : "Cookie: WebLiteAuth=" + Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + pw)) + "\r\n";
		// The empty line closes the request head, and the Host header picks the example.com
		// domain.
		return TestHost.Http(port, "GET " + path + " HTTP/1.1\r\nHost: example.com\r\n" + cookie + "\r\n");
	}

	private static string Audit(TestHost t)
	{
		// The log is missing until something is written to it. Returning "" makes a later Contains
		// assertion fail instead of throwing.
		string log = Path.Combine(t.Folder, "data", "audit.log");
		return File.Exists(log) ? File.ReadAllText(log) : "";
	}

	[Fact]
	public void StaticFoldersAndFilesAreProtectedByTheirRules()
	{
		int port;
		using (var t = Start(out port))
		{
			var db = new SecureWeb.CSecureWebDB("example.com");
			// The first argument true marks a rule on a static path under WebHome. The plug-in
			// test passes false for web plug-in URLs. AUTH takes any valid account and needs no
			// value.
			Assert.True(db.AddUrl(true, "members", "AUTH", ""));
			Assert.True(db.AddUrl(true, "members/vip.htm", "USER", "bob"));
			Assert.True(db.AddUrl(true, "gold", "KEY", "GOLD"));
			Assert.True(db.AddUrl(true, "off", "DISABLED", ""));
			// The rules stored above are not used until the plug-in reads its tables again.
			Restart(t);

			Assert.Equal(200, Get(port, "/pub.htm"));
			// With no cookie on a protected page, the answer is 401 with a Basic challenge.
			Assert.Equal(401, Get(port, "/members/a.htm"));
			Assert.Contains("WWW-Authenticate: Basic", Answer(port, "/members/a.htm"));
			// A wrong password counts as not signed in, so the answer is 401 and not 403.
			Assert.Equal(401, Get(port, "/members/a.htm", "alice", "wrong"));
			Assert.Equal(200, Get(port, "/members/a.htm", "alice", "a1"));
			// The members rule also covers members/inner, which has no rule of its own.
			Assert.Equal(200, Get(port, "/members/inner/b.htm", "alice", "a1"));
			// The file rule (USER bob) replaces the folder's AUTH rule. alice is signed in but
			// still refused with 403.
			Assert.Equal(403, Get(port, "/members/vip.htm", "alice", "a1"));
			// The refusal is logged with the user and the request line.
			Assert.Contains("UserID:alice  GET:/members/vip.htm", Audit(t));
			Assert.Contains("page members/vip.htm", Answer(port, "/members/vip.htm", "bob", "secret"));
			Assert.Equal(403, Get(port, "/gold/g.htm", "alice", "a1"));
			Assert.Equal(200, Get(port, "/gold/g.htm", "bob", "secret"));
			// A DISABLED folder answers 404 even to a valid user, and also to an anonymous request
			// for the folder itself.
			Assert.Equal(404, Get(port, "/off/z.htm", "bob", "secret"));
			Assert.Equal(404, Get(port, "/off/"));

			// A rule on "/" covers the whole site, the files of its root too, and a nearer rule wins.
			Assert.True(db.AddUrl(true, "/", "USER", "bob"));
			// The site rule also needs a restart before it takes effect.
			Restart(t);
			// pub.htm has no rule of its own, so the "/" rule now applies to it and only bob gets
			// through.
			Assert.Equal(403, Get(port, "/pub.htm", "alice", "a1"));
			Assert.Equal(200, Get(port, "/pub.htm", "bob", "secret"));
			Assert.Equal(200, Get(port, "/docs/d.htm", "bob", "secret"));
			// members keeps its own AUTH rule, which is closer than "/", so alice is still
			// allowed.
			Assert.Equal(200, Get(port, "/members/a.htm", "alice", "a1"));
		}
	}

	[Fact]
	public void WebPluginsAreProtectedByTheirMainUrlEvenWhenSecureWebStartsFirst()
	{
		int port;
		using (var t = Start(out port, true))
		{
			// Both packages are copied and registered through the host console, each under one
			// main URL: counter and session.
			Assert.StartsWith("copied", t.Host.Execute("webcopy 022.install example.com"));
			Assert.StartsWith("registered", t.Host.Execute("webregister webcounter.dll counter example.com"));
			Assert.StartsWith("copied", t.Host.Execute("webcopy 017.install example.com"));
			Assert.StartsWith("registered", t.Host.Execute("webregister login.dll session example.com"));
			var db = new SecureWeb.CSecureWebDB("example.com");
			// false marks a rule on a web plug-in's main URL and not on a WebHome path.
			Assert.True(db.AddUrl(false, "counter", "USER", "bob"));
			Assert.True(db.AddUrl(false, "session", "DISABLED", ""));
			Restart(t);

			Assert.Equal(401, Get(port, "/counter"));
			Assert.Equal(403, Get(port, "/counter", "alice", "a1"));
			// The counter reads 1 even though two refused requests came before this one.
			Assert.Contains("<span class=\"counter\">1</span>", Answer(port, "/counter", "bob", "secret"));
			// A DISABLED main URL also covers URLs below it, such as session/login.
			Assert.Equal(404, Get(port, "/session/login"));
			// Static pages with no rule are still served with both plug-ins in place.
			Assert.Equal(200, Get(port, "/pub.htm"));
		}
	}

	/// <summary>
	/// The search includes nested controls, and Single fails unless exactly one control has that
	/// name.
	/// </summary>
	private static T Find<T>(Form form, string name) where T : Control { return (T)form.Controls.Find(name, true).Single(); }

	private static string[] Rows(Form form)
	{
		// Each row is flattened to "url type key". An empty key leaves a trailing space, as in
		// "off DISABLED ".
		return Find<ListView>(form, "listUrlAccess").Items.Cast<ListViewItem>()
			.Select(i => i.Text + " " + i.SubItems[1].Text + " " + i.SubItems[2].Text).ToArray();
	}

	[Fact]
	public void TheAdministrationWindowListsAddsAndRemovesRules()
	{
		int port;
		using (var t = Start(out port))
		{
			// A rule is stored before the form opens so that the first listing has a known row.
			new SecureWeb.CSecureWebDB("example.com").AddUrl(true, "off", "DISABLED", "");
			using (var form = new SecureWeb.frmAdministration("example.com"))
			{
				// The form must be shown before it fills its list.
				form.Show();
				Assert.Equal(new[] { "off DISABLED " }, Rows(form));

				Find<TextBox>(form, "txtUrl").Text = "/members/";
				Find<ComboBox>(form, "cmbAccessType").SelectedIndex = 1;
				Find<TextBox>(form, "txtAccess").Text = "bob";
				Find<Button>(form, "btnAdd").PerformClick();
				// "/members/" was entered with slashes and is listed as "members". Access type
				// index 1 is listed as USER.
				Assert.Equal(new[] { "off DISABLED ", "members USER bob" }, Rows(form));

				// Index 1 switches the list to web plug-in rules, and there are none yet.
				Find<ComboBox>(form, "cmbUrlType").SelectedIndex = 1;
				Assert.Empty(Rows(form));
				Find<TextBox>(form, "txtUrl").Text = "counter";
				Find<ComboBox>(form, "cmbAccessType").SelectedIndex = 0;
				Find<Button>(form, "btnAdd").PerformClick();
				Assert.Equal(new[] { "counter AUTH " }, Rows(form));

				// The first static row is "off DISABLED", so that is the rule removed.
				Find<ComboBox>(form, "cmbUrlType").SelectedIndex = 0;
				Find<ListView>(form, "listUrlAccess").Items[0].Selected = true;
				Find<Button>(form, "btnRemove").PerformClick();
				Assert.Equal(new[] { "members USER bob" }, Rows(form));
				Assert.True(form.changed);

				// A row that is gone from the database stays listed after the failed delete.
				new SecureWeb.CSecureWebDB("example.com").RemoveUrl(true, "members", "USER", "bob");
				// The failed delete opens an error window during PerformClick. This timer runs on
				// the UI thread's message loop while that window is open, and closes every open
				// form with the error title. Without it, the click would not return.
				var closer = new System.Windows.Forms.Timer { Interval = 200 };
				closer.Tick += (s, e) =>
				{
					foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Deleting fialed").ToList()) f.Close();
				};
				closer.Start();
				Find<ListView>(form, "listUrlAccess").Items[0].Selected = true;
				Find<Button>(form, "btnRemove").PerformClick();
				closer.Dispose();
				// The row the form could not delete is still listed.
				Assert.Equal(new[] { "members USER bob" }, Rows(form));
			}
			var db = new SecureWeb.CSecureWebDB("example.com");
			// Closing the form leaves no static rules: the form removed "off" and the line above
			// removed "members". The counter rule remains.
			Assert.Empty(db.GetUrls(true).Rows);
			Assert.Single(db.GetUrls(false).Rows);

			// The running plug-in takes the changes when it is restarted.
			new SecureWeb.CSecureWebDB("example.com").AddUrl(true, "members", "USER", "bob");
			// The running plug-in still allows the page, because it has not yet reloaded the new
			// rule.
			Assert.Equal(200, Get(port, "/members/a.htm"));
			Restart(t);
			Assert.Equal(401, Get(port, "/members/a.htm"));
			Assert.Equal(200, Get(port, "/members/a.htm", "bob", "secret"));
		}
	}

	[Fact]
	public void InstallUninstallAboutAndSettings()
	{
		int port;
		using (var t = Start(out port))
		{
			// Starting the host installs the plug-in, which creates secureweb.mdb and adds "Secure
			// Web" to installed.txt.
			string mdb = Path.Combine(t.DomainPath("example.com"), "secureweb.mdb");
			Assert.True(File.Exists(mdb));
			Assert.Contains("Secure Web", File.ReadAllLines(Path.Combine(t.DomainPath("example.com"), "installed.txt")));

			Assert.StartsWith("showing", t.Host.Execute("about Secure Web"));
			Form about = TestHost.WaitForm("About Secure Web");
			// The window belongs to the host's UI thread, so it is closed through Invoke.
			about.Invoke((Action)about.Close);
			Assert.StartsWith("showing", t.Host.Execute("setting secureweb example.com"));
			Form admin = TestHost.WaitForm("Web Secure Administration");
			admin.Invoke((Action)admin.Close);

			new SecureWeb.CSecureWebDB("example.com").AddUrl(true, "off", "DISABLED", "");
			Restart(t);
			Assert.Equal(404, Get(port, "/off/z.htm"));
			// After uninstall the database is gone. The disabled folder is served again without a
			// restart.
			Assert.StartsWith("uninstalled", t.Host.Execute("uninstall Secure Web"));
			Assert.False(File.Exists(mdb));
			Assert.Equal(200, Get(port, "/off/z.htm"));
		}
	}

	/// <summary>A rule table as CSecureWebDB.GetUrls reads it.</summary>
	private static SecureWeb.CCheckAccess Check(params object[] rows)
	{
		var table = new DataTable();
		table.Columns.Add("url", typeof(string));
		table.Columns.Add("type", typeof(short));
		table.Columns.Add("key", typeof(string));
		// The step is 3, so an argument count that is not a multiple of 3 would read past the end.
		for (int i = 0; i < rows.Length; i += 3) table.Rows.Add(rows[i], (short)(int)rows[i + 1], rows[i + 2]);
		var check = new SecureWeb.CCheckAccess();
		// The table is given directly as the rule set, without any host or database.
		check.SetNewAccessTable(table);
		return check;
	}

	[Fact]
	public void CheckAccessTakesTheFileRuleFirstThenTheNearestFolderThenTheSite()
	{
		// There are four rules: folder docs, folder docs/a, file docs/a/x.htm, and the site rule
		// "/".
		SecureWeb.CCheckAccess check = Check("docs", 0, "", "docs/a", 1, "bob", "docs/a/x.htm", 2, "GOLD", "/", 3, "");
		// Each lookup fills rows with the matched rules and pp with the rule path that matched.
		DataRow[] rows = null;
		string pp = null;

		// An exact file rule matches, and pp loses the request's leading slash.
		Assert.True(check.isFileProtected("/docs/a/x.htm", ref rows, ref pp));
		Assert.Equal("docs/a/x.htm", pp);
		// Keys are compared without regard to case: "gold" matches GOLD.
		Assert.True(check.isKeyProtected(pp, "gold", rows));
		Assert.False(check.isAUTH(pp, rows));
		// Only the file's own rule counts. bob's USER rule on the parent folder is not merged in.
		Assert.False(check.isUserProtected(pp, "bob", rows));

		// y.htm has no file rule, so its folder is looked up next.
		Assert.False(check.isFileProtected("/docs/a/y.htm", ref rows, ref pp));
		// A backslash path is matched to its nearest folder that has a rule. docs\a\b gives
		// "docs/a", written with forward slashes.
		Assert.True(check.isPathProtected("docs\\a\\b", ref rows, ref pp));
		Assert.Equal("docs/a", pp);
		// User names are also compared without regard to case: "BOB" matches bob.
		Assert.True(check.isUserProtected(pp, "BOB", rows));
		Assert.False(check.isUserProtected(pp, "alice", rows));
		Assert.False(check.isAUTH(pp, rows));

		Assert.True(check.isPathProtected("docs", ref rows, ref pp));
		Assert.Equal("docs", pp);
		Assert.True(check.isAUTH(pp, rows));
		Assert.False(check.isKeyProtected(pp, "GOLD", rows));

		// A folder with no rule on itself or above it falls back to "/", and rows then holds only
		// that rule.
		Assert.True(check.isPathProtected("other", ref rows, ref pp));
		Assert.Equal("/", pp);
		Assert.Equal((short)3, rows.Single()[1]);
		Assert.True(check.isPathProtected("", ref rows, ref pp));
		Assert.Equal("/", pp);

		// Without a "/" rule, "other\docs" does not match docs. Folders are matched from the root,
		// not at any depth.
		Assert.False(Check("docs", 0, "").isPathProtected("other\\docs", ref rows, ref pp));
		// With an empty table, no path is protected.
		Assert.False(Check().isPathProtected("docs", ref rows, ref pp));
	}
}
