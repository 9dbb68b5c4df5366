using System.Web;
using System.Web.SessionState;
using WB.Library.Web;
using WB.Library.Functionality;
using WB.Library.Localize;
using WB.Library.Security;
using WB.Library.Network;
using WB.Library.Database;

using IMServer.DB;
namespace VDir.PrivateRoom
{
	/// <summary>
	/// Summary description for PrivateRoom.
	/// </summary>
	public class PrivateRoom : WebApplication
	{
		public PrivateRoom()
		{
		}
	}
}
