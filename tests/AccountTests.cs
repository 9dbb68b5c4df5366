/*
 * Runs the account pages over real HTTP against a test host that has the web server and, when
 * asked, a POP3 server, after the four packages are installed for example.com. Each test starts
 * its own host on a free port. Accounts are created by posting the sign-up form. The HTML answers
 * are checked, and so is the stored state, read back through Accounting. Get and Post write raw
 * HTTP/1.1 request text. A signed-in user is sent as a WebLiteAuth cookie, so the steps inside a
 * test depend on order: sign up first, then use the account, hint or who's-online pages.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using WB.Library;
using WB.Library.Service;
using Xunit;

/// <summary>The account parts (018 sign-up, 001 account, 017 password hint, 024 who's online), installed
/// through the console's webcopy/webregister into a host with the web server, and driven over HTTP.</summary>
public class AccountTests
{
	private const string Alice = "userid=alice&pw=a1&vpw=a1&hq=Pet&ha=Rex&fname=Alice&lname=Smith&bday=1990-05-17&email=alice@mail.org&country=NL&sex=1";

	private static TestHost Start(out int port, Action<string> prepare = null, int pop3 = 0)
	{
		port = TestHost.FreePort();
		var t = pop3 == 0 ? new TestHost(prepare, "webserver.dll 127.0.0.1 " + port)
			: new TestHost(prepare, "webserver.dll 127.0.0.1 " + port, "pop3server.dll 127.0.0.1 " + pop3);
		// Each entry is "package dll url". For example, "017 login.dll session" runs "webcopy
		// 017.install example.com" and then "webregister login.dll session example.com", so those
		// pages answer under /session. A console reply that does not start with "copied" or
		// "registered" fails the test right here.
		foreach (string part in new[] { "017 login.dll session", "018 signup.dll signup", "001 account.dll account", "024 whos.dll whos" })
		{
			string[] w = part.Split(' ');
			Assert.StartsWith("copied", t.Host.Execute("webcopy " + w[0] + ".install example.com"));
			Assert.StartsWith("registered", t.Host.Execute("webregister " + w[1] + " " + w[2] + " example.com"));
		}
		return t;
	}

	/// <summary>
	/// The Host header picks the domain. The request ends with the blank line that follows the
	/// optional cookie, and it has no body.
	/// </summary>
	private static string Get(int port, string path, string user = null, string pw = null)
	{
		return TestHost.Http(port, "GET " + path + " HTTP/1.1\r\nHost: example.com\r\n" + Cookie(user, pw) + "\r\n");
	}

	private static string Post(int port, string path, string body, string user = null, string pw = null)
	{
		// Content-Length is the UTF-8 byte count of the body, not its character count, so a body
		// with non-ASCII characters is still framed right.
		return TestHost.Http(port, "POST " + path + " HTTP/1.1\r\nHost: example.com\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: " +
			Encoding.UTF8.GetByteCount(body) + "\r\n" + Cookie(user, pw) + "\r\n" + body);
	}

	private static string Cookie(string user, string pw)
	{
		// A null user sends no cookie, so the request arrives unauthenticated. Otherwise the value
		// is Base64 of "user:pw"; Encoding.ASCII turns any non-ASCII character into '?'.
		return user == null ? "" : "Cookie: WebLiteAuth=" + Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + pw)) + "\r\n";
	}

	/// <summary>
	/// A new Accounting is made on each call, so the result shows what is stored now. The sign-up
	/// test expects null for an ID that has no account.
	/// </summary>
	private static UserAccount User(string id) { return new Accounting("example.com").GetUser(id); }

	/// <summary>
	/// Builds sign-up settings text: [System] switches on each asked field and sets the start class
	/// and the user limit, and [Err] holds the messages. The limit test looks for ERR4's text
	/// "full".
	/// </summary>
	private static string SignupConfig(int max, string startClass)
	{
		return "[System]\nask email=true\nask first name=true\nask last name=true\nask country=true\nask bday=true\nstart class=" + startClass +
			"\nmax=" + max + "\n[Err]\nERR1=taken\nERR2=password\nERR3={0} needed\nERR4=full\nERR5=bad id\nERR6=closed\n";
	}

	[Fact]
	public void SignUpCreatesTheAccountInTheStartClassAndRaisesUserAccountCreated()
	{
		int port;
		using (var t = Start(out port))
		{
			// The webcopy/webregister steps in Start must have put signup.wbmsg into the domain
			// folder; unregistering signup must remove it again, as checked at the end.
			Assert.True(File.Exists(Path.Combine(t.DomainPath("example.com"), "signup.wbmsg")));
			string created = null;
			// Hooks the UserAccountCreated event of the first plug-in's management object. The
			// handler records "userid@domain" so the test can check that sign-up raised it.
			t.Host.Plugins.First().WB.Management.User.UserAccountCreated += e => created = e.UserID + "@" + e.Domain;

			string form = Get(port, "/signup");
			Assert.Contains("name=\"userid\"", form);
			Assert.Contains("email: true", form);
			Assert.Contains("Welcome alice", Post(port, "/signup", Alice));

			UserAccount a = User("alice");
			Assert.Equal("USERS", a.CurrentClass);
			Assert.Equal(new DateTime(1990, 5, 17), a.Birthday);
			Assert.Equal("127.0.0.1", a.EmailFolder);
			Assert.Equal("alice@example.com", created);
			Assert.StartsWith("unregistered", t.Host.Execute("webunregister signup example.com"));
			Assert.False(File.Exists(Path.Combine(t.DomainPath("example.com"), "signup.wbmsg")));
		}
	}

	[Fact]
	public void SignUpChecksEachFieldAndTheStartClass()
	{
		int port;
		using (var t = Start(out port))
		{
			// Each variant breaks one field. "al%20ice" decodes to an ID with a space (error 200),
			// a differing vpw gives 300, an empty hint answer gives 400, an email without "@"
			// gives 3000 with its message, and a missing or unparsable birthday gives 9000.
			Assert.Contains("error 200", Post(port, "/signup", Alice.Replace("userid=alice", "userid=al%20ice")));
			Assert.Contains("error 300", Post(port, "/signup", Alice.Replace("vpw=a1", "vpw=a2")));
			Assert.Contains("error 400", Post(port, "/signup", Alice.Replace("ha=Rex", "ha=")));
			string noMail = Post(port, "/signup", Alice.Replace("email=alice@mail.org", "email=alice"));
			Assert.Contains("error 3000", noMail);
			Assert.Contains("The field Email is required.", noMail);
			Assert.Contains("error 9000", Post(port, "/signup", Alice.Replace("bday=1990-05-17", "")));
			Assert.Contains("error 9000", Post(port, "/signup", Alice.Replace("1990-05-17", "soon")));
			// None of the refused posts may have created the account.
			Assert.Null(User("alice"));
			Post(port, "/signup", Alice);
			Assert.Contains("This user ID is taken.", Post(port, "/signup", Alice));
		}
		// The prepare callback writes a classes.xml with only the class Gold into the folder it is
		// given. The form page itself then shows error -10.
		using (var t = Start(out port, d => File.WriteAllText(Path.Combine(d, "classes.xml"), "<ArrayOfUserClass><UserClass><Name>Gold</Name></UserClass></ArrayOfUserClass>")))
		{
			Assert.Contains("error -10", Get(port, "/signup"));
		}
	}

	[Fact]
	public void SignUpStopsAtTheUserLimit()
	{
		int port;
		using (var t = Start(out port))
		{
			// Overwrites the sign-up settings after the host has started, with a limit of two
			// users. The test relies on the pages reading this file after startup.
			File.WriteAllText(Path.Combine(t.DomainPath("example.com"), "signup.wbmsg"), SignupConfig(2, "users"));
			Assert.Contains("Welcome alice", Post(port, "/signup", Alice));
			Assert.Contains("Welcome carol", Post(port, "/signup", Alice.Replace("alice", "carol")));
			// Once two accounts exist, both showing the form and posting it are refused, and
			// UsersCount confirms that dave was not stored.
			Assert.Contains("full", Get(port, "/signup"));
			Assert.Contains("full", Post(port, "/signup", Alice.Replace("alice", "dave")));
			Assert.Equal(2, new Accounting("example.com").UsersCount());
		}
	}

	[Fact]
	public void AccountPageShowsAndUpdatesTheFieldsTheKeysAllow()
	{
		int port;
		using (var t = Start(out port))
		{
			Post(port, "/signup", Alice);
			// Without a cookie, the status line, which is the first line of the answer, must be a
			// 401.
			Assert.Contains("401", Get(port, "/account").Split('\n')[0]);
			string page = Get(port, "/account", "alice", "a1");
			Assert.Contains("value=\"Alice\"", page);
			Assert.Contains("email: 1", page);

			// A post with only the name is refused with error 200. The full field set with a bad
			// birthday gives 300, and only the valid full set updates the stored account.
			Assert.Contains("error 200", Post(port, "/account", "name=Alicia", "alice", "a1"));
			string all = "name=Alicia&family=Smith&sex=1&bday=1990-05-17&comp=ACME&adr=Main+1&coun=NL&zip=1234&phone=555&email=a@mail.org";
			Assert.Contains("error 300", Post(port, "/account", all.Replace("1990-05-17", "soon"), "alice", "a1"));
			Assert.Contains("Account updated", Post(port, "/account", all, "alice", "a1"));
			Assert.Equal("Alicia", User("alice").FirstName);
			Assert.Equal("ACME", User("alice").Company);

			Assert.Contains("Account updated", Post(port, "/account/hint", "hq=First+pet&ha=Max", "alice", "a1"));
			Assert.Equal("Max", User("alice").HintAnswer);
			Assert.Contains("Account updated", Post(port, "/account/pw", "cpw=a1&pw=a2&vpw=a2", "alice", "a1"));
			Assert.Equal("a2", User("alice").Password);
		}
	}

	[Fact]
	public void AccountOptionKeysDecideWhatTheUserMayChange()
	{
		int port;
		using (var t = Start(out port))
		{
			Post(port, "/signup", Alice);
			string options = File.ReadAllText(Path.Combine(t.DomainPath("example.com"), "Account.wbmsg"));
			// Moves the email field onto the key EMAIL in Account.wbmsg. By the asserts that
			// follow, alice, who signed up through the pages, may still change her name and update
			// but no longer her email.
			File.WriteAllText(Path.Combine(t.DomainPath("example.com"), "Account.wbmsg"), options.Replace("key email=ACCOUNT", "key email=EMAIL"));
			// bob is stored directly with no keys, so the asserts below expect his page to show
			// "update: 0".
			new Accounting("example.com").AddUser(new UserAccount { UserID = "bob", Password = "b1" });

			string page = Get(port, "/account", "alice", "a1");
			Assert.Contains("name: 1", page);
			Assert.Contains("email: 0", page);
			Assert.Contains("update: 1", page);
			Assert.Contains("update: 0", Get(port, "/account", "bob", "b1"));
			Assert.DoesNotContain("Account updated", Post(port, "/account", "name=Bobby", "bob", "b1"));
			Assert.DoesNotContain("<form", Get(port, "/account/pw", "bob", "b1"));
			// Without ACCOUNT these posts must change nothing: the password stays b1 and the hint
			// answer is not Max.
			Post(port, "/account/pw", "cpw=b1&pw=b2&vpw=b2", "bob", "b1");
			Post(port, "/account/hint", "hq=Pet&ha=Max", "bob", "b1");
			Assert.Equal("b1", User("bob").Password);
			Assert.NotEqual("Max", User("bob").HintAnswer);
			// Granting ACCOUNT takes effect on the next request without a restart: the password
			// form now appears.
			new Accounting("example.com").AddKey("bob", new[] { "ACCOUNT" });
			Assert.Contains("<form", Get(port, "/account/pw", "bob", "b1"));
		}
	}

	[Fact]
	public void PasswordChangeChecksTheCurrentPasswordAndTheVerification()
	{
		int port;
		using (var t = Start(out port))
		{
			Post(port, "/signup", Alice);
			// The wrong current password gives 400, a differing verification gives 500 and a
			// missing verification gives 300. After all three the password is still a1.
			Assert.Contains("error 400", Post(port, "/account/pw", "cpw=wrong&pw=a2&vpw=a2", "alice", "a1"));
			Assert.Contains("error 500", Post(port, "/account/pw", "cpw=a1&pw=a2&vpw=a3", "alice", "a1"));
			Assert.Contains("error 300", Post(port, "/account/pw", "cpw=a1&pw=a2", "alice", "a1"));
			Assert.Equal("a1", User("alice").Password);
		}
	}

	[Fact]
	public void PasswordHintMailIsQueuedInSmtpOut()
	{
		int port;
		using (var t = Start(out port))
		{
			Post(port, "/signup", Alice);
			// The identity fields differ in case from the stored ones (alice, SMITH, nl) and are
			// still accepted, and the answer shows the hint question.
			Assert.Contains("Pet", Post(port, "/session/hint", "userid=alice&fn=alice&ln=SMITH&bd=1990-05-17&con=nl"));
			Assert.Contains("alice@mail.org", Post(port, "/session/hint/send", "userid=alice&ha=Rex"));
			string[] queued = Directory.GetFiles(Path.Combine(t.DomainPath("example.com"), "Mailbox", "SmtpOut"), "*.msg");
			// Single also asserts that exactly one mail was queued.
			string mail = File.ReadAllText(queued.Single());
			Assert.Contains("To: alice@mail.org", mail);
			Assert.Contains("your password is 'a1'", mail);
		}
	}

	[Fact]
	public void PasswordHintChecksTheIdentityAndTheAnswer()
	{
		int port;
		using (var t = Start(out port))
		{
			Post(port, "/signup", Alice);
			// A birthday one day off, or no identity fields at all, gives Invalid Identity. "rex"
			// against the stored "Rex" gives Invalid Answer, so the answer check, unlike the
			// identity check, depends on case.
			Assert.Contains("Invalid Identity", Post(port, "/session/hint", "userid=alice&fn=alice&ln=smith&bd=1990-05-18&con=nl"));
			Assert.Contains("Invalid Identity", Post(port, "/session/hint", "userid=alice"));
			Assert.Contains("Invalid UserID", Post(port, "/session/hint", "userid=nobody"));
			Assert.Contains("Invalid Answer", Post(port, "/session/hint/send", "userid=alice&ha=rex"));
			// Passes when SmtpOut does not exist or holds no files.
			Assert.False(Directory.Exists(Path.Combine(t.DomainPath("example.com"), "Mailbox", "SmtpOut")) &&
				Directory.GetFiles(Path.Combine(t.DomainPath("example.com"), "Mailbox", "SmtpOut")).Length > 0);
		}
	}

	[Fact]
	public void WhosOnlineListsTheUsersSignedInByWebAndPop3()
	{
		int port, pop3 = TestHost.FreePort();
		using (var t = Start(out port, null, pop3))
		{
			Post(port, "/signup", Alice);
			// The second Replace also changes the first name. carol keeps the password a1.
			Post(port, "/signup", Alice.Replace("alice", "carol").Replace("Alice", "Carol"));
			// Signing up alone must not list a user as online.
			Assert.DoesNotContain("<td>alice</td>", Get(port, "/whos"));
			Assert.Contains("Welcome alice", Post(port, "/session/login", "userid=alice&pw=a1"));
			using (var pop = new LineClient(pop3))
			{
				// Reads the greeting first, then signs carol in with USER and PASS. She is listed
				// only while this connection is open.
				pop.Read();
				pop.Send("USER carol");
				Assert.StartsWith("+OK", pop.Send("PASS a1"));
				string page = Get(port, "/whos");
				Assert.Contains("<td>alice</td>", page);
				// One row holds the ID, full name, class and the way the user signed in.
				Assert.Contains("<td>Alice Smith</td><td>USERS</td><td>Web</td>", page);
				Assert.Contains("<td>carol</td>", page);
				Assert.Contains("POP3 Server", page);
				pop.Send("QUIT");
			}
			// Polls for up to 50 × 100 ms = 5 s, because carol may stay listed for a while after
			// the QUIT reply.
			for (int i = 0; i < 50 && Get(port, "/whos").Contains("<td>carol</td>"); i++) Thread.Sleep(100);
			Assert.DoesNotContain("<td>carol</td>", Get(port, "/whos"));
			// Logging off through the session page must remove alice from the list.
			Get(port, "/session/logoff", "alice", "a1");
			Assert.DoesNotContain("<td>alice</td>", Get(port, "/whos"));
		}
	}
}
