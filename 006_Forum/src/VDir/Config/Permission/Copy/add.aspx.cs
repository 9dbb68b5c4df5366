/*
 * Shows a sysop the form for copying a permission, with every existing permission offered as a
 * source option labelled by its name and a shortened description. If the manager returns null or
 * no permissions, the user is sent back to the permission list with ERR100.
 */
using System;
using Forum.Data;
using Forum.Manager;
using WB.Library.Web;

namespace VDir.Config.Permission.Copy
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
			dnf = new PageTemplate("forum\\Admin\\Permission\\copy.htm", var, this);

			CForumPermissionManager cfm = new CForumPermissionManager(Domain);
            var fp = cfm.GetPermissions();
			string err;
			string redirect;
			if (null == fp || fp.Length == 0)
			{
				err = "ERR100";
                redirect = "/" + WebRequest.VDir + "/config/permission/list";
                if (err.Length > 0) redirect += "?errmsg=" + global::Forum.CForumError.GetError(this, err);
				WebResponse.Redirect(redirect);
				return;
			}

			string[] text = new string[fp.Length];
			string[] value = new string[fp.Length];
			for (int i = 0; i < fp.Length; i++)
			{
				int maxDesc = 30;
				string desc;
				// Descriptions longer than 30 characters after trimming are cut to their first 30
				// characters plus ...; a 45-character description shows 30 characters and ..., and
				// a 20-character one is shown trimmed in full.
				if (fp[i].Description.Trim().Length > maxDesc)
					desc = fp[i].Description.Substring(0, maxDesc) + "...";
				else desc = fp[i].Description.Trim();
                text[i] = fp[i].Name + " -- " + desc;
				value[i] = fp[i].PermissionID.ToString();
			}

			var["FORUM_PERMISSION_COPY_SOURCELIST"] = HTMLCreator.CreateComboOptions(text, value, 0);
			WebResponse.Write(dnf.ResolvePage());
		}
	}
}
