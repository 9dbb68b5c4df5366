/*
 * Fills the permission edit form for a sysop. The id query parameter must be present and numeric,
 * or the user goes back to the permission list with ERR1000; an id that Read does not find gives
 * ERR19. Otherwise each field of the permission is copied into a template variable named
 * FORUM_PERMISSION_ followed by the property name.
 */
using WB.Library.Web;
using Forum.Manager;

namespace VDir.Config.Permission.Edit
{
	public class Edit : WebApplication
	{
		TextVariables var;
		PageTemplate dnf;

		public Edit()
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
			dnf = new PageTemplate("forum\\admin\\permission\\Edit.htm", var, this);


			WebParam p = new WebParam(WebRequest);
			string id = p["id"];
			if (!p.IsValid("id") || !global::WB.Utility.HelperUtility.IsNumber(id))
			{
				WebResponse.Redirect("/" + base.WebRequest.VDir + "/config/permission/list?errmsg=" + global::Forum.CForumError.GetError(this, "ERR1000"));
				return;
			}

			CForumPermissionManager fm = new CForumPermissionManager(Domain); 
            var f = fm.Read(int.Parse(id));
			if (f == null)
			{
				WebResponse.Redirect("/" + base.WebRequest.VDir + "/config/permission/list?errmsg=" + global::Forum.CForumError.GetError(this, "ERR19"));
				return;
			}


			// The flags set here are the same ones that GetPermission on the permission Action
			// page reads back from the request, so a new permission field needs a variable here
			// and a request field there.
			var["FORUM_PERMISSION_NAME"] = f.Name;
			var["FORUM_PERMISSION_DESCRIPTION"] = f.Description;
			var["FORUM_PERMISSION_CanAttachFile"] = f.CanAttachFile;
			var["FORUM_PERMISSION_CreateNewThread"] = f.CreateNewThread;
			var["FORUM_PERMISSION_DeleteOthersMessages"] = f.DeleteOthersMessages;
			var["FORUM_PERMISSION_DeleteOwnMessages"] = f.DeleteOwnMessages;
			var["FORUM_PERMISSION_DeleteThread"] = f.DeleteThread;
			var["FORUM_PERMISSION_EditForumConfig"] = f.EditForumConfig;
			var["FORUM_PERMISSION_EditForumModerators"] = f.EditForumModerators;
			var["FORUM_PERMISSION_EditForumPermission"] = f.EditForumPermission;
			var["FORUM_PERMISSION_EditOthersMessages"] = f.EditOthersMessages;
			var["FORUM_PERMISSION_EditOwnMessages"] = f.EditOwnMessages;
			var["FORUM_PERMISSION_EditRestrictedAccess"] = f.EditRestrictedAccess;
			var["FORUM_PERMISSION_FreezeThread"] = f.FreezeThread;
			var["FORUM_PERMISSION_HaveForumAccess"] = f.HaveForumAccess;
			var["FORUM_PERMISSION_Moderator"] = f.Moderator;
			// PermissionID is exposed too; the Action page's update and copy commands both fall to
			// ERR1000 without a numeric id.
			var["FORUM_PERMISSION_PermissionID"] = f.PermissionID;
			var["FORUM_PERMISSION_ReplyThreadOthers"] = f.ReplyThreadOthers;
			var["FORUM_PERMISSION_ReplyThreadSame"] = f.ReplyThreadSame;
			var["FORUM_PERMISSION_StickyThread"] = f.StickyThread;
			var["FORUM_PERMISSION_ViewForum"] = f.ViewForum;

			WebResponse.Write(dnf.ResolvePage());
		}
	}
}
