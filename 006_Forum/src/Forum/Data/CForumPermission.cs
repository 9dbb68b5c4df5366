/*
 * Each string names the account key a user must hold for one forum action. CForumSecurity reads
 * these fields, and it treats a null or empty value as open to every signed-in user, and to guests
 * for view and access.
 */
namespace Forum.Data
{
	public class CForumPermission
	{
		public int PermissionID;
		public string Name;
		public string Description;

		// key
		public string Moderator;
		public string EditForumConfig;
		public string EditForumModerators;
		public string EditRestrictedAccess;
		public string EditForumPermission;

		/// <summary>
		/// The action keys below follow the same rule as the ones above.
		/// </summary>
		public string CreateNewThread;
		public string ReplyThreadSame;
		public string ReplyThreadOthers;
		public string HaveForumAccess;
		public string ViewForum;
		public string EditOwnMessages;
		public string EditOthersMessages;
		public string DeleteOwnMessages;
		public string DeleteOthersMessages;
		public string FreezeThread;
		public string DeleteThread;
		public string StickyThread;
		public string CanAttachFile;

		public CForumPermission()
		{}
	}
}
