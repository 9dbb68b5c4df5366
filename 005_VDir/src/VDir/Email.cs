using System.Collections.Generic;
using System.Text;
using System.Data.SqlTypes;
using WB.Library;
using WB.Library.Web;
using WB.Utility;

namespace VDir
{
   /// <summary>
   /// Welcome page: first name, quota usage with a colour, unread counts per folder and the folder
   /// list.
   /// </summary>
   public class Email : WebApplication
    {
        private WebParam par;
        private TextVariables var; 
        private PageTemplate dnf;
        private long usedsize;
        private string firstName;

        private List<string> folders = new List<string>();
        private int end;
        public Email() 
        {
        }

        public override void ProcessBegin()
        {
            if (WebResponse.Authenticate() == false)
                return;
            
            var = new TextVariables(false);
            dnf = new PageTemplate(@"email\welcome.htm", this);
            par = new WebParam(WebRequest);
            dnf.TextVariables = var;

            GetFolders();
            SetHtmlVariables();

            var.Register("Email_Folder_List");
        }

        private void SetHtmlVariables()
        {
            // GetUnreadsNumber must run first because it sets usedsize, which the percentage below
            // uses.
            Dictionary<string, int> unreadinfo = GetUnreadsNumber();
            long totalQuota = GetBoxLimitSize_FirstName();
            var["Email_User_FirstName"] = firstName;
            var["Email_Usedspace_Limit"] = (totalQuota/1024).ToString("D");
            // With usedsize 300 and totalQuota 1000 this gives "30.0", which is GREEN. A zero
            // quota gives Infinity, or NaN when usedsize is also 0, and both fall through to RED.
            double usedPart = (double)usedsize / totalQuota * 100;
            var["Email_Usedspace_Percent"] = usedPart.ToString("F1");
            string color;
            // Below 60 is green, 60 to 75 inclusive is yellow, anything else is red: 75.0 is
            // yellow and 75.1 is red.
            if (usedPart < 60)
                color = "GREEN";
            else if (usedPart >= 60 && usedPart <= 75)
                color = "YELLOW";
            else
                color = "RED";
            var["Email_Usedspace_Notification_Color"] = color;
            int totalUnread = 0;

            DictionaryAnalyzer<string, int> da = new DictionaryAnalyzer<string, int>(unreadinfo);

            for (int i = 0; i < da.Count; ++i)
                totalUnread += da.Values[i];

            var["Email_User_UnreadMail"] = totalUnread;
            StringBuilder sb = new StringBuilder();
            if (unreadinfo.Count > 0)
            {
                // The folder name is encoded twice: with txtEncode for the query string and with
                // HtmlEncode for the link text.
                string temp = "<a href=\"/email/list/?view=0&mailbox={0}\">{1}({2})</a> ";
                for (int i = 0; i < da.Count; ++i)
                {
                    sb.Append(string.Format(temp, Web.txtEncode(da.Keys[i]), System.Net.WebUtility.HtmlEncode(da.Keys[i]), da.Values[i]));
                }
            }
          
            var["Email_User_NewMail_SeperatedByFolder"] = sb.ToString();
            var["Email_Current_Mailbox"] = "";
        }

        private Dictionary<string, int> GetUnreadsNumber()
        {
            MessageSystem email = new MessageSystem(UserID, Domain);
            // usedsize keeps GetMailsSize divided by 1024.
            usedsize = email.MailManager.GetMailsSize()/1024;
            return email.MailManager.GetUnreadMailsFolderInfo(); 
        }

        private long GetBoxLimitSize_FirstName()
        {
            MessageSystem email = new MessageSystem(UserID, Domain);

            long quota = email.QuotaManager.GetMailboxSize();
            Accounting accounting = new Accounting(Domain);
            firstName = accounting.GetUser(UserID).FirstName;
            return quota;

        }

        private void GetFolders()
        {
            // Without a user id the folder list stays empty.
            if (UserID == null)
            {
                return;
            }
            MessageSystem email = new MessageSystem(UserID, Domain);
            email.MakeSure();
            string[] strings = email.FolderManager.GetFolders();
            folders.AddRange(strings);
        }

        public override int Process()
        {
            if (WebRequest.IsAuthenticatedOK == false)
                return -1;
            switch (dnf.Process())
            {
                case PageTemplateState.Continue:
                    if (dnf.LoopIndex == 0)
                    {
                        end = folders.Count;
                        if (dnf.ContinueCount < end)
                        {
                            var["Email_Folder"] = folders[dnf.ContinueCount];
                        }
                    }
                    if (dnf.ContinueCount == end)
                        dnf.EndTable();
                    break;

                case PageTemplateState.Complete:
                    return 0;
            }
            return 1;
        }

        /// <summary>
        /// GetFolders appends without clearing, so this must run between requests or folders
        /// repeat.
        /// </summary>
        public void ResetPage()
        {
            folders.Clear();
            end = 0;
            if (dnf != null)
                dnf.Reset();
        }

        public override void ProcessEnd()
        {
            ResetPage();
        }
    }
}
