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
                // The true argument is also passed by the multi-step forum deletes, which commit
                // through Close(res). This method never calls Close(true), so the write relies
                // only on the using disposal.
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
                }//eo using db
            }//eo using mngr

            return ret;
        }//eom
    }//eoc
}//eon
