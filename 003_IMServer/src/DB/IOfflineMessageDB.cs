/*
 * Offline message storage operations keyed by a numeric message id: send, remove, mark read state,
 * list, read.
 */
namespace IMServer.DB
{
    public interface IOfflineMessageDB
    {
        bool sendMessage(string to, string message);
        bool removeMessage(long msgid);
        bool markMessageAs(long msgid, bool read);
        OfflineMessage[] getMessages(bool read);
        OfflineMessage readMessage(long msgid);
        bool hasNewMessages();        
    }

}
