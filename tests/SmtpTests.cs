/*
 * Tests the SMTP plug-in over raw sockets. Each test starts a TestHost with smtpserver.dll on a
 * free port, and some first install an SmtpServer.wbmsg config. LineClient drives the session, and
 * the tests check reply codes and where messages are stored. One test hooks the plug-in's
 * ISmtpEvents to show that handlers can cancel a command, refuse a sender, recipient or mailbox,
 * and stop a local save. The other tests cover authentication, the size, recipient and bad-command
 * limits, and the idle timeout.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using SmtpServer;
using WB.Library;
using WB.Library.Service;
using Xunit;

public class SmtpTests
{
	/// <summary>Starts the host with the SMTP plug-in; a config given here is installed beforehand in place of the default.</summary>
	private static TestHost Start(out int port, string config = null)
	{
		port = TestHost.FreePort();
		return new TestHost(dom =>
		{
			// Without a config the plug-in starts from its defaults. With one, the config and an
			// installed.txt line naming the plug-in are written before the host starts.
			if (config == null) return;
			File.WriteAllText(Path.Combine(dom, "SmtpServer.wbmsg"), config);
			File.WriteAllText(Path.Combine(dom, "installed.txt"), "SMTP Server\n");
		}, "smtpserver.dll 127.0.0.1 " + port);
	}

	/// <summary>
	/// The plug-in is found by its display name, and Single fails unless exactly one plug-in has
	/// it.
	/// </summary>
	private static WBPluginBase Smtp(TestHost t) { return t.Host.Plugins.Single(p => p.Info.Name == "SMTP Server"); }

	private static string[] Files(string folder)
	{
		// Backslashes are turned into forward slashes before the lookup. A missing folder gives an
		// empty list, not an exception.
		folder = folder.Replace('\\', '/');
		return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.msg") : new string[0];
	}

	private static string[] Inbox(string user) { return Files(MessageSystem.GetMailFolder(user, "example.com")); }

	[Fact]
	public void MailForTheDomainLandsInTheMailboxAndOtherMailInSmtpOut()
	{
		int port;
		using (var t = Start(out port))
		{
			Assert.True(Smtp(t).WB.Management.User.SignUp(new UserAccount { UserID = "bob", Password = "pw" }, "example.com"));
			using (var c = new LineClient(port))
			{
				Assert.StartsWith("220", c.Read());
				Assert.StartsWith("250", c.Send("HELO client.test"));
				Assert.StartsWith("250", c.Send("MAIL FROM:<alice@remote.test>"));
				// One local and one remote recipient in the same transaction test both delivery
				// paths.
				Assert.StartsWith("250", c.Send("RCPT TO:<bob@example.com>"));
				Assert.StartsWith("250", c.Send("RCPT TO:<carol@remote.test>"));
				Assert.StartsWith("354", c.Send("DATA"));
				// The "..dotted" line is dot-stuffed. Write sends no trailing line break, so the
				// next Send of "\r\n." ends the last line and the message.
				c.Write("Subject: hello\r\n\r\nfirst line\r\n..dotted");
				Assert.StartsWith("250", c.Send("\r\n."));
				Assert.StartsWith("221", c.Send("QUIT"));
			}
			string[] inbox = Inbox("bob");
			Assert.Single(inbox);
			// The server removed the stuffing dot, so the stored line is ".dotted".
			Assert.Contains("\r\n.dotted", File.ReadAllText(inbox[0]));
			string[] queued = Files(Path.Combine(t.DomainPath("example.com"), "Mailbox", "SmtpOut"));
			// The remote copy is queued in SmtpOut under a GUID file name. Guid.Parse throws if
			// the name is not a GUID.
			Assert.Single(queued);
			Guid.Parse(Path.GetFileNameWithoutExtension(queued[0]));
		}
	}

	[Fact]
	public void HandlersThatCancelOrRefuseStopTheirStep()
	{
		int port;
		using (var t = Start(out port))
		{
			// The event object is looked up by module name and session, then cast to ISmtpEvents.
			var events = (ISmtpEvents)Smtp(t).WB.Management.Module.GetRegisteredEvent("SMTP Server", Smtp(t).Session);
			object commandSender = null;
			// Only HELO is cancelled, so the EHLO that follows still succeeds.
			events.CommandStarted += (s, e) => { commandSender = s; e.Cancel = e.Command == "HELO"; };
			events.ValidateSender += (s, e) => e.Allow = e.Sender != "spam@remote.test";
			events.ValidateReceiver += (s, e) => e.Allow = e.RCPT != "nobody@example.com";
			events.ValidateMailBoxSize += (s, e) => e.Allow = e.RecipientEmail != "full@example.com";
			object savingSender = null;
			events.MailSavingForLocal += (s, e) => { savingSender = s; e.Cancel = true; };
			using (var c = new LineClient(port))
			{
				c.Read();
				// A cancelled command is answered with a 5xx code.
				Assert.StartsWith("5", c.Send("HELO client.test"));
				Assert.IsType<ServerChannel>(commandSender);
				Assert.StartsWith("250", c.Send("EHLO client.test"));
				Assert.StartsWith("550", c.Send("MAIL FROM:<spam@remote.test>"));
				Assert.StartsWith("250", c.Send("MAIL FROM:<alice@remote.test>"));
				Assert.StartsWith("550", c.Send("RCPT TO:<nobody@example.com>"));
				// A refused mailbox size gives 452, a temporary failure, while a refused sender or
				// recipient gives 550.
				Assert.StartsWith("452", c.Send("RCPT TO:<full@example.com>"));
				Assert.StartsWith("250", c.Send("RCPT TO:<bob@example.com>"));
				// DATA and the message go through without checks, and the session ends when the
				// client is disposed.
				c.Send("DATA");
				c.Send("Subject: x\r\n\r\nbody\r\n.");
			}
			// MimeParser raises the local-save event. Cancelling it leaves bob's inbox empty.
			Assert.IsType<WB.Library.Mime.MimeParser>(savingSender);
			Assert.Empty(Inbox("bob"));
		}
	}

	/// <summary>
	/// The tests show that a declared SIZE of 5000 and a 2000-byte body both exceed maxmsgsize=1.
	/// auth=true requires AUTH before MAIL, with poster/secret as the credentials.
	/// </summary>
	private const string Limits = "[Service]\nmaxmsgsize=1\nmaxrcpt=2\nmaxbadcmd=2\nauth=true\npostuser=poster\npostpass=secret\n";

	[Fact]
	public void SizeAndRecipientLimitsRefuse()
	{
		int port;
		using (var t = Start(out port, Limits))
		using (var c = new LineClient(port))
		{
			c.Read();
			c.Send("EHLO client.test");
			// The server refuses MAIL with 530 before the client has authenticated.
			Assert.StartsWith("530", c.Send("MAIL FROM:<a@remote.test>"));
			// An AUTH PLAIN payload is "\0user\0password" encoded in Base64. 235 means success.
			Assert.StartsWith("235", c.Send("AUTH PLAIN " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("\0poster\0secret"))));
			// A declared SIZE over the limit is refused at MAIL, and the same MAIL without SIZE is
			// accepted.
			Assert.StartsWith("552", c.Send("MAIL FROM:<a@remote.test> SIZE=5000"));
			Assert.StartsWith("250", c.Send("MAIL FROM:<a@remote.test>"));
			c.Send("RCPT TO:<x@remote.test>");
			c.Send("RCPT TO:<y@remote.test>");
			// The third recipient is over maxrcpt=2.
			Assert.StartsWith("452", c.Send("RCPT TO:<z@remote.test>"));
			c.Send("DATA");
			c.Write(new string('x', 2000) + "\r\n");
			// The oversized body is refused only after its closing dot, and nothing reaches
			// SmtpOut even though the recipients were remote.
			Assert.StartsWith("552", c.Send("."));
			Assert.Empty(Files(Path.Combine(t.DomainPath("example.com"), "Mailbox", "SmtpOut")));
		}
	}

	[Fact]
	public void BadCommandsAndWrongPasswordsAreRefusedAndTheSessionClosed()
	{
		int port;
		using (var t = Start(out port, Limits))
		using (var c = new LineClient(port))
		{
			c.Read();
			c.Send("EHLO client.test");
			// A wrong password gets 535 but does not close the session.
			Assert.StartsWith("535", c.Send("AUTH PLAIN " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("\0poster\0wrong"))));
			Assert.StartsWith("500", c.Send("BOGUS"));
			Assert.StartsWith("500", c.Send("BOGUS"));
			// Each unknown command gets 500. After the second one, the server sends 421 unprompted
			// and closes, so the next Read returns null.
			Assert.StartsWith("421", c.Read());
			Assert.Null(c.Read());
		}
	}

	[Fact]
	public void AnIdleSessionIsClosed()
	{
		int port;
		// With cmdout=1 the client sends nothing after the greeting. The server then answers 421
		// and closes the connection.
		using (var t = Start(out port, "[Service]\ncmdout=1\n"))
		using (var c = new LineClient(port))
		{
			c.Read();
			Assert.StartsWith("421", c.Read());
			Assert.Null(c.Read());
		}
	}
}
