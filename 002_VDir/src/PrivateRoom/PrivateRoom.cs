using System.Web;
using System.Web.SessionState;
using WB.Library.Web;
using WB.Library.Security;

using IMServer.DB;
namespace VDir.PrivateRoom
{
	/// <summary>
	/// Summary description for PrivateRoom.
	/// </summary>
	public class PrivateRoom : WebApplication
	{
		/// <summary>
		/// This class has no members besides the empty constructor; all behaviour is inherited.
		/// </summary>
		public PrivateRoom()
		{
		}
	}
}
