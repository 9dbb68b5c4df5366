/*
 * Looks up error text by code in the domain's forum.wbmsg message file and returns "Error!" when
 * the code has no entry.
 */
using WB.Library;
using WB.Library.Web;

namespace Forum
{
	public class CForumError
	{
		const string file = "forum.wbmsg";

		public CForumError()
		{}

		public static string GetError(string domain, string errCode)
		{
			MessageFile mf = new MessageFile(domain, file);
			string errMsg = mf.GetString(OptionType.UserDefined, errCode);

			if (errMsg == null)
			{
				errMsg = "Error!";
			}

			return errMsg;
		}
        
		/// <summary>
		/// Takes the domain from the web application.
		/// </summary>
		public static string GetError(WebApplication app, string errCode)
		{
			return GetError(app.Domain, errCode);
		}

	}
}
