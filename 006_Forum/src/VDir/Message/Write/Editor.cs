/*
 * Shows the message form for a reply or an edit and saves what the form posts back. On a first
 * request it checks the ids, refuses frozen forums (ERR68) and frozen threads (ERR69) with sysop
 * and moderator exceptions, loads the text when editing and writes the resolved
 * forum\editor\message.htm page. On a postback it repeats the forum, thread and freeze checks. It
 * then updates the message under CanEdit or creates a reply under CanReply, and redirects to the
 * forum's thread list, adding the ERR50 text when saving failed.
 */
using System;
using WB.Library.Web;

namespace VDir.Message.Write
{
	public class Editor : WebApplication
	{
		/// <summary>
		/// page template routines
		/// </summary>
		TextVariables var;
		/// <summary>
		/// page template routines
		/// </summary>
		PageTemplate dnf;
		/// <summary>
		/// wrap around web parameter
		/// </summary>
		WebParam par;

		/// <summary>
		/// Errors go to the root of the virtual directory with the error text in errmsg.
		/// </summary>
		private void SendError(string errmsg) 
		{
			string errorMessage = "?errmsg=" + Forum.CForumError.GetError(this, errmsg);
			WebResponse.Redirect("/" + WebRequest.VDir + errorMessage, true);
		}

		public Editor()
		{}

