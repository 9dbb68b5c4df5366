using System.Drawing;

namespace FTPServer.Quota
{
	/// <summary>Image indexes of the window's tree and list.</summary>
	public enum ImageList
	{
		TREE_DOMAIN,
		TREE_USERS,
		AC_GROUP
	}

	/// <summary>The colours of a list row.</summary>
	public class CMyStyle
	{
		public Color BgNone = SystemColors.Window;
		public Color FgNone = SystemColors.WindowText;
	}

	/// <summary>Handed to frmKeys by the quota window.</summary>
	public class CPermission
	{
	}

	/// <summary>Made by the quota window for the domain.</summary>
	public class CUserSelectionManager
	{
		private readonly string domain;

		public CUserSelectionManager(string domain)
		{
			this.domain = domain;
		}
	}
}
