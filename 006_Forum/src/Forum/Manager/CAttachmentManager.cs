using Forum.DB;
using Forum.Data;
using System.IO;

namespace Forum.Manager
{
    /// <summary>
    /// provides operations as managing file attachments
    /// </summary>
    public class CAttachmentManager
    {
        /// <summary>
        /// A new connection is opened from this domain for every call. Nothing is shared between
        /// calls.
        /// </summary>
        string domain = null;

        int forumid;

        /// <summary>
        /// file attachment manager
        /// </summary>
        /// <param name="domain">domain</param>
        public CAttachmentManager(string domain, int forumid)
        {
            this.domain = domain;
            this.forumid = forumid;
        }//eom

        /// <summary>
        /// uploads a file
        /// </summary>
        /// <param name="fileFullPath">full path to file</param>
        /// <returns>true if success</returns>
        public bool Upload(int messageID, string fileFullPath)
        {
            bool ret = false;

            // Checks the local file before opening the database, so a missing file costs no
            // connection.
            if (!File.Exists(fileFullPath))
                return false;
            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                if (!mngr.Open(true))
                    return false;

                // create db class
                using (CAttachmentDB attachmentDB = new CAttachmentDB(mngr))
                {
                    //check whether file exists or not..
                    FileInfo info = new FileInfo(fileFullPath);
                    // The duplicate check uses the bare file name within one message, so the same
                    // name under another message is allowed.
                    if (attachmentDB.Exist(messageID, info.Name))
                        return false;
                    CAttachment attachment = new CAttachment(fileFullPath);
                    if (!attachment.ReadFile())
                        return false;

                    // A new attachment always starts with a download count of 0 and is stored
                    // under the file name without its directory.
                    attachment.DownloadCount = 0;
                    attachment.Filename = info.Name;
                    attachment.MessageID = messageID;

                    //add to attachments table
                    ret = attachmentDB.Upload(attachment);
                    if (ret)
                        mngr.Close(true);
                }//eo using db
            }//eo using mngr

            return ret;
        }//eom

        /// <summary>
        /// the attachments of a message with their files, or null when it has none
        /// </summary>
        public CAttachment[] GetAttachments(int messageID)
        {
            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                if (!mngr.Open(false))
                    return null;
                using (CAttachmentDB attachmentDB = new CAttachmentDB(mngr))
                    return attachmentDB.GetAttachments(messageID);
            }
        }//eom

        /// <summary>
        /// reads an attachment with its file, or null
        /// </summary>
        public CAttachment GetAttachment(int attachmentID)
        {
            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                if (!mngr.Open(false))
                    return null;
                using (CAttachmentDB attachmentDB = new CAttachmentDB(mngr))
                    return attachmentDB.GetAttachment(attachmentID);
            }
        }//eom

        /// <summary>
        /// removes an attachment
        /// </summary>
        public bool Remove(int attachmentID)
        {
            using (CConnectionManager mngr = new CConnectionManager(domain))
            {
                if (!mngr.Open(false))
                    return false;
                using (CAttachmentDB attachmentDB = new CAttachmentDB(mngr))
                    return attachmentDB.Remove(attachmentID);
            }
        }//eom
    }//eoc
}//eon
