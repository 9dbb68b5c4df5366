/*
 * Shows a sysop the edit form for one forum. ProcessBegin checks login and sysop rights, reads the
 * id query parameter and loads the forum. A missing or non-numeric id sends the user back to the
 * forum list with ERR1000, and a forum that is not found sends them back with ERR20. The forum's
 * name, description and id go straight into the template. GetCategories and GetPermissions turn
 * the full category and permission lists into combo options, with the forum's current choices
 * passed as the default.
 */
using WB.Library.Web;
using Forum.Manager;

namespace VDir.Config.Forum.Edit
{
	/// <summary>
	/// Handles the edition of forums
	/// </summary>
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
				// Non-sysops get the connection closed and HasError set, and nothing is rendered.
				WebResponse.Close();
				HasError = true;
				return;
			}

			var = new TextVariables();
			dnf = new PageTemplate("forum\\admin\\forum\\Edit.htm", var, this);

			WebParam p = new WebParam(WebRequest);
			string id = p["id"];
			if (!p.IsValid("id") || !global::WB.Utility.HelperUtility.IsNumber(id))
			{
				WebResponse.Redirect("/" + base.WebRequest.VDir + "/config/forum/list?errmsg=" + global::Forum.CForumError.GetError(this, "ERR1000"));
				return;
			}
			CForumManager forumManager = new CForumManager(Domain, -1, -1);
            var f = forumManager.GetForum(int.Parse(id));
			if (f == null)
			{
				WebResponse.Redirect("/" + base.WebRequest.VDir + "/config/forum/list?errmsg=" + global::Forum.CForumError.GetError(this, "ERR20"));
				return;
			}

			var["FORUM_NAME"] = f.Name;
			var["FORUM_DESC"] = f.Description;
			var["FORUM_ID"] = f.ForumID;
			var["CATEGORY_LIST"] = this.GetCategories(f.CategoryID);
			var["PERMISSION_LIST"] = this.GetPermissions(f.PermissionID);
            WebResponse.Write(dnf.ResolvePage());
		}

		/// <summary>
		/// Gets all categories
		/// </summary>
		/// <param name="id">default category</param>
		/// <returns>html of categories or empty string</returns>
		public string GetCategories(int id)
		{
			CCategoryManager cm = new CCategoryManager(Domain);
            var cs = cm.GetCategories();
			if (cs.Length == 0) return "";

			string[] text = new string[cs.Length];
			string[] value = new string[cs.Length];
			// def stays -1 when no category matches id; for categories with IDs 4, 7 and 9 and id
			// 7, the loop sets def to 1.
			int def = -1;
			for (int i = 0; i < cs.Length; i++)
			{
				text[i] = cs[i].Name;
				value[i] = cs[i].CategoryID.ToString();
				if (id == cs[i].CategoryID)
					def = i;
			}
			return HTMLCreator.CreateComboOptions(text, value, def);
		}

		/// <summary>
		/// Gets all forums permissions
		/// </summary>
		/// <param name="id">default permission id</param>
		/// <returns>Permissions html or empty string</returns>
		public string GetPermissions(int id)
		{
			CForumPermissionManager cm = new CForumPermissionManager(Domain);
            var cs = cm.GetPermissions();
			// With no permissions the combo helper is never called and the list variable is an
			// empty string.
			if (cs.Length == 0) return "";

			string[] text = new string[cs.Length];
			string[] value = new string[cs.Length];
			int def = -1;
			for (int i = 0; i < cs.Length; i++)
			{
				text[i] = cs[i].Name;
				value[i] = cs[i].PermissionID.ToString();
				if (id == cs[i].PermissionID)
					def = i;
			}
			return HTMLCreator.CreateComboOptions(text, value, def);
		}

        
    }
}
