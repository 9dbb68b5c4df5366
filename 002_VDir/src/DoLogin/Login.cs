/*
 * Turns packed credentials into a login cookie plus a redirect. uid and pw are unpacked with
 * Coder._Unpack and then reversed. The cookie, stored at path "/", holds the Base64 form of
 * "id:pass". If any parameter is missing, or url leads to another host, the method returns without
 * writing a response.
 */
using System;
using System.Web;
using System.Web.SessionState;
using WB.Library.Web;
using WB.Library.Security;
using WB.Utility;


namespace VDir.DoLogin
{
	/// <summary>
	/// Summary description for Login.
	/// </summary>
	public class Login:WebApplication
	{
		private string CookieName;
		
		public Login()
		{
			
		}

		public override void ProcessBegin()
		{
			CookieName = WebRequest.Configs.CookieName;
			WebParam par = new WebParam(WebRequest);
			if( !(par.IsValid("uid") && par.IsValid("pw")&& par.IsValid("url")))
				return ;

			string id = HelperUtility.ReverseString(Coder._Unpack(par["uid"]));
			string pass = HelperUtility.ReverseString(Coder._Unpack(par["pw"]));
			string redirect = par["url"];
			if(!IsSameHostUrl(redirect))
				return ;
			//处理返回
			WebResponse.addHeaderRedirect(redirect);
			WebResponse.setCookie(CookieName, HelperUtility.StringToBase64( id + ":" + pass),"/");
			WebResponse.Write();
		}

		private bool IsSameHostUrl(string url)
		{
			string host;
			if(!WebRequest.Headers.TryGetValue("Host", out host) || string.IsNullOrEmpty(url))
				return false;
			Uri current = new Uri("http://" + host + WebRequest.Uri);
			Uri target;
			if(!Uri.TryCreate(current, url, out target))
				return false;
			if(target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps)
				return false;
			// Host names are compared ignoring case, and ports are not compared.
			return string.Equals(target.Host, current.Host, StringComparison.OrdinalIgnoreCase);
		}
	}

	
}
