/*
 * Carries out a forum moderation command (delete, empty, freeze, unfreeze, sticky or unsticky)
 * that the cmd parameter names, applied to message mid in forum fid, and then redirects.
 * ProcessBegin authenticates and passes the command to execCommand. It then builds the redirect
 * from the error code and from the forum id, thread id and page kind that execCommand returns
 * through out parameters. execCommand reads the shared par field, so ProcessBegin must set par
 * before calling it. Each branch that reads a message first confirms through InForum that the
 * message's thread lives in forum fid.
 */
using System;

using WB.Library.Web;

namespace VDir.Message.Action
{
	/// <summary>
	/// This application will be used by any forum admin action.
	/// It expects a valid permission.
	/// Which forum actions are supported ?
	/// delete, empty, freeze, unfreeze, sticky, unsticky
	/// ---------------------------------------------------------------
	/// cmd			: command action
	///				  (mandotary=it is main role of this application)
	/// mid			: message id 
	///				  (mandotary)
	/// fid			: forum id
	///				  (mandotary)
	/// ---------------------------------------------------------------
	///	Which error codes are used?
	///	ERR51   : delete failed
	///	ERR23   : empty failed
	///	ERR61   : freeze failed
	///	ERR65   : unfreeze failed
	///	ERR63   : sticky failed
	///	ERR67   : unsticky failed
	///	ERR1000 : invalid command or parameters
	/// </summary>
	public class Action : WebApplication
	{
		/// <summary>
		/// Request parameters. ProcessBegin sets this at its start, and execCommand and InForum
		/// both read it, so neither may run earlier.
		/// </summary>
		private WebParam par;

		/// <summary>
		/// default constructor
		/// </summary>
		public Action()
		{}
		
		/// <summary>
		/// entry point 
		/// </summary>
		public override void ProcessBegin()
		{
			// Without authentication nothing else runs, not even a redirect.
			if (!WebResponse.Authenticate()) return;
			string errmsg = null;
			int forumid = -1, threadid = -1;
			bool isThread = false;
			par = new WebParam(WebRequest);
			// A missing or invalid cmd leaves cmd null. That maps to ERR1000 below without calling
			// execCommand, so forumid stays -1 in the redirect.
			string cmd = par.IsValid("cmd")?par["cmd"]:null;
			if (cmd != null) 
			{
				// errmsg comes back as an empty string on success, which the Length test below
				// relies on. forumid and threadid stay -1 when the command is rejected before its
				// ids are read.
				execCommand(cmd, ref errmsg, out forumid, out threadid, out isThread);
			}
			else errmsg = "ERR1000";
			// If the response already ended while the command ran, no redirect is added.
			if (WebResponse.Ended) return;
			string path;
			if (errmsg.Length == 0) 
			{
				// isThread is set when the whole thread was deleted or emptied, and by the four
				// freeze and sticky commands; these go to the forum's thread list. After deleting
				// a reply the user goes to the first page of the thread's messages with view=1.
				if (isThread) 
				{
					path = "/" + WebRequest.VDir + "/thread/list?forumid={0}&page=0&pagesize=15";
					path = string.Format(path, forumid);
				}
				else 
				{
					path = "/" + WebRequest.VDir + "/message/show?forumid={0}&threadid={1}&page=0&pagesize=15&view=1";
					path = string.Format(path, forumid, threadid);
				}
			} 
			else 
			{
				// Every failure goes to the thread list of forumid with the text for the error
				// code in errmsg. An unknown command therefore links to forumid=-1.
				path = "/" + WebRequest.VDir + "/thread/list?forumid={0}&page=0&pagesize=15&errmsg=" + Forum.CForumError.GetError(this, errmsg);
				path = string.Format(path, forumid);
			}
			WebResponse.Redirect(path);
		}

