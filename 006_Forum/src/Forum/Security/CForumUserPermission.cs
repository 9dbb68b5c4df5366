/*
 * Wraps CForumSecurity for one request and forum and adds the rules for deleting, editing,
 * emptying and replying to messages. The constructor loads the forum's permission record and
 * redirects with an error when it cannot. With readAll it checks every permission once and caches
 * the answers for CheckPermission and the properties. Without it, CheckPermission asks
 * CForumSecurity on each call and the properties stay false. The Can* methods combine the
 * moderator flag with own-or-others permissions and compare user ids without regard to case.
 */
using System;
using WB.Library;
using WB.Library.Web;
using Forum.Data;

namespace Forum.Security
{
	public class CForumUserPermission
	{
		/// <summary>
		/// Kept so that uncached checks reuse the permission record loaded in the constructor.
		/// </summary>
		private CForumSecurity sec;
		private WebApplication _app;

		private bool _Moderator;
		private bool _EditForumConfig;
		private bool _EditForumModerators;
		private bool _EditRestrictionAccess ;
		private bool _EditForumPermission;
		private bool _CreateNewThread;
		private bool _ReplyThreadSame;
		private bool _ReplyThreadOthers;
		private bool _HaveForumAccess;
		private bool _ViewForum ;
		private bool _EditOwnMessages;
		private bool _EditOthersMessages;
		private bool _DeleteOwnMessages;
		private bool _DeleteOtherMessages;
		private bool _FreezeThread;
		private bool _DeleteThread;
		private bool _StickyThread;
		private bool _CanAttachFile;

		/// <summary>
		/// Set only after the constructor has filled every cached flag.
		/// </summary>
		private bool _all;

        
		public CForumUserPermission(WebApplication app, int forumid, bool readAll)
		{
			_app = app;
			sec = new CForumSecurity(app.UserID, app.Domain);

			// When loading fails, the error redirect is sent and caching is skipped, so every flag
			// stays false.
			if (!sec.Read(forumid))
			{
				SendError("ERR21");
				return;
			}

			// Each permission is checked once here, so later calls make no further Accounting
			// lookups.
			if (readAll)
			{
				_Moderator = sec.CheckPermission(ForumPermission.Moderator);
				_EditForumConfig = sec.CheckPermission(ForumPermission.EditForumConfig);
				_EditForumModerators = sec.CheckPermission(ForumPermission.EditForumModerators);
				_EditRestrictionAccess = sec.CheckPermission(ForumPermission.EditRestrictionAccess);
				_EditForumPermission =  sec.CheckPermission(ForumPermission.EditForumPermission);

				_CreateNewThread = sec.CheckPermission(ForumPermission.CreateNewThread);
				_ReplyThreadSame = sec.CheckPermission(ForumPermission.ReplyThreadSame);
				_ReplyThreadOthers = sec.CheckPermission(ForumPermission.ReplyThreadOthers);

				_HaveForumAccess = sec.CheckPermission(ForumPermission.HaveForumAccess);
				_ViewForum = sec.CheckPermission(ForumPermission.ViewForum);

				_EditOwnMessages = sec.CheckPermission(ForumPermission.EditOwnMessages);
				_EditOthersMessages = sec.CheckPermission(ForumPermission.EditOthersMessages);
				_DeleteOwnMessages = sec.CheckPermission(ForumPermission.DeleteOwnMessages);
				_DeleteOtherMessages = sec.CheckPermission(ForumPermission.DeleteOtherMessages);

				_FreezeThread = sec.CheckPermission(ForumPermission.FreezeThread);
				_DeleteThread = sec.CheckPermission(ForumPermission.DeleteThread);
				_StickyThread = sec.CheckPermission(ForumPermission.StickyThread);

				_CanAttachFile = sec.CheckPermission(ForumPermission.CanAttachFile);
				
				_all = true;
			}
		}

