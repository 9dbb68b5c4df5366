/*
 * Holds the database file name used to open forum connections.
 */
namespace Forum.DB
{
    class CForumCommon
    {
        public const string DBName = "forums.mdb";
    }
}
