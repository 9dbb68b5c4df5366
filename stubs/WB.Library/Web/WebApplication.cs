// Stand-in for the host SDK's web application framework: the base classes of a web plug-in's
// pages (WebApplication), of its per-plug-in global object (WebApplicationGlobal) and of its
// administration (WebAdministration), and the cached session the web server keeps for them.
using System;
using System.Collections.Generic;

namespace WB.Library.Web
{
	/// <summary>One page of a web plug-in; the web server creates one per request and runs it.</summary>
	public class WebApplication
	{
		public WebApplication() { }

		public virtual void ProcessBegin() { }

		/// <summary>Called while it returns more than 0; 0 ends the page.</summary>
		public virtual int Process() { return 0; }

		public virtual void ProcessEnd() { }

		public WebServerRequest WebRequest { get; set; }
		public WebServerResponse WebResponse { get; set; }
		/// <summary>The domain the web server serves.</summary>
		public string Domain { get; set; }
		/// <summary>The domain or alias the request's Host named.</summary>
		public string WebDomain { get; set; }
		/// <summary>The signed-in user, or null.</summary>
		public string UserID { get; set; }
		/// <summary>Values shared by all sessions of the plug-in.</summary>
		public Dictionary<string, object> PluginSession { get; set; }
		/// <summary>Values of the browser's session.</summary>
		public WebClientSession ClientSession { get; set; }
		/// <summary>Set by a page to skip Process().</summary>
		public bool HasError { get; set; }
		/// <summary>A component is not registered under a URL.</summary>
		public bool Component { get; set; }
		/// <summary>The host.</summary>
		public IWBServer WB { get; set; }
	}

	/// <summary>The web plug-in's global object: one per session, plus one for WebPluginConfig.</summary>
	public class WebApplicationGlobal
	{
		public virtual void WebPluginRegistered(string domain) { }
		public virtual void WebPluginUnregistered(string domain) { }
		/// <summary>Runs once per plug-in after the web server starts, before its first page.</summary>
		public virtual void WebPluginConfig() { }
		public virtual void SessionStarted() { }
		public virtual void SessionEnded() { }

		public WebApplicationCached Application { get; set; } = new WebApplicationCached();

		/// <summary>The plug-in's DLL file name (the same as Application.FileName).</summary>
		public string ApplicationFile
		{
			get { return Application.FileName; }
			set { Application.FileName = value; }
		}

		public string Domain { get; set; }
	}

	public class WebAdministration
	{
		public virtual void Config(string domain) { }
	}

	/// <summary>A session of a browser with one web plug-in.</summary>
	public class WebApplicationCached
	{
		public string ID { get; set; }
		/// <summary>Time of the session's last request.</summary>
		public DateTime StartTime { get; set; } = DateTime.Now;
		/// <summary>Minutes without a request after which the session ends.</summary>
		public int TimeOut { get; set; } = 20;
		public string FileName { get; set; }
		public Dictionary<string, object> PluginSession { get; set; } = new Dictionary<string, object>();
		public WebClientSession ClientSession { get; } = new WebClientSession();
	}

	public class WebClientSession
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		/// <summary>The value of a key, or null.</summary>
		public object this[string key]
		{
			get { lock (values) { object v; return values.TryGetValue(key, out v) ? v : null; } }
			set { lock (values) values[key] = value; }
		}

		public void Add(string key, object value) { this[key] = value; }

		public void Remove(string key) { lock (values) values.Remove(key); }
	}
}
