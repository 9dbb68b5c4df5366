/*
 * Runs the POP3 plug-in end to end. Each test starts a TestHost with the SMTP and POP3 plug-ins on
 * free local ports and signs up bob. Where a test needs mail, it delivers it by speaking SMTP
 * through LineClient, then reads it back over POP3 and checks each reply. Start must come first
 * because it supplies the ports and the account that Deliver and SignIn use. SignedIn looks in the
 * shared PluginServer.SignedIn list to see whether the POP3 plug-in holds a session for a user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using WB.Library;
using WB.Library.Service;
using WBService;
using Xunit;

public class Pop3Tests
{
	/// <summary>Starts the host with the SMTP and POP3 plug-ins and signs up bob (password pw).</summary>
	private static TestHost Start(out int smtp, out int pop3)
	{
		smtp = TestHost.FreePort();
		pop3 = TestHost.FreePort();
		// Each plug-in is given as one argument string made of its DLL name, bind address and
		// port.
		var t = new TestHost("smtpserver.dll 127.0.0.1 " + smtp, "pop3server.dll 127.0.0.1 " + pop3);
		Pop3(t).WB.Management.User.SignUp(new UserAccount { UserID = "bob", Password = "pw" }, "example.com");
		return t;
	}

	/// <summary>
	/// Single throws unless exactly one loaded plug-in is named "POP3 Server", so a load problem
	/// fails the test here.
	/// </summary>
	private static WBPluginBase Pop3(TestHost t) { return t.Host.Plugins.Single(p => p.Info.Name == "POP3 Server"); }

	/// <summary>Delivers one mail to bob through the SMTP plug-in.</summary>
	private static void Deliver(int smtp, string text)
	{
		using (var c = new LineClient(smtp))
		{
			// The greeting is read first so that each later Send lines up with its own reply.
			c.Read();
			c.Send("HELO client.test");
			c.Send("MAIL FROM:<alice@remote.test>");
			c.Send("RCPT TO:<bob@example.com>");
			c.Send("DATA");
			// Write sends the body without reading a reply; the "\r\n." that follows ends DATA,
			// and its 250 reply shows the mail was accepted.
			c.Write(text);
			Assert.StartsWith("250", c.Send("\r\n."));
			c.Send("QUIT");
		}
	}

	private static LineClient SignIn(int pop3)
	{
		var c = new LineClient(pop3);
		// The client is returned still signed in; the caller owns it and must dispose it.
		Assert.StartsWith("+OK", c.Read());
		Assert.StartsWith("+OK", c.Send("USER bob"));
		Assert.StartsWith("+OK", c.Send("PASS pw"));
		return c;
	}

	/// <summary>The lines of a multi-line reply after its status line, up to the closing ".".</summary>
	private static List<string> Lines(LineClient c)
	{
		var lines = new List<string>();
		// Only a line that is exactly "." ends the reply; a line such as "..dotted" is kept as the
		// server sent it.
		for (string line = c.Read(); line != "."; line = c.Read())
			lines.Add(line);
		return lines;
	}

	private static bool SignedIn(string user)
	{
		// The shared list is searched under its lock, matching both user id and plug-in name so a
		// session of another plug-in does not count.
		lock (PluginServer.SignedIn) return PluginServer.SignedIn.Any(u => u.UserID == user && u.PluginName == "POP3 Server");
	}

	[Fact]
	public void MailDeliveredBySmtpIsFetchedOverPop3()
	{
		int smtp, pop3;
		using (var t = Start(out smtp, out pop3))
		{
			// The line "..dotted" is sent already dot-stuffed, so RETR returns it with both dots.
			Deliver(smtp, "Subject: one\r\n\r\nfirst line\r\n..dotted\r\nlast line");
			Deliver(smtp, "Subject: two\r\n\r\nbody");
			using (var c = SignIn(pop3))
			{
				Assert.True(SignedIn("bob"));
				// STAT answers "+OK count size": stat[1] is the mail count and stat[2] the total
				// size, which must equal the sum of the sizes in LIST.
				string[] stat = c.Send("STAT").Split(' ');
				Assert.Equal("2", stat[1]);
				Assert.StartsWith("+OK", c.Send("LIST"));
				List<string> list = Lines(c);
				Assert.Equal(2, list.Count);
				Assert.Equal(long.Parse(stat[2]), list.Sum(l => long.Parse(l.Split(' ')[1])));
				// LIST with a number puts the same "n size" text as the full listing's second line
				// onto the status line.
				Assert.Equal("+OK " + list[1], c.Send("LIST 2"));
				Assert.StartsWith("+OK", c.Send("UIDL"));
				List<string> uidl = Lines(c);
				// Each of the two mails must have its own unique id.
				Assert.Equal(2, uidl.Select(l => l.Split(' ')[1]).Distinct().Count());
				Assert.StartsWith("+OK", c.Send("RETR 1"));
				List<string> mail = Lines(c);
				Assert.Contains("Subject: one", mail);
				Assert.Contains("..dotted", mail);
				Assert.Equal("last line", mail.Last());
				// TOP 1 1 returns the headers plus one body line, so the last line is "first line"
				// and the dotted line is left out.
				Assert.StartsWith("+OK", c.Send("TOP 1 1"));
				List<string> top = Lines(c);
				Assert.Equal("first line", top.Last());
				Assert.DoesNotContain("..dotted", top);
				Assert.StartsWith("+OK", c.Send("NOOP"));
				Assert.StartsWith("+OK", c.Send("QUIT"));
				// After QUIT the server closes the connection, so Read returns null.
				Assert.Null(c.Read());
			}
			// The session is dropped only after the connection closes, so this polls up to 50
			// times at 100 ms, about 5 seconds.
			for (int i = 0; i < 50 && SignedIn("bob"); i++) Thread.Sleep(100);
			Assert.False(SignedIn("bob"));
		}
	}

	[Fact]
	public void InstallUninstallAndAbout()
	{
		int smtp, pop3;
		using (var t = Start(out smtp, out pop3))
		{
			// The domain folder's installed.txt lists the installed plug-ins by name.
			string installed = Path.Combine(t.DomainPath("example.com"), "installed.txt");
			Assert.Contains("POP3 Server", File.ReadAllLines(installed));
			Assert.StartsWith("showing", t.Host.Execute("about POP3 Server"));
			Form about = null;
			// The About form opens on its own; this polls for it up to 100 times at 100 ms.
			for (int i = 0; i < 100 && about == null; i++)
			{
				Thread.Sleep(100);
				about = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "About POP3 Server");
			}
			Assert.NotNull(about);
			// The form is closed through Invoke so that Close runs on the form's own thread.
			about.Invoke((Action)about.Close);
			// The mail is delivered before the uninstall so the last check can show that the
			// mailbox survives it.
			Deliver(smtp, "Subject: kept\r\n\r\nbody");
			Assert.StartsWith("uninstalled", t.Host.Execute("uninstall POP3 Server"));
			Assert.DoesNotContain("POP3 Server", File.ReadAllLines(installed));
			// Once uninstalled, the POP3 port no longer accepts connections, so creating a
			// LineClient throws.
			Assert.Throws<System.Net.Sockets.SocketException>(() => new LineClient(pop3));
			Assert.Single(new MessageSystem("bob", "example.com").MailManager.GetMails("Inbox"));
		}
	}

	[Fact]
	public void AWrongPasswordIsRefused()
	{
		int smtp, pop3;
		using (var t = Start(out smtp, out pop3))
		using (var c = new LineClient(pop3))
		{
			c.Read();
			c.Send("USER bob");
			// After a refused PASS the session is not signed in, so STAT is refused as well.
			Assert.StartsWith("-ERR", c.Send("PASS wrong"));
			Assert.StartsWith("-ERR", c.Send("STAT"));
			Assert.False(SignedIn("bob"));
		}
	}

	[Fact]
	public void CommandsBeforeSignInAreRefused()
	{
		int smtp, pop3;
		using (var t = Start(out smtp, out pop3))
		using (var c = new LineClient(pop3))
		{
			c.Read();
			// PASS without a prior USER is refused too; QUIT is the only command that is accepted
			// here.
			foreach (string command in new[] { "STAT", "LIST", "UIDL", "RETR 1", "TOP 1 0", "DELE 1", "RSET", "NOOP", "PASS pw" })
				Assert.StartsWith("-ERR", c.Send(command));
			Assert.StartsWith("+OK", c.Send("QUIT"));
		}
	}

	[Fact]
	public void DeleThenRsetKeepsTheMail()
	{
		int smtp, pop3;
		using (var t = Start(out smtp, out pop3))
		{
			Deliver(smtp, "Subject: one\r\n\r\nbody");
			using (var c = SignIn(pop3))
			{
				// DELE only marks the mail: RETR of it is refused and STAT counts 0 until RSET
				// clears the mark.
				Assert.StartsWith("+OK", c.Send("DELE 1"));
				Assert.StartsWith("-ERR", c.Send("RETR 1"));
				Assert.StartsWith("+OK 0 ", c.Send("STAT"));
				Assert.StartsWith("+OK", c.Send("RSET"));
				Assert.StartsWith("+OK 1 ", c.Send("STAT"));
				c.Send("QUIT");
			}
			using (var c = SignIn(pop3))
				Assert.StartsWith("+OK 1 ", c.Send("STAT"));
		}
	}

	[Fact]
	public void DeleThenQuitRemovesTheMail()
	{
		int smtp, pop3;
		using (var t = Start(out smtp, out pop3))
		{
			Deliver(smtp, "Subject: one\r\n\r\nbody");
			Deliver(smtp, "Subject: two\r\n\r\nbody");
			using (var c = SignIn(pop3))
			{
				// Deleting an already marked mail is refused. The block then ends without QUIT,
				// and the next session still counts 2, so the marks were dropped.
				Assert.StartsWith("+OK", c.Send("DELE 1"));
				Assert.StartsWith("-ERR", c.Send("DELE 1"));
			}
			using (var c = SignIn(pop3))
			{
				Assert.StartsWith("+OK 2 ", c.Send("STAT"));
				Assert.StartsWith("+OK", c.Send("DELE 1"));
				Assert.StartsWith("+OK", c.Send("QUIT"));
			}
			using (var c = SignIn(pop3))
			{
				// After DELE and QUIT the remaining mail is numbered 1.
				Assert.StartsWith("+OK 1 ", c.Send("STAT"));
				Assert.StartsWith("+OK", c.Send("RETR 1"));
				Assert.Contains("Subject: two", Lines(c));
			}
			// A deleted mail goes to Trash (MailManager.DeleteMails), as the web mail's delete does.
			Assert.Single(new MessageSystem("bob", "example.com").MailManager.GetMails("Trash"));
		}
	}
}
