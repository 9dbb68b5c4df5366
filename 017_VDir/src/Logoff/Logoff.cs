/*
 * Logs a user out when the request came by cookie or is fully authenticated. It blanks the login
 * cookie, signs the user out of the "Web" session and renders logoff.htm. Any other request is
 * closed without a body.
 */
using WB.Library.Web;
using WB.Library;

namespace VDir.Logoff
{
	/// <summary>
	/// Summary description for logoff.
	/// </summary>
	public class Logoff :WebApplication
	{
		/// <summary>
		/// A new WebConfig is read on each access.
		/// </summary>
		string CookieName { get { return new WebConfig(Domain).CookieName; } }
		public Logoff()
		{
		}
		PageTemplate dnf;
		public override  void ProcessBegin()
		{
			if(WebRequest.AuthenticationType == "Cookie" 
				|| (WebRequest.IsAuthenticated && WebRequest.IsAuthenticatedOK))
			{
				WebResponse.setStatus("200 OK");
				WebResponse.setCookie(CookieName, "", "/");
				WB.Management.User.SignOut(WebRequest.UserID, WebRequest.Session.Domain, "Web");
				dnf = new PageTemplate("session\\logoff.htm", new TextVariables(), this );
				WebResponse.Write(dnf.ResolvePage());
			}
			else
			{
				WebResponse.Close();
			}
		}
	}
}
