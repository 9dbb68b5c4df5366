using System.Web;
using System.Web.SessionState;
using WB.Library.Web;
using WB.Library.Security;

using IMServer.DB;
namespace VDir.OfflineMessage
{
	/// <summary>
	/// Summary description for OfflineMessage.
	/// </summary>
	public class OfflineMessage : WebApplication
	{
		/// <summary>
		/// This class has no members besides the empty constructor; all behaviour is inherited.
		/// </summary>
		public OfflineMessage()
		{
		}
	}
}
