/*
 * Answers one HTTP request on a host channel. Bytes gathered by addData, plus any more read from
 * the channel, are parsed into a WebServerRequest. HandleConnection then sends it either to a web
 * plug-in class registered for the path in the domain's virtual-directory file or to a file under
 * WebHome, and sends Response's output. The dictionaries and list passed to the constructor are
 * locked on each use. sessionId ties a plug-in request's session to checkAccess, and it is cleared
 * together with the byte buffer when HandleConnection ends.
 */
namespace OBDATEC
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Text;
	using WB.Library;
	using WB.Library.Service;
	using WB.Library.Web;

	/// <summary>
	/// The HTTP engine of one channel: parses one request (reading the rest of it from the channel
	/// when needed), answers it with a web plug-in's page or a static file from WebHome, and sends the
	/// answer. WBWeb resets the channel afterwards, so there is one request per connection.
	/// </summary>
	public class WebServer : IWebServer
	{
		/// <summary>The cookie that carries a browser's session with one web plug-in.</summary>
		public const string SessionCookie = "WBSESSIONID";

		private readonly WebConfig config;
		private readonly ServerChannel channel;
		private readonly WBWeb plugin;
		/// <summary>
		/// appSession maps a session cookie ID to that browser's plug-in session, and
		/// appGlobalSession maps the same ID to the Global instance started with it.
		/// </summary>
		private readonly Dictionary<string, WebApplicationCached> appSession;
		private readonly Dictionary<string, WebApplicationGlobal> appGlobalSession;
		/// <summary>
		/// Lower-cased DLL paths whose Global has already had WebPluginConfig called; pluginSession
		/// holds one store per path, keyed the same way.
		/// </summary>
		private readonly List<string> webPluginConfiged;
		private readonly Dictionary<string, Dictionary<string, object>> pluginSession;
		private readonly Dictionary<string, bool> checkAccess;
		private readonly IWebServerEventsRaiser raiser;
		/// <summary>
		/// The raw request bytes; GetBuffer is read directly, so only the first data.Length bytes
		/// are meaningful.
		/// </summary>
		private readonly MemoryStream data = new MemoryStream();
		private string sessionId;

		public WebServer(WebConfig config, ServerChannel channel, WBWeb plugin, Dictionary<string, WebApplicationCached> appSession,
			Dictionary<string, WebApplicationGlobal> appGlobalSession, List<string> webPluginConfiged,
			Dictionary<string, Dictionary<string, object>> pluginSession, Dictionary<string, bool> checkAccess, IWebServerEventsRaiser raiser)
		{
			this.config = config;
			this.channel = channel;
			this.plugin = plugin;
			this.appSession = appSession;
			this.appGlobalSession = appGlobalSession;
			this.webPluginConfiged = webPluginConfiged;
			this.pluginSession = pluginSession;
			this.checkAccess = checkAccess;
			this.raiser = raiser;
		}

		public bool Busy { get; private set; }
		public WebServerRequest Request { get; private set; }
		public WebServerResponse Response { get; private set; }

		/// <summary>
		/// channelIndex is not used; bytes are appended in arrival order.
		/// </summary>
		public void addData(int channelIndex, byte[] bytes)
		{
			data.Write(bytes, 0, bytes.Length);
		}

		public void clearData()
		{
			data.SetLength(0);
		}

		public void SendError404() { Response.SendError404(); }

		public void SendError403() { Response.SendError403(); }

		/// <summary>
		/// Takes the credentials of the request, the cookie named by CookieName holding
		/// Base64("user:password") or an HTTP Basic answer, and checks them with the host's accounts.
		/// </summary>
		public bool CheckPermission()
		{
			WebServerRequest r = Request;
			// Every result field is reset first, so a previous request's identity never carries
			// over.
			r.IsAuthenticated = r.IsAuthenticatedOK = false;
			r.AuthenticationType = r.UserID = null;
			string auth, cookie, basic = null;
			// A non-empty cookie takes precedence over an Authorization header.
			if (r.Cookies.TryGetValue(config.CookieName, out cookie) && cookie.Length > 0)
				r.AuthenticationType = "Cookie";
			else if (r.Headers.TryGetValue("Authorization", out auth) && auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
			{
				r.AuthenticationType = "Basic";
				basic = auth.Substring(6).Trim();
			}
			string credentials = null;
			try
			{
				// The value is unescaped because Base64 padding may arrive percent-encoded. For
				// example, "dXNlcjpwdw==" decodes to "user:pw". Invalid Base64 leaves credentials
				// null, and no credentials at all decodes the empty string.
				credentials = Encoding.UTF8.GetString(Convert.FromBase64String(Uri.UnescapeDataString(cookie ?? basic ?? "")));
			}
			catch { }
			int colon = credentials == null ? -1 : credentials.IndexOf(':');
			// colon > 0 requires a non-empty user ID, so ":pw" is rejected; only the first colon
			// splits, so the password may contain colons.
			if (colon > 0)
			{
				r.IsAuthenticated = true;
				r.UserID = credentials.Substring(0, colon);
				// Mode 2 checks the password against the plug-in's own domain, even when the
				// request came in under an alias.
				r.IsAuthenticatedOK = plugin.WB.Management.User.AuthUser(2, r.UserID, credentials.Substring(colon + 1), plugin.Session.Domain);
			}
			// Only RunWebPlugin sets sessionId before calling here, so static requests record
			// nothing in checkAccess.
			if (sessionId != null)
				lock (checkAccess) checkAccess[sessionId] = r.IsAuthenticatedOK;
			return r.IsAuthenticatedOK;
		}

		/// <summary>Answers the buffered request.</summary>
		public void HandleConnection()
		{
			Busy = true;
			try
			{
				Request = ReadRequest();
				// An incomplete request sends nothing; the finally block still resets the state.
				// Exceptions from ReadRequest itself are not caught here.
				if (Request == null) return;
				Response = new WebServerResponse(Request);
				try
				{
					string mainUrl;
					// GetWebPlugin returns the registered page for the path and its main URL, or
					// null, which means the request is for a static file.
					string page = new VDirConfigurationFile(Request.WebDomain).GetWebPlugin(Request.Path, out mainUrl);
					if (page != null)
						RunWebPlugin(page, mainUrl);
					else
						SendStatic();
					byte[] output = Response.GetOutput();
					if (output != null) channel.Send(output);
				}
				catch (Exception e)
				{
					plugin.WB.Audit.WriteError(plugin, 4, "webserver.dll", "Web Server Error", Request.Uri + ": " + e);
					// Any failure after Response exists becomes a bare 500 with the request's own
					// HTTP version.
					channel.Send(Request.Version + " 500 Internal Server Error\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
				}
			}
			finally
			{
				clearData();
				sessionId = null;
				Busy = false;
			}
		}

		/// <summary>
		/// This is a plain byte-by-byte search limited to length, because the buffer may be longer
		/// than its content. For "GET / HTTP/1.0\r\n\r\n" it returns 14.
		/// </summary>
		private static int IndexOf(byte[] bytes, int length, string find)
		{
			byte[] f = Encoding.ASCII.GetBytes(find);
			for (int i = 0; i <= length - f.Length; i++)
			{
				int j = 0;
				while (j < f.Length && bytes[i + j] == f[j]) j++;
				if (j == f.Length) return i;
			}
			return -1;
		}

		/// <summary>Reads more of the request from the channel; false once it is closed.</summary>
		private bool ReceiveMore()
		{
			byte[] buffer = new byte[8192];
			int n = channel.Receive(buffer);
			// Zero or a negative count is taken as the client having closed the connection.
			if (n <= 0) return false;
			data.Write(buffer, 0, n);
			return true;
		}

		/// <summary>Parses the request; null when the client sent no whole request.</summary>
		private WebServerRequest ReadRequest()
		{
			int end;
			while ((end = IndexOf(data.GetBuffer(), (int)data.Length, "\r\n\r\n")) < 0)
				if (!ReceiveMore()) return null;
			string[] lines = Encoding.ASCII.GetString(data.GetBuffer(), 0, end).Split(new[] { "\r\n" }, StringSplitOptions.None);
			string[] first = lines[0].Split(' ');
			// The request line needs at least a method and a URI; a missing version defaults to
			// HTTP/1.0.
			if (first.Length < 2) return null;
			var r = new WebServerRequest
			{
				Method = first[0].ToUpper(),
				Uri = first[1],
				Version = first.Length > 2 ? first[2] : "HTTP/1.0",
				ClientIP = channel.ClientIP,
				Session = plugin.Session,
				Configs = config
			};
			int q = r.Uri.IndexOf('?');
			// Path is unescaped but QueryString is kept raw: "/a%20b?x=1" gives Path "/a b" and
			// QueryString "x=1".
			r.Path = Uri.UnescapeDataString(q < 0 ? r.Uri : r.Uri.Substring(0, q));
			r.QueryString = q < 0 ? "" : r.Uri.Substring(q + 1);
			for (int i = 1; i < lines.Length; i++)
			{
				int colon = lines[i].IndexOf(':');
				// When a header name repeats, the later line's value replaces the earlier one.
				if (colon > 0) r.Headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
			}
			string value;
			if (r.Headers.TryGetValue("Cookie", out value))
				foreach (string c in value.Split(';'))
				{
					int eq = c.IndexOf('=');
					string name = eq < 0 ? c.Trim() : c.Substring(0, eq).Trim();
					// The first cookie of a given name wins, and a cookie without '=' gets an
					// empty value.
					if (name.Length > 0 && !r.Cookies.ContainsKey(name)) r.Cookies[name] = eq < 0 ? "" : c.Substring(eq + 1).Trim();
				}

			// The domain's alias named by Host has its own folders and registrations.
			r.WebDomain = plugin.Session.Domain;
			if (r.Headers.TryGetValue("Host", out value))
			{
				// Any port is stripped from Host. An unlisted host leaves WebDomain as the
				// plug-in's own domain.
				string host = value.Split(':')[0];
				string[] aliases = DomainUtility.GetDomainAliasesList(plugin.Session.Domain);
				if (aliases != null && aliases.Contains(host, StringComparer.OrdinalIgnoreCase)) r.WebDomain = host;
			}

			int length = 0;
			if (r.Headers.TryGetValue("Content-Length", out value)) int.TryParse(value, out length);
			// For the 14 in the example above, the body starts at 18; with Content-Length 5,
			// reading continues until data holds 23 bytes. A missing or unparsable length means an
			// empty body.
			int start = end + 4;
			// 100 Continue is sent only while part of the body is still to come.
			if (data.Length - start < length && r.Headers.ContainsKey("Expect"))
				channel.Send(r.Version + " 100 Continue\r\n\r\n");
			while (data.Length - start < length)
				if (!ReceiveMore()) return null;
			r.Body = new byte[length];
			Array.Copy(data.GetBuffer(), start, r.Body, 0, length);
			return r;
		}

		private static string ContentType(string path)
		{
			// Unknown extensions are sent as application/octet-stream.
			switch (Path.GetExtension(path).ToLower())
			{
				case ".htm": case ".html": return "text/html";
				case ".css": return "text/css";
				case ".js": return "application/javascript";
				case ".txt": return "text/plain";
				case ".gif": return "image/gif";
				case ".jpg": case ".jpeg": return "image/jpeg";
				case ".png": return "image/png";
				case ".ico": return "image/x-icon";
				default: return "application/octet-stream";
			}
		}

		/// <summary>Sends a file of WebHome (a folder's default page), unless a SendingStatics handler answered.</summary>
		private void SendStatic()
		{
			string root = DomainUtility.GetDomainPath(Request.WebDomain) + "\\WebHome";
			string path = root + Request.Path.Replace('/', '\\');
			if (Directory.Exists(path))
				path = path.TrimEnd('\\') + "\\" + config.DefaultPage;
			// A path that ".." leads out of WebHome names no static file of the site.
			string sep = Path.DirectorySeparatorChar.ToString();
			// The separator is appended to root so that a sibling folder such as WebHome2 does not
			// pass the prefix test; "/../x" resolves outside root and gets a 404.
			if (!Path.GetFullPath(path.Replace("\\", sep)).StartsWith(Path.GetFullPath(root.Replace("\\", sep)) + sep, StringComparison.Ordinal))
			{
				Response.SendError404();
				return;
			}
			Request.ServerRoot = root;
			Request.PhysicalFilePath = path;
			// Permission is checked before the handlers run, so OnSendingStatics subscribers can
			// read IsAuthenticatedOK.
			CheckPermission();
			raiser.OnSendingStatics(this);
			if (Response.Answered) return;
			if (!File.Exists(path))
			{
				Response.SendError404();
				return;
			}
			Response.addHeader(Request.Version, ContentType(path), null);
			Response.Write(File.ReadAllBytes(path));
		}

		private static WebApplicationGlobal NewGlobal(Type type, WebApplicationCached application, string domain)
		{
			var global = (WebApplicationGlobal)Activator.CreateInstance(type);
			global.Application = application;
			global.Domain = domain;
			return global;
		}

		/// <summary>Runs a page registered as "file.dll!Namespace.Type" under mainUrl.</summary>
		private void RunWebPlugin(string page, string mainUrl)
		{
			int bang = page.IndexOf('!');
			string file = page.Substring(0, bang);
			string dll = DomainUtility.GetDomainPath(Request.WebDomain) + "\\WebApp\\" + file;
			if (!File.Exists(dll))
			{
				Response.SendError404();
				return;
			}
			// The path is made absolute with platform separators before the assembly is loaded.
			Assembly asm = Assembly.LoadFrom(Path.GetFullPath(dll.Replace('\\', Path.DirectorySeparatorChar)));
			Type type = asm.GetType(page.Substring(bang + 1));
			if (type == null || !typeof(WebApplication).IsAssignableFrom(type))
			{
				Response.SendError404();
				return;
			}
			// Only a type whose direct base is WebApplicationGlobal is picked, not a deeper
			// subclass.
			Type globalType = asm.GetTypes().FirstOrDefault(t => t.BaseType == typeof(WebApplicationGlobal));
			// Lower-casing makes differently cased spellings of the same DLL path share one store
			// and one configuration call.
			string key = dll.ToLower();
			string domain = plugin.Session.Domain;

			Dictionary<string, object> store;
			lock (pluginSession)
				if (!pluginSession.TryGetValue(key, out store))
					pluginSession[key] = store = new Dictionary<string, object>();
			// WebPluginConfig runs once per key, on a session object that has no ID.
			lock (webPluginConfiged)
				if (!webPluginConfiged.Contains(key))
				{
					webPluginConfiged.Add(key);
					if (globalType != null)
						NewGlobal(globalType, new WebApplicationCached { FileName = file, PluginSession = store }, domain).WebPluginConfig();
				}

			// The browser's session with this plug-in, by its cookie; a new one starts the plug-in's Global.
			WebApplicationCached session = null;
			string id;
			// A cookie is reused only when its session belongs to the same DLL file; otherwise a
			// new session starts.
			if (Request.Cookies.TryGetValue(SessionCookie, out id))
				lock (appSession)
					if (appSession.TryGetValue(id, out session) && session.FileName != file)
						session = null;
			if (session == null)
			{
				session = new WebApplicationCached { ID = Guid.NewGuid().ToString("N"), TimeOut = config.SessionTimeOut, FileName = file, PluginSession = store };
				lock (appSession) appSession[session.ID] = session;
				// The cookie path "/"+mainUrl limits the cookie to this plug-in's URLs.
				Response.setCookie(SessionCookie, session.ID, "/" + mainUrl);
				if (globalType != null)
				{
					WebApplicationGlobal global = NewGlobal(globalType, session, domain);
					global.SessionStarted();
					lock (appGlobalSession) appGlobalSession[session.ID] = global;
				}
			}
			session.StartTime = DateTime.Now;
			// sessionId is set before CheckPermission so that the result is stored in checkAccess
			// under this session.
			sessionId = session.ID;

			Request.VDir = mainUrl;
			Request.PhysicalFilePath = dll + "!" + type.FullName;
			CheckPermission();

			var app = (WebApplication)Activator.CreateInstance(type);
			app.WebRequest = Request;
			app.WebResponse = Response;
			app.Domain = domain;
			app.WebDomain = Request.WebDomain;
			app.UserID = Request.IsAuthenticatedOK ? Request.UserID : null;
			app.PluginSession = store;
			app.ClientSession = session.ClientSession;
			app.WB = plugin.WB;

			raiser.OnRunningWebPlugin(this);
			if (Response.Answered) return;
			app.ProcessBegin();
			// Process is called repeatedly while it returns a positive value, the app has no error
			// and the response has not ended.
			while (!app.HasError && !Response.Ended && app.Process() > 0) { }
			app.ProcessEnd();
		}
	}
}
