/*
 * Renders a paged mailbox listing for the authenticated user and applies list actions posted back
 * from that page. ProcessBegin first handles a postback (move, delete, or a read/flag mark on the
 * selected mails). It then fetches the chosen view of the mailbox, cuts one page from it, fills
 * the template variables and loads the folder names. Process is then called repeatedly to step the
 * template's loops, filling one folder name or one message row per step from the fields set in
 * ProcessBegin. GetMessages also stores the IDs of every message in the view in the client session
 * under "maillist", which the message viewer reads for its navigation links.
 */
using System;
using System.Collections.Generic;
using WB.Library.Web;
using WB.Library;
using WB.Utility;
namespace VDir.List{
    public class List:WebApplication{
        /// <summary>
        /// Holds only the current page of messages, as cut by pd; Process indexes it by the
        /// template's row counter.
        /// </summary>
        private List<Object> messages = new List<object>();
        private List<String> folders = new List<String>();
        private WebParam par;
        private TextVariables var;
        private PageTemplate dnf;
        private PagingData pd;
        private String mailbox;
        private String what;
        /// <summary>
        /// Row count of the template loop being filled; Process ends the table when the row counter
        /// reaches it.
        /// </summary>
        private int end;

        public List() {
        }

        public override void ProcessBegin() {
            if (!WebResponse.Authenticate())
                return;
            par = new WebParam(WebRequest);
            
            // Actions run before the listing is built, so the page shown afterwards already
            // reflects moves, deletes and marks.
            if (WebRequest.IsPostBack) {
                ZalriNex.CMailAction mailAction = new ZalriNex.CMailAction(par);
                if (mailAction.isActionExist())
                {
                    string[] mails = mailAction.GetSelectedMails();
                    String action = mailAction.GetAction();
                    String moveToFolder = mailAction.GetMoveToFolder();
                    // The action and target folder are joined with '#' so DoMailAction can split
                    // them again; an empty action skips the call entirely.
                    if (action != "" && !DoMailAction(mails, action + "#" + moveToFolder))
                        SendError();
                }
                else if (!string.IsNullOrEmpty(mailAction.GetMark()))
                {
                    // A mark is only checked when no action exists; the mark name is lower-cased
                    // to match DoMailMark's cases.
                    string[] mails = mailAction.GetSelectedMails();
                    if (!DoMailMark(mails, mailAction.GetMark().ToLower()))
                        SendError();
                }
            }

            var = new TextVariables(false);
            dnf = new PageTemplate(@"email\email.htm", this);
            dnf.TextVariables = var;
            var.Register("Email_Folder_List", "Email_List");

            // A missing or empty mailbox parameter falls back to Inbox.
            if (par["mailbox"] == null || par["mailbox"].Length == 0) 
                mailbox = "Inbox";
            else 
                mailbox = par["mailbox"];
            
            // GetMessages must run before the move-to list is built, because it sets the
            // Email_Current_Mailbox variable read just below.
            GetMessages();
            GetFolders();

            List<String> foldersCopy = new List<string>();
            foldersCopy.AddRange(folders.ToArray());
            // The current mailbox is dropped from the move targets and a prompt entry is put
            // first; -1 is passed as the selected index.
            foldersCopy.Remove(var["Email_Current_Mailbox"].ToString());
            foldersCopy.Insert(0, "Move to folder...");
            var["Email_Combo_MoveToFolder"] = HTMLCreator.CreateComboOptions(foldersCopy.ToArray(), -1);
        }
        