		/// <summary>
		/// Reads the cache when readAll was given; a permission with no case in the switch returns
		/// false. Otherwise the call goes straight to CForumSecurity.
		/// </summary>
		public bool CheckPermission(ForumPermission perm)
		{
			if (_all)
			{
				switch (perm)
				{
					case ForumPermission.CanAttachFile:
						return _CanAttachFile;
					case ForumPermission.CreateNewThread:
						return _CreateNewThread;
					case ForumPermission.DeleteOtherMessages:
						return _DeleteOtherMessages;
					case ForumPermission.DeleteOwnMessages:
						return _DeleteOwnMessages;
					case ForumPermission.DeleteThread:
						return _DeleteThread;
					case ForumPermission.EditForumConfig:
						return _EditForumConfig;
					case ForumPermission.EditForumModerators:
						return _EditForumModerators;
					case ForumPermission.EditForumPermission:
						return _EditForumPermission;
					case ForumPermission.EditOthersMessages:
						return _EditOthersMessages;
					case ForumPermission.EditOwnMessages:
						return _EditOwnMessages;
					case ForumPermission.EditRestrictionAccess:
						return _EditRestrictionAccess;
					case ForumPermission.FreezeThread:
						return _FreezeThread;
					case ForumPermission.HaveForumAccess:
						return _HaveForumAccess;
					case ForumPermission.Moderator:
						return _Moderator;
					case ForumPermission.ReplyThreadOthers:
						return _ReplyThreadOthers;
					case ForumPermission.ReplyThreadSame:
						return _ReplyThreadSame;
					case ForumPermission.StickyThread:
						return _StickyThread;
					case ForumPermission.ViewForum:
						return _ViewForum;
					default:
						return false;
				}
			}
			else
			{
				return  sec.CheckPermission(perm);
			}
		}

		/// <summary>
		/// Looks up the text for the code and redirects to the virtual directory root with that
		/// text in the errmsg query; with VDir forum the target is /forum?errmsg= followed by the
		/// text.
		/// </summary>
		public void SendError(string errmsg)
		{
			string errmsg_query = "?" + "errmsg=" + CForumError.GetError(_app, errmsg);
			_app.WebResponse.Redirect("/" + _app.WebRequest.VDir + errmsg_query, true);
		}
	
		public void SendNoAccess()
		{
			SendError("ERR22");
		}

		/// <summary>
		/// These return cached values, so they are meaningful only when the object was built with
		/// readAll true.
		/// </summary>
		public bool Moderator {get{return _Moderator;}}
		public bool EditForumConfig {get{return _EditForumConfig;}}
		public bool EditForumModerators{get{return _EditForumModerators;}}
		public bool EditRestrictionAccess {get {return  _EditRestrictionAccess;}}
		public bool EditForumPermission {get {return _EditForumPermission;}}

		public bool CreateNewThread {get {return _CreateNewThread;}}
		public bool ReplyThreadSame {get {return _ReplyThreadSame;}}
		public bool ReplyThreadOthers {get {return _ReplyThreadOthers;}}
		public bool HaveForumAccess {get {return _HaveForumAccess;}}
		public bool ViewForum {get {return _ViewForum;}}
		public bool EditOwnMessages {get {return _EditOwnMessages;}}
		public bool EditOthersMessages {get {return _EditOthersMessages;}}
		public bool DeleteOwnMessages {get {return _DeleteOwnMessages;}}
		public bool DeleteOtherMessages {get {return _DeleteOtherMessages;}}
		public bool FreezeThread {get {return _FreezeThread;}}
		public bool DeleteThread {get {return _DeleteThread;}}
		public bool StickyThread {get {return _StickyThread;}}
		public bool CanAttachFile {get {return _CanAttachFile;}}

