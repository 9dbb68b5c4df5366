/*
 * Exercises the SMTP and message-service plug-ins against one running host that IClassFixture
 * shares across every test. Each test therefore sees the users, queued mail and folders the
 * fixture made, and also whatever earlier tests changed, such as the uninstall of third.test.
 * Before any test runs, the fixture writes the settings files, starts dnsmasq for MX lookups,
 * starts the host, adds users with their keys and sends three mails. SMTP tests open their own
 * sessions and check reply codes. Relay tests only poll with WaitFor, since delivery happens
 * outside their own calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WB.Library;
using WB.Library.Service;
using WBService;
using Xunit;

/// <summary>
/// One host stand-in serving example.com (SMTP + message service), second.test (SMTP + message
/// service, the relay target) and third.test (message service only), with dnsmasq on loopback
/// answering the MX of second.test (127.0.0.1) and nowhere.test (127.0.0.2, where nothing listens).
/// The three relay mails are queued here, so that one scan of the relay loop handles them all.
/// </summary>
public sealed class MessageServiceFixture : IDisposable
{
	public readonly string Folder = Path.Combine(Path.GetTempPath(), "wbtest-" + Guid.NewGuid().ToString("N"));
	public readonly int Port = TestHost.FreePort();
	public readonly int SecondPort = TestHost.FreePort();
	public readonly Host Host;
	private readonly Process dns;

	public MessageServiceFixture()
	{
		int dnsPort = TestHost.FreePort();
		string data = Path.Combine(Folder, "data");
		Directory.CreateDirectory(Path.Combine(data, "example.com"));
		File.WriteAllText(Path.Combine(data, "WBMain.wbmsg"), "[Server]\ndns=127.0.0.1:" + dnsPort + "\nsmtp port=" + SecondPort + "\n");
		File.WriteAllText(Path.Combine(data, "example.com", "SmtpServer.wbmsg"),
			"[Service]\ncmdout=60\n[Special]\nvalid incoming ip=true\n[Base]\nreject from host=*.spam.test\nreject from host=127.0.0.2\n" +
			"invalid ips=127.0.0.3\nsmtp access send=SEND\nsmtp access rcv=RCV\nvalid sender relay=true\nreject from address=spammer@*\n");
		File.WriteAllText(Path.Combine(data, "example.com", "installed.txt"), "SMTP Server\n");
		// dnsmasq answers only from this file, so nomx.test gets no MX and nowhere.test points at
		// an address where nothing listens.
		File.WriteAllText(Path.Combine(Folder, "dnsmasq.conf"), "port=" + dnsPort + "\nlisten-address=127.0.0.1\nbind-interfaces\nno-resolv\nno-hosts\n" +
			"mx-host=second.test,mail.second.test\nhost-record=mail.second.test,127.0.0.1\n" +
			"mx-host=nowhere.test,mail.nowhere.test\nhost-record=mail.nowhere.test,127.0.0.2\n");
		dns = Process.Start(new ProcessStartInfo("dnsmasq", "--no-daemon --pid-file= --conf-file=" + Path.Combine(Folder, "dnsmasq.conf"))
		{ UseShellExecute = false, RedirectStandardError = true });
		dns.BeginErrorReadLine();
		// A TCP connect to dnsmasq's port shows it is up. WaitFor gives up silently after about 30
		// seconds.
		MessageServiceTests.WaitFor(() => { try { new TcpClient("127.0.0.1", dnsPort).Close(); return true; } catch { return false; } });

		string bin = TestHost.Bin.TrimEnd('/') + "/";
		File.WriteAllText(Path.Combine(Folder, "host.settings"), "root=" + data + "\n" +
			"[domain example.com]\nplugin=" + bin + "smtpserver.dll 127.0.0.1 " + Port + "\nplugin=" + bin + "messageservice.dll\n" +
			"[domain second.test]\nplugin=" + bin + "smtpserver.dll 127.0.0.1 " + SecondPort + "\nplugin=" + bin + "messageservice.dll\n" +
			"[domain third.test]\nplugin=" + bin + "messageservice.dll\n");
		Host = new Host(Path.Combine(Folder, "host.settings"));
		// If starting fails, the constructor never returns an object anyone could dispose, so it
		// cleans up the host, dnsmasq and the folder itself before rethrowing.
		try
		{
			Start();
		}
		catch
		{
			Dispose();
			throw;
		}
	}

	private void Start()
	{
		Host.Start();
		// Relay right: the message service of example.com is set up with the account key RELAY.
		Service("example.com").Settings.SettingsManager.AddKey("RELAY");
		// alice may send, receive and relay. dave may send but lacks RELAY. bob only receives.
		// erin holds no keys and is refused both ways. full has a quota of 1, which one saved
		// 2048-byte message exceeds.
		AddUser("example.com", "alice", 10240, "SEND", "RCV", "RELAY");
		AddUser("example.com", "dave", 10240, "SEND");
		AddUser("example.com", "bob", 10240, "RCV");
		AddUser("example.com", "erin", 10240);
		AddUser("example.com", "full", 1, "RCV");
		AddUser("second.test", "carol", 10240);

		MessageServiceTests.Mail(Port, "alice@example.com", "carol@second.test", "to carol");
		MessageServiceTests.Mail(Port, "alice@example.com", "nobody@nowhere.test", "to nowhere");
		MessageServiceTests.Mail(Port, "dave@example.com", "carol@second.test", "from dave");
	}

	public WBPluginBase Service(string domain)
	{
		return Host.Plugins.Single(p => p.Info.Name == "Message Service" && p.Session.Domain == domain);
	}

	private static void AddUser(string domain, string user, long quota, params string[] keys)
	{
		new Accounting(domain).AddUser(new UserAccount { UserID = user, Password = "pw", MailboxSize = quota, Keys = keys });
	}

	public string DomainPath(string domain) { return Path.Combine(Folder, "data", domain); }

	public void Dispose()
	{
		Host.Stop();
		dns.Kill();
		dns.WaitForExit();
		try { Directory.Delete(Folder, true); } catch { }
	}
}

public class MessageServiceTests : IClassFixture<MessageServiceFixture>
{
	private readonly MessageServiceFixture f;

	public MessageServiceTests(MessageServiceFixture f) { this.f = f; }

	/// <summary>
	/// Checks the condition before each 200 ms sleep, up to 150 times (about 30 seconds), and
	/// returns without failing on timeout, so callers assert again afterwards.
	/// </summary>
	public static void WaitFor(Func<bool> condition)
	{
		for (int i = 0; i < 150 && !condition(); i++) Thread.Sleep(200);
	}

	/// <summary>Sends one mail through SMTP and checks that it was taken.</summary>
	public static void Mail(int port, string from, string to, string subject)
	{
		using (var c = new LineClient(port))
		{
			c.Read();
			Assert.StartsWith("250", c.Send("EHLO client.test"));
			Assert.StartsWith("250", c.Send("MAIL FROM:<" + from + ">"));
			Assert.StartsWith("250", c.Send("RCPT TO:<" + to + ">"));
			Assert.StartsWith("354", c.Send("DATA"));
			c.Write("From: <" + from + ">\r\nTo: <" + to + ">\r\nSubject: " + subject + "\r\n\r\nhello\r\n");
			Assert.StartsWith("250", c.Send("."));
			c.Send("QUIT");
		}
	}

	private static string[] Files(string folder)
	{
		// Backslashes become forward slashes before the lookup. A folder that does not exist
		// counts as holding no messages.
		folder = folder.Replace('\\', '/');
		return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.msg") : new string[0];
	}

	private static string Inbox(string user, string domain)
	{
		return string.Join("\n", Files(MessageSystem.GetMailFolder(user, domain)).Select(File.ReadAllText));
	}

	/// <summary>A client connecting from the given loopback address.</summary>
	private static StreamReader ConnectFrom(string ip, int port, out NetworkStream stream)
	{
		// Binding the local end to the given loopback address, with port 0, makes the server see
		// that address as the client, which is how the IP rules are reached.
		var tcp = new TcpClient(new IPEndPoint(IPAddress.Parse(ip), 0));
		tcp.Connect("127.0.0.1", port);
		tcp.ReceiveTimeout = 10000;
		stream = tcp.GetStream();
		return new StreamReader(stream, Encoding.ASCII);
	}

	[Fact]
	public void HeloFromARejectedHostOrIpIsRefused()
	{
		using (var c = new LineClient(f.Port))
		{
			c.Read();
			Assert.StartsWith("550", c.Send("HELO mx.spam.test"));
			Assert.StartsWith("250", c.Send("HELO client.test"));
		}
		NetworkStream stream;
		using (StreamReader r = ConnectFrom("127.0.0.2", f.Port, out stream))
		{
			Assert.StartsWith("220", r.ReadLine());
			stream.Write(Encoding.ASCII.GetBytes("HELO client.test\r\n"), 0, 18);
			Assert.StartsWith("550", r.ReadLine());
		}
	}

	[Fact]
	public void AListedIncomingIpIsRefused()
	{
		NetworkStream stream;
		using (StreamReader r = ConnectFrom("127.0.0.3", f.Port, out stream))
		{
			// A listed address gets 554 instead of a greeting, and then the server closes the
			// connection, so the next read returns null.
			Assert.StartsWith("554", r.ReadLine());
			Assert.Null(r.ReadLine());
		}
	}

	[Fact]
	public void SendersMustExistHoldTheSendKeyOrHaveAnMx()
	{
		using (var c = new LineClient(f.Port))
		{
			c.Read();
			c.Send("EHLO client.test");
			// ghost does not exist, erin lacks SEND and nomx.test has no MX, while second.test has
			// one. RSET ends the transaction the accepted sender opened before alice is tried.
			Assert.StartsWith("550", c.Send("MAIL FROM:<ghost@example.com>"));
			Assert.StartsWith("550", c.Send("MAIL FROM:<erin@example.com>"));
			Assert.StartsWith("550", c.Send("MAIL FROM:<someone@nomx.test>"));
			Assert.StartsWith("250", c.Send("MAIL FROM:<someone@second.test>"));
			c.Send("RSET");
			Assert.StartsWith("250", c.Send("MAIL FROM:<alice@example.com>"));
		}
	}

	[Fact]
	public void RecipientsMustExistAndHoldTheReceiveKeyAndBlockedSendersAreRefused()
	{
		using (var c = new LineClient(f.Port))
		{
			c.Read();
			c.Send("EHLO client.test");
			c.Send("MAIL FROM:<someone@second.test>");
			// ghost does not exist and erin lacks RCV. After RSET, the spammer@ sender passes MAIL
			// FROM but is refused at RCPT.
			Assert.StartsWith("550", c.Send("RCPT TO:<ghost@example.com>"));
			Assert.StartsWith("550", c.Send("RCPT TO:<erin@example.com>"));
			Assert.StartsWith("250", c.Send("RCPT TO:<bob@example.com>"));
			c.Send("RSET");
			c.Send("MAIL FROM:<spammer@second.test>");
			Assert.StartsWith("550", c.Send("RCPT TO:<bob@example.com>"));
		}
	}

	[Fact]
	public void AMailboxOverItsQuotaIsRefused()
	{
		// The 452 refusal applies to that recipient only, because bob is still accepted in the
		// same transaction.
		new MessageSystem("full", "example.com").MailManager.SaveMessage(new MailMessage { Body = new byte[2048] }, "Inbox", MessageStatus.Read);
		using (var c = new LineClient(f.Port))
		{
			c.Read();
			c.Send("EHLO client.test");
			c.Send("MAIL FROM:<someone@second.test>");
			Assert.StartsWith("452", c.Send("RCPT TO:<full@example.com>"));
			Assert.StartsWith("250", c.Send("RCPT TO:<bob@example.com>"));
		}
	}

	[Fact]
	public void QueuedMailIsRelayedToTheMxOfTheRecipientsDomain()
	{
		WaitFor(() => Inbox("carol", "second.test").Contains("Subject: to carol"));
		Assert.Contains("Subject: to carol", Inbox("carol", "second.test"));
		// The queue must end up empty, so all three mails the fixture queued have left SmtpOut by
		// then.
		WaitFor(() => Files(Path.Combine(f.DomainPath("example.com"), "Mailbox", "SmtpOut")).Length == 0);
		Assert.Empty(Files(Path.Combine(f.DomainPath("example.com"), "Mailbox", "SmtpOut")));
	}

	[Fact]
	public void AFailedDeliveryGoesToRetryWithANotice()
	{
		string retry = Path.Combine(f.DomainPath("example.com"), "Mailbox", "Retry");
		WaitFor(() => Files(retry).Length == 1 && Inbox("alice", "example.com").Contains("Undelivered Message"));
		Assert.Contains("Subject: to nowhere", File.ReadAllText(Files(retry).Single()));
		Assert.Contains("nobody@nowhere.test", Inbox("alice", "example.com"));
	}

	[Fact]
	public void ASenderWithoutRelayRightGetsAccessDenied()
	{
		// dave holds SEND but not RELAY, the key added to example.com's message service. His mail
		// is refused with a notice and never reaches carol.
		WaitFor(() => Inbox("dave", "example.com").Contains("Access denied"));
		Assert.Contains("Undelivered Message / Access denied.", Inbox("dave", "example.com"));
		Assert.DoesNotContain("Subject: from dave", Inbox("carol", "second.test"));
	}

	[Fact]
	public void TheDailyReminderEmptiesOldMailFromTheTrash()
	{
		var bob = new MessageSystem("bob", "example.com");
		bob.MailManager.SaveMessage(new MailMessage { Topic = "old", Date = DateTime.Today.AddDays(-11) }, "Trash", MessageStatus.Read);
		bob.MailManager.SaveMessage(new MailMessage { Topic = "new" }, "Trash", MessageStatus.Read);
		WBPluginBase service = f.Service("example.com");
		// The private 'reminders' field maps each timer handler to its Timer. Calling the handlers
		// directly runs the daily work without waiting, and the keys are copied first so the live
		// dictionary is not enumerated. The message dated 11 days back is removed, and the new one
		// is kept.
		var reminders = (Dictionary<EventHandler, System.Threading.Timer>)typeof(PluginServer).GetField("reminders", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service.WB);
		foreach (EventHandler reminder in reminders.Keys.ToList()) reminder(service, EventArgs.Empty);
		Assert.Equal(new[] { "new" }, bob.MailManager.GetMails("Trash").Select(m => m.Topic));
	}

	[Fact]
	public void TheSettingsWindowWritesTheKeys()
	{
		// Controls are found by name. Pressing ok saves third.test's smtpserver.wbmsg, with the
		// multi-line text stored as a list, and a new form reads the saved value back.
		using (var form = new OBDATEC.frmAdmin("third.test"))
		{
			form.Show();
			form.Controls.Find("invalid ips", true)[0].Text = "10.0.0.1\r\n10.0.0.2";
			((CheckBox)form.Controls.Find("local relay", true)[0]).Checked = true;
			form.Controls.Find("maxrcpt", true)[0].Text = "5";
			((Button)form.Controls.Find("ok", true)[0]).PerformClick();
		}
		var config = new MessageFile("third.test", "smtpserver.wbmsg");
		Assert.Equal(new[] { "10.0.0.1", "10.0.0.2" }, config.GetList(OptionType.Base, "invalid ips"));
		Assert.True(config.GetBoolean(OptionType.Base, "local relay"));
		Assert.Equal(5, config.GetInteger(OptionType.Service, "maxrcpt"));
		using (var form = new OBDATEC.frmAdmin("third.test"))
			Assert.Equal("5", form.Controls.Find("maxrcpt", true)[0].Text);
	}

	[Fact]
	public void LoadingMakesTheMailFoldersAndUninstallRemovesThePlugin()
	{
		// Loading the message service created these folders. Uninstalling it changes the shared
		// host for the rest of the class and drops the plugin= line under third.test's section in
		// host.settings.
		Assert.True(Directory.Exists(Path.Combine(f.DomainPath("third.test"), "Mailbox", "SmtpOut")));
		Assert.True(Directory.Exists(Path.Combine(f.DomainPath("third.test"), "Mailbox", "Retry")));
		Assert.Equal("uninstalled Message Service from third.test", f.Host.Execute("uninstall Message Service third.test"));
		Assert.DoesNotContain(f.Host.Plugins, p => p.Session.Domain == "third.test");
		Assert.DoesNotContain("[domain third.test]\nplugin=", File.ReadAllText(Path.Combine(f.Folder, "host.settings")));
	}
}
