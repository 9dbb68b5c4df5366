/*
 * Shows the edit form for one category to sysops. The template is filled with the ID, name and
 * description of the category named by the id parameter; non-sysops get a closed response with
 * HasError set.
 */
using System;
using WB.Library.Web;
using WB.Utility;

using Forum;
using Forum.Data;
using Forum.Manager;

namespace VDir.Config.Category.Edit
{
	public class Edit : WebApplication
	{		
		TextVariables @var;
		PageTemplate  dnf;

		public Edit()
		{
		} // Edit

		public override void ProcessBegin()
		{
			// Authenticate
			if(WebResponse.Authenticate() == false) return;
			if(global::Forum.CForumCommon.IsSysop(UserID, Domain) == false)
			{
				// invalid user
				WebResponse.Close(); 
				HasError = true;
				return;
			} // recheck

			@var = new TextVariables();
			dnf = new PageTemplate(@"forum\admin\category\Edit.htm", @var, this);

			// Get object ID from parameter
			WebParam par = new WebParam(WebRequest);
			String  id = par["id"];
			// A missing or non-numeric id redirects to the category list with ERR1000 instead of
			// rendering the form.
			if (par.IsValid("id") == false || HelperUtility.IsNumber(id) == false)
			{
				WebResponse.Redirect("/" + this.WebRequest.VDir + "/config/category/list?errmsg=" + CForumError.GetError(this, "ERR1000"));
					return;
			}

			// Load Category Object
			CCategoryManager mngr = new CCategoryManager(this.Domain);
			CCategory		 category = mngr.GetCategory(int.Parse(id));

			@var["CATEGORY_ID"]   = category.CategoryID;
			@var["CATEGORY_NAME"] = category.Name;
			@var["CATEGORY_DESC"] = category.Description;
			
			WebResponse.Write(dnf.ResolvePage());
		} // ProcessBegin

	} // Edit
} // namespace
