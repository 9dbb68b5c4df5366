/*
 * Runs the forum admin commands add, delete, empty and update, named by the cmd parameter, for
 * sysops only. ProcessBegin authenticates the user, checks sysop rights and runs execCommand. It
 * always redirects to the forum list, adding errmsg with the text of the error code left in err.
 * Without cmd, no command runs and no error is added.
 */
using System;

using WB.Library.Web;

using Forum;
using Forum.Data;
using Forum.Manager;


namespace VDir.Config.Forum.Action
{
	public class Action : WebApplication
	{			
		WebParam		par;

		public Action()
		{
		} // Action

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

			// Result from command
			string err = null;

			// process
			par = new WebParam(this.WebRequest);
			string cmd = par.IsValid("cmd")?par["cmd"]:null;
			if (cmd != null)
				this.execCommand(cmd, ref err);

			// Redirect to other page!
			string to = "/" + this.WebRequest.VDir + "/config/forum/list" ;
			if (err != null && err.Length != 0) to += "?errmsg=" + CForumError.GetError(this, err);
			WebResponse.Redirect(to);
		} // ProcessBegin

		/// <summary>
		/// On bad input it returns false with err set; ProcessBegin uses only err. ERR1000 covers
		/// missing or non-numeric parameters and unknown commands, and each command's failure has
		/// its own code.
		/// </summary>
		private bool execCommand(string cmd, ref string err)
		{
			string id;
			bool r = true;

			err = "";
			if (cmd == null) return false;

			switch (cmd)
			{				
				case "add":
					if(par.IsValid("name")==false || par.IsValid("desc")==false 
						|| par.IsValid("permission")==false || par.IsValid("category")==false)
					{
						err = "ERR1000";
						return false;
					}

					// The category and permission IDs the new forum needs are passed to the
					// manager's constructor.
					CForumManager mngr = new CForumManager(this.Domain, 
											int.Parse(par["category"]), 
											int.Parse(par["permission"]));
					r = mngr.Create(par["name"], par["desc"]);
					if (!r)
					{
						// A failed Create is told apart by looking the name up: an existing forum
						// gives ERR8, and any other failure gives ERR7.
						if (mngr.GetID(par["name"]) != -1) 
						{
							err = "ERR8"; // Forum already exist.
						} 
						else err = "ERR7";
					}

                    break;

				case "delete":
					if (par.IsValid("id") == false) 
					{
						err = "ERR1000";
						return false;
					}
					
					id = par["id"];
					if (global::WB.Utility.HelperUtility.IsNumber(id)== false)
					{
						err = "ERR1000";
						return false;
					}

					// Only the forum ID is used here; -1 fills the category and permission
					// arguments.
					mngr = new CForumManager(this.Domain, -1, -1);
					r = mngr.Delete(int.Parse(id));
					if (r == false)
					{
						err = "ERR9"; // No forum ID.
					}
					else err = "";
					
					break;

				case "empty":
					if (par.IsValid("id") == false) 
					{
						err = "ERR1000";
						return false;
					}
					
					id = par["id"];
					if (global::WB.Utility.HelperUtility.IsNumber(id)== false)
					{
						err = "ERR1000";
						return false;
					}

					mngr = new CForumManager(this.Domain, -1, -1);
					// A failed empty reports ERR11; a failed delete reports ERR9.
					r = mngr.MakeEmpty(int.Parse(id));
					if (r == false)
					{
						err = "ERR11"; // empty fail!
					}
					else err = "";
					
					break;

				case "update":
					if(par.IsValid("id") == false
						|| par.IsValid("name") == false
						|| par.IsValid("desc") == false
						|| par.IsValid("permission") == false
						|| par.IsValid("category") == false)
					{
						err = "ERR1000";
						return false;
					}

					id = par["id"];
					if (global::WB.Utility.HelperUtility.IsNumber(id) == false)
					{
						err = "ERR1000";
						return false;
					}

					mngr = new CForumManager(this.Domain, 
						int.Parse(par["category"]),
						int.Parse(par["permission"]));
					// The stored forum is read first, so fields not taken from the request keep
					// their values. A missing forum gives ERR20, and a failed write gives ERR10.
					CForum forum = mngr.GetForum(int.Parse(id));
					if (forum == null)
					{
						err = "ERR20"; // no such forum!
						return false;
					}
					forum.Description  = par["desc"];
					forum.PermissionID = int.Parse(par["permission"]);
					forum.CategoryID   = int.Parse(par["category"]);
					forum.Name		   = par["name"];
					r = mngr.Update(forum);
					if (r == false) 
					{
						err = "ERR10"; // update fail!
					}
					else err = "";
					
					break;

				default:
					err = "ERR1000";
					return false;			
			} // switch
			
			return r;
		} // execCommand
	} // Action
} // namespace
