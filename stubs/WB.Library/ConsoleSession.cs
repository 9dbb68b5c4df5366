// Stand-in for the host SDK's console session: the domain whose windows the console shows and the
// signed-in console user. The host sets Domain before it shows a plug-in's about or settings window.
namespace WB.Service
{
	public static class Session
	{
		public static string Domain;
		public static LoginInfo LoginInfo = new LoginInfo();
	}

	public class LoginInfo
	{
		public string Parameter = "";
	}
}