		/// <summary>
		/// branch control for cmd
		/// </summary>
		/// <param name="cmd">cmd</param>
		/// <param name="err">error variable</param>
		/// <param name="forumId">forum id</param>
		/// <param name="threadId">thread id</param>
		/// <param name="isThread">true when the result page is the thread list</param>
		/// <returns>process result</returns> 
		private bool execCommand(string cmd, ref string err, out int forumId, out int threadId, out bool isThread) 
		{
			// Outputs are reset first, so each return path, including the final ERR1000 one, hands
			// defined values back to ProcessBegin.
			bool retval = false;
			err = "";
			forumId = -1; threadId = -1;
			isThread = false;
			if (cmd == null) return false;
			switch(cmd) 
			{
				// In this branch and in empty, leaving through break ends in ERR1000 with forumId
				// -1. That happens when mid or fid is missing or not numeric, or when the message
				// is unknown or outside forum fid.
				case "delete":
					if (par.IsValid("mid") && par.IsValid("fid"))
					{
						if (global::WB.Utility.HelperUtility.IsNumber(par["mid"]) == true
							&& global::WB.Utility.HelperUtility.IsNumber(par["fid"]) == true) 
						{
							Forum.Manager.CMessageManager messageManager = new Forum.Manager.CMessageManager(Domain);
							Forum.Data.CMessage msg = messageManager.Read(par.GetInt("mid"));
							if (msg == null || !InForum(msg.ThreadID)) break;
							Forum.Security.CForumUserPermission permission = new Forum.Security.CForumUserPermission(this, par.GetInt("fid"), false);
							// CanDelete gets the thread's post count. InForum has just found this
							// thread in forum fid, so TotalPost is read without a null check.
							if (!permission.CanDelete(msg, new Forum.Manager.CThreadManager(Domain, par.GetInt("fid")).GetThread(msg.ThreadID).TotalPost)) 
							{
								// A denied user gets the permission's no-access answer, and false
								// is returned with err still empty.
								permission.SendNoAccess();
								return false;
							}
							// InReplyTo of -1 marks the thread's first message. A reply is deleted
							// on its own, but deleting the first message deletes the whole thread,
							// so the result page switches to the thread list.
							if (msg.InReplyTo != -1) 
							{
								retval = messageManager.Delete(par.GetInt("mid"));
							}
							else 
							{
								Forum.Manager.CThreadManager threadManager = new Forum.Manager.CThreadManager(Domain, par.GetInt("fid"));
								retval = threadManager.Delete(msg.ThreadID);
								isThread = true;
							}
							if (retval == false) err = "ERR51";
							else err = "";
							forumId = par.GetInt("fid");
							threadId = msg.ThreadID;
							return retval;
						}
					}
					break;
				case "empty":
					if (par.IsValid("mid") && par.IsValid("fid"))
					{
						if (global::WB.Utility.HelperUtility.IsNumber(par["mid"]) == true
							&& global::WB.Utility.HelperUtility.IsNumber(par["fid"]) == true) 
						{
							Forum.Manager.CMessageManager messageManager = new Forum.Manager.CMessageManager(Domain);
							Forum.Data.CMessage msg = messageManager.Read(par.GetInt("mid"));
							if (msg == null || !InForum(msg.ThreadID)) break;
							// Only a thread's first message can be emptied. For a reply, retval
							// stays false and the command reports ERR23 without any permission
							// check.
							if (msg.InReplyTo == -1) 
							{
								Forum.Security.CForumUserPermission permission = new Forum.Security.CForumUserPermission(this, par.GetInt("fid"), false);
								if (!permission.CanEmpty(msg)) 
								{
									permission.SendNoAccess();
									return false;
								}
								Forum.Manager.CThreadManager threadManager = new Forum.Manager.CThreadManager(Domain, par.GetInt("fid"));
								retval = threadManager.MakeEmpty(msg.ThreadID);
								isThread = true;
							} 
							if (retval == false) err = "ERR23";
							else err = "";
							forumId = par.GetInt("fid");
							threadId = msg.ThreadID;
							return retval;
						}
					}
					break;
				case "freeze":
					// When mid or fid is missing, the block is skipped and the branch reports
					// ERR61 rather than ERR1000. Non-numeric values break out to ERR1000.
					if (par.IsValid("mid") && par.IsValid("fid"))
					{
						if (global::WB.Utility.HelperUtility.IsNumber(par["mid"]) == false
							|| global::WB.Utility.HelperUtility.IsNumber(par["fid"]) == false) 
						{
							break;
						}
						Forum.Security.CForumUserPermission permission = new Forum.Security.CForumUserPermission(this, par.GetInt("fid"), false);
						// Freeze and unfreeze share the FreezeThread right, and the sticky pair
						// shares StickyThread.
						if (!permission.CheckPermission(Forum.Security.ForumPermission.FreezeThread)) 
						{
							permission.SendNoAccess();
							return false;
						}
						Forum.Manager.CMessageManager messageManager = new Forum.Manager.CMessageManager(Domain);
						// The new status is written to the message that ReadThreadOfMessage
						// returns for mid. A null result, or one outside fid, leaves retval false
						// and gives ERR61.
						Forum.Data.CMessage msg = messageManager.ReadThreadOfMessage(-1, par.GetInt("mid"));
						if (msg != null && InForum(msg.ThreadID)) 
						{
							// The combined status keeps the current sticky flag and sets the
							// freeze flag. Unfreeze, sticky and unsticky each change one flag the
							// same way and keep the other.
							int status = Forum.Data.CForum.GetForumStatus(msg.IsSticky, true);
							retval = messageManager.Update(msg.MessageID, status);
						}
					}
					if (retval == false) err = "ERR61";
					else err = "";
					forumId = par.GetInt("fid");
					// threadId here is mid itself, and ProcessBegin does not use it because
					// isThread sends the user to the thread list.
					threadId = par.GetInt("mid");
					isThread = true;
					return retval;
				case "unfreeze":
					if (par.IsValid("mid") && par.IsValid("fid"))
					{
						if (global::WB.Utility.HelperUtility.IsNumber(par["mid"]) == false
							|| global::WB.Utility.HelperUtility.IsNumber(par["fid"]) == false) 
						{
							break;
						}
						Forum.Security.CForumUserPermission permission = new Forum.Security.CForumUserPermission(this, par.GetInt("fid"), false);
						if (!permission.CheckPermission(Forum.Security.ForumPermission.FreezeThread)) 
						{
							permission.SendNoAccess();
							return false;
						}
						Forum.Manager.CMessageManager messageManager = new Forum.Manager.CMessageManager(Domain);
						Forum.Data.CMessage msg = messageManager.ReadThreadOfMessage(-1, par.GetInt("mid"));
						if (msg != null && InForum(msg.ThreadID)) 
						{
							int status = Forum.Data.CForum.GetForumStatus(msg.IsSticky, false);
							retval = messageManager.Update(msg.MessageID, status);
						}
					}
					if (retval == false) err = "ERR65";
					else err = "";
					forumId = par.GetInt("fid");
					threadId = par.GetInt("mid");
					isThread = true;
					return retval;
				case "sticky":
					if (par.IsValid("mid") && par.IsValid("fid"))
					{
						if (global::WB.Utility.HelperUtility.IsNumber(par["mid"]) == false
							|| global::WB.Utility.HelperUtility.IsNumber(par["fid"]) == false) 
						{
							break;
						}
						Forum.Security.CForumUserPermission permission = new Forum.Security.CForumUserPermission(this, par.GetInt("fid"), false);
						if (!permission.CheckPermission(Forum.Security.ForumPermission.StickyThread)) 
						{
							permission.SendNoAccess();
							return false;
						}
						Forum.Manager.CMessageManager messageManager = new Forum.Manager.CMessageManager(Domain);
						Forum.Data.CMessage msg = messageManager.ReadThreadOfMessage(-1, par.GetInt("mid"));
						if (msg != null && InForum(msg.ThreadID)) 
						{
							int status = Forum.Data.CForum.GetForumStatus(true, msg.IsFreezed);
							retval = messageManager.Update(msg.MessageID, status);
						}
					}
					if (retval == false) err = "ERR63";
					else err = "";
					forumId = par.GetInt("fid");
					threadId = par.GetInt("mid");
					isThread = true;
					return retval;
				case "unsticky":
					if (par.IsValid("mid") && par.IsValid("fid"))
					{
						if (global::WB.Utility.HelperUtility.IsNumber(par["mid"]) == false
							|| global::WB.Utility.HelperUtility.IsNumber(par["fid"]) == false) 
						{
							break;
						}
						Forum.Security.CForumUserPermission permission = new Forum.Security.CForumUserPermission(this, par.GetInt("fid"), false);
						if (!permission.CheckPermission(Forum.Security.ForumPermission.StickyThread)) 
						{
							permission.SendNoAccess();
							return false;
						}
						Forum.Manager.CMessageManager messageManager = new Forum.Manager.CMessageManager(Domain);
						Forum.Data.CMessage msg = messageManager.ReadThreadOfMessage(-1, par.GetInt("mid"));
						if (msg != null && InForum(msg.ThreadID)) 
						{
							int status = Forum.Data.CForum.GetForumStatus(false, msg.IsFreezed);
							retval = messageManager.Update(msg.MessageID, status);
						}
					}
					if (retval == false) err = "ERR67";
					else err = "";
					forumId = par.GetInt("fid");
					threadId = par.GetInt("mid");
					isThread = true;
					return retval;

			}
			// Unknown commands and every branch left through break end here.
			err = "ERR1000";
			return false;
		}

		/// <summary>
		/// true when the thread belongs to the forum fid, whose rights the commands check; a message
		/// or thread of another forum is a wrong id
		/// </summary>
		/// <param name="threadID">thread id</param>
		/// <returns>true if the thread is in forum fid</returns>
		private bool InForum(int threadID)
		{
			// The ForumID comparison is what rejects a thread of another forum. A thread that is
			// not found gives false.
			Forum.Data.CThread thread = new Forum.Manager.CThreadManager(Domain, par.GetInt("fid")).GetThread(threadID);
			return thread != null && thread.ForumID == par.GetInt("fid");
		}
	}
}