		public override void ProcessBegin()
		{
			if(!WebResponse.Authenticate())
				return;
			var = new TextVariables();
			dnf = new PageTemplate("forum\\editor\\message.htm", var, this);
			par = new WebParam(WebRequest);
			if(!WebRequest.IsPostBack)
			{
				// && binds tighter than ||, so the check fails when neither repto nor msgid is
				// present, or when neither is numeric. For example, repto=x with msgid=12 passes.
				if(!par.IsValid("forumid") || !global::WB.Utility.HelperUtility.IsNumber(par["forumid"])
				   || !par.IsValid("threadid") || !global::WB.Utility.HelperUtility.IsNumber(par["threadid"])
				   || (!par.IsValid("repto") && (!par.IsValid("msgid")) 
						|| !global::WB.Utility.HelperUtility.IsNumber(par["repto"]) && (!global::WB.Utility.HelperUtility.IsNumber(par["msgid"]))))
				{
					SendError("ERR1000");
					return;
				}
				//get forum id
				int id = par.GetInt("forumid");

				//get forum
				Forum.Manager.CForumManager forumMan = new Forum.Manager.CForumManager(Domain, -1, -1);
				Forum.Data.CForum forum = forumMan.GetForum(id);
				// A missing forum or permission profile ends the page with ERR21.
				Forum.Security.CForumUserPermission security = new Forum.Security.CForumUserPermission(this, id, false);
				// If building the permission has already ended the response, nothing more is
				// written.
				if (WebResponse.Ended) return;

				bool isSysop = Forum.CForumCommon.IsSysop(UserID, Domain);
				// A frozen forum is open only to sysops. Moderators are exempt only from the
				// thread freeze below.
				if (forum.IsFreezed && !isSysop) {
					SendError("ERR68");
					return;
				}
				// A thread of another forum than the one whose rights are checked is a wrong id.
				Forum.Data.CThread thread = new Forum.Manager.CThreadManager(Domain, id).GetThread(par.GetInt("threadid"));
				if (thread == null || thread.ForumID != id)
				{
					SendError("ERR1000");
					return;
				}
				// The thread's freeze flag is read from the message that ReadThreadOfMessage
				// returns for the thread id.
				Forum.Data.CMessage threadInfo = new Forum.Manager.CMessageManager(Domain).ReadThreadOfMessage(-1, par.GetInt("threadid"));
				bool isModerator = security.CheckPermission(Forum.Security.ForumPermission.Moderator);
				if (threadInfo.IsFreezed && !isSysop && !isModerator) 
				{
					SendError("ERR69");
					return;
				}
				//set to dnf editor variables
				var["FORUM_ID"] = id;
				var["THREAD_ID"] = par.GetInt("threadid");

				// When both repto and msgid are sent, repto wins and the form opens as an empty
				// reply.
				if(par.IsValid("repto"))
				{
					var["MSGID_ID"] = "";
					var["REPLYTO_ID"] = par.GetInt("repto");
					var["EDITOR_TEXT"] = "";
					var["EDITOR_SUBJECT"] = "";
				}
				else if (par.IsValid("msgid"))
				{
					var["MSGID_ID"] = par.GetInt("msgid");
					var["REPLYTO_ID"] = "";
					Forum.Data.CMessage msg = new Forum.Manager.CMessageManager(Domain).Read(par.GetInt("msgid"));
					// The form shows a message only to those who may edit it.
					if (msg != null && (msg.ThreadID != thread.ThreadID || !security.CanEdit(msg, thread.TotalPost)))
					{
						security.SendNoAccess();
						return;
					}
					// An unknown msgid still opens the form, with empty text and subject.
					if (msg != null) 
					{
						var["EDITOR_TEXT", false] = Web.quotEncode(msg.Body);
						var["EDITOR_SUBJECT"] = msg.Subject;
					}
					else 
					{
						var["EDITOR_TEXT"] = "";
						var["EDITOR_SUBJECT"] = "";
					}
				}

				if(forum != null)
				{
					var["FORUM_NAME"] = forum.Name;
					var["FORUM_MODERATORS"] = new Forum.Manager.CForumPermissionManager(Domain).Read(forum.PermissionID).Moderator;
				}
				else
				{
					var["FORUM_NAME"] = "";
					var["FORUM_MODERATORS"] = "";
				}
				//get cats
				try
				{
					Forum.Manager.CCategoryManager catMan = new Forum.Manager.CCategoryManager(Domain);
					Forum.Data.CCategory category = catMan.GetCategory(forum.CategoryID);
					var["CATEGORY_NAME"] = category.Name;
					var["CATEGORY_ID"] = forum.CategoryID;
				}
				catch
				{
					var["CATEGORY_NAME"] = "";
					var["CATEGORY_ID"] = "";
				}
				// The current tick count goes into the form as MESSAGE_TICK. The postback requires
				// a tick field and passes it to Create.
				DateTime now = DateTime.Now;
				var["MESSAGE_DATE"] = now.ToLongDateString();
				var["MESSAGE_TIME"] = now.ToShortTimeString();
				var["MESSAGE_TICK"] = now.Ticks;
                WebResponse.Write(dnf.ResolvePage());
			}
			else
			{
				/*
				 * The template message.htm posting is done here.
				 * 1. check defaults
				 *	POST
				 *	forumid[number]
				 *	repto[number] (0...n) or msgid(means editor)
				 *	threadid[number]
				 *	subject[string]
				 *	richeditor:text[string]
				 *	tick[number]
				 *2. check permission
				 *3. creates or updates the message
				 */
				if(par.IsValid("forumid") && (par.IsValid("repto") || par.IsValid("msgid")) && par.IsValid("threadid")
					&& par.IsValid("subject") 
				    && par.IsValid("tick"))
				{
					// As in the form check, one numeric id out of repto and msgid is enough to
					// pass.
					if(global::WB.Utility.HelperUtility.IsNumber(par["forumid"]) == true
						&& (global::WB.Utility.HelperUtility.IsNumber(par["repto"]) == true || global::WB.Utility.HelperUtility.IsNumber(par["msgid"]) == true)
						&& global::WB.Utility.HelperUtility.IsNumber(par["threadid"]) == true)
					{
						int forumid = par.GetInt("forumid"), threadid = par.GetInt("threadid");
						int repto = -1, msgid = -1;
						bool isEditor = false;
						// repto takes precedence. msgid is read only when no repto was sent, and
						// only then is the post treated as an edit.
						if (par.IsValid("repto"))
							repto = par.GetInt("repto");
						else if (par.IsValid("msgid"))
						{
							isEditor = true;
							msgid = par.GetInt("msgid");
						}

						long ticklong = 0;
						//ticks
						ticklong = par.GetLong("tick");
						string subject, body;
						subject = par["subject"];
						body = par["richeditor:text"];
						Forum.Security.CForumUserPermission security = new Forum.Security.CForumUserPermission(this, forumid, false);
						if (WebResponse.Ended) return;
						Forum.Data.CThread thread = new Forum.Manager.CThreadManager(Domain, forumid).GetThread(threadid);
						if (thread == null || thread.ForumID != forumid) { SendError("ERR1000"); return; }
						Forum.Manager.CMessageManager messageManager = new Forum.Manager.CMessageManager(Domain);
						// The freeze checks of the form hold for its post too.
						bool isSysop = Forum.CForumCommon.IsSysop(UserID, Domain);
						if (new Forum.Manager.CForumManager(Domain, -1, -1).GetForum(forumid).IsFreezed && !isSysop) { SendError("ERR68"); return; }
						// Moderators may still post in a frozen thread, but only sysops may post
						// in a frozen forum, matching the form's checks.
						if (messageManager.ReadThreadOfMessage(-1, threadid).IsFreezed && !isSysop && !security.CheckPermission(Forum.Security.ForumPermission.Moderator)) { SendError("ERR69"); return; }
						string retpath = "/" + this.WebRequest.VDir + "/thread/list?forumid=" + forumid;
						bool retval = false;
						if (isEditor) 
						{
							Forum.Data.CMessage msg = messageManager.Read(msgid);
							// An edit is refused when the message belongs to another thread or
							// CanEdit denies it. As in the form, CanEdit gets the thread's post
							// count.
							if ((msg != null && msg.ThreadID != threadid) || !security.CanEdit(msg, thread.TotalPost)) 
							{
								security.SendNoAccess();
								return;
							}
							retval = messageManager.Update(par.GetInt("msgid"), subject, body);
						} else 
						{
							// Replies are authorised against the message that ReadThreadOfMessage
							// returns for the thread, not against repto's message.
							Forum.Data.CMessage msg = messageManager.ReadThreadOfMessage(-1, threadid);
							//security..
							if (!security.CanReply(msg)) 
							{
								security.SendNoAccess();
								return;
							}
							retval = messageManager.Create(forumid, threadid, repto, UserID, subject, body, ticklong);
						}
						// Success and failure both land on the thread list, and a failure adds the
						// ERR50 text.
						if (!retval)
						{
							retpath += "&errmsg=" + Forum.CForumError.GetError(this, "ERR50");
						}
						WebResponse.Redirect(retpath);
					}
				}
			}
		}
	}
}
