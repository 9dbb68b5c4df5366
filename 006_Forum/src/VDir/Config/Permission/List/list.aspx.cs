using Forum.Manager;
using Forum.Data;
using WB.Library.Web;

namespace VDir.Config.Permission.List
{
	public class List : WebApplication 
	{

		TextVariables var;
		PageTemplate dnf;
		WebParam par;
		CForumPermission[] pers;

		public List()
		{
		}

		/// <summary>
		/// If the user is not a sysop, close the connection
		/// with the server.
		/// </summary>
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
			dnf = new PageTemplate("forum\\admin\\permission\\list.htm", var, this);
			par = new WebParam(WebRequest);
			CForumPermissionManager permissionManager = new CForumPermissionManager(Domain);
			// Fetched once here. Process indexes into this array once per template row.
			pers = permissionManager.GetPermissions();
			
			// The error text comes from the errmsg query value that the action and edit redirects
			// add.
			if (par.IsValid("errmsg"))
				var["FORUM_LIST_ERROR"] = par["errmsg"];
			else
				var["FORUM_LIST_ERROR"] = "";

			// Registers the PERMISSION_LIST loop block that Process fills one row at a time.
			var.Register(new string[] { "PERMISSION_LIST" });
		}
		/// <summary>
		/// Fills the rows of the permission list template
		/// </summary>
		/// <returns>-1 if not authenticated, 0 on template error, 1 otherwise</returns>
		public override int Process()
		{
			// return if is not authenticated
			if (!WebRequest.IsAuthenticatedOK) return -1;

			// process template
			switch (dnf.Process())
			{
				case PageTemplateState.Continue:
					// ContinueCount is the current row number. Once it passes the last permission,
					// the table is ended.
					if(dnf.ContinueCount < pers.Length)
					{
						switch(dnf.LoopIndex)
						{
							case 0:
								var["PERMISSION_NAME"] = pers[dnf.ContinueCount].Name;
								var["PERMISSION_DESC"] = pers[dnf.ContinueCount].Description;
								var["PERMISSION_ID"] = pers[dnf.ContinueCount].PermissionID;
								var["PERMISSION_MODERATOR"] = pers[dnf.ContinueCount].Moderator;
								goto default;
							default:
								break;
						}
					}
					else
					{
						dnf.EndTable();
						goto default;
					}
					goto default;
				case PageTemplateState.Complete:
				case PageTemplateState.Error:
					return 0;
				default:
					break;
			}
			return 1;
		}
	}
}
