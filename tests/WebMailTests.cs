/*
 * Tests the web mail end to end. The Mail fixture starts SMTP, POP3 and the web server on three
 * ports, signs up bob and carol, and installs the mail package under "email". Mail reaches bob
 * through SMTP in Deliver. Pages are requested as bob, with the WebLiteAuth cookie plus any
 * session cookie the server has set. Sent mail is read back through POP3 in Fetch. Pages are
 * parsed with regular expressions: Ids reads the mail checkboxes, and Text reads an element's
 * content by its id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using WB.Library;
using WB.Library.Service;
using Xunit;

/// <summary>
/// The web mail (005) as the program runs it: the host with SMTP, POP3 and the web server, 005
/// installed through webcopy/webregister under "email", bob (password "secret") signed in.
/// </summary>
public class WebMailTests
{
	private sealed class Mail : IDisposable
	{
		public TestHost T;
		public int Smtp, Pop3, Web;
		/// <summary>
		/// This is empty until the server sets WBSESSIONID, and then holds "; WBSESSIONID=…" to
		/// append to the Cookie header.
		/// </summary>
		private string session = "";

		/// <summary>
		/// bobQuota becomes bob's MailboxSize. The welcome page shows the limit as its whole part
		/// divided by 1024: 10240 gives "10", and 100 gives "0".
		/// </summary>
		public Mail(long bobQuota = 10240)
		{
			Smtp = TestHost.FreePort();
			Pop3 = TestHost.FreePort();
			Web = TestHost.FreePort();
			T = new TestHost("smtpserver.dll 127.0.0.1 " + Smtp, "pop3server.dll 127.0.0.1 " + Pop3, "webserver.dll 127.0.0.1 " + Web);
			// Accounts are created through the first loaded plug-in's user management.
			IUserManagement users = T.Host.Plugins.First().WB.Management.User;
			users.SignUp(new UserAccount { UserID = "bob", Password = "secret", FirstName = "Bob", MailboxSize = bobQuota }, "example.com");
			users.SignUp(new UserAccount { UserID = "carol", Password = "pw2" }, "example.com");
			Assert.StartsWith("copied", T.Host.Execute("webcopy 005.install example.com"));
			Assert.StartsWith("registered", T.Host.Execute("webregister email.dll email example.com"));
		}

		/// <summary>Delivers a mail to bob through SMTP.</summary>
		public void Deliver(string subject, string body = "Content-Type: text/plain\r\n\r\nhello")
		{
			// Each mail uses its own SMTP session, and only the 250 after the message is checked.
			using (var c = new LineClient(Smtp))
			{
				c.Read();
				c.Send("HELO client.test");
				c.Send("MAIL FROM:<alice@remote.test>");
				c.Send("RCPT TO:<bob@example.com>");
				c.Send("DATA");
				// The body argument continues the header block. The default adds a Content-Type
				// line, an empty line and "hello". A body starting with "\r\n" only ends the
				// headers.
				c.Write("From: alice@remote.test\r\nTo: bob@example.com\r\nSubject: " + subject + "\r\n" + body);
				Assert.StartsWith("250", c.Send("\r\n."));
				c.Send("QUIT");
			}
		}

		/// <summary>Sends a request as bob (WebLiteAuth cookie), keeping the web session's cookie; returns the whole answer.</summary>
		public string Http(string method, string path, string type = null, byte[] body = null)
		{
			// Content-Type and Content-Length are sent only when a type is given, so a GET has
			// neither.
			body = body ?? new byte[0];
			string head = method + " " + path + " HTTP/1.1\r\nHost: example.com\r\nCookie: WebLiteAuth=" +
				Convert.ToBase64String(Encoding.ASCII.GetBytes("bob:secret")) + session + "\r\n" +
				(type == null ? "" : "Content-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\n") + "\r\n";
			string text = TestHost.Http(Web, head, body);
			// A new session cookie from any answer replaces the one kept before, and is sent from
			// then on.
			Match m = Regex.Match(text, "Set-Cookie: (WBSESSIONID=[0-9a-f]+)");
			if (m.Success) session = "; " + m.Groups[1].Value;
			return text;
		}

		public string Get(string path) { return Http("GET", path); }

		public string Post(string path, string form)
		{
			return Http("POST", path, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(form));
		}

		/// <summary>The ids of the mails the list of a folder shows (all mails, or the view asked for), in order.</summary>
		public string[] Ids(string folder, string query = "&view=1")
		{
			// Each listed mail has a checkbox named email_ plus a 36-character id. view=1 lists
			// every mail, and the tests show that view=0 lists only unread ones.
			return Regex.Matches(Get("/email/list?mailbox=" + folder + query), "name=\"email_([0-9a-f-]{36})\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
		}

		/// <summary>Fetches the first mail of a user through POP3.</summary>
		public WB.Library.Mime.MimeParser Fetch(string user, string password)
		{
			using (var tcp = new TcpClient("127.0.0.1", Pop3))
			{
				tcp.ReceiveTimeout = 10000;
				var reader = new StreamReader(tcp.GetStream(), Encoding.ASCII);
				var writer = new StreamWriter(tcp.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
				reader.ReadLine();
				writer.WriteLine("USER " + user);
				reader.ReadLine();
				writer.WriteLine("PASS " + password);
				// USER's reply is not checked. A failed login only shows at PASS.
				Assert.StartsWith("+OK", reader.ReadLine());
				writer.WriteLine("RETR 1");
				Assert.StartsWith("+OK", reader.ReadLine());
				var text = new StringBuilder();
				for (string line = reader.ReadLine(); line != "."; line = reader.ReadLine())
					text.Append((line.StartsWith("..") ? line.Substring(1) : line) + "\r\n");
				writer.WriteLine("QUIT");
				return new WB.Library.Mime.MimeParser(Encoding.ASCII.GetBytes(text.ToString()));
			}
		}

		public void Dispose() { T.Dispose(); }
	}

	private static string Text(string page, string id)
	{
		// This takes the text up to the first "</" after the element with that id. With no match
		// it returns "", because a failed group's value is empty.
		return Regex.Match(page, "id=\"" + id + "\"[^>]*>(.*?)</", RegexOptions.Singleline).Groups[1].Value;
	}

	/// <summary>
	/// The mail has an HTML part and a Base64 attachment named "data file.bin". The space in the
	/// name tests URL-encoding in links.
	/// </summary>
	private const string WithAttachment = "MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"b\"\r\n\r\n" +
		"--b\r\nContent-Type: text/html\r\n\r\n<p>Hello <b>Bob</b></p>\r\n" +
		"--b\r\nContent-Type: application/octet-stream\r\nContent-Disposition: attachment; filename=\"data file.bin\"\r\nContent-Transfer-Encoding: base64\r\n\r\nAAEC/w==\r\n--b--\r\n";

	[Fact]
	public void TheWelcomePageShowsQuotaAndUnreadCounts()
	{
		using (var m = new Mail())
		{
			m.Deliver("one");
			m.Deliver("two");
			m.Deliver("three");
			m.Get("/email/fldrmng?cmd=add&folder=My%20Work");
			// The third Inbox mail moves to "My Work", so the counts become Inbox 2 and My Work 1.
			m.Post("/email/list", "email_" + m.Ids("Inbox")[2] + "=on&destBox=My+Work&btnMoveOk=Move");
			string page = m.Get("/email");
			Assert.Contains("Welcome Bob", page);
			// All three mails are still unread, wherever they are.
			Assert.Equal("3", Text(page, "unread"));
			// Folder links encode the space as %20.
			Assert.Contains("<a href=\"/email/list/?view=0&mailbox=Inbox\">Inbox(2)</a> <a href=\"/email/list/?view=0&mailbox=My%20Work\">My Work(1)</a>", page);
			Assert.Equal("10", Text(page, "limit"));
			// Three small mails against a 10240 limit round to 0.0%.
			Assert.Equal("0.0%", Text(page, "used"));
		}
	}

	[Fact]
	public void TheListMarksMovesAndDeletesToTrashThenForGood()
	{
		using (var m = new Mail())
		{
			m.Deliver("first");
			m.Deliver("second");
			string[] ids = m.Ids("Inbox");
			Assert.Equal(ids, m.Ids("Inbox", "&view=0"));
			m.Post("/email/list?mailbox=Inbox", "markas=read&email_" + ids[0] + "=on");
			// Marking a mail read removes it from the unread view, and marking it unread brings it
			// back.
			Assert.Equal(new[] { ids[1] }, m.Ids("Inbox", "&view=0"));
			m.Post("/email/list?mailbox=Inbox", "markas=unread&email_" + ids[0] + "=on");
			Assert.Equal(ids, m.Ids("Inbox", "&view=0"));

			m.Post("/email/list", "email_" + ids[0] + "=on&destBox=Sent&btnMoveOk=Move");
			Assert.Equal(new[] { ids[0] }, m.Ids("Sent"));

			// Deleting from Inbox moves the mail to Trash. Deleting from Trash removes its .msg
			// file from bob's mailbox folder.
			m.Post("/email/list", "email_" + ids[1] + "=on&btnDelete=Delete");
			Assert.Empty(m.Ids("Inbox"));
			Assert.Equal(new[] { ids[1] }, m.Ids("Trash"));
			m.Post("/email/list?mailbox=Trash", "email_" + ids[1] + "=on&btnDelete=Delete");
			Assert.Empty(m.Ids("Trash"));
			Assert.False(File.Exists(Path.Combine(m.T.DomainPath("example.com"), "Mailbox", "Users", "bob", ids[1] + ".msg")));
		}
	}

	[Fact]
	public void ShowingAMailGivesHeadersBodyAttachmentLinksAndMarksItRead()
	{
		using (var m = new Mail())
		{
			m.Deliver("plain <one>");
			m.Deliver("with file", WithAttachment);
			string[] ids = m.Ids("Inbox");
			string page = m.Get("/email/show?id=" + ids[1]);
			Assert.Equal("alice@remote.test", Text(page, "from"));
			Assert.Equal("bob@example.com", Text(page, "to"));
			Assert.Equal("with file", Text(page, "subject"));
			// The HTML body is escaped into the srcdoc of a sandboxed iframe.
			Assert.Contains("<div id=\"body\"><iframe sandbox srcdoc=\"&lt;p&gt;Hello &lt;b&gt;Bob&lt;/b&gt;&lt;/p&gt;", page);
			Assert.Contains("<a href=\"/email/viewatt/*/data%20file.bin?id=" + ids[1] + "&file=data%20file.bin\">data file.bin</a>", page);
			Assert.Contains("Message 2 of 2", page);
			Assert.Contains("<a class=\"true\" href=\"/email/show?id=" + ids[0] + "\">previous</a>", page);
			// Showing a mail marks it read, so only the other mail stays in the unread view.
			Assert.Equal(new[] { ids[0] }, m.Ids("Inbox", "&view=0"));

			// Markup in the subject is shown as text.
			Assert.Contains("plain &lt;one&gt;", m.Get("/email/show?id=" + ids[0]));
		}
	}

	[Fact]
	public void APlainTextMailShowsItsLineBreaks()
	{
		using (var m = new Mail())
		{
			m.Deliver("three lines", "Content-Type: text/plain\r\n\r\nline <b>one</b>\r\nline two\r\nline three");
			// The text is escaped and its line breaks become <br>, then the whole is escaped again
			// for srcdoc. For example, "<b>" becomes "&lt;b&gt;" and then "&amp;lt;b&amp;gt;",
			// while "<br>" becomes "&lt;br&gt;".
			Assert.Contains("<div id=\"body\"><iframe sandbox srcdoc=\"line &amp;lt;b&amp;gt;one&amp;lt;/b&amp;gt;&lt;br&gt;line two&lt;br&gt;line three", m.Get("/email/show?id=" + m.Ids("Inbox")[0]));
		}
	}

	[Fact]
	public void MarkupInTheAddressOrAnAttachmentNameShowsAsText()
	{
		using (var m = new Mail())
		{
			m.Deliver("tagged", WithAttachment.Replace("data file.bin", "<b>data</b>.bin"));
			string show = m.Get("/email/show?id=" + m.Ids("Inbox")[0] + "&view=%3Cb%3E1%3C%2Fb%3E");
			// The view parameter is echoed escaped in the back link.
			Assert.Contains("view=&lt;b&gt;1&lt;/b&gt;&mailbox=Inbox\">Back to Inbox", show);
			Assert.Contains("\">&lt;b&gt;data&lt;/b&gt;.bin</a>", show);
			string list = m.Get("/email/list?view=%3Cb%3E1%3C%2Fb%3E&mailbox=%3Cb%3EWork%3C%2Fb%3E");
			Assert.Contains("<h1>&lt;b&gt;Work&lt;/b&gt;</h1>", list);
			// The mailbox name is escaped in the heading but stays URL-encoded in the paging link.
			Assert.Contains("href=\"/email/list/?view=%3Cb%3E1%3C%2Fb%3E&mailbox=%3Cb%3EWork%3C%2Fb%3E&page=0&pagesize=15\">first</a>", list);
			string compose = m.Get("/email/compose?to=a%3Cb%3E&subject=say+%22hi%22&body=%3Cb%3Ex%3C%2Fb%3E");
			Assert.Contains("name=\"to\" size=\"60\" value=\"a&lt;b&gt;\"", compose);
			Assert.Contains("value=\"say &quot;hi&quot;\"", compose);
			Assert.Contains(">&lt;b&gt;x&lt;/b&gt;</textarea>", compose);
		}
	}

	[Fact]
	public void AnAttachmentIdNamesAFileOfTheTempFolderOnly()
	{
		using (var m = new Mail())
		{
			string outside = Path.Combine(m.T.DomainPath("example.com"), "notes.webatt");
			File.WriteAllText(outside, "notes");
			// attid "../notes" names notes.webatt one folder above, outside the temp folder. The
			// detach leaves that file in place.
			m.Post("/email/compose", "to=carol&subject=s&attid=..%2Fnotes&btndeattach.x=1");
			Assert.True(File.Exists(outside));
			// Sending with the same attid reaches carol but does not attach the file.
			Assert.Equal("carol@example.com", Text(m.Post("/email/compose", "to=carol&subject=s&richeditor%3Atext=x&attid=..%2Fnotes&attname=n.txt"), "sent"));
			Assert.True(File.Exists(outside));
			Assert.Null(m.Fetch("carol", "pw2").GetAttachment("n.txt"));
		}
	}

	[Fact]
	public void AnAttachmentDownloadsWithItsBytes()
	{
		using (var m = new Mail())
		{
			m.Deliver("with file", WithAttachment);
			string id = m.Ids("Inbox")[0];
			string answer = m.Get("/email/viewatt/*/data%20file.bin?id=" + id + "&file=data%20file.bin");
			Assert.StartsWith("HTTP/1.1 200 OK", answer);
			Assert.Contains("Content-Type: application/octet-stream", answer);
			// TestHost.Http decodes the answer as UTF-8, so a byte that is not valid UTF-8 shows
			// as U+FFFD.
			Assert.EndsWith("\r\n\r\n\u0000\u0001\u0002\uFFFD", answer);
		}
	}

	[Fact]
	public void ComposeSendsWithAnUploadedAttachmentToLocalAndRemoteReceiversWithACopyInSent()
	{
		using (var m = new Mail())
		{
			// Asking to attach redirects to the upload page, and the session keeps the fields
			// typed so far.
			Assert.Contains("Location: /email/upload", m.Post("/email/compose", "to=carol&cc=&bcc=&subject=Plan&richeditor%3Atext=%3Cp%3EHi%3C%2Fp%3E&btnattach=1"));
			byte[] form = Encoding.ASCII.GetBytes("--x\r\nContent-Disposition: form-data; name=\"file\"; filename=\"plan.txt\"\r\n\r\nline 1\nline 2\r\n--x--\r\n");
			Assert.Contains("Location: /email/compose", m.Http("POST", "/email/upload", "multipart/form-data; boundary=x", form));
			string compose = m.Get("/email/compose");
			Assert.Contains("value=\"carol\"", compose);
			// After the upload, the compose page holds the attachment's id, which is reused in the
			// send below.
			string attid = Regex.Match(compose, "name=\"attid\" value=\"([^\"]+)\"").Groups[1].Value;

			string sent = m.Post("/email/compose", "to=carol%3B+dave%40far.test&cc=&bcc=bob&subject=Plan&richeditor%3Atext=%3Cp%3EHi%3C%2Fp%3E&attid=" + attid + "&attname=plan.txt&saveSent=1");
			// Bare names get @example.com. The sent list shows carol, then bob (from Bcc), then
			// dave.
			Assert.Equal("carol@example.com;<BR>bob@example.com;<BR>dave@far.test", Text(sent, "sent"));
			// Only the remote recipient dave is queued in SmtpOut. saveSent puts a copy in Sent,
			// and the Bcc puts one in bob's Inbox.
			Assert.Single(Directory.GetFiles(Path.Combine(m.T.DomainPath("example.com"), "Mailbox", "SmtpOut"), "*.msg"));
			Assert.Single(m.Ids("Sent"));
			Assert.Single(m.Ids("Inbox"));

			WB.Library.Mime.MimeParser mail = m.Fetch("carol", "pw2");
			Assert.Equal("bob@example.com", mail.From);
			Assert.Equal("Plan", mail.Subject);
			Assert.Equal("<p>Hi</p>", mail.BodyHtml);
			// The Bcc address does not appear in carol's copy.
			Assert.Empty(mail.BCc);
			// The attachment's bytes arrive unchanged, including the bare LF.
			Assert.Equal("line 1\nline 2", Encoding.ASCII.GetString(mail.GetAttachment("plan.txt")));

			string reply = m.Get("/email/compose?replyid=" + m.Ids("Inbox")[0]);
			Assert.Contains("name=\"to\" size=\"60\" value=\"bob@example.com\"", reply);
			// A reply goes to the sender, and its subject gets "Re:" with no space.
			Assert.Contains("value=\"Re:Plan\"", reply);
		}
	}

	[Fact]
	public void TheFolderManagerCreatesRenamesEmptiesAndDeletesFolders()
	{
		using (var m = new Mail())
		{
			m.Deliver("keep");
			m.Get("/email/fldrmng?cmd=add&folder=Work");
			m.Post("/email/list?mailbox=Inbox", "email_" + m.Ids("Inbox")[0] + "=on&destBox=Work&btnMoveOk=Move");
			string page = m.Post("/email/fldrmng", "cmd=rename&folder=Work&newname=Projects");
			// The renamed folder keeps its mail, and the count of 1 appears in the row.
			Assert.Contains("mailbox=Projects\">Projects</a></td><td>1</td>", page);
			Assert.DoesNotContain(">Work<", page);
			Assert.Contains("mailbox=Projects\">Projects</a></td><td>0</td>", m.Get("/email/fldrmng?cmd=empty&folder=Projects"));
			page = m.Get("/email/fldrmng?cmd=remove&folder=Projects");
			Assert.DoesNotContain("Projects", page);
			// Removing the folder leaves a total of 0, because the folder had been emptied first.
			Assert.Equal("0", Text(page, "total"));
		}
	}

	[Fact]
	public void RecipientsAreSplitAtSemicolonsOrCommasAndBareNamesGetTheDomain()
	{
		using (var m = new Mail())
		{
			// A trailing "@" still gets the domain, and Cc addresses are added after the To
			// addresses.
			Assert.Equal("carol@example.com;<BR>bob@example.com", Text(m.Post("/email/compose", "to=carol%40&cc=bob&bcc=&subject=s&richeditor%3Atext=x"), "sent"));
			Assert.Equal("carol@example.com;<BR>bob@example.com", Text(m.Post("/email/compose", "to=carol%2Cbob&subject=s&richeditor%3Atext=x"), "sent"));
			// "+" decodes to a space, so the To field counts as empty and gives error number 1.
			string error = m.Post("/email/compose", "to=+&subject=s&richeditor%3Atext=x");
			Assert.Equal("1", Text(error, "number"));
			Assert.Contains("Your 'To' field is empty", error);
			// The name "nobody" gives error number 2.
			Assert.Equal("2", Text(m.Post("/email/compose", "to=nobody&subject=s&richeditor%3Atext=x"), "number"));
		}
	}

	[Fact]
	public void TheListPagesByAtLeastTenMails()
	{
		using (var m = new Mail())
		{
			for (int i = 0; i < 12; i++) m.Deliver("mail " + i);
			string[] all = m.Ids("Inbox", "&view=1&pagesize=20");
			Assert.Equal(12, all.Length);
			// The default page size of 15 holds all 12 mails.
			Assert.Equal(all.Take(15), m.Ids("Inbox"));
			// A page size of 3 is raised to 10.
			Assert.Equal(all.Take(10), m.Ids("Inbox", "&view=1&pagesize=3"));
			string last = m.Get("/email/list?view=1&mailbox=Inbox&pagesize=10&page=1");
			Assert.Equal(2, Regex.Matches(last, "name=\"email_").Count);
			Assert.Contains("Page 2 of 2", last);
			// On the last page the next link has class "false".
			Assert.Contains("<a class=\"false\" href=\"/email/list/?view=1&mailbox=Inbox&page=2&pagesize=10\">next</a>", last);
			// Page 7 is beyond the end, so the first page is shown.
			Assert.Equal(all.Take(10), m.Ids("Inbox", "&view=1&pagesize=10&page=7"));
		}
	}

	[Fact]
	public void QuotaFiguresAreKilobytesOfTheMailboxAgainstTheAccountsLimit()
	{
		using (var m = new Mail(100))
		{
			m.Deliver("big", "\r\n" + new string('x', 70 * 1024));
			string page = m.Get("/email");
			// A limit of 100 shows as "0". A mail of 70 KB fills 70.0% and shows in yellow.
			Assert.Equal("0", Text(page, "limit"));
			Assert.Equal("70.0%", Text(page, "used"));
			Assert.Contains("color:YELLOW", page);
			m.Deliver("more", "\r\n" + new string('x', 10 * 1024));
			// Another 10 KB turns the figure red.
			Assert.Contains("color:RED", m.Get("/email"));
		}
	}

	[Fact]
	public void MailsMoveBetweenFoldersOnlyToAFolderChosen()
	{
		using (var m = new Mail())
		{
			m.Deliver("a");
			string id = m.Ids("Inbox")[0];
			m.Get("/email/fldrmng?cmd=add&folder=Work");
			// The placeholder "Move to folder..." is not a folder, so the mail stays in Inbox.
			m.Post("/email/list", "email_" + id + "=on&destBox=Move+to+folder...&btnMoveOk=Move");
			Assert.Equal(new[] { id }, m.Ids("Inbox"));
			m.Post("/email/list", "email_" + id + "=on&destBox=Work&btnMoveOk=Move");
			Assert.Empty(m.Ids("Inbox"));
			string show = m.Get("/email/show?id=" + id);
			Assert.Contains("Back to Work", show);
			// The back link names the mail's folder, and the move list leaves out the folder the
			// mail is already in.
			Assert.DoesNotContain("<option value=\"Work\">", show);
			m.Post("/email/list?mailbox=Work", "email_" + id + "=on&destBox=Inbox&btnMoveOk=Move");
			Assert.Equal(new[] { id }, m.Ids("Inbox"));
			Assert.Empty(m.Ids("Work"));
		}
	}
}
