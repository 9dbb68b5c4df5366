/*
 * Empty placeholder application for user buddy configuration, inheriting all of its behaviour from
 * WebApplication.
 */
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using WB.Library.Web;
using WB.Library.Security;

using IMServer.DB;
namespace VDir.Config.Users
{
	/// <summary>
	/// Summary description for Buddy.
	/// </summary>
	public class Buddy:WebApplication
	{
		public Buddy()
		{
		}
	}
}
