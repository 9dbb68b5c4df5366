/*
 * Carries out the permission commands posted from the admin pages and then redirects back to the
 * permission list. ProcessBegin checks login and sysop rights, reads cmd and hands it to
 * execCommand. For add and update, execCommand builds a CForumPermission from request fields
 * through GetPermission; for copy it reads an existing permission. It then calls the permission
 * manager. Any error code left in err is turned into a message and added as errmsg to the list
 * URL; with no cmd, or on success, the redirect carries no message.
 */
using System;
using Forum.Manager;
using Forum.Data;
using WB.Library.Web;
using WB.Utility;

namespace VDir.Config.Permission.Action
{
	public class Action : WebApplication 
	{
		WebParam par;

		public Action()
		{}

		public override void ProcessBegin()
		{

			if (!WebResponse.Authenticate()) return;

			if (!global::Forum.CForumCommon.IsSysop(UserID, Domain))
			{
				WebResponse.Close();
				HasError = true;
				return;
			}

			string err = "";

			par = new WebParam(WebRequest);
			string cmd = par.IsValid("cmd") ? par["cmd"] : null;

			if (cmd != null)
				execCommand(cmd, ref err);

			string redirect = "/" + WebRequest.VDir + "/config/permission/list";
				if (err.Length > 0) redirect += "?errmsg=" + 
						global::Forum.CForumError.GetError(this, err);
			WebResponse.Redirect(redirect);
		}

		/// <summary>
		/// Copies name, description and every permission flag straight from the request;
		/// PermissionID is left at its default, so update sets it afterwards.
		/// </summary>
		private CForumPermission GetPermission()
		{
			var fp = new CForumPermission();
			fp.Description = par["desc"];
			fp.Name = par["name"];
			fp.CanAttachFile = par["CanAttachFile"];
			fp.CreateNewThread = par["CreateNewThread"];
			fp.DeleteOthersMessages = par["DeleteOthersMessages"];
			fp.DeleteOwnMessages = par["DeleteOwnMessages"];
			fp.DeleteThread = par["DeleteThread"];
			fp.EditForumConfig = par["EditForumConfig"];
			fp.EditForumModerators = par["EditForumModerators"];
			fp.EditForumPermission = par["EditForumPermission"];
			fp.EditOthersMessages = par["EditOthersMessages"];
			fp.EditOwnMessages = par["EditOwnMessages"];
			fp.EditRestrictedAccess = par["EditRestrictedAccess"];
			fp.FreezeThread = par["FreezeThread"];
			fp.HaveForumAccess = par["HaveForumAccess"];
			fp.Moderator = par["Moderator"];
			fp.ReplyThreadOthers = par["ReplyThreadOthers"];
			fp.ReplyThreadSame = par["ReplyThreadSame"];
			fp.StickyThread = par["StickyThread"];
			fp.ViewForum = par["ViewForum"];


			return fp;
		}
		
		private bool execCommand(string cmd, ref string err)
		{
			bool result = true;
			err = "";
			if(null == cmd) return false;
			switch(cmd)
			{
				case "add":
					if (!par.IsValid("name") || !par.IsValid("desc")) break;
					CForumPermissionManager cfm = new CForumPermissionManager(Domain);
                    var fp = GetPermission();
					result = cfm.Create(fp);
					if (!result)
					{
						// A failed create is sorted by name: if the name now resolves to an id it
						// is taken (ERR13), otherwise the create failed for another reason
						// (ERR12).
						if (cfm.GetID(par["name"]) != -1) err = "ERR13";
						else err = "ERR12";
					}
					return result;

				case "delete":					
					if (!par.IsValid("id")) break;
                    var id = par["id"];
					if (!HelperUtility.IsNumber(id)) break;
					cfm = new CForumPermissionManager(Domain);
					result = cfm.Delete(int.Parse(id));
					if (!result) err = "ERR14";
					else err = "";
					return result;

				
				case "update":
					if (!par.IsValid("id") || !par.IsValid("name") || !par.IsValid("desc")) break;
					id = par["id"];
					if (!HelperUtility.IsNumber(id)) break;
					cfm = new CForumPermissionManager(Domain);
					fp = GetPermission();
					fp.PermissionID = int.Parse(par["id"]);
					result = cfm.Update(fp);
					if (!result) err = "ERR15";
					else err = "";
					return result;

				case "copy":
					if (!par.IsValid("id") || !par.IsValid("name") || !par.IsValid("desc")) break;
					id = par["id"];
					if (!HelperUtility.IsNumber(id)) break;
					cfm = new CForumPermissionManager(Domain);

					// Copy rejects a name already in use before reading the source, so a name
					// clash gives ERR16 even when the source id is unknown.
					if (cfm.GetID(par["name"]) != -1) 
					{
						err = "ERR16";
						return false;
					}

					fp = cfm.Read(int.Parse(id));

					if (fp == null) 
					{
						err = "ERR17";
						return false;
					}

					// Only name and description are replaced; all flags are kept from the source
					// permission read above.
					fp.Name = par["name"];
					fp.Description = par["desc"];

					result = cfm.Create(fp);

					if (!result) err = "ERR18";
					else err="";
					return result;

				default:
					break;
			}

			// Reached by an unknown cmd or by any case that breaks on missing or non-numeric
			// parameters, so all of these report ERR1000.
			err = "ERR1000";
			return false;
		}
	}
}
