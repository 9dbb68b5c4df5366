/*
 * Renders one page of a thread's messages through the forum\message\list.htm template.
 * ProcessBegin validates threadid and forumid and checks forum access and view rights. It then
 * loads the forum, the messages and the thread's first message, optionally reorders the messages
 * into reply order, slices them into the requested page and fills the page-wide variables. The
 * template engine then calls Process once per step, and each Continue step fills the per-message
 * variables, including the delete, edit, reply and empty rights. Process reads the fields that
 * ProcessBegin writes (msgs, pd, pageItems, main, frm, security), so ProcessBegin must complete
 * first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using WB.Library.Web;

namespace VDir.Message.Show
{
	/// <summary>
	/// Shows the messages of a thread page by page.
	/// </summary>
	public class Show : WebApplication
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
		/// thread messages
		/// </summary>
		Forum.Data.CMessage[] msgs;

		/// <summary>
		/// paging data
		/// </summary>
		global::WB.Utility.PagingData pd;

		/// <summary>
		/// paging data object
		/// </summary>
		object[] pageItems;

		/// <summary>
		/// thread id
		/// </summary>
		int threadid;

		/// <summary>
		/// user permission on the forum
		/// </summary>
		Forum.Security.CForumUserPermission security;

		/// <summary>
		/// the forum of the thread
		/// </summary>
		Forum.Data.CForum frm;

		/// <summary>
		/// the first message of the thread
		/// </summary>
		Forum.Data.CMessage main;

		/// <summary>
		/// Sysop status overrides the forum and thread freeze in the CAN_* flags.
		/// </summary>
		bool isSysop;

		/// <summary>
		/// The thread's post count, handed to CanDelete and CanEdit. It stays -1 when ReadAll
		/// returned no messages.
		/// </summary>
		int TotalPostOfThread = -1;

		public Show()
		{
		}

		/// <summary>
		/// Errors go to the root of the virtual directory with the error text in errmsg.
		/// </summary>
		private void SendError(string errmsg) 
		{
			string errorMessage = "?errmsg=" + Forum.CForumError.GetError(this, errmsg);
			WebResponse.Redirect("/" + WebRequest.VDir + errorMessage, true);
		}

		public override void ProcessBegin()
		{
			isSysop = Forum.CForumCommon.IsSysop(UserID, Domain);
			var = new TextVariables();
			var.AutoEncodeDecode = true;
			dnf = new PageTemplate("forum\\message\\list.htm", var, this);
			par = new WebParam(WebRequest);
			//check the defaults
			if(!par.IsValid("threadid") || !global::WB.Utility.HelperUtility.IsNumber(par["threadid"])
				|| !par.IsValid("forumid") || !global::WB.Utility.HelperUtility.IsNumber(par["forumid"]))
			{
				SendError("ERR1000");
				return;
			}
			//get the parameters 
			int view = this.getViewMode();
			threadid = par.GetInt("threadid");
			int forumid = par.GetInt("forumid");
			security = new Forum.Security.CForumUserPermission(this, forumid, true);
			// The two rights are checked in turn, and ViewForum is tested only when the access
			// test passed.
			if(!WebResponse.Ended && !security.CheckPermission(Forum.Security.ForumPermission.HaveForumAccess))
			{
				security.SendNoAccess();
			}
			else if(!WebResponse.Ended && !security.CheckPermission(Forum.Security.ForumPermission.ViewForum))
			{
				security.SendNoAccess();
			}
			if (WebResponse.Ended) return;
			frm = new Forum.Manager.CForumManager(Domain, -1, -1).GetForum(forumid);
			var["FORUM_FREEZED"] = frm.IsFreezed.ToString().ToLower();
			var["FORUM_STICKY"] = frm.IsSticky.ToString().ToLower();
			//read messages
			msgs = new Forum.Manager.CMessageManager(Domain).ReadAll(threadid);
			// The first message is the one with InReplyTo -1. It carries the thread's freeze and
			// sticky flags and roots the reply tree.
			main = GetTheTheadMessage();
			// A thread without a starter, or of another forum than the one whose rights were checked, is a wrong id.
			Forum.Data.CThread thread = new Forum.Manager.CThreadManager(Domain, forumid).GetThread(threadid);
			if (main == null || thread == null || thread.ForumID != forumid)
			{
				SendError("ERR1000");
				return;
			}
			var["THREAD_FREEZED"] = main.IsFreezed.ToString().ToLower();
			var["THREAD_STICKY"] = main.IsSticky.ToString().ToLower();
			var["MESSAGE_THREAD_ID"] = GetMessageIDofThread();
			// Replying needs an unfrozen thread and forum unless the user is a sysop, and CanReply
			// on the first message in every case. Process applies the same rule to each row.
			var["CAN_REPLY"] = ((!main.IsFreezed && !frm.IsFreezed) || isSysop) && security.CanReply(main);
			var["CAN_NEWTHREAD"] = (!frm.IsFreezed || isSysop) && security.CreateNewThread;
			//generate list
			if (view != 0) 
			{
				// Views 1 and 2 both reorder msgs into reply-tree order and set each message's
				// Level. View 0 keeps the order ReadAll returned.
				MakeMessageTree(main);
			}
			if (msgs.Length != 0) 
			{
				TotalPostOfThread = new Forum.Manager.CThreadManager(Domain, threadid).GetThread(threadid).TotalPost;
			}
			//set forum and categories inf
			SetForumsAndCatsVars(forumid, threadid);
			//get page size
			int pageSize = this.getRequestPageSize();
			// Without a valid pagesize the whole thread is one page: 12 messages give pageSize 12
			// and a single page.
			if (pageSize == -1) 
			{
				pageSize = msgs.Length;
			}
			//create paging stuffs
			pd = new global::WB.Utility.PagingData(msgs, pageSize);
			// getRequestPage bounds the page by pd.PageCount, so it must run after pd is built.
			int page = this.getRequestPage();
			pageItems = pd.GetPage(page);
			//update paging variables
			this.SetPagingVars(page, pageSize, forumid, threadid, view);
			//update pages combo box with options
			this.SetPagesInCombo(pd, page);
			//update comboBox
			this.SetViewMode(view);
			if (par.IsValid("errmsg")) 
			{
				var["FORUM_LIST_ERROR"] = par["errmsg"];
			} else var["FORUM_LIST_ERROR"] = "";
			//generate text
			var.Register(new string[] {"MESSAGE_LIST"});
			//update view index
			new Forum.Manager.CThreadManager(Domain, forumid).UpdateView(threadid);
		}

		private void SetViewMode(int vm) 
		{
			var["MESSAGE_VIEW_MODE_OPTION", false] = HTMLCreator.CreateComboOptions(new string[] {"Flat", "Sorted", "Nested"},
				new string[] {"0", "1", "2"}, vm);
		}

		private void SetPagingVars(int currentPage, int pageSize, int forumid, int threadid, int view) 
		{
			var["MESSAGE_PAGE_CURRENT"] = currentPage;
			var["MESSAGE_PAGE_NEXT"] = pd.HasNext;
			var["MESSAGE_PAGE_PREVIOUS"] = pd.HasPrevious;
			// The format puts forumid at {0} and threadid at {3}. Forum 4, current page 2, size
			// 15, thread 9 and view 1 give a next link ending
			// threadid=9&forumid=4&page=3&pagesize=15&view=1. Both links are built whatever
			// HasNext and HasPrevious say.
			string path = "/" + this.WebRequest.VDir + "/message/show?threadid={3}&forumid={0}&page={1}&pagesize={2}&view={4}";
			var["MESSAGE_PAGE_NEXT_URL"] = string.Format(path, forumid, currentPage+1, pageSize, threadid, view);
			var["MESSAGE_PAGE_PREVIOUS_URL"] = string.Format(path, forumid, currentPage-1, pageSize, threadid, view);
		}

		/// <summary>
		/// Returns -1 when pagesize is absent or not numeric, and writes that value to
		/// MESSAGE_PAGE_SIZE as well.
		/// </summary>
		private int getRequestPageSize() 
		{
			int pageSize = -1;
			if (par.IsValid("pagesize")) 
			{
				string pageSizeAsString = par["pagesize"];
				if (global::WB.Utility.HelperUtility.IsNumber(pageSizeAsString)) 
				{
					pageSize = int.Parse(pageSizeAsString);
				}
			}
			var["MESSAGE_PAGE_SIZE"] = pageSize;
			return pageSize;
		}

		private int getViewMode() 
		{
			// The default view is 1, which the combo labels Sorted. Any numeric value is taken as
			// given.
			int view = 1;
			if (par.IsValid("view")) 
			{
				string viewAsString = par["view"];
				if (global::WB.Utility.HelperUtility.IsNumber(viewAsString)) 
				{
					view = int.Parse(viewAsString);
				}
			}
			var["VIEW_MODE"] = view;
			return view;
		}

		private int getRequestPage() 
		{
			int ret;
			if(par.IsValid("page"))
			{
				string defpageAsString = par["page"];
				if(global::WB.Utility.HelperUtility.IsNumber(defpageAsString))
				{
					ret = int.Parse(defpageAsString);
				}
				else
				{
					ret = 0;
				}
				// A page outside 0 to PageCount-1 falls back to the first page, so with 3 pages,
				// page=5 gives 0.
				if(ret >= pd.PageCount || ret < 0)
				{
					ret = 0;
				}

			}
			else
			{
				ret = 0;
			}
			return ret;
		}

		private void SetForumsAndCatsVars(int forumid, int threadid) 
		{
			//set forum info
			var["FORUM_ID"] = forumid;
			var["THREAD_ID"] = threadid;
			if (frm != null) 
			{
				var["FORUM_NAME"] = frm.Name;
				var["FORUM_MODERATORS"] = new Forum.Manager.CForumPermissionManager(Domain).Read(frm.PermissionID).Moderator;
			} else 
			{
				var["FORUM_NAME"] = "";
				var["FORUM_MODERATORS"] = "";
			}
			//set category name and id
			try 
			{
				// The catch-all covers any failure here, including a null frm or an unknown
				// category, and leaves both category fields empty.
				var["CATEGORY_NAME"] = new Forum.Manager.CCategoryManager(Domain).GetCategory(frm.CategoryID).Name;
				var["CATEGORY_ID"] = frm.CategoryID;
			} catch 
			{
				var["CATEGORY_NAME"] = "";
				var["CATEGORY_ID"] = "";
			}
		}

		private void SetPagesInCombo(global::WB.Utility.PagingData pd, int selected) 
		{
			if (pd.PageCount > 0) 
			{
				StringBuilder defPages = new StringBuilder();
				StringBuilder indexes = new StringBuilder();
				// For 3 pages this builds "Page 1;Page 2;Page 3" and "0;1;2". These are split back
				// into parallel label and value arrays, with the current page selected.
				for (int i = 0; i < pd.PageCount; i++) 
				{
					defPages.Append("Page ");
					defPages.Append((i + 1).ToString());
					if (i < pd.PageCount - 1) 
						defPages.Append(";");
					indexes.Append(i);
					if (i < pd.PageCount - 1) 
						indexes.Append(";");
				}
				var["MESSAGE_PAGES", false] = HTMLCreator.CreateComboOptions(defPages.ToString().Split(';'), indexes.ToString().Split(';'), selected);
			} else 
			{
				var["MESSAGE_PAGES", false] = "";
			}
		}

		private void MakeMessageTree(Forum.Data.CMessage main) 
		{
			if (main == null) return;
			global::WB.Library.ITree tree = global::WB.Library.NodeTree.NewTree(typeof(Forum.Data.CMessage));
			global::WB.Library.INode root = tree.AddChild(main);
			// Each pass takes one message and attaches each of its direct replies under the
			// parent's node when the tree already holds that parent, otherwise under the root.
			// Each node's level is copied into the message for NODE_LEVEL. The tree's order is
			// then copied back over msgs.
			for (int i = 0; i < msgs.Length; i++) 
			{
				Forum.Data.CMessage current = msgs[i];
				Forum.Data.CMessage[] replies = GetRepliesTo(current);
				for (int j = 0; j < replies.Length; j++) 
				{
					Forum.Data.CMessage parent = GetMessage(replies[j].InReplyTo);
					global::WB.Library.INode parentNode = root[parent];
					global::WB.Library.INode node;
					if (parentNode == null) 
					{
						node = root.AddChild(replies[j]);
						replies[j].Level = node.Level;
					}
					else 
					{
						node = parentNode.AddChild(replies[j]);
						replies[j].Level = node.Level;
					}
				}
				// Stops scanning once the tree, root included, holds as many messages as msgs.
				if (((ICollection)tree).Count == msgs.Length) break;
			}
			((ICollection)tree).CopyTo(msgs, 0);
		}

		private Forum.Data.CMessage GetMessage(int msgID) 
		{
			foreach (Forum.Data.CMessage message in msgs) 
			{
				if (message.MessageID == msgID) 
				{
					return message;
				}
			}
			return null;
		}

		private Forum.Data.CMessage[] GetRepliesTo(Forum.Data.CMessage msg) 
		{
			List<Forum.Data.CMessage> replies = new List<Forum.Data.CMessage>();
			foreach (Forum.Data.CMessage message in this.msgs) 
			{
				if (message.InReplyTo == msg.MessageID) replies.Add(message);
			}
			return replies.ToArray();
		}

		private Forum.Data.CMessage GetTheTheadMessage() 
		{
			foreach (Forum.Data.CMessage message in msgs) 
			{
				if (message.InReplyTo == -1) 
				{
					return message;
				}
			}
			return null;
		}

		/// <summary>
		/// Like GetTheTheadMessage, this takes the first message with InReplyTo -1, and it yields
		/// -1 when there is none.
		/// </summary>
		private int GetMessageIDofThread() 
		{
			foreach (Forum.Data.CMessage message in msgs) 
			{
				if (message.InReplyTo == -1) 
				{
					return message.MessageID;
				}
			}
			return -1;
		}

		public override int Process()
		{
			// The page engine calls Process repeatedly. It returns 1 to be called again, and 0
			// once the template is complete or has failed.
			switch(dnf.Process())
			{
				case PageTemplateState.Continue:
				{
					// ContinueCount is the row index within the current page. Once it reaches the
					// page's item count, the table loop is closed.
					if(dnf.ContinueCount < pd.PageItemsCount)
					{
						Forum.Data.CMessage msg;
						switch(dnf.LoopIndex)
						{
							case 0:
								msg = pageItems[dnf.ContinueCount] as Forum.Data.CMessage;
								// message date
								var["MESSAGE_DATE"] = msg.DatePosted;
								// message author
								var["MESSAGE_AUTHOR"] = msg.From + "@" + Domain.ToLower();
								// message subject
								var["MESSAGE_SUBJECT"] = msg.Subject;
								// message body
								var["MESSAGE_BODY", false] = msg.Body;
								// message id
								var["MESSAGE_ID"] = msg.MessageID;
								// RE: msg id
								var["REPLYTO_ID"] = msg.InReplyTo;
								// message tree level required for flat or nested
								var["NODE_LEVEL"] = msg.Level;
								// The freeze rule mirrors CAN_REPLY in ProcessBegin. CAN_EMPTY
								// below depends on CanEmpty alone, with no freeze or sysop term.
								var["CAN_DELETE"] = ((!main.IsFreezed && !frm.IsFreezed) || isSysop) && security.CanDelete(msg, TotalPostOfThread);
								var["CAN_EDIT"] = ((!main.IsFreezed && !frm.IsFreezed) || isSysop) && security.CanEdit(msg, TotalPostOfThread);
								var["CAN_REPLY"] = ((!main.IsFreezed && !frm.IsFreezed) || isSysop) && security.CanReply(main);
								var["CAN_EMPTY"] = security.CanEmpty(msg);
								break;

						}
					}
					else
						dnf.EndTable();
					return 1;
				}
				case PageTemplateState.Complete:
				case PageTemplateState.Error:
					return 0;
				default:
					return 1;
			}
		}
	}
}
