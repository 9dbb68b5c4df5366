/*
 * Renders the category list for sysops. ProcessBegin loads all categories, sets the error text and
 * registers the CATEGORY_LIST loop. Process then advances the template one step per call, filling
 * one category row on each Continue step.
 */
using WB.Library.Web;
using Forum;
using Forum.Data;
using Forum.Manager;

namespace VDir.Config.Category.List
{
	public class List : WebApplication
	{
		TextVariables @var;
		PageTemplate  dnf;
		WebParam	  par;
		CCategory[]	  cats;

		public List()
		{
		} // List

		public override void ProcessBegin()
		{
			// Authenticate
			if(WebResponse.Authenticate() == false)
				return;
			if(CForumCommon.IsSysop(UserID,Domain) == false)
			{
				// invalid user
				WebResponse.Close(); 
				HasError = true;
				return;
			} // recheck

			@var = new TextVariables();
			dnf = new PageTemplate(@"forum\admin\category\list.htm", @var, this);
			par = new WebParam(this.WebRequest);
			
			// Load categories
			CCategoryManager mngr = new CCategoryManager(this.Domain);
			cats = mngr.GetCategories();

			// Write error if we have
			if (par.IsValid("errmsg"))
			{
				// errmsg comes from the request, so it is HTML-encoded before it goes into the
				// page.
				@var["FORUM_LIST_ERROR"] = System.Net.WebUtility.HtmlEncode(par["errmsg"]);
			}
			else @var["FORUM_LIST_ERROR"] = "";
						
			
			@var.Register(new string[1]{"CATEGORY_LIST"});
		} // ProcessBegin

		public override int Process()
		{
			// Invalid user
			if (WebRequest.IsAuthenticatedOK == false)
				return -1;

			switch(dnf.Process())
			{
				case PageTemplateState.Continue:
					// Rows are filled in order by ContinueCount. With 3 categories, steps 0 to 2
					// fill rows and the fourth Continue ends the table.
					if(dnf.ContinueCount < cats.Length)
					{
						switch(dnf.LoopIndex)
						{
							case 0:								
								@var["CATEGORY_NAME"] = cats[dnf.ContinueCount].Name;
								@var["CATEGORY_DESC"] = cats[dnf.ContinueCount].Description;
								@var["CATEGORY_ID"] = cats[dnf.ContinueCount].CategoryID;
								break;
						}
					} else 
						dnf.EndTable();					
					
                    break;
				case PageTemplateState.Complete:
				case PageTemplateState.Error:
					// Returning 0 ends processing; the other states fall through to return 1 and
					// keep it going.
					return 0;
				default:
					break;
			}

			return 1; // continue 
		} // Process
	} // List
} // namespace
