using System;

namespace SmtpServer.Library
{
	/// <summary>
	/// The settings of one domain's SMTP server, read from smtpserver.wbmsg by the module. One
	/// instance is shared by every session of the module, so sessions only read it. A zero limit
	/// means no limit.
	/// </summary>
	public class SmtpOptions
	{
		/// <summary>The configured port; the listening port itself comes from the host.</summary>
		public int port;
		/// <summary>Longest session, in seconds.</summary>
		public int SessionTimeout;
		/// <summary>Longest wait for the next line from the client, in seconds.</summary>
		public int CommandTimeout;
		/// <summary>MAIL is refused until the client has passed AUTH.</summary>
		public bool AuthenticationNeed;
		/// <summary>Every command and reply goes to the audit log.</summary>
		public bool FullLog;
		/// <summary>One more user id and password that AUTH accepts, besides the domain's accounts.</summary>
		public string PostUserID;
		public string PostPassword;
		/// <summary>Largest message, in KB.</summary>
		public int MaxMessageSize;
		/// <summary>Most recipients in one message.</summary>
		public int MaxRcpt;
		/// <summary>Unknown or bad commands after which the session is closed.</summary>
		public int MaxBadCommand;
		/// <summary>Subscribers of ValidateIncomingIP are asked at connect only when this is set.</summary>
		public bool ValidateIncomingIP;

		public SmtpOptions()
		{
		}
	}
}
