/*
 * In-memory form of one PublicChannels row, as read and written by TeleRoomDB.
 */
using System;

namespace IMServer.Data
{
    public class TeleRoom
    {
        public int ID;
        public string Name;
        public string Description;
        public string ListKey;
        public string EnterKey;
        public string ModeratorKey;
        public string Password;
        public DateTime Date;

        /// <summary>
        /// Every text field defaults to "" and Date to the current time. ID stays at -1 until
        /// getRoom or getRooms fills it from the table.
        /// </summary>
        public TeleRoom()
        {
            Name = "";
            Description = "";
            ListKey = "";
            EnterKey = "";
            ModeratorKey = "";
            Password = "";
            Date = DateTime.Now;

            ID = -1;
        }
    }
}
