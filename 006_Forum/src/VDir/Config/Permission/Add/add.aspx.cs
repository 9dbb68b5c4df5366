/*
 * Shows a sysop the empty form for a new permission; non-sysops get the connection closed and
 * HasError set instead.
 */
using WB.Library.Web;

namespace VDir.Config.Permission.Add
{
	public class Add : WebApplication 
	{
		TextVariables var;
		PageTemplate dnf;

		public Add()
		{
		}

		public override void ProcessBegin()
		{
			if (!WebResponse.Authenticate()) return;

			if (!global::Forum.CForumCommon.IsSysop(UserID, Domain))
			{
				WebResponse.Close();
				HasError = true;
				return;
			}

			var = new TextVariables();
			dnf = new PageTemplate("forum\\Admin\\Permission\\Add.htm", var, this);
			WebResponse.Write(dnf.ResolvePage());
		}
	}
}
