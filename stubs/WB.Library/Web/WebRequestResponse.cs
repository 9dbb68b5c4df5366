// Stand-in for the host SDK's web application framework: the request and response objects the
// web server hands to pages and event handlers, and the web server's interfaces and events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using WB.Library.Service;

namespace WB.Library.Web
{
	/// <summary>What event handlers of the web server see of one request.</summary>
	public interface IWebServer
	{
		WebServerRequest Request { get; }
		WebServerResponse Response { get; }
		void SendError404();
		void SendError403();
		/// <summary>Checks the request's credentials; fills IsAuthenticatedOK and UserID.</summary>
		bool CheckPermission();
	}

	public delegate void SendingStaticsEventHandler(IWebServer web);
	public delegate void RunningWebPluginEventHandler(IWebServer web);

	public interface IWebServerEvents
	{
		/// <summary>Before a static file is sent; a handler that answers stops it.</summary>
		event SendingStaticsEventHandler SendingStatics;
		/// <summary>Before a web plug-in's page runs; a handler that answers stops it.</summary>
		event RunningWebPluginEventHandler RunningWebPlugin;
	}

	public interface IWebServerEventsRaiser
	{
		void OnSendingStatics(IWebServer web);
		void OnRunningWebPlugin(IWebServer web);
	}

	/// <summary>One HTTP request.</summary>
	public class WebServerRequest
	{
		public string Method = "GET";
		/// <summary>The request target as sent, with its query.</summary>
		public string Uri = "/";
		/// <summary>The decoded path, no query.</summary>
		public string Path = "/";
		/// <summary>The query string without "?".</summary>
		public string QueryString = "";
		public string Version = "HTTP/1.1";
		public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public Dictionary<string, string> Cookies = new Dictionary<string, string>();
		public byte[] Body = new byte[0];

		public string ClientIP;
		public Session Session;
		/// <summary>The domain or alias whose folder serves the request.</summary>
		public string WebDomain;
		public WebConfig Configs;

		/// <summary>Main URL of the running plug-in, no leading "/".</summary>
		public string VDir;
		/// <summary>A static file's full path, or "file.dll!Namespace.Type" of a page.</summary>
		public string PhysicalFilePath;
		/// <summary>The folder static files are served from, no trailing "\".</summary>
		public string ServerRoot;

		public bool IsAuthenticated;
		public bool IsAuthenticatedOK;
		/// <summary>"Cookie" or "Basic".</summary>
		public string AuthenticationType;
		public string UserID;

		public bool IsPostBack { get { return Method == "POST"; } }

		public string ContentType
		{
			get { string v; return Headers.TryGetValue("Content-Type", out v) ? v : ""; }
		}

		/// <summary>The multipart boundary, or null when the body is not multipart.</summary>
		public string BoundaryID
		{
			get
			{
				if (!ContentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase)) return null;
				int at = ContentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
				return at < 0 ? null : ContentType.Substring(at + 9).Trim('"', ' ');
			}
		}

