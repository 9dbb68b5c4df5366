/*
 * Changes a forum's frozen and sticky state on request and redirects back to the front page,
 * adding errmsg only when execCommand left an error code. execCommand needs a numeric fid that
 * names an existing forum and a user with moderator permission on it. Missing rights end in ERR22,
 * and other failures of these checks end in ERR1000.
 */
using System;
using WB.Library.Web;
using WB.Utility;
using Forum.Manager;

namespace VDir.Status.Action
{
	public class Action : WebApplication
	{
		WebParam par;

		public Action()
		{
		}

		public override void ProcessBegin()
		{
			if (!WebResponse.Authenticate()) return;

			string error = "";

			par = new WebParam(WebRequest);

			string command = par.IsValid("cmd") ? par["cmd"] : null;

			if (command != null)
				execCommand(command, ref error);

			if (error.Length == 0)
				WebResponse.Redirect("/" + WebRequest.VDir);
			else
				WebResponse.Redirect("/" + WebRequest.VDir + "/?errmsg=" + Forum.CForumError.GetError(this, error));
		}

		private bool execCommand(string cmd, ref string err)
		{
			bool result = false;
			
			err = "";

			if(null == cmd) return false;
			
			if(par.IsValid("fid") && HelperUtility.IsNumber(par["fid"]))
			{	
				int forumID = par.GetInt("fid");
				CForumManager fm = new CForumManager(Domain, -1, -1);
                var f = fm.GetForum(forumID);
				if(null != f)
				{
					// Only the forum's moderators (the list shows them these commands) change its state.
					Forum.Security.CForumSecurity security = new Forum.Security.CForumSecurity(UserID, Domain);
					if(!security.Read(forumID) || !security.CheckPermission(Forum.Security.ForumPermission.Moderator))
					{
						err = "ERR22";
						return false;
					}
					switch(cmd)
					{
						case "freeze":
							// Each command rebuilds Flags from both states and changes only its
							// own; freezing a sticky forum calls GetForumStatus(true, true), so
							// the forum stays sticky.
							f.Flags = Forum.Data.CForum.GetForumStatus(f.IsSticky, true);
                            result = fm.Update(f);
							if(!result) err = "ERR60";
							else err = "";
							return result;
						case "unfreeze":
							f.Flags = Forum.Data.CForum.GetForumStatus(f.IsSticky, false);
							result = fm.Update(f);
							if(!result) err = "ERR64";
							else err = "";
							return result;
						case "sticky":
							f.Flags = Forum.Data.CForum.GetForumStatus(true, f.IsFreezed);
							result = fm.Update(f);
							if(!result) err = "ERR62";
							else err = "";
							return result;
						case "unsticky":
							f.Flags = Forum.Data.CForum.GetForumStatus(false, f.IsFreezed);
							result = fm.Update(f);
							if(!result) err = "ERR66";
							else err = "";
							return result;
						default:
							break;
					}
				}
			}
			

			// Reached when fid is missing, non-numeric or unknown, or when cmd is not one of the
			// four commands.
			err = "ERR1000";
			return false;
		}
	}
}
