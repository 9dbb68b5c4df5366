// Stand-in for the host SDK's web application framework: the web server's settings of a domain,
// read from its "WebServer.wbmsg" (section [Service]: cookie name, log incoming, session time-out
// in minutes, default page).
namespace WB.Library.Web
{
	public class WebConfig
	{
		private readonly string domain;

		public WebConfig(string domain)
		{
			this.domain = domain;
			Refresh();
		}

		public bool Loaded { get; private set; }
		/// <summary>Audit every incoming connection.</summary>
		public bool LogIncoming { get; private set; }
		/// <summary>The cookie that carries Base64("user:password") of a signed-in user.</summary>
		public string CookieName { get; private set; }
		/// <summary>Minutes a session lives without a request.</summary>
		public int SessionTimeOut { get; private set; }
		/// <summary>The file served for a folder.</summary>
		public string DefaultPage { get; private set; }

		public void Refresh()
		{
			var file = new MessageFile(domain, "WebServer.wbmsg");
			Loaded = file.IsConfigFileExist();
			LogIncoming = file.GetBoolean(OptionType.Service, "log incoming");
			CookieName = file.GetString(OptionType.Service, "cookie name");
			if (CookieName.Length == 0) CookieName = "WebLiteAuth";
			SessionTimeOut = file.GetInteger(OptionType.Service, "session timeout");
			if (SessionTimeOut <= 0) SessionTimeOut = 20;
			DefaultPage = file.GetString(OptionType.Service, "default page");
			if (DefaultPage.Length == 0) DefaultPage = "index.htm";
		}
	}
}
