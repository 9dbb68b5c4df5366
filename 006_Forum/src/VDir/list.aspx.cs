/*
 * Builds the front forum list, showing only the forums the current user may access, and has no
 * authentication check of its own. ProcessBegin loads all forums, a security object for the user
 * and a message manager. It passes through any errmsg query value and sets FORUM_ISADMIN to 1 for
 * sysops and 0 for everyone else. Process then fills one row per call, indexed by
 * dnf.ContinueCount, and skips rows that fail the security checks.
 */
using System;
using WB.Library.Web;
using Forum.Manager;
using Forum.Data;
using Forum.Security;

namespace VDir
{
	public class List : WebApplication 
	{
		TextVariables var;
		PageTemplate dnf;
		WebParam par;
		CForum[] forums;
		CForumSecurity security;
		CMessageManager mm;


		public List()
		{
		}

        public override void ProcessBegin()
        {
            security = new CForumSecurity(UserID, Domain);
            var = new TextVariables();
            // AutoEncodeDecode is switched on here; the admin list and edit pages never set it.
            var.AutoEncodeDecode = true;
            dnf = new PageTemplate("forum\\forum\\list\\index.htm", var, this);
            par = new WebParam(WebRequest);
            CForumManager forumManager = new CForumManager(Domain, -1, -1);
            forums = forumManager.GetForumsList();
            mm = new CMessageManager(Domain);

            if (par.IsValid("errmsg"))
                var["FORUM_LIST_ERROR"] = par["errmsg"];
            else
                var["FORUM_LIST_ERROR"] = "";

            var.Register(new string[] { "FORUM_LIST" });

            if (Forum.CForumCommon.IsSysop(UserID, Domain))
                var["FORUM_ISADMIN"] = "1";
            else var["FORUM_ISADMIN"] = "0";
        }
		/// <summary>
		/// Fills the rows of the forum list template with the forums the user may access
		/// </summary>
		/// <returns>0 on template error, otherwise the row result</returns>
		public override int Process()
		{
			switch (dnf.Process())
			{
				case PageTemplateState.Continue:
					if(dnf.ContinueCount < forums.Length)
					{
						// security.Read loads the rights for this forum; if it fails, the row is
						// dropped with IgnoreRow before any variable is set.
						if (!security.Read(forums[dnf.ContinueCount].ForumID)) return dnf.IgnoreRow();
						switch(dnf.LoopIndex)
						{
							case 0:
								if (!security.CheckPermission(ForumPermission.HaveForumAccess))
									return dnf.IgnoreRow();

                                bool ismoderator;
                                ismoderator = security.CheckPermission(ForumPermission.Moderator);

								// pass variables to template
								CForum f = forums[dnf.ContinueCount];
								var["FORUM_NAME"] = f.Name;
								var["FORUM_DESC"] = f.Description;
								var["FORUM_ID"] = f.ForumID;
								string cat = GetCategory(f.CategoryID);
								var["FORUM_CATEGORY"] = (cat==null)?"[No Category]":cat;
								var["FORUM_THREADS_NUMBER"] = f.ThreadCount;
								// Threads are subtracted from posts, so a forum with 10 posts in 3
								// threads shows 7 messages.
								var["FORUM_MESSAGES_NUMBER"] = (f.PostCount-f.ThreadCount);
								// Booleans go to the template as lowercase true or false.
								var["FORUM_FREEZED"] = f.IsFreezed.ToString().ToLower();
								var["FORUM_STICKY"] = f.IsSticky.ToString().ToLower();
                                var["FORUM_IS_MODERATOR"] = ismoderator.ToString().ToLower();
								CMessage message = mm.LastPostByForum(forums[dnf.ContinueCount].ForumID);

								if (null != message)
								{
									var["MESSAGE_LASTPOST"] = message.Subject;
									var["MESSAGE_LASTPOST_FROM"] = message.From;
									var["MESSAGE_LASTPOST_DATE"] = message.DatePosted;
								}
								else
								{
									// var is shared by every row, so these values are cleared
									// here; otherwise a forum without posts would show the
									// previous row's last post.
									var["MESSAGE_LASTPOST"] = "";
									var["MESSAGE_LASTPOST_FROM"] = "";
									var["MESSAGE_LASTPOST_DATE"] = "";
								}
								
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
