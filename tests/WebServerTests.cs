/*
 * Integration tests that start a host with the web server plug-in on a free local port, sign up
 * user bob on example.com, and send raw HTTP text through TestHost.Http, asserting on the raw
 * response. Each test calls Start first and disposes the host through using. Before requesting
 * pages, a test calls InstallTestApp, which compiles AppSource into the domain's WebApp folder
 * under "t", or InstallLogin, which copies login.dll and its session templates under "session".
 * Dom builds every domain path these helpers and asserts use.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using OBDATEC;
using WB.Library;
using WB.Library.Service;
using WB.Library.Web;
using Xunit;

public class WebServerTests
{
	// A web plug-in for the engine's rules: an echo page driving a template loop, a page that needs
	// a signed-in user, a page that redirects and ends, and a Global that records session events.
	private const string AppSource = @"
using System.IO;
using WB.Library;
using WB.Library.Web;
namespace VDir.Echo { public class Echo : WebApplication {
	WebParam par; TextVariables var; PageTemplate dnf;
	public override void ProcessBegin() { par = new WebParam(WebRequest); var = new TextVariables(true); dnf = new PageTemplate(""test\\echo.htm"", var, this); var[""VDIR""] = WebRequest.VDir; }
	public override int Process() {
		if (dnf.Process() == PageTemplateState.Complete) return 0;
		if (dnf.ContinueCount == par.Count) dnf.EndTable();
		else { var[""NAME""] = par.GetParamNames()[dnf.ContinueCount]; var[""VALUE""] = par.GetParamValues()[dnf.ContinueCount]; }
		return 1; } } }
namespace VDir.Auth { public class Auth : WebApplication {
	public override void ProcessBegin() { if (!WebResponse.Authenticate()) return; WebResponse.Write(System.Text.Encoding.ASCII.GetBytes(""user="" + UserID + "" by "" + WebRequest.AuthenticationType)); } } }
namespace VDir.Jump { public class Jump : WebApplication {
	public override void ProcessBegin() { WebResponse.Redirect(""/elsewhere"", true); }
	public override int Process() { WebResponse.Write(System.Text.Encoding.ASCII.GetBytes(""not ended"")); return 0; } } }
namespace VDir { public class Global : WebApplicationGlobal {
	public override void SessionStarted() { File.AppendAllText(DomainUtility.GetDomainPath(Domain) + ""\\sessions.txt"", ""started "" + Application.ID + ""\n""); }
	public override void SessionEnded() { File.AppendAllText(DomainUtility.GetDomainPath(Domain) + ""\\sessions.txt"", ""ended "" + Application.ID + ""\n""); } } }";

	/// <summary>Starts the host with the web server on example.com, with user bob (password "secret").</summary>
	private static TestHost Start(out int port)
	{
		port = TestHost.FreePort();
		var t = new TestHost("webserver.dll 127.0.0.1 " + port);
		// bob/secret is the pair the Cookie and Basic headers below must match for sign-in to
		// succeed.
		Web(t).WB.Management.User.SignUp(new UserAccount { UserID = "bob", Password = "secret" }, "example.com");
		return t;
	}

	/// <summary>
	/// Single throws unless exactly one loaded plug-in is a WBWeb.
	/// </summary>
	private static WBWeb Web(TestHost t) { return (WBWeb)t.Host.Plugins.Single(p => p is WBWeb); }

	/// <summary>
	/// Prefixes the example.com domain path, e.g. Dom(t, "WebApp", "login.dll") gives that domain
	/// folder, then WebApp, then login.dll.
	/// </summary>
	private static string Dom(TestHost t, params string[] parts) { return Path.Combine(new[] { t.DomainPath("example.com") }.Concat(parts).ToArray()); }

	/// <summary>Installs 017 as the installer would: DLL and templates copied, URLs registered under "session".</summary>
	private static void InstallLogin(TestHost t)
	{
		File.Copy(Path.Combine(TestHost.Bin, "login.dll"), Dom(t, "WebApp", "login.dll"));
		// Template source is resolved relative to the Bin folder's parent.
		foreach (string f in Directory.GetFiles(Path.Combine(TestHost.Bin, "..", "017_VDir", "templates", "session")))
		{
			// Created inside the loop, so the folder only appears when at least one template is
			// copied; repeat calls do nothing.
			Directory.CreateDirectory(Dom(t, "WebPluginTemplate", "session"));
			File.Copy(f, Dom(t, "WebPluginTemplate", "session", Path.GetFileName(f)));
		}
		string[] urls;
		// RegisterDLL must return true; the returned URL list is not used here.
		Assert.True(new VDirConfigurationFile("example.com").RegisterDLL(Dom(t, "WebApp", "login.dll"), "session", out urls));
	}

	/// <summary>Compiles the test plug-in into WebApp, with its template, and registers it under "t".</summary>
	private static void InstallTestApp(TestHost t)
	{
		// Output goes straight into the domain's WebApp folder, which is the path RegisterDLL is
		// given below.
		var options = new CompilerParameters(new[] { "System.dll", Path.Combine(TestHost.Bin, "WB.Library.dll") }, Dom(t, "WebApp", "testapp.dll"));
		CompilerResults result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(options, AppSource);
		// On failure the assert message joins every compiler error, one per line.
		Assert.False(result.Errors.HasErrors, string.Join("\n", result.Errors.Cast<CompilerError>().Select(e => e.ToString())));
		Directory.CreateDirectory(Dom(t, "WebPluginTemplate", "test"));
		// [VDIR] is filled once, and the LOOP PARAMS block repeats per Process pass. Echo sets
		// NAME and VALUE from parameter ContinueCount and calls EndTable once ContinueCount equals
		// the count, so three parameters give three rows.
		File.WriteAllText(Dom(t, "WebPluginTemplate", "test", "echo.htm"), "<p>[VDIR]</p><ul><!--LOOP PARAMS--><li>[NAME]=[VALUE]</li><!--END LOOP--></ul>");
		string[] urls;
		// Registering under "t" makes the pages answer at /t/echo, /t/auth and /t/jump.
		Assert.True(new VDirConfigurationFile("example.com").RegisterDLL(Dom(t, "WebApp", "testapp.dll"), "t", out urls));
	}

	private static string Get(int port, string path, string headers = "")
	{
		// The request ends with one blank line, so any extra headers must each end in CRLF
		// themselves.
		return TestHost.Http(port, "GET " + path + " HTTP/1.1\r\nHost: example.com\r\n" + headers + "\r\n");
	}

	private static string Post(int port, string path, string body, string headers = "", string type = "application/x-www-form-urlencoded")
	{
		// Content-Length counts UTF-8 bytes, not characters, so non-ASCII bodies keep the right
		// length.
		return TestHost.Http(port, "POST " + path + " HTTP/1.1\r\nHost: example.com\r\nContent-Type: " + type + "\r\nContent-Length: " +
			Encoding.UTF8.GetByteCount(body) + "\r\n" + headers + "\r\n" + body);
	}

	private static string Cookie(string user, string password)
	{
		// The cookie value is Base64 of ASCII "user:password". The trailing CRLF lets the result
		// be passed straight as the headers argument.
		return "Cookie: WebLiteAuth=" + Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + password)) + "\r\n";
	}

	[Fact]
	public void InstallCreatesTheFoldersAndTheDefaultConfig()
	{
		int port;
		using (var t = Start(out port))
		{
			Assert.True(Directory.Exists(Dom(t, "WebApp")));
			Assert.True(Directory.Exists(Dom(t, "WebHome")));
			Assert.True(Directory.Exists(Dom(t, "WebPluginTemplate")));
			// The default cookie name is the one the Cookie helper sends.
			Assert.Equal("WebLiteAuth", new WebConfig("example.com").CookieName);
		}
	}

	[Fact]
	public void StaticFilesAreServedFromWebHomeAndMissingOnesGet404()
	{
		int port;
		using (var t = Start(out port))
		{
			Directory.CreateDirectory(Dom(t, "WebHome", "docs"));
			File.WriteAllText(Dom(t, "WebHome", "docs", "a.htm"), "<p>static page</p>");
			File.WriteAllText(Dom(t, "WebHome", "index.htm"), "home");

			string page = Get(port, "/docs/a.htm");
			Assert.StartsWith("HTTP/1.1 200 OK", page);
			// The body must follow the header block exactly, with nothing appended.
			Assert.EndsWith("\r\n\r\n<p>static page</p>", page);
			// A bare "/" serves WebHome's index.htm.
			Assert.EndsWith("\r\n\r\nhome", Get(port, "/"));
			Assert.StartsWith("HTTP/1.1 404", Get(port, "/docs/missing.htm"));
		}
	}

	[Fact]
	public void APathLeadingOutOfWebHomeGets404()
	{
		int port;
		using (var t = Start(out port))
		{
			Directory.CreateDirectory(Dom(t, "WebHome", "pics"));
			File.WriteAllText(Dom(t, "WebHome", "index.htm"), "home");

			// Both an encoded ".." and encoded backslashes must give 404. Neither answer may
			// contain "secret", bob's password.
			foreach (string path in new[] { "/%2e%2e/accounts.xml", "/pics/..%5c..%5caccounts.xml" })
			{
				string answer = Get(port, path);
				Assert.StartsWith("HTTP/1.1 404", answer);
				Assert.DoesNotContain("secret", answer);
			}
			// A ".." that stays inside WebHome still resolves normally.
			Assert.EndsWith("\r\n\r\nhome", Get(port, "/pics/../index.htm"));
		}
	}

	[Fact]
	public void AHandlerOfSendingStaticsThatAnswersStopsTheFile()
	{
		int port;
		using (var t = Start(out port))
		{
			File.WriteAllText(Dom(t, "WebHome", "secret.htm"), "secret text");
			File.WriteAllText(Dom(t, "WebHome", "open.htm"), "open text");
			// The event source is looked up by its registered name and cast to IWebServerEvents.
			var events = (IWebServerEvents)Web(t).WB.Management.Module.GetRegisteredEvent("Web Server & Web Application Engine", Web(t).Session);
			// For secret.htm the handler calls Authenticate and then SendError403. The expected
			// 401 without the file text shows the first answer is sent and the static file is
			// skipped.
			events.SendingStatics += web =>
			{
				if (web.Request.PhysicalFilePath.EndsWith("secret.htm"))
				{
					web.Response.Authenticate();
					web.SendError403();
				}
			};

			string refused = Get(port, "/secret.htm");
			Assert.StartsWith("HTTP/1.1 401", refused);
			Assert.DoesNotContain("secret text", refused);
			Assert.EndsWith("open text", Get(port, "/open.htm"));
		}
	}

	[Fact]
	public void ARegisteredPageRunsByUrlWithQueryUrlencodedAndMultipartFields()
	{
		int port;
		using (var t = Start(out port))
		{
			InstallTestApp(t);

			// Query and body fields list in that order. b=x+y decodes to "x y", and c's "<z>" is
			// HTML-escaped on output. VDIR prints "t" although the path is /T/Echo/.
			string page = Post(port, "/T/Echo/?a=1&b=x+y", "c=%3Cz%3E");
			Assert.StartsWith("HTTP/1.1 200 OK", page);
			Assert.Contains("Set-Cookie: WBSESSIONID=", page);
			Assert.EndsWith("<p>t</p><ul><li>a=1</li><li>b=x y</li><li>c=&lt;z&gt;</li></ul>", page);

			string multipart = "--XX\r\nContent-Disposition: form-data; name=\"f\"; filename=\"a.txt\"\r\n\r\nfile\r\n" +
				"--XX\r\nContent-Disposition: form-data; name=\"g\"\r\n\r\nfield\r\n--XX--\r\n";
			// A file part reports its filename as the value, while a plain part reports its text.
			Assert.EndsWith("<li>f=a.txt</li><li>g=field</li></ul>", Post(port, "/t/echo", multipart, "", "multipart/form-data; boundary=XX"));
			// A name not registered under "t" gets 404.
			Assert.StartsWith("HTTP/1.1 404", Get(port, "/t/nothing"));
		}
	}

	[Fact]
	public void SignInByCookieOrBasicAndAChallengeWithoutOrWithAWrongPassword()
	{
		int port;
		using (var t = Start(out port))
		{
			InstallTestApp(t);
			// AuthenticationType reports which scheme supplied the user, Cookie or Basic.
			Assert.EndsWith("user=bob by Cookie", Get(port, "/t/auth", Cookie("bob", "secret")));
			Assert.EndsWith("user=bob by Basic", Get(port, "/t/auth", "Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("bob:secret")) + "\r\n"));

			// With no credentials the answer is a 401 carrying a Basic challenge, and a wrong
			// password also gets 401.
			string challenge = Get(port, "/t/auth");
			Assert.StartsWith("HTTP/1.1 401", challenge);
			Assert.Contains("WWW-Authenticate: Basic", challenge);
			Assert.StartsWith("HTTP/1.1 401", Get(port, "/t/auth", Cookie("bob", "wrong")));
		}
	}

	[Fact]
	public void ARedirectThatEndsThePageSkipsProcess()
	{
		int port;
		using (var t = Start(out port))
		{
			InstallTestApp(t);
			// Jump redirects with end set to true. The absence of "not ended" shows Process never
			// ran.
			string page = Get(port, "/t/jump");
			Assert.StartsWith("HTTP/1.1 302", page);
			Assert.Contains("Location: /elsewhere", page);
			Assert.DoesNotContain("not ended", page);
		}
	}

	[Fact]
	public void LogInSetsTheCookieAndRedirectsAWrongPasswordShowsTheErrorAndLogOffClearsIt()
	{
		int port;
		using (var t = Start(out port))
		{
			InstallLogin(t);
			Assert.Contains("name=\"userid\"", Get(port, "/session/login"));

			// The URL-encoded onsuccess value becomes the Location header. The cookie holds Base64
			// of "bob:secret" with path=/.
			string ok = Post(port, "/session/login", "userid=bob&pw=secret&onsuccess=%2Fhome.htm");
			Assert.StartsWith("HTTP/1.1 302", ok);
			Assert.Contains("Location: /home.htm", ok);
			Assert.Contains("Set-Cookie: WebLiteAuth=" + Convert.ToBase64String(Encoding.UTF8.GetBytes("bob:secret")) + "; path=/", ok);

			string wrong = Post(port, "/session/login", "userid=bob&pw=nope");
			Assert.Contains("Invalid Password", wrong);
			Assert.DoesNotContain("Set-Cookie: WebLiteAuth", wrong);

			string off = Get(port, "/session/logoff", Cookie("bob", "secret"));
			// Log off blanks the cookie and sends an expires attribute.
			Assert.Contains("Set-Cookie: WebLiteAuth=; path=/; expires=", off);
			// Without the cookie log off refuses: the connection closes without an answer.
			Assert.Equal("", Get(port, "/session/logoff"));
		}
	}

	[Fact]
	public void ExpiredSessionsAreDroppedAndTheirGlobalIsTold()
	{
		int port;
		using (var t = Start(out port))
		{
			InstallTestApp(t);
			InstallLogin(t);
			string page = Get(port, "/t/echo");
			// Takes the text between "WBSESSIONID=" and the next ';' in the first answer.
			string id = page.Split(new[] { "WBSESSIONID=" }, StringSplitOptions.None)[1].Split(';')[0];
			// Sending the id back reuses that session. The login page opens the second session, so
			// the count is 2.
			Get(port, "/t/echo", "Cookie: WBSESSIONID=" + id + "\r\n");
			Get(port, "/session/login");
			WBWeb web = Web(t);
			Assert.Equal(2, web.AppSession.Count);
			// sessions.txt has a single line although two sessions exist, so only the test app's
			// Global writes it.
			Assert.Equal("started " + id + "\n", File.ReadAllText(Dom(t, "sessions.txt")));

			// Backdating every session by 21 minutes is what makes the check below drop them, as
			// the asserts require.
			foreach (WebApplicationCached s in web.AppSession.Values) s.StartTime = DateTime.Now.AddMinutes(-21);
			// The private check is called by reflection with a null sender and EventArgs.Empty.
			typeof(WBWeb).GetMethod("CheckSessionExpiration", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(web, new object[] { null, EventArgs.Empty });

			Assert.Empty(web.AppSession);
			Assert.Equal("started " + id + "\nended " + id + "\n", File.ReadAllText(Dom(t, "sessions.txt")));
		}
	}

	[Fact]
	public void UrlsAreTheNamespacesUnderTheMainUrlAndMatchWithoutCaseOrSlashes()
	{
		int port;
		using (var t = Start(out port))
		{
			InstallLogin(t);
			var config = new VDirConfigurationFile("example.com");
			// Each URL is the plug-in namespace in lower case under the main URL "session".
			Assert.Equal(new[] { "session/hint", "session/hint/send", "session/login", "session/logoff" }, config.GetUrlsOfVDir("session").OrderBy(u => u).ToArray());
			string mainUrl;
			// Lookup ignores case and leading or trailing slashes. It returns "dll!type" and gives
			// the main URL through the out parameter.
			Assert.Equal("login.dll!VDir.Logoff.Logoff", config.GetWebPlugin("/Session/LogOff/", out mainUrl));
			Assert.Equal("session", mainUrl);
			// The main URL on its own maps to no plug-in.
			Assert.Null(config.GetWebPlugin("session", out mainUrl));
		}
	}
}
