/*
 * Shows the add-forum form to sysops, filling two drop-down lists from the stored categories and
 * permissions. Other users have the response closed and HasError set.
 */
using WB.Library.Web;

using Forum;
using Forum.Manager;
using Forum.Data;

namespace VDir.Config.Forum.Add
{
	public class Add : WebApplication
	{		
		TextVariables @var;
		PageTemplate  dnf;

		public Add()
		{
		} // Add

		public override void ProcessBegin()
		{
			// Authenticate
			if(WebResponse.Authenticate() == false) return;
			if(CForumCommon.IsSysop(UserID, Domain) == false)
			{
				// invalid user
				WebResponse.Close(); 
				HasError = true;
				return;
			} // recheck

			@var = new TextVariables();
			dnf = new PageTemplate(@"forum\Admin\Forum\Add.htm", @var, this);

			@var["CATEGORY_LIST"] = GetCategories();
			@var["PERMISSION_LIST"] = GetPermissions();

			WebResponse.Write(dnf.ResolvePage());
		} // ProcessBegin

		/// <summary>
		/// Builds option markup with category names as the shown text and category IDs as the
		/// values. With no categories it returns an empty string.
		/// </summary>
		public string GetCategories()
		{
			CCategoryManager mngr = new CCategoryManager(this.Domain);
			CCategory[] cats = mngr.GetCategories();

			if (cats.Length == 0) return "";
			string[] text = new string[cats.Length];
			string[] value = new string[cats.Length];
			for (int i=0; i<cats.Length; i++)
			{
				text[i] = cats[i].Name;
				value[i] = cats[i].CategoryID.ToString();
			}

			return HTMLCreator.CreateComboOptions(text, value, -1);
		} // GetCategories

		/// <summary>
		/// Works the same way as GetCategories, but for permissions: names are shown, PermissionID
		/// is the value, and it returns an empty string when there are none.
		/// </summary>
		public string GetPermissions()
		{
			CForumPermissionManager mngr = new CForumPermissionManager(this.Domain);
			CForumPermission [] perms = mngr.GetPermissions();

			if (perms.Length == 0) return "";
			string[] text = new string[perms.Length];
			string[] value = new string[perms.Length];
			for (int i=0; i<perms.Length; i++)
			{
				text[i] = perms[i].Name;
				value[i] = perms[i].PermissionID.ToString();
			}

			return HTMLCreator.CreateComboOptions(text, value, -1);
		} // GetPermissions

		
	} // Add
} // namespace
