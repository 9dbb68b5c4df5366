/*
 * Offline message contract that OfflineMessageManager implements over a new database connection
 * per call.
 */
namespace IMServer.DB
{
    public interface IOfflineMessageManager
    {
        OfflineMessage[] GetNewMessagesHeader();
        OfflineMessage ReadMessage(long msgid);
        bool RemoveMessage(long msgid);
        bool SendMessage(string from, string to, string message);
        bool HasNewOffline { get;}
    }
}
