/*
 * Shows one stored message to the authenticated user, optionally deleting it first. ProcessBegin
 * looks up the message's folder, then either deletes it when cmd is delete and redirects to the
 * listing, or reads it, marks it read, and fills the header, body, attachment-link and navigation
 * variables for the template. Navigation links come from the "maillist" ID list that the listing
 * page left in the client session. Process then steps the template's folder loop one name at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WB.Library.Web;
using WB.Library;
using WB.Library.Mime;
namespace VDir.Show {
    public class Show:WebApplication   {
        private List<String> folders = new List<String>();
        private WebParam par;
        private TextVariables var;
        private PageTemplate dnf;
        private String strid;
        private int end;

        public Show() {
        }

        public override void ProcessBegin() {
            if (!WebResponse.Authenticate())
                return;
            var = new TextVariables(false);
            dnf = new PageTemplate(@"email\show.htm", this);

            par = new WebParam(WebRequest);
            dnf.TextVariables = var;
            // Without an id nothing is read; the template still has its variables object but no
            // message values.
            if (!par.IsValid("id"))
                return;

            string id = par["id"];
            var["EMAIL_REPLY_ID"] = id;
            MessageSystem system = new MessageSystem(UserID, Domain);
            system.MakeSure();
            // The folder is looked up before any delete, because both the delete call and the
            // redirect need it.
            string mailbox = system.MailManager.GetMailFolder(id);

            bool deleted = false;
            if (par.IsValid("cmd")) {
                string command = par["cmd"].ToLower();
                switch (command) {
                    case "delete":
                        deleted = system.MailManager.DeleteMails(new String[] { id }, mailbox);
                        break;
                }
            }
            byte[] msgData = null;
            String[] fs = system.FolderManager.GetFolders();

            // A deleted message is neither read nor marked read.
            if (!deleted) {
                msgData = system.MailManager.ReadMessage(id);
                system.MailManager.MarkAsRead(new String[] { id });
            }
            folders.Clear();
            folders.AddRange(fs);
            // After a delete the browser goes back to the full listing (view 1) of the folder the
            // message was in.
            if (deleted) WebResponse.Redirect(String.Format("/email/list?view=1&mailbox={0}",
                Web.txtEncode(mailbox)), false);
            else {
                var.Register("Email_Folder_List");
                // A null folder is shown as Inbox; SetEmailVariable later compares this value with
                // Sent.
                var["Email_Current_Mailbox", true] = mailbox == null ? "Inbox" : mailbox;
                // new Guid throws a FormatException when the id is not a GUID.
                SetNavigationBar(new Guid(id));
                SetEmailVariable(msgData, id);
                if (par["view"] == null || par["view"].Length == 0)
                    var["Email_Current_View"] = "";
                else
                    var["Email_Current_View", true] = par["view"];
                List<String> foldersCopy = new List<string>();
                foldersCopy.AddRange(folders.ToArray());
                // As in the listing, the current folder is removed from the move targets and a
                // prompt entry is placed first.
                foldersCopy.Remove(var["Email_Current_Mailbox"].ToString());
                foldersCopy.Insert(0, "Move to folder...");
                var["Email_Combo_MoveToFolder"] = HTMLCreator.CreateComboOptions(foldersCopy.ToArray(), -1);
            }
        }

        /// <summary>
        /// Parses the raw message and publishes its headers, body and attachment links as template
        /// variables.
        /// </summary>
        private void SetEmailVariable(byte[] bytes, string id) {
            MimeParser msgParser = new MimeParser(bytes, EMimeContent.Message);
            
            String strTo;
            if(msgParser.To != null)
                strTo = String.Join("; ", msgParser.To);
            else
                strTo = (UserID + "@" + Domain).ToLower();

            String strFrom = msgParser.From;
            // In the Sent folder the To and From values are swapped.
            if ((string)var["Email_Current_Mailbox"] != "Sent") {
                var["Email_To", true] = strTo;
                var["Email_From", true] = strFrom;
            } else {
                var["Email_To", true] = strFrom;
                var["Email_From", true] = strTo;
            }

            if (msgParser.Cc != null && msgParser.Cc.Length > 0)
                var["Email_CC", true] = String.Join("; ", msgParser.Cc);
            else
                var["Email_CC"] = "";
            var["Email_BCC"] = "";
            var["Email_Subject", true] = msgParser.Subject;
            var["Email_Date"] = msgParser.MessageDate.ToString();

            string content = null;

            // An HTML body is preferred over plain text; the cid: prefix is stripped from either.
            if (msgParser.BodyHtml.Length > 0)
                content = msgParser.BodyHtml.Replace("cid:", "");
            else
                content = msgParser.BodyText.Replace("cid:", "");
            // Non-HTML content is HTML-encoded and CRLF breaks become <br>, so "a<b\r\nc" becomes
            // "a&lt;b<br>c".
            if (!msgParser.IsBodyContentHTML)
                content = System.Net.WebUtility.HtmlEncode(content).Replace("\r\n", "<br>");
            var["Email_Body", true] = content;

            StringBuilder attachments = new StringBuilder();

            if (msgParser.MimeEntries != null) {
                foreach (MimeEntry entry in msgParser.MimeEntries) {
                    // Each named MIME entry becomes a viewatt link carrying the message id and the
                    // URL-encoded file name, with the HTML-encoded name as link text, followed by
                    // "; ".
                    if (entry.FileName != "")
                        attachments.Append(String.Format(@"<a href=""/email/viewatt/*/{1}?id={0}&file={1}"">{2}</a>", id, Web.txtEncode(entry.FileName), System.Net.WebUtility.HtmlEncode(entry.FileName))+"; ");
                }
            }
            if (attachments.Length > 0)
                var["Email_Attachments"] = attachments.ToString();
            else
                var["Email_Attachments"] = "";
        }

        /// <summary>
        /// Locates the message in the session ID list and sets first, previous, next and last
        /// links; if the list is absent or lacks the id, the navigator is turned off.
        /// </summary>
        private void SetNavigationBar(Guid gid) {
            if (ClientSession["maillist"] != null) {
                List<Guid> mails = (List<Guid>)(ClientSession["maillist"]);
                int index = mails.IndexOf(gid);
                if (index != -1) {
                    String format = "/" + WebRequest.VDir + "/show?id={0}";
                    var["Email_Navigator"] = "true";

                    // With 5 IDs and index 0 there is no first or previous link, next is the
                    // second ID, last is the fifth, and the indexer reads 1 of 5.
                    if (index >= 1) {
                        var["Email_HAS_MoveFirst"] = "true";
                        var["Email_MoveFirst"] = String.Format(format, mails[0].ToString());
                    } else {
                        var["Email_HAS_MoveFirst"] = "false";
                        var["Email_MoveFirst"] = "";
                    }

                    if (index - 1 >= 0) {
                        var["Email_HAS_MovePrevious"] = "true";
                        var["Email_MovePrevious"] = String.Format(format, mails[index - 1].ToString());
                    } else {
                        var["Email_HAS_MovePrevious"] = "false";
                        var["Email_MovePrevious"] = "";
                    }

                    if (index + 1 < mails.Count) {
                        var["Email_Has_MoveNext"] = "true";
                        var["Email_MoveNext"] = String.Format(format, mails[index + 1].ToString());
                    } else {
                        var["Email_Has_MoveNext"] = "false";
                        var["Email_MoveNext"] = "";
                    }

                    if (index < mails.Count - 1) {
                        var["Email_HAS_MoveLast"] = "true";
                        var["Email_MoveLast"] = String.Format(format, mails[mails.Count - 1].ToString());
                    } else {
                        var["Email_HAS_MoveLast"] = "false";
                        var["Email_MoveLast"] = "";
                    }

                    var["Email_Navigator_Indexer"] = index + 1;
                    var["Email_Navigator_TotalMail"] = mails.Count;
                } else
                    var["Email_Navigator"] = "false";
            } else
                var["Email_Navigator"] = "false";
        }

        /// <summary>
        /// Same return convention as the listing: -1 when unauthenticated, 0 on completion or
        /// error, 1 otherwise; only loop 0, the folder list, is filled here.
        /// </summary>
        public override int Process() {
            if (!WebRequest.IsAuthenticatedOK) 
                return -1;
            
            switch (dnf.Process()) {
                case PageTemplateState.Continue:
                    switch (dnf.LoopIndex) {
                        case 0: //folder list
                            end = folders.Count;
                            if (dnf.ContinueCount < end) {
                                var["Email_Folder"] = folders[dnf.ContinueCount];
                            }
                            break;
                    }
                    if (dnf.ContinueCount == end)
                        dnf.EndTable();
                    break;

                case PageTemplateState.Complete:
                case PageTemplateState.Error:
                    return 0;

                default:
                    break;
            }
            return 1;
        }
    }
}