		public string GetDomainPathByHost()
		{
			return DomainUtility.GetDomainPath(WebDomain ?? Session.Domain);
		}
	}

	/// <summary>The output buffer of a response.</summary>
	public class WebBuffer
	{
		internal readonly MemoryStream Stream = new MemoryStream();

		public void Write(byte[] data)
		{
			if (data != null) Stream.Write(data, 0, data.Length);
		}
	}

	/// <summary>
	/// One HTTP response. Pages write into the buffer; the web server sends it with a header when
	/// the page ends, or as it is when the page wrote its own header. Error answers (401, 403, 404,
	/// Close) end the page, and the first one wins.
	/// </summary>
	public class WebServerResponse
	{
		private readonly WebServerRequest request;
		private string version;
		private string status = "200 OK";
		private string contentType = "text/html";
		private string contentLength;
		private readonly List<string> headers = new List<string>();
		private byte[] answer;

		public WebServerResponse(WebServerRequest request)
		{
			this.request = request;
			version = request.Version;
		}

		public WebBuffer BufferStream { get; } = new WebBuffer();

		/// <summary>The page must not run on (an answer was given or a redirect ended it).</summary>
		public bool Ended { get; private set; }
		/// <summary>An error answer or Close was given.</summary>
		public bool Answered { get; private set; }
		/// <summary>The buffer starts with a header the page wrote itself.</summary>
		public bool HeaderWritten { get; private set; }

		/// <summary>True for a signed-in user; otherwise asks for credentials and ends the page.</summary>
		public bool Authenticate()
		{
			if (request.IsAuthenticatedOK) return true;
			Answer("401 Unauthorized", "WWW-Authenticate: Basic realm=\"" + request.WebDomain + "\"");
			return false;
		}

		public void Write(byte[] data)
		{
			if (data == null) return;
			if (BufferStream.Stream.Length == 0 && data.Length > 5 && Encoding.ASCII.GetString(data, 0, 5) == "HTTP/")
				HeaderWritten = true;
			BufferStream.Write(data);
		}

		/// <summary>Writes the pending header.</summary>
		public void Write()
		{
			Write(Encoding.ASCII.GetBytes(Header));
		}

		public void Redirect(string url) { Redirect(url, false); }

		/// <summary>Answers with a redirect; endResponse ends the page.</summary>
		public void Redirect(string url, bool endResponse)
		{
			BufferClear();
			addHeaderRedirect(url);
			if (endResponse) Ended = true;
		}

		/// <summary>Ends the response without content (a refusal).</summary>
		public void Close()
		{
			if (Answered) return;
			Answered = Ended = true;
			answer = null;
		}

		public void SendError403() { Answer("403 Forbidden", null); }

		public void SendError404() { Answer("404 Not Found", null); }

		private void Answer(string status, string header)
		{
			if (Answered) return;
			Answered = Ended = true;
			string body = "<html><body><h1>" + status + "</h1></body></html>";
			answer = Encoding.ASCII.GetBytes(version + " " + status + "\r\nContent-Type: text/html\r\nContent-Length: " + body.Length +
				"\r\n" + (header == null ? "" : header + "\r\n") + "Connection: close\r\n\r\n" + body);
		}

		public void setStatus(string status) { this.status = status; }

		public void setCookie(string name, string value, string path)
		{
			string cookie = "Set-Cookie: " + name + "=" + value + "; path=" + path;
			if (string.IsNullOrEmpty(value)) cookie += "; expires=Thu, 01 Jan 1970 00:00:00 GMT";
			headers.Add(cookie);
		}

		public void addHeaderRedirect(string url)
		{
			status = "302 Found";
			headers.Add("Location: " + url);
		}

		public void addHeader(string version, string contentType, string contentLength)
		{
			this.version = version;
			this.contentType = contentType;
			this.contentLength = contentLength;
		}

		/// <summary>Writes the pending header; the page writes the body after it.</summary>
		public void addHeader() { Write(); }

		/// <summary>The pending header, with the blank line that ends it.</summary>
		public string Header
		{
			get
			{
				var sb = new StringBuilder(version + " " + status + "\r\n");
				if (contentType != null) sb.Append("Content-Type: " + contentType + "\r\n");
				if (contentLength != null) sb.Append("Content-Length: " + contentLength + "\r\n");
				foreach (string h in headers) sb.Append(h + "\r\n");
				sb.Append("Connection: close\r\n\r\n");
				return sb.ToString();
			}
		}

		public void BufferClear() { BufferStream.Stream.SetLength(0); HeaderWritten = false; }

		/// <summary>Writes a file from offset into the response.</summary>
		public void SendFile(string path, int offset, bool flag)
		{
			byte[] data = File.ReadAllBytes(path);
			byte[] part = new byte[Math.Max(0, data.Length - offset)];
			Array.Copy(data, offset, part, 0, part.Length);
			BufferStream.Write(part);
		}

		/// <summary>What to send: the answer, the buffer with its header, or null for nothing.</summary>
		public byte[] GetOutput()
		{
			if (Answered) return answer;
			byte[] body = BufferStream.Stream.ToArray();
			if (HeaderWritten) return body;
			if (contentLength == null) contentLength = body.Length.ToString();
			byte[] head = Encoding.ASCII.GetBytes(Header);
			byte[] all = new byte[head.Length + body.Length];
			head.CopyTo(all, 0);
			body.CopyTo(all, head.Length);
			return all;
		}
	}
}
