using Forum.Data;
using Forum.Manager;
using WB.Library.Web;
using WB.Utility;

namespace VDir.Config.Forum.Detail
{
	/// <summary>
	/// This class handles the showing of forums details
	/// </summary>
	public class Detail : WebApplication 
	{
		TextVariables var;
		PageTemplate dnf;

		public Detail()
		{
		}

		public override void ProcessBegin()
		{
			// Nothing is written when authentication fails.
			if (!WebResponse.Authenticate()) return;

			// Non-sysops get the response closed and HasError set, and no page is rendered.
			if (!global::Forum.CForumCommon.IsSysop(UserID, Domain))
			{
				WebResponse.Close();
				HasError = true;
				return;
			}

			var = new TextVariables();
			dnf = new PageTemplate("forum\\admin\\forum\\detail.htm", var, this);

			WebParam p = new WebParam(WebRequest);
			string id = p["id"];
			// The id must be present and numeric before int.Parse below, so a bad id goes back to
			// the list with ERR1000.
			if (!p.IsValid("id") || !HelperUtility.IsNumber(id))
			{
				WebResponse.Redirect("/" + base.WebRequest.VDir + "/config/forum/list?errmsg=" + global::Forum.CForumError.GetError(this, "ERR1000"));
				return;
			}

			CForumManager forumManager = new CForumManager(Domain, -1, -1);
			global::Forum.Data.CForum f = forumManager.GetForum(int.Parse(id));
			// An id with no forum goes back to the list with ERR21.
			if (f == null)
			{
				WebResponse.Redirect("/" + base.WebRequest.VDir + "/config/forum/list?errmsg=" + global::Forum.CForumError.GetError(this, "ERR21"));
				return;
			}

			var["FORUM_CREATE_DATE"] = f.CreatedDate;
			var["FORUM_NAME"] = f.Name;
			var["FORUM_DESC"] = f.Description;
			var["FORUM_ID"] = f.ForumID;
			// GetCategory and GetPermission give null when no record matches, so these slots can
			// hold null.
			var["FORUM_CATEGORY"] = GetCategory(f.CategoryID);
			var["FORUM_PERMISSION"] = GetPermission(f.PermissionID);
			var["FORUM_POSTCOUNT"] = f.PostCount;
			var["FORUM_THREADCOUNT"] = f.ThreadCount;
			// The slot is an empty string when the last active thread is not found.
			var["FORUM_LAST_ACTIVETHREAD"] = GetActiveThread(f.LastActiveThread);
			var["FORUM_LAST_ACTIVITY"] = f.LastActivity;
			var["PERMISSION_ID"] = f.PermissionID;
            var["CATEGORY_ID"] = f.CategoryID;
            var["FORUM_ID"] = f.ForumID;
            WebResponse.Write(dnf.ResolvePage());
        }

		/// <summary>
		/// Returns the subject of the thread, or an empty string when no thread has that id.
		/// </summary>
		private string GetActiveThread(int threadid)
		{

            CThreadManager threadManager = new CThreadManager(Domain, -1);
			CThread thread = threadManager.GetThread(threadid);
			if (null == thread) return "";
			return thread.Subject;

		}


		/// <summary>
		/// Gets the name of a category by caregory id
		/// </summary>
		/// <param name="id">category id</param>
		/// <returns>category name or null if any errors found</returns>
		private string GetCategory(int id)
		{
			CCategoryManager cm = new CCategoryManager(Domain);
			CCategory c = cm.GetCategory(id);
			if (c == null) return null;
			return c.Name;
		}

		/// <summary>
		/// Gets the name of a forum permission by id
		/// </summary>
		/// <param name="id">id of forum permission</param>
		/// <returns>name of forum permission or null if any error found</returns>
		private string GetPermission(int id)
		{
			CForumPermissionManager cp = new CForumPermissionManager(Domain);
			global::Forum.Data.CForumPermission fp = cp.Read(id);
			if (fp == null) return null;
			return fp.Name;
		}
	}
}
