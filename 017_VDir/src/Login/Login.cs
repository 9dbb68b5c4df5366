/*
 * Serves the login page. ProcessBegin builds the login.htm and ok.htm templates and reads the
 * cookie name; Process depends on all of them, so ProcessBegin must run first. An already
 * authenticated user gets ok.htm or a redirect to "onsuccess". Otherwise a postback is validated:
 * empty user ID (100), empty password (200), unknown user (400) or wrong password (300). A success
 * signs the user in and stores a cookie of Base64 "userid:pw". It then redirects or shows ok.htm.
 */
using System;
using WB.Library;
using WB.Library.Web;
using WB.Utility;

namespace VDir.Login
{
	public class Login :WebApplication
	{
		string CookieName;
		
		public Login()
		{
		}
		TextVariables var;
		TextVariables okVar2;
		PageTemplate dnf;
		PageTemplate okDnf;
		public override  void ProcessBegin()
		{	
			// Clears any buffered output so the pages written later start from an empty body.
			WebResponse.BufferClear();
			var = new TextVariables(true);
			dnf = new PageTemplate("session\\login.htm", var, this );

			okVar2 = new TextVariables(true);
			okDnf = new PageTemplate("session\\ok.htm", okVar2, this );
			//get config
			CookieName = new WebConfig(Domain).CookieName;
		}
		public override int Process()
		{
			
			// Get user input
			WebParam param = new WebParam(WebRequest);
			// A value equal to the literal "[Session_Onsuccess]" is treated like a missing one,
			// and the form's field is set empty.
			if(param["onsuccess"] != null && param["onsuccess"] != "[Session_Onsuccess]")
			{
				var["Session_Onsuccess"] = param["onsuccess"];
			}
			else
			{
				var["Session_Onsuccess"] = "";
			}

			// This stays empty unless the wrong-password branch refills it, so the form only
			// echoes the user ID after a password failure.
			var["SESSION_USERID"] = "";
			if (WebRequest.IsAuthenticated && WebRequest.IsAuthenticatedOK)
			{
				// user logon
				okVar2["WB_DOMAIN_USERID"] = WebRequest.UserID.ToLower();
			
				if(!param.IsValid("onsuccess"))
					WebResponse.Write(okDnf.ResolvePage());
				else
				{					
					WebResponse.Redirect(param["onsuccess"]);
				}
				return 0;
			}
			else
			{				
				setError(0, "");
				if(!WebRequest.IsPostBack)
				{
					// If not a postback display the blank form
					WebResponse.Write(dnf.ResolvePage());
				}
					//if postback
				else
				{					
					if(param["userid"] == null ||  param["userid"].Trim().Length == 0)
						sendError(100, "Invalid UserID");
					else if(param["pw"] == null || param["pw"].Trim().Length == 0)
						sendError(200, "Invalid Password");
					else if(WB.Management.User.AuthUser(1, param["userid"], "", 
						WebRequest.Session.Domain))
					{
						if(!WB.Management.User.AuthUser(2, param["userid"], param["pw"], WebRequest.Session.Domain))
						{
							var["SESSION_USERID"] = param["userid"].ToLower();
							sendError(300, "Invalid Password");
							return 0;
						}

						okVar2["WB_DOMAIN_USERID"] = param["userid"].ToLower();
						WB.Management.User.SignIn(param["userid"], WebRequest.Session.Domain, "Web");
						// With a target, only the redirect header is written, with no body. The
						// cookie is set first so it is part of that header.
						if(param["onsuccess"] != null && param["onsuccess"] != "")							
						{
							WebResponse.addHeaderRedirect(param["onsuccess"]);
							WebResponse.setCookie(CookieName, HelperUtility.StringToBase64(param["userid"] + ":" + param["pw"]), "/");
							WebResponse.Write(System.Text.Encoding.ASCII.GetBytes(WebResponse.Header));
						}
							
						else
						{
							// Without a target, the status is set explicitly before the cookie and
							// the ok page are written.
							WebResponse.setStatus("200 OK");
							WebResponse.setCookie(CookieName, HelperUtility.StringToBase64(param["userid"] + ":" + param["pw"]), "/");
							WebResponse.Write(okDnf.ResolvePage());
						}
					}
					else
					{
						sendError(400, "Invalid UserID");
					
					}
				}
			}
			return 0;
		}
        /// <summary>
        /// Send error to browser.
        /// </summary>
        /// <param name="errNumber">Error number.</param>
        /// <param name="desc">Error message.</param>
        private void sendError(int errNumber, string desc)
		{
			setError(errNumber, desc);
			WebResponse.Write(dnf.ResolvePage());
		}
        /// <summary>
        /// Set error message.
        /// </summary>
        /// <param name="errNumber">Error number.</param>
        /// <param name="desc">Error message.</param>
        private void setError(int errNumber, string desc)
		{
			var["ERROR_DESC"] = desc;
			var["ERROR_NUMBER"] = errNumber.ToString();
		}
	}
}
