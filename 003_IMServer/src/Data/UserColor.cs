/*
 * Holds a user id and that user's color string as public fields.
 */
namespace IMServer.Data
{
    class UserColor
    {
        public string UserID;
        public string Color;
    }
}