        /// <summary>
        /// Builds the message array for the requested view and mailbox, pages it, and publishes the
        /// paging and view variables.
        /// </summary>
        private void GetMessages() {
            MessageSystem system = new MessageSystem(UserID, Domain, false);
            system.MakeSure();

            MailMessage[] msgs = null;

            what = "0";
            // With no view parameter the view is the empty string, which falls to the default
            // branch and lists every mail in the mailbox.
            if (par["view"] == null || par["view"].Length == 0) 
                what = "";
            else 
                what = par["view"];

            switch (what) {
                // View 0 concatenates unread-and-flagged mails followed by unread mails.
                case "0":
                    MailMessage[] unreadFlagged = system.MailManager.GetMails(MessageStatus.NotSeen
                        | MessageStatus.Flagged, mailbox);
                    MailMessage[] unread = system.MailManager.GetMails(MessageStatus.NotSeen, mailbox);
                    List<MailMessage> both = new List<MailMessage>();
                    both.AddRange(unreadFlagged); both.AddRange(unread);
                    msgs = both.ToArray();
                    break;

                case "1":
                    msgs = system.MailManager.GetMails(mailbox);
                    break;

                // View 2 concatenates unread flagged mails with seen flagged mails.
                case "2":
                    unreadFlagged = system.MailManager.GetMails(MessageStatus.NotSeen
                        | MessageStatus.Flagged, mailbox);
                    MailMessage[] readFlagged = system.MailManager.GetMails(MessageStatus.SeenMask
                        | MessageStatus.Flagged, mailbox);
                    List<MailMessage> flagged = new List<MailMessage>();
                    flagged.AddRange(unreadFlagged); flagged.AddRange(readFlagged);
                    msgs = flagged.ToArray();
                    break;

                default:
                    msgs = system.MailManager.GetMails(mailbox);
                    break;
            }

            // Page size is read before paging and the page number after it, since getRequestPage
            // checks the page against pd.PageCount.
            int pageSize = getRequestPageSize();
            pd = new PagingData(msgs, pageSize);
            int page = getRequestPage();

            // objs may be null, in which case messages stays empty.
            Object[] objs = pd.GetPage(page);
            messages.Clear();
            if (objs != null)
                messages.AddRange(objs);
            
            setPagingVars();

            var["Email_Current_View", true] = what;
            var["Email_Current_Mailbox", true] = mailbox;

            // The session list holds the IDs of the whole view, not just this page, in the same
            // order as msgs; an empty view removes the key.
            if (msgs.Length > 0) {
                List<Guid> msgIDs = new List<Guid>();
                foreach (MailMessage msg in msgs) msgIDs.Add(msg.ID);
                ClientSession["maillist"] = msgIDs;
            } else
                ClientSession.Remove("maillist");
        }

        /// <summary>
        /// Position is zero-based: at Position 2 with 5 pages the index shows 3 of 5, Prev links to
        /// page 1, Next to page 3, First to 0 and Last to 4. HasNext and HasPrevious are
        /// lower-cased to "true" or "false" for the template.
        /// </summary>
        private void setPagingVars() {
            var["Email_Current_PagingIndex"] = pd.Position + 1;
            var["Email_Current_PagingMax"] = pd.PageCount;
            var["Email_Current_PagingNext"] = pd.HasNext.ToString().ToLower();
            var["Email_Current_PagingPrev"] = pd.HasPrevious.ToString().ToLower();

            // Each link repeats the encoded view and mailbox and the page size, so the next
            // request rebuilds the same listing.
            String urlformat = "/" + WebRequest.VDir + "/list/?view={0}&mailbox={1}&page={2}&pagesize={3}";
            int pagesize = getRequestPage();
            pagesize = getRequestPageSize();
            var["Email_Current_UrlPrev"] = string.Format(urlformat, Web.txtEncode(what), Web.txtEncode(mailbox), pd.Position - 1, pagesize);
            var["Email_Current_UrlNext"] = string.Format(urlformat, Web.txtEncode(what), Web.txtEncode(mailbox), pd.Position + 1, pagesize);
            var["Email_Current_UrlFirst"] = string.Format(urlformat, Web.txtEncode(what), Web.txtEncode(mailbox), 0, pagesize);
            var["Email_Current_UrlLast"] = string.Format(urlformat, Web.txtEncode(what), Web.txtEncode(mailbox), pd.PageCount - 1, pagesize);
        }

        /// <summary>
        /// Replaces the folders field with the user's current folder names; the local array shadows
        /// the field, hence this.folders.
        /// </summary>
        private void GetFolders() {
            MessageSystem system = new MessageSystem(UserID, Domain);
            system.MakeSure();
            String[] folders = system.FolderManager.GetFolders();
            this.folders.Clear();
            this.folders.AddRange(folders);
        }

