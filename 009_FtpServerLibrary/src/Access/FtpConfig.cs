using WB.Library;

namespace FtpServer.Access
{
	/// <summary>
	/// The FTP plug-in's settings of one domain, read from its FtpServer.wbmsg.
	/// </summary>
	public class FtpConfig
	{
		private readonly string domain;

		/// <summary>The text of the 220 greeting.</summary>
		public string Welcome = "FTP Server ready.";

		public FtpConfig(string domain)
		{
			this.domain = domain;
		}

		/// <summary>False when the domain has no settings file; the defaults stay.</summary>
		public bool Load()
		{
			MessageFile file = new MessageFile(domain, "FtpServer.wbmsg");
			if (!file.IsConfigFileExist())
				return false;
			string welcome = file.GetString(OptionType.Service, "welcome");
			if (!string.IsNullOrEmpty(welcome))
				Welcome = welcome;
			return true;
		}
	}
}
