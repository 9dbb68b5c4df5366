using System;
using System.Collections.Generic;
using System.Data;
using WB.Library.Web;
using WB.Library;

namespace VDir.FldrMng
{
    /// <summary>
    /// Folder manager page. It applies an add, remove, empty or rename command, then lists each
    /// folder's message, unread and size totals.
    /// </summary>
    public class Fldrmng : WebApplication
    {
        private TextVariables var;
        private PageTemplate dnf;
        private List<string> folders;
        private DataTable info;
        private WebParam par;
        private decimal totalSize;
        private long totalUnread;
        private long totalMessage;

        public Fldrmng()
        {

        }

        public override void ProcessBegin()
        {
            if (WebResponse.Authenticate() == false)
                return;

            var = new TextVariables(false);
            dnf = new PageTemplate(@"email\folder manager.htm", this);
            dnf.TextVariables = var;

            par = new WebParam(WebRequest);
            // The command runs before the statistics are gathered, so the counts shown reflect it.
            if (par.IsValid("folder") && par.IsValid("cmd"))
            {
                AddRemoveEmpty();
            }
            var.Register("Email_Folder_List");

            MessageSystem email = new MessageSystem(UserID, Domain);
            email.MakeSure();

            info = GetFoldersInfo();
            folders = GetMailFolders();

            var["Email_Total_Messages"] = totalMessage;
            var["Email_Total_Unreads"] = totalUnread;
            // Total size in bytes divided by 1024 twice, with one decimal: 1572864 shows "1.5".
            // Zero shows "0".
            var["Email_Total_Size"] = totalSize == 0 ? "0" : (totalSize / 1024 / 1024).ToString("F1");
        }

        private void Rename()
        {

        }

        private void AddRemoveEmpty()
        {
            // The command is compared in lower case, and the folder name is trimmed.
            string cmd = par["cmd"].ToLower();
            string folder = par["folder"].Trim();

            if (cmd == "remove" || cmd == "add" || cmd == "empty" || cmd == "rename")
            {

                MessageSystem email = new MessageSystem(UserID, Domain);
                switch (cmd)
                {
                    case "add":

                        // Only add and rename check the name. Remove and empty pass the folder
                        // name through as given.
                        if (isValidFolderName(folder) == false)
                            break;

                        email.FolderManager.Create(folder);
                        break;

                    case "remove":
                        email.FolderManager.Delete(folder);
                        break;

                    case "empty":
                        email.FolderManager.Empty(folder);
                        break;

                    case "rename":
                        if (par.IsValid("newname") == false)
                            break;

                        string newName = par["newname"].Trim();

                        if (isValidFolderName(newName) == false)
                            break;

                        // Mails are moved first, and the folder is renamed only when MoveMails
                        // reports success.
                        if (email.MailManager.MoveMails(folder, newName))
                        {
                            email.FolderManager.Rename(folder, newName);
                        }
                        break;
                }
            }

        }

        /// <summary>
        /// Rejects names containing any of these characters. An empty name passes.
        /// </summary>
        private bool isValidFolderName(string name)
        {
            return name.IndexOfAny(new char[] { '\'', '\"', '\\', '&', '*', '%','/','<', '>' }) == -1;
        }

        private List<string> GetMailFolders()
        {
            MessageSystem email = new MessageSystem(UserID, Domain);
            string[] folders = email.FolderManager.GetFolders();
            List<string> folderList = new List<string>();
            folderList.AddRange(folders);
            return folderList;
        }

        private CFolderInfo GetFolderInfo(string folder)
        {
            DataRow row = info.Rows.Find(folder);
            CFolderInfo folderInfo = new CFolderInfo();
            // Folders with no messages have no row and get zero counts.
            if (row == null)
            {
                folderInfo.Folder = folder;
                folderInfo.Messages = 0;
                folderInfo.Size = 0;
                folderInfo.Unreads = 0;
            }
            else
            {
                // Column indexes follow the column order set in GetFoldersInfo.
                folderInfo.Folder = row[0].ToString();
                folderInfo.Messages = (int)row[1];
                folderInfo.Unreads = (int)row[2];
                folderInfo.Size = (decimal)row[3];
            }
            return folderInfo;
        }

        /// <summary>
        /// Builds one row per folder, keyed by name so Rows.Find works. The page totals accumulate
        /// in fields, so ResetPage must zero them between requests or they add up.
        /// </summary>
        private DataTable GetFoldersInfo()
        {
            DataTable table = new DataTable();
            DataColumn folderColumn = table.Columns.Add("Folder");
            folderColumn.Unique = true;
            table.PrimaryKey = new DataColumn[] { folderColumn };
            table.Columns.Add("Messages", typeof(Int32));
            table.Columns.Add("Unreads", typeof(Int32));
            table.Columns.Add("Size", typeof(Decimal));
            MessageSystem email = new MessageSystem(UserID, Domain);
            MailMessage[] list = email.MailManager.GetMails();
            if (list != null)
            {
                foreach (MailMessage msg in list)
                {
                    this.totalMessage++;
                    DataRow folder = table.Rows.Find(msg.Folder);
                    if (folder == null)
                    {
                        folder = table.Rows.Add(new object[] { msg.Folder, 0, 0, 0 });
                    }
                    int count = (int)folder[1];
                    folder[1] = count + 1;
                    // Unread is a flag bit in Status.
                    if ((msg.Status & MessageStatus.Unread) > 0)
                    {
                        int unreadCount = (int)folder[2];
                        folder[2] = unreadCount + 1;
                        totalUnread++;
                    }
                    folder[3] = (decimal)folder[3] + msg.Size;
                    totalSize += msg.Size;
                }
            }
            return table;
        }
        private void ResetPage()
        {
            this.totalSize = 0;
            this.totalMessage = 0L;
            this.totalUnread = 0L;
        }

        public override int Process()
        {
            if (WebRequest.IsAuthenticatedOK == false)
                return -1;
            switch (dnf.Process())
            {
                case PageTemplateState.Continue:

                    if (dnf.LoopIndex == 0 && dnf.ContinueCount < folders.Count)
                    {
                        string folder = folders[dnf.ContinueCount];
                        var["Email_Folder"] = folder;
                        CFolderInfo info = GetFolderInfo(folder);
                        var["Email_All_Mails"] = info.Messages;
                        var["Email_Unread_Mails"] = info.Unreads;
                        // Per-folder size in bytes divided by 1024, with one decimal: 2560 shows
                        // "2.5".
                        var["Email_Folder_Size"] = info.Size == 0 ? "0" : (info.Size / 1024).ToString("F1");
                    }
                    if (dnf.ContinueCount == folders.Count)
                        dnf.EndTable();
                    break;

                case PageTemplateState.Complete:
                    return 0;
            }

            return 1;

        }

        public override void ProcessEnd()
        {
            ResetPage();
        }

        public class CFolderInfo
        {
            public string Folder;
            public int Unreads;
            public int Messages;
            public decimal Size;
        }
    }
}
