/*
 * Decides whether one user may perform a forum action. Read loads the forum and then the
 * permission record it points to. Read must succeed before CheckPermission, because GetKey reads
 * that record. CheckPermission lets master key holders do anything and treats a null or empty key
 * as open. Otherwise it asks Accounting whether the user holds the key. Guests get only view and
 * access, and only where the key is open.
 */
using Forum.Data;
using Forum.Manager;
using WB.Library;

namespace Forum.Security
{
	public class CForumSecurity
	{
		private string _user;
		private string _domain;
		private CForumPermission _fp;
		/// <summary>
		/// Created on the first check for a signed-in user and reused afterwards.
		/// </summary>
		private Accounting ac;
		
		public CForumSecurity(string user, string domain)
		{
			_domain = domain;
			_user = user;
		}

		/// <summary>
		/// When the forum is not found, _fp keeps its earlier value; when the forum is found but
		/// its record is not, _fp becomes null and the result is false.
		/// </summary>
		public bool Read (int forumid)
		{
			//need to read info to see who have access to what
			CForum forum = (new CForumManager(_domain, -1, -1)).GetForum(forumid);
			
			if (forum != null)
			{
				_fp = (new CForumPermissionManager(_domain)).Read(forum.PermissionID);
				if (_fp != null)
				{
					return true;
				}
			}

			return false;
		}

		public bool CheckPermission (ForumPermission perm)
		{
			bool hasPerm = false;

			if (_user != null)
			{
				if (ac == null)
				{
					ac = new Accounting(_domain);
				}

				// check sysop, we allow sysop to do anything
				if (ac.HasMasterKey(_user)) 
				{
					return true;
				}

				// Example: a non-master user asking for CreateNewThread is allowed when the record
				// holds an empty string; when the record holds a key name, the answer is HasKey's.
				string key = GetKey(perm);

				if (key == null || key == "") 
				{	// empty means minimum staffs is everyone
					hasPerm = true;
				}
				else 
				{
					hasPerm = ac.HasKey(key, _user);
				}
			}
			else
			{	// guests may only view and access a forum, and only when no key is required
				if (perm == ForumPermission.HaveForumAccess || perm == ForumPermission.ViewForum)
				{
					string key = GetKey(perm);

					if (key == null || key == "") 
					{	// empty means minimum staffs is everyone
						hasPerm = true;
					}
					else 
					{
						hasPerm = false;
					}
				}
			}
			
			return hasPerm;
		}

		/// <summary>
		/// Maps each permission to the record field of the same meaning; two names differ in
		/// spelling, EditRestrictionAccess reads EditRestrictedAccess and DeleteOtherMessages reads
		/// DeleteOthersMessages.
		/// </summary>
		private string GetKey(ForumPermission perm)
		{
			string result = null;

			switch (perm)
			{
				case ForumPermission.CanAttachFile:
					result = _fp.CanAttachFile; break;
				case ForumPermission.CreateNewThread:
					result = _fp.CreateNewThread; break;
				case ForumPermission.DeleteOtherMessages:
					result = _fp.DeleteOthersMessages; break;
				case ForumPermission.DeleteOwnMessages:
					result = _fp.DeleteOwnMessages; break;
				case ForumPermission.DeleteThread:
					result = _fp.DeleteThread; break;
				case ForumPermission.EditForumConfig:
					result = _fp.EditForumConfig; break;
				case ForumPermission.EditForumModerators:
					result = _fp.EditForumModerators; break;
				case ForumPermission.EditForumPermission:
					result = _fp.EditForumPermission; break;
				case ForumPermission.EditOthersMessages:
					result = _fp.EditOthersMessages; break;
				case ForumPermission.EditOwnMessages:
					result = _fp.EditOwnMessages; break;
				case ForumPermission.EditRestrictionAccess:
					result = _fp.EditRestrictedAccess; break;
				case ForumPermission.FreezeThread:
					result = _fp.FreezeThread; break;
				case ForumPermission.HaveForumAccess:
					result = _fp.HaveForumAccess; break;
				case ForumPermission.Moderator:
					result = _fp.Moderator; break;
				case ForumPermission.ReplyThreadOthers:
					result = _fp.ReplyThreadOthers; break;
				case ForumPermission.ReplyThreadSame:
					result = _fp.ReplyThreadSame; break;
				case ForumPermission.StickyThread:
					result = _fp.StickyThread; break;
				case ForumPermission.ViewForum:
					result = _fp.ViewForum; break;
			}
			
			return result;
		}
	}
}
