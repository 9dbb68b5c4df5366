/*
 * Names the separate rights a user can hold in a forum, from moderation and configuration through
 * viewing, posting, editing and deleting to attaching files; the pages pass these values to
 * permission checks.
 */
namespace Forum.Security
{
    /// <summary>
    /// Summary description for ForumPermission.
    /// </summary>
    public enum ForumPermission
    {
        Moderator,
        EditForumConfig,
        EditForumModerators,
        EditRestrictionAccess,
        EditForumPermission,
        CreateNewThread,
        ReplyThreadSame,        
        ReplyThreadOthers,
        HaveForumAccess,
        ViewForum,
        EditOwnMessages,
        EditOthersMessages,
        DeleteOwnMessages,
        DeleteOtherMessages,
        FreezeThread,
        DeleteThread,
        StickyThread,
        CanAttachFile
    }
}
