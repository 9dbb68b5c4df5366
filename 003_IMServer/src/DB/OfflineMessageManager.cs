/*
 * Gives one user of a domain access to offline messages. Each call opens a new ConnectionManager,
 * runs one OfflineMessageDB operation bound to the user, and disposes the connection in a finally
 * block. Nothing is cached, so HasNewOffline also reaches the database on every read. When the
 * connection cannot be opened, methods return null or false.
 */
namespace IMServer.DB
{
    /// <summary>
    /// A class to manage Offline messages
    /// </summary>
    public class OfflineMessageManager: IOfflineMessageManager
    {
        public OfflineMessageManager(string user, string domain)
        {
            _domain = domain;
            _user = user;
        }

        private string _user;
        private string _domain;

        #region IOfflineMessageManager Members

        /// <summary>
        /// Passing false for read limits the result to messages not yet marked read; null can mean
        /// the connection failed or that getMessages returned null.
        /// </summary>
        public OfflineMessage[] GetNewMessagesHeader()
        {
            OfflineMessage[] arr = null;
            ConnectionManager cm = new ConnectionManager(_domain);
            try
            {
                if (!cm.Open())
                    return null;
                using (OfflineMessageDB db = new OfflineMessageDB(_user, cm))
                {
                    arr = db.getMessages(false);
                }
            }
            finally
            {
                if (cm != null)cm.Dispose();
            }
            return arr;
        }

        public OfflineMessage ReadMessage(long msgid)
        {
            OfflineMessage msg = null;
            ConnectionManager cm = new ConnectionManager(_domain);
            try
            {
                // Only this method opens with true and later calls Close with a flag. That flag is
                // true only when the message was found and markMessageAs(msgid, true) succeeded.
                // When readMessage returns null, markMessageAs is skipped.
                if (!cm.Open(true))
                    return null;
                using (OfflineMessageDB db = new OfflineMessageDB(_user, cm))
                {
                    msg = db.readMessage(msgid);
                    cm.Close(msg != null && db.markMessageAs(msgid, true));
                }
            }
            finally
            {
                if (cm != null)cm.Dispose();
            }
            return msg;
        }

        public bool RemoveMessage(long msgid)
        {
            bool flag = false;
            ConnectionManager cm = new ConnectionManager(_domain);
            try
            {
                if (!cm.Open())
                    return false;
                using (OfflineMessageDB db = new OfflineMessageDB(_user, cm))
                {
                    flag = db.removeMessage(msgid);
                }
            }
            finally
            {
                if (cm != null)cm.Dispose();
            }
            return flag;
        }

        public bool SendMessage(string from, string to, string message)
        {
            bool flag = false;
            ConnectionManager cm = new ConnectionManager(_domain);
            try
            {
                if (!cm.Open())
                    return false;
                // The database object is bound to the from argument rather than to the manager's
                // own user, so the sender is whoever the caller names.
                using (OfflineMessageDB db = new OfflineMessageDB(from, cm))
                {
                    flag = db.sendMessage(to, message);
                }
            }
            finally
            {
                if (cm != null)cm.Dispose();
            }
            return flag;
        }

        /// <summary>
        /// Evaluated on each access with a new connection; a connection that fails to open reads as
        /// no new messages.
        /// </summary>
        public bool HasNewOffline
        {
            get
            {
                bool flag = false;
                ConnectionManager cm = new ConnectionManager(_domain);
                try
                {
                    if (!cm.Open())
                        return false;
                    using (OfflineMessageDB db = new OfflineMessageDB(_user, cm))
                    {
                        flag = db.hasNewMessages();
                    }
                }
                finally
                {
                    if (cm != null)cm.Dispose();
                }
                return flag;
            }
        }

        #endregion
    }
}
