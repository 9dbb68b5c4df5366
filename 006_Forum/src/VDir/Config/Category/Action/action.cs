/*
 * Runs the category admin commands add, delete and update, named by the cmd parameter, for sysops
 * only. ProcessBegin authenticates the user, checks sysop rights and runs execCommand. It always
 * redirects to the category list, adding errmsg with the looked-up text of any error code
 * execCommand left in err.
 */
using System;

using WB.Library.Web;

using Forum;
using Forum.Manager;


namespace VDir.Config.Category.Action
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
			// Without cmd, execCommand is skipped and err stays null, so the redirect carries no
			// error.
			string cmd = par.IsValid("cmd")?par["cmd"]:null;
			if (cmd != null)
				this.execCommand(cmd, ref err);

			// Redirect to other page!
			string to = "/" + this.WebRequest.VDir + "/config/category/list" ;
			if (err != null && err.Length != 0) to += "?errmsg=" + CForumError.GetError(this, err);
			WebResponse.Redirect(to);
		} // ProcessBegin

		/// <summary>
		/// On bad input it sets err to an error code and returns false; ProcessBegin reads only
		/// err. ERR1000 covers missing or non-numeric parameters and unknown commands; ERR3 and
		/// ERR4 come from add, and ERR5 from delete and update.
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
					if(par.IsValid("name")==false || par.IsValid("desc")==false)
					{
						err = "ERR1000";
						return false;
					}

					CCategoryManager mngr = new CCategoryManager(Domain);
					r = mngr.Create(par["name"], par["desc"]);
					if (!r)
					{
						// A failed Create is told apart by looking the name up: an existing
						// category gives ERR4, and any other failure gives ERR3.
						if (mngr.GetID(par["name"]) != -1) 
						{
							err = "ERR4"; // Category already exist.
						} 
						else err = "ERR3";
					}

                    break;

				case "delete":
					if (par.IsValid("id") == false) 
					{
						err = "ERR1000";
						return false;
					}
					
					id = par["id"];
					// The id must pass IsNumber before the int.Parse below.
					if (global::WB.Utility.HelperUtility.IsNumber(id)== false)
					{
						err = "ERR1000";
						return false;
					}

					mngr = new CCategoryManager(Domain);
					r = mngr.Delete(int.Parse(id));
					if (r == false)
					{
						err = "ERR5"; // No category ID.
					}
					else err = "";
					
					break;

				case "update":
					if(par.IsValid("id") == false
						|| par.IsValid("name") == false
						|| par.IsValid("desc") == false)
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

					mngr = new CCategoryManager(Domain);
					r = mngr.Update(int.Parse(id), par["name"], par["desc"]);
					if (r == false) 
					{
						err = "ERR5"; // update fail!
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
