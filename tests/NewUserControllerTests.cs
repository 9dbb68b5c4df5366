/*
 * Each test builds its own TestHost, seeds example.com's accounts, classes and DNS setting through
 * the domain callback, and then drives the controller from outside. SignUp creates accounts, POP3
 * reads what the sysop received, the relay queue folders show mail for outside addresses, and SMTP
 * replies to the sysop activate accounts. Activation moves a user from INACTIVE to USERS only when
 * a reply carries the unused registration code from the activation mail. Later tests cover the
 * files that install and uninstall handle, and a settings change applied by a restart.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using WB.Library;
using Xunit;

/// <summary>The new user controller (013) in a host with the SMTP, POP3 and message service plug-ins:
/// users signed up through the host's User.SignUp, mail read through POP3 and sent through SMTP.</summary>
public class NewUserControllerTests
{
	private const string Name = "New User Controller";

	/// <summary>example.com with the sysop account, the classes INACTIVE and USERS, and a DNS server
	/// nobody answers on, so that the relay keeps the mail for outside addresses (SmtpOut, then Retry).</summary>
	private static TestHost Start(out int smtp, out int pop3)
	{
		smtp = TestHost.FreePort();
		pop3 = TestHost.FreePort();
		return new TestHost(domain =>
		{
			File.WriteAllText(Path.Combine(domain, "accounts.xml"),
				"<ArrayOfUserAccount><UserAccount><UserID>sysop</UserID><Password>pw</Password></UserAccount></ArrayOfUserAccount>");
			// Joining USERS grants the ACCOUNT key, which the activation test checks.
			File.WriteAllText(Path.Combine(domain, "classes.xml"), "<ArrayOfUserClass>" +
				"<UserClass><Name>INACTIVE</Name></UserClass>" +
				"<UserClass><Name>USERS</Name><Keys><string>ACCOUNT</string></Keys></UserClass></ArrayOfUserClass>");
			// WBMain.wbmsg goes one level above the domain folder, in the data root.
			File.WriteAllText(Path.Combine(domain, "..", "WBMain.wbmsg"), "[Server]\ndns=127.0.0.1:" + TestHost.FreePort() + "\n");
		}, "smtpserver.dll 127.0.0.1 " + smtp, "pop3server.dll 127.0.0.1 " + pop3, "messageservice.dll", "newusercontroller.dll");
	}

	private static void SignUp(TestHost t, string id, string cls)
	{
		Assert.True(t.Host.Plugins.First().WB.Management.User.SignUp(new UserAccount
		{
			UserID = id, Password = "pw", FirstName = "Ann", LastName = "Lee", Email = id + "@outside.test",
			CurrentClass = cls, EmailFolder = "10.1.2.3"
		}, "example.com"));
	}

	/// <summary>
	/// Reads the stored account afresh, so each call sees the current class and keys.
	/// </summary>
	private static UserAccount User(string id) { return new Accounting("example.com").GetUser(id); }

	/// <summary>The text of a mail for the address queued for the relay (SmtpOut, or Retry once a try failed), or null.</summary>
	private static string Queued(TestHost t, string to, string subject)
	{
		foreach (string folder in new[] { "SmtpOut", "Retry" })
		{
			string path = Path.Combine(t.DomainPath("example.com"), "Mailbox", folder);
			if (!Directory.Exists(path)) continue;
			foreach (string file in Directory.GetFiles(path, "*.msg"))
			{
				string text;
				// A file that cannot be read at that moment is skipped, and the next poll tries it
				// again.
				try { text = File.ReadAllText(file); } catch (IOException) { continue; }
				if (text.Contains("To: " + to) && text.Contains(subject)) return text;
			}
		}
		return null;
	}

	private static string WaitQueued(TestHost t, string to, string subject)
	{
		string text = null;
		MessageServiceTests.WaitFor(() => (text = Queued(t, to, subject)) != null);
		Assert.NotNull(text);
		return text;
	}

	private static string RegId(string mail)
	{
		// 36 characters of hex digits and dashes is the length of a GUID in its usual form. The
		// mail text serves as the failure message.
		Match m = Regex.Match(mail, @"Subject: -- Account Reg# ([0-9a-f-]{36})");
		Assert.True(m.Success, mail);
		return m.Groups[1].Value;
	}

	/// <summary>The user's reply to the activation mail, sent through SMTP to the sysop (a Cc only in the header).</summary>
	private static void Reply(int smtp, string from, string subject, string cc = null)
	{
		using (var c = new LineClient(smtp))
		{
			c.Read();
			Assert.StartsWith("250", c.Send("EHLO client.test"));
			Assert.StartsWith("250", c.Send("MAIL FROM:<" + from + ">"));
			Assert.StartsWith("250", c.Send("RCPT TO:<sysop@example.com>"));
			Assert.StartsWith("354", c.Send("DATA"));
			c.Write("From: <" + from + ">\r\nTo: <sysop@example.com>\r\n" + (cc == null ? "" : "Cc: <" + cc + ">\r\n") +
				"Subject: " + subject + "\r\n\r\nplease activate\r\n");
			Assert.StartsWith("250", c.Send("."));
			c.Send("QUIT");
		}
	}

	/// <summary>The mails of a user's Inbox, read through POP3.</summary>
	private static string Pop3(int port, string user)
	{
		var all = new StringBuilder();
		using (var c = new LineClient(port))
		{
			c.Read();
			c.Send("USER " + user);
			Assert.StartsWith("+OK", c.Send("PASS pw"));
			// STAT answers '+OK <count> <size>', so the second word is the message count. Each
			// RETR is read until the lone '.' line or the end of the connection.
			int count = int.Parse(c.Send("STAT").Split(' ')[1]);
			for (int i = 1; i <= count; i++)
			{
				Assert.StartsWith("+OK", c.Send("RETR " + i));
				for (string line = c.Read(); line != null && line != "."; line = c.Read()) all.AppendLine(line);
			}
			c.Send("QUIT");
		}
		return all.ToString();
	}

	[Fact]
	public void ASignUpIsMailedToTheSysops()
	{
		int smtp, pop3;
		using (var t = Start(out smtp, out pop3))
		{
			SignUp(t, "ann", "USERS");
			string inbox = "";
			MessageServiceTests.WaitFor(() => (inbox = Pop3(pop3, "sysop")).Contains("New user signed up!"));
			Assert.Contains("Subject: New user signed up!", inbox);
			Assert.Contains("From: sysop@example.com", inbox);
			Assert.Contains("User ID: ann", inbox);
			Assert.Contains("IP: 10.1.2.3", inbox);
			// Not in the inactive class: no activation.
			Assert.Null(Queued(t, "ann@outside.test", "Account Reg#"));
			Assert.Equal("USERS", User("ann").CurrentClass);
		}
	}

	[Fact]
	public void AnInactiveUserGetsTheActivationMailAndHisReplyActivatesTheAccount()
	{
		int smtp, pop3;
		using (var t = Start(out smtp, out pop3))
		{
			SignUp(t, "bea", "INACTIVE");
			// bea starts in INACTIVE, so the controller queues an activation mail to her outside
			// address, sent as the sysop.
			string mail = WaitQueued(t, "bea@outside.test", "Account Reg#");
			Assert.Contains("From: sysop@example.com", mail);
			Assert.Contains("your account bea in example.com is waiting for activation", mail);
			Assert.Equal("INACTIVE", User("bea").CurrentClass);

			// The 'Re: ' prefix does not stop the match. The class is checked right after the SMTP
			// session, with no polling, and USERS brings the ACCOUNT key and a welcome mail.
			Reply(smtp, "bea@outside.test", "Re: -- Account Reg# " + RegId(mail));
			Assert.Equal("USERS", User("bea").CurrentClass);
			Assert.True(new Accounting("example.com").HasKey("ACCOUNT", "bea"));
			Assert.Contains("your account bea is active now", WaitQueued(t, "bea@outside.test", "Subject: Welcome!"));
		}
	}

	[Fact]
	public void OnlyTheRightUnusedCodeInAReplyToOneReceiverActivates()
	{
		int smtp, pop3;
		using (var t = Start(out smtp, out pop3))
		{
			SignUp(t, "cat", "INACTIVE");
			string id = RegId(WaitQueued(t, "cat@outside.test", "Account Reg#"));

			// None of these activate: an unknown GUID, a code that is not a GUID, the code without
			// the '-- Account Reg#' marker, and the right code in a mail that also has a Cc.
			Reply(smtp, "cat@outside.test", "-- Account Reg# " + Guid.NewGuid());
			Reply(smtp, "cat@outside.test", "-- Account Reg# not-a-code");
			Reply(smtp, "cat@outside.test", "Account " + id);
			Reply(smtp, "cat@outside.test", "-- Account Reg# " + id, "friend@outside.test");
			Assert.Equal("INACTIVE", User("cat").CurrentClass);

			// A switch the host refuses (no such class) keeps the code for a later reply.
			string classes = Path.Combine(t.DomainPath("example.com"), "classes.xml"), all = File.ReadAllText(classes);
			// Renaming USERS to GOLD removes the target class, and restoring the file lets the
			// very same reply succeed.
			File.WriteAllText(classes, all.Replace("USERS", "GOLD"));
			Reply(smtp, "cat@outside.test", "-- Account Reg# " + id);
			Assert.Equal("INACTIVE", User("cat").CurrentClass);
			File.WriteAllText(classes, all);
			Reply(smtp, "cat@outside.test", "-- Account Reg# " + id);
			Assert.Equal("USERS", User("cat").CurrentClass);

			// A used code changes nothing.
			Assert.True(new Accounting("example.com").SwitchUser("cat", "INACTIVE", 0, true, true));
			Reply(smtp, "cat@outside.test", "-- Account Reg# " + id);
			Assert.Equal("INACTIVE", User("cat").CurrentClass);
		}
	}

	[Fact]
	public void InstallWritesTheSettingsAndTheDatabaseAndUninstallRemovesThem()
	{
		int smtp, pop3;
		using (var t = Start(out smtp, out pop3))
		{
			string domain = t.DomainPath("example.com");
			// Install adds the name to installed.txt and creates the settings file and the mdb
			// database. Uninstall without a domain removes all three.
			Assert.Contains(Name, File.ReadAllLines(Path.Combine(domain, "installed.txt")));
			Assert.Contains("account activator service=true", File.ReadAllText(Path.Combine(domain, "NewUserController.wbmsg")));
			Assert.True(File.Exists(Path.Combine(domain, "newusercontroller.mdb")));

			Assert.StartsWith("uninstalled", t.Host.Execute("uninstall " + Name));
			Assert.False(File.Exists(Path.Combine(domain, "NewUserController.wbmsg")));
			Assert.False(File.Exists(Path.Combine(domain, "newusercontroller.mdb")));
			Assert.DoesNotContain(Name, File.ReadAllLines(Path.Combine(domain, "installed.txt")));
		}
	}

	[Fact]
	public void TheSettingsWindowEditsTheSettingsARestartReadsThemAndAboutShows()
	{
		int smtp, pop3;
		using (var t = Start(out smtp, out pop3))
		{
			Assert.StartsWith("showing", t.Host.Execute("about " + Name));
			Form about = TestHost.WaitForm("About " + Name);
			// Forms are closed and edited through Invoke, so the work runs on the thread that owns
			// them.
			about.Invoke((Action)about.Close);

			Assert.StartsWith("showing", t.Host.Execute("setting " + Name));
			var editor = (WB.Utility.ConfigEditor)TestHost.WaitForm("NewUserController.wbmsg");
			editor.Invoke((Action)(() =>
			{
				TextBox text = editor.Controls.OfType<TextBox>().Single();
				// The replacements set free credit to 5 and paid credit to 7, turn the welcome
				// mail off and add keys=VIP under [Private]. The restart makes the plug-in read
				// them.
				text.Text = text.Text.Replace("free credit=0", "free credit=5").Replace("paid credit=0", "paid credit=7")
					.Replace("send welcome=true", "send welcome=false").Replace("[Private]", "[Private]\r\nkeys=VIP");
				editor.Save();
			}));
			Assert.StartsWith("restarted", t.Host.Execute("restart " + Name));

			SignUp(t, "dan", "INACTIVE");
			Reply(smtp, "dan@outside.test", "-- Account Reg# " + RegId(WaitQueued(t, "dan@outside.test", "Account Reg#")));
			UserAccount dan = User("dan");
			// A new activation after the restart shows each edited setting: credits of 5 and 7,
			// the VIP key, and no welcome mail.
			Assert.Equal("USERS", dan.CurrentClass);
			Assert.Equal(5, dan.Credits);
			Assert.Equal(7, dan.Paid);
			Assert.Contains("VIP", dan.Keys);
			Assert.Null(Queued(t, "dan@outside.test", "Subject: Welcome!"));
		}
	}
}
