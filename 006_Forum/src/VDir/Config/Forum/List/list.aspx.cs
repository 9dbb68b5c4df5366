/*
 * Lists every forum for a sysop in the admin area. ProcessBegin checks rights, loads the whole
 * forum array once and registers the FORUM_LIST loop. It also passes through any errmsg that the
 * forum detail and edit pages add when they redirect here. Process is then called repeatedly and
 * fills one row per call, using dnf.ContinueCount as the index into forums.
 */
using Forum.Manager;
using Forum.Data;
using WB.Library.Web;

namespace VDir.Config.Forum.List
{
	/// <summary>
	/// This class handle the list of forums in config
	/// </summary>
	public class List : WebApplication 
	{
		TextVariables var;
		PageTemplate dnf;
		WebParam par;
		CForum[] forums;

		public List()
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
			dnf = new PageTemplate("forum\\admin\\forum\\list.htm", var, this);
			par = new WebParam(WebRequest);
			CForumManager forumManager = new CForumManager(Domain, -1, -1);
			forums = forumManager.GetForumsList();
			
			if (par.IsValid("errmsg"))
				var["FORUM_LIST_ERROR"] = par["errmsg"];
			else
				var["FORUM_LIST_ERROR"] = "";

			var.Register(new string[] { "FORUM_LIST" });
		}
		/// <summary>
		/// Fills the rows of the forum list template
		/// </summary>
		/// <returns>-1 if not authenticated, 0 on template error, 1 otherwise</returns>
		public override int Process()
		{
			// return if is not authenticated
			if (!WebRequest.IsAuthenticatedOK) return -1;

			// process template
			switch (dnf.Process())
			{
				case PageTemplateState.Continue:
					// Once ContinueCount reaches forums.Length the table is ended; with an empty
					// array this happens on the first call, so no row variables are set.
					if(dnf.ContinueCount < forums.Length)
					{
						switch(dnf.LoopIndex)
						{
							case 0:
								var["FORUM_NAME"] = forums[dnf.ContinueCount].Name;
								var["FORUM_DESC"] = forums[dnf.ContinueCount].Description;
								var["FORUM_ID"] = forums[dnf.ContinueCount].ForumID;
								string cat = GetCategory(forums[dnf.ContinueCount].CategoryID);
								// A null from GetCategory is shown as [No Category].
								var["FORUM_CATEGORY"] = (cat==null)?"[No Category]":cat;								
								goto default;
							default:
								break;
						}
					}
					else
					{
						dnf.EndTable();
						goto default;
					}
					goto default;
				case PageTemplateState.Complete:
				case PageTemplateState.Error:
					// Complete and Error both return 0; every other state falls through to return
					// 1.
					return 0;
				default:
					break;
			}
			return 1;
		}

		private string GetCategory(int id)
		{
			CCategoryManager cm = new CCategoryManager(Domain);
			CCategory c = cm.GetCategory(id);
			if (c == null) return null;
			return c.Name;
		}
	}
}