		public bool CanDelete(CMessage msg, int TotalPostOfThread)
		{
			// A guest or a null message can never delete.
			if (msg == null || _app.UserID == null)
			{
				return false;
			}

			// thread is deleted when total post is 1
			bool isModerator = CheckPermission(ForumPermission.Moderator);

			// A message with InReplyTo -1 is handled as the thread starter.
			if (msg.InReplyTo == -1)
			{
				// For a starter with no replies, its author needs DeleteThread and
				// DeleteOwnMessages together unless a moderator, and anyone else must be a
				// moderator.
				if (TotalPostOfThread == 1)
				{
					if (msg.From.ToLower() == _app.UserID.ToLower())
					{
						return isModerator || (CheckPermission(ForumPermission.DeleteThread) && CheckPermission(ForumPermission.DeleteOwnMessages));
					}
					else
					{
						return isModerator;
					}
				}
				else
				{
					// For a starter that has replies, only a moderator can delete.
					if (isModerator)
					{
						return true; // moderator can empty the starter to make the whole thread to disappear
					}

					return false;
				}
			}
			else
			{
				// For a reply, deleting one's own message needs DeleteOwnMessages and deleting
				// another's needs DeleteOtherMessages, and a moderator may do either. The
				// lowercasing makes ids such as "Abc" and "abc" count as the same author.
				if (msg.From.ToLower() == _app.UserID.ToLower())
				{
					return isModerator || CheckPermission(ForumPermission.DeleteOwnMessages);
				}
				else
				{
					return isModerator || CheckPermission(ForumPermission.DeleteOtherMessages);
				}
			}
		}

		/// <summary>
		/// Follows the same shape as CanDelete, except that the author of a starter with no replies
		/// needs only EditOwnMessages.
		/// </summary>
		public bool CanEdit(CMessage msg, int TotalPostOfThread)
		{
			if (msg == null || _app.UserID == null)
			{
				return false;
			}

			bool isModerator = CheckPermission(ForumPermission.Moderator);

			if (msg.InReplyTo == -1)
			{
				if (TotalPostOfThread == 1)
				{
					if (msg.From.ToLower() == _app.UserID.ToLower())
					{
						return isModerator || CheckPermission(ForumPermission.EditOwnMessages);
					}
					else
					{
						return isModerator;
					}
				}
				else
				{
					if (isModerator)
					{
						return true;
					}

					return false;
				}
			}
			else
			{
				if (msg.From.ToLower() == _app.UserID.ToLower())
				{
					return isModerator || CheckPermission(ForumPermission.EditOwnMessages);
				}
				else
				{
					return isModerator || CheckPermission(ForumPermission.EditOthersMessages);
				}
			}
		}

		/// <summary>
		/// Emptying applies only to starters and needs the moderator permission; a guest never has
		/// that, because CForumSecurity grants guests only view and access.
		/// </summary>
		public bool CanEmpty(CMessage msg)
		{
			return msg.InReplyTo == -1 && CheckPermission(ForumPermission.Moderator);
		}

        /// <summary>
        /// Decides reply rights from the sender of the thread's starter message.
        /// </summary>
        public bool CanReply(CMessage thread)
		{
			if (_app.UserID == null)
			{
				return false;
			}
            
			bool isModerator = CheckPermission(ForumPermission.Moderator);
            
			if (isModerator)
			{
				return true;
			}
            
			// Worked cases: with ReplyThreadSame alone, the result is true only when the user
			// wrote the starter. With ReplyThreadOthers alone, it is true only when someone else
			// wrote it. With neither, it is false.
			bool hasReplyThreadSame   = CheckPermission(ForumPermission.ReplyThreadSame);
			bool hasReplyThreadOthers = CheckPermission(ForumPermission.ReplyThreadOthers);

			// 1. with both permissions any thread may be replied to
			if (hasReplyThreadSame)
			{
				if (hasReplyThreadOthers)
				{
					return true;
				}
			}
			
			if (hasReplyThreadSame && !hasReplyThreadOthers)
			{
				return thread.From.ToLower() == _app.UserID.ToLower();
			}

			// The test != false is equivalent to hasReplyThreadOthers being true.
			if (!hasReplyThreadSame && hasReplyThreadOthers != false)
			{
				return thread.From.ToLower() != _app.UserID.ToLower();
			}

			return false;
		}
	}
}