        /// <summary>
        /// Returns -1 when unauthenticated, 0 once the template completes or fails, and 1
        /// otherwise.
        /// </summary>
        public override int Process() {
            if (!WebRequest.IsAuthenticatedOK) 
                return -1;

            switch (dnf.Process()) {
                case PageTemplateState.Continue:
                    switch (dnf.LoopIndex) {
                        // Loop 0 fills one folder name per step, indexed by the template's
                        // ContinueCount.
                        case 0: //folder list
                            end = folders.Count;
                            if (dnf.ContinueCount < end) {
                                var["Email_Folder"] = folders[dnf.ContinueCount];
                            }
                            break;

                        // Loop 1 fills one message row per step, bounded by the number of items on
                        // the current page.
                        case 1: //message list
                            end = pd.PageItemsCount;
                            if (dnf.ContinueCount < end) {
                                // An empty page ends the table at once instead of indexing
                                // messages.
                                if (messages.Count == 0) {
                                    dnf.EndTable();
                                    break;
                                }

                                MailMessage msg = (MailMessage)messages[dnf.ContinueCount];

                                if (msg != null) {
                                    var["Email_ID"] = msg.ID;
                                    var["Email_Sender", true] = msg.From;
                                    string subject = msg.Topic.Trim();
                                    // A blank or whitespace-only topic is shown as [None].
                                    var["Email_Subject", true] = (subject.Length == 0) ? "[None]" : subject;
                                    var["Email_Date"] = msg.Date.ToShortDateString();
                                    // Size in kilobytes to one decimal: 2560 bytes gives 2.5.
                                    var["Email_Size"] = (msg.Size / 1024m).ToString("F1");

                                    MessageStatus status = msg.Status;
                                    // Any seen bit selects the read row style; the Flagged bit
                                    // adds an asterisk.
                                    var["Email_Read"] = ((status & MessageStatus.SeenMask) > 0) ? "TR_READ" : "TR_UNREAD";
                                    var["Email_Flaged"] = ((status & MessageStatus.Flagged) > 0) ? "*" : "";
                                }
                            }
                            break;
                    }

                    // Reaching the row count closes the current loop's table.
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

        /// <summary>
        /// Clears the row bound and resets the template if one was created; ProcessEnd calls this
        /// after each request.
        /// </summary>
        public void ResetPage() {
            end = 0;
            if (dnf != null)
                dnf.Reset();
        }

        public override void ProcessEnd() {
            ResetPage();
        }

        /// <summary>
        /// Dispatches a lower-cased mark name to the matching mail manager call; an unknown mark
        /// returns true, so no error is sent.
        /// </summary>
        private bool DoMailMark(String[] mails, String action) {
            switch (action) {
                case "read":
                    return ReadMails(mails);
                case "unread":
                    return UnreadMails(mails);
                case "flag":
                    return FlagMails(mails);
                case "unflag":
                    return UnflagMails(mails);
                
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Splits the combined action string built in ProcessBegin; only delete and moveok change
        /// mail, while compose or an unknown action returns true.
        /// </summary>
        private bool DoMailAction(String[] mails, String action) {
            String a = action.Split('#')[0];
            String folderName = action.Split('#')[1];

            switch (a.ToLower()) {
                case "compose":
                    break;
                case "delete":
                    return DeleteMails(mails);
                case "moveok":
                    return MoveMails(mails, folderName);
                default:
                    break;
            }
            return true;
        }

        private void SendError() { }

        private bool FlagMails(String[] mails) {
            MessageSystem system = new MessageSystem(UserID, Domain);
            return system.MailManager.MarkAsFlag(mails);
        }

        private bool ReadMails(String[] mails) {
            MessageSystem system = new MessageSystem(UserID, Domain);
            return system.MailManager.MarkAsRead(mails);
        }

        private bool UnreadMails(String[] mails) {
            MessageSystem system = new MessageSystem(UserID, Domain);
            return system.MailManager.MarkAsUnread(mails);
        }

        private bool UnflagMails(String[] mails) {
            MessageSystem system = new MessageSystem(UserID, Domain);
            return system.MailManager.MarkAsUnflag(mails);
        }

        /// <summary>
        /// An empty selection returns false; the mailbox parameter, or Inbox when it is absent,
        /// names where the mails are deleted from.
        /// </summary>
        private bool DeleteMails(String[] mails) {
            if (mails.Length == 0)
                return false;
            String mailbox = par.IsValid("mailbox") ? par["mailbox"] : "Inbox";
            MessageSystem system = new MessageSystem(UserID, Domain);
            return system.MailManager.DeleteMails(mails, mailbox);
        }

        private bool MoveMails(String[] mails, String folder) {
            MessageSystem system = new MessageSystem(UserID, Domain);
            return system.MailManager.MoveMails(mails, folder);
        }
        
        /// <summary>
        /// Defaults to 15 when absent; any given value is floored at 10, so "5" gives 10, and "abc"
        /// parses as 0 and also becomes 10.
        /// </summary>
        private int getRequestPageSize() {
            int size;

            if (!par.IsValid("pagesize")) {
                size = 15;
            } else {
                String sSize = par["pagesize"];
                if (HelperUtility.IsNumber(sSize))
                    size = int.Parse(sSize);
                else
                    size = 0;
                if (size < 10) size = 10;
            }
            return size;
        }

        /// <summary>
        /// Defaults to 0; a non-number, a negative page or one at or past pd.PageCount also gives
        /// 0, so page 7 with 3 pages shows page 0. pd must be set before this is called.
        /// </summary>
        private int getRequestPage() {
            int page;

            if (!par.IsValid("page")) {
                page = 0;
            } else {
                String sPage = par["page"];
                if (HelperUtility.IsNumber(sPage))
                    page = int.Parse(sPage);
                else
                    page = 0;
                if (page >= pd.PageCount || page < 0) page = 0;
            }
            return page;
        }
    }
}
