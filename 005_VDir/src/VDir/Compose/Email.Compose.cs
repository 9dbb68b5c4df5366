using System;
using System.Collections.Generic;
using System.Text;
using WB.Library;
using WB.Library.Web;
using WB.Library.Mime;
using System.IO;
using WB.Utility;

namespace VDir.Compose
{
    /// <summary>
    /// Compose page. It builds the compose form, keeps the field values across attach and detach
    /// round trips through the session, and sends the mail on postback.
    /// </summary>
    public class Compose : WebApplication
    {
        private WebParam par;
        private TextVariables var;
        private PageTemplate dnf;
        private string[] sent = null;
        /// <summary>
        /// The five form fields are joined with this hex hash string into one session value.
        /// Splitting that value only works where the same hash is computed, and string hash codes
        /// are not guaranteed to match across processes or runtimes.
        /// </summary>
        string sepId = "--THIS IS SEPERATOR FOR FIELDS--".GetHashCode().ToString("X");
        private List<string> folders = new List<string>();

        public Compose()
        {

        }

        public override void ProcessBegin()
        {
            // If authentication fails, nothing is set up, and Process returns -1 through
            // IsAuthenticatedOK.
            if (WebResponse.Authenticate() == false)
                return;

            string to = "";
            string bc = "";
            string bcc = "";
            string subject = "";
            string body = "";
         
            par = new WebParam(WebRequest);
            // Cancel is checked before any session entry or temp file is touched.
            if (par.Exist("btncancel"))
            {
                WebResponse.Redirect("/email/list", true);
                return;
            }

            // SetupComposePage replaces var, so it must run before any text variable is set, or
            // those values are lost.
            SetupComposePage();

            // A reply id takes precedence. Otherwise the fields come from the saved session value
            // or from the query.
            if (par.IsValid("replyid") == false)
                SetTextvarsForAfterAttachment();
            else
                SetTextvarsForRelpy(par["replyid"]);

            // attachinfo holds "id;filename" and needs at least one ';'. The session entry is
            // removed only when the temp file exists, so a missing file leaves it in place.
            if (ClientSession["/email/attachinfo"] != null)
            {
                string info = ClientSession["/email/attachinfo"].ToString();
                string id = info.Split(';')[0];
                string path = DomainUtility.GetDomainTempPath(this.Domain) + "\\" + id + ".webatt";
                if (File.Exists(path))
                {
                    var["EMAIL_ATTACHMENT_ID"] = id;
                    var["EMAIL_ATTACHMENT_FILENAME", true] = info.Split(';')[1];
                    ClientSession.Remove("/email/attachinfo");
                }
                else
                {
                    var["EMAIL_ATTACHMENT_ID"] = "";
                    var["EMAIL_ATTACHMENT_FILENAME"] = "";
                }
            }
            else
            {
                var["EMAIL_ATTACHMENT_ID"] = "";
                var["EMAIL_ATTACHMENT_FILENAME"] = "";
            }

            if (WebRequest.IsPostBack)
            {
                to = par.IsValid("to") ? par["to"] : "";
                bc = par.IsValid("cc") ? par["cc"] : "";
                bcc = par.IsValid("bcc") ? par["bcc"] : "";
                subject = par.IsValid("subject") ? par["subject"] : "";
                // CRLF pairs are stripped from the editor HTML before saving or sending.
                body = par.IsValid("richeditor:text") ? par["richeditor:text"].Replace("\r\n", "") : "";

                if (par.Exist("btnattach"))
                {
                    // The order to, cc, bcc, subject, body must match the indexes read back in
                    // SetTextvarsForAfterAttachment, which accepts exactly five parts.
                    ClientSession.Add("/email/compose", String.Join(sepId, new string[] { to, bc, bcc, subject, body }));
                    WebResponse.Redirect("/email/upload", true);
                    return;
                }
                else if (par.Exist("btndeattach.x") || par.Exist("btndeattach.y"))
                {
                    string attid = par["attid"];
                    ClientSession.Add("/email/compose", String.Join(sepId, new string[] { to, bc, bcc, subject, body }));
                    try
                    {
                        var["EMAIL_ATTACHMENT_ID"] = "";
                        var["EMAIL_ATTACHMENT_FILENAME"] = "";
                        // Path.GetFileName drops any directory part of attid, so the delete stays
                        // inside the domain temp path.
                        File.Delete(DomainUtility.GetDomainTempPath(this.WebDomain) + "\\" + Path.GetFileName(attid) + ".webatt");
                        ClientSession.Remove("/email/attachinfo");
                    }
                    catch
                    {
                    }
                    WebResponse.Redirect("/email/compose", true);
                    return;
                }
                else if (to.Trim().Length > 0)
                {
                    if (par.IsValid("attid") && par.IsValid("attname"))
                    {
                        string srcFile = DomainUtility.GetDomainTempPath(this.WebDomain) + "\\" + Path.GetFileName(par["attid"]) + ".webatt";
                        // The attachment is read before its temp file is deleted. The delete runs
                        // whatever the send outcome, and a failed delete is ignored.
                        sendMail(to, bc, bcc, subject, body, par["attname"], HelperUtility.ReadFile(srcFile));
                        try
                        {
                            File.Delete(srcFile);
                        }
                        catch
                        {
                        }
                    }
                    else
                        sendMail(to, bc, bcc, subject, body, null, null);
                    // sendMail fills sent. If it is null or empty, no recipient was accepted, the
                    // error page is written and nothing is saved to Sent.
                    if (sent != null && sent.Length > 0)
                    {
                        // This swaps in the mailsent template and a new var, so EMAIL_SENT_LIST
                        // must be set after it.
                        SetupSentListPage();
                        var["EMAIL_SENT_LIST"] = String.Join(";<BR>", Array.ConvertAll(sent, System.Net.WebUtility.HtmlEncode));
                    }
                    else
                    {
                        sendError(2, "None of your emails were sent.<br>Please press 'Back' button and check your email addresses.");
                        return;
                    }
                    // The Sent copy is stored only after at least one recipient was accepted.
                    if (par.IsValid("saveSent") && par["saveSent"].Length > 0)
                        SaveInSentFolder(to, bc, bcc, subject, body);
                }
                else
                {
                    sendError(1, string.Format("Your 'To' field is empty.<br><br>Press 'Back' button to goback to the email page and check it.<br>", to));
                    return;
                }
            }
            GetFolders();
            var.Register("Email_Folder_List");
        }

        /// <summary>
        /// Stores a copy in the user's own Sent folder, marked read. An address without '@' gets
        /// "@" plus WebDomain, and one ending in '@' gets WebDomain: "bob" and "bob@" both become
        /// "bob@" + WebDomain.
        /// </summary>
        private void SaveInSentFolder(string to, string bc, string bcc, string subject, string body)
        {
            List<string> rcpts = new List<string>();
            if (to.Length > 0)
                rcpts.AddRange(to.Split(';'));
            if (bc.Length > 0)
                rcpts.AddRange(bc.Split(';'));
            if (bcc.Length > 0)
                rcpts.AddRange(bcc.Split(';'));
            string[] sto = rcpts.ToArray();
            for (int i = 0; i < sto.Length; ++i)
            {
                if (sto[i].IndexOf("@") == -1)
                    sto[i] = sto[i] + "@" + WebDomain;
                else
                    if (sto[i].Split('@')[1].Trim().Length == 0)
                        sto[i] = sto[i] + WebDomain;
            }

            MimeConstructor constructor = new MimeConstructor();
            constructor.To = new string[] { this.UserID + "@" + this.WebDomain };
            constructor.From = String.Join(";", sto);
            constructor.Subject = subject;
            constructor.BodyHtml = body;
            string msg = constructor.ConstructMime();
            // Encoding.ASCII turns every non-ASCII character into '?'.
            byte[] msgData = Encoding.ASCII.GetBytes(msg);
            using (MemoryStream stream = new MemoryStream(msgData))
            {
                MimeParser parser = new MimeParser(stream, false);
                MailMessage eml = new MailMessage(parser);
                eml.To = this.UserID + "@" + this.WebDomain;

                MessageSystem email = new MessageSystem((this.UserID + "@" + this.WebDomain), this.Domain);
                // The stored body is the raw MIME bytes, not the parsed content.
                eml.Body = msgData;
                eml.MsgID = email.MailManager.SaveMessage(eml, "Sent", MessageStatus.Read);
            }
        }

        private void SetupSentListPage()
        {
            var = new TextVariables(false);

            this.dnf = new PageTemplate(@"email\mailsent.htm", this);
            dnf.TextVariables = this.var;
        }

        private void SetupComposePage()
        {
            var = new TextVariables(false);

            this.dnf = new PageTemplate(@"email\compose.htm", this);
            dnf.TextVariables = this.var;
        }
        /// <summary>
        /// Sets HasError, switches to the error template and writes the page at once. Callers
        /// return right after.
        /// </summary>
        private void sendError(int errNumber, string desc)
        {
            HasError = true;
            var = new TextVariables(false);

            this.dnf = new PageTemplate(@"email\error.htm", this);
            dnf.TextVariables = this.var;
            setError(errNumber, desc);
            WebResponse.Write(this.dnf.ResolvePage());
        }

        private void setError(int errNumber, string desc)
        {
            var["EMAIL_ERROR_DESC"] = desc;
            var["EMAIL_ERROR_NUMBER"] = errNumber.ToString();
        }

        /// <summary>
        /// Returns null for an empty line. ';' takes precedence: "a;b,c" splits only on ';'. Empty
        /// entries are skipped, and a missing domain is filled from WebDomain, so "a,,b" gives "a@"
        /// + WebDomain and "b@" + WebDomain.
        /// </summary>
        private string[] GetRcpts(string line)
        {
            if (line.Length == 0)
                return null;
            string[] strings;
            if (line.IndexOf(";") == -1)
            {
                if (line.IndexOf(",") == -1)
                    strings = new string[] { line };
                else
                    strings = line.Split(',');
            }
            else
                strings = line.Split(';');

            List<string> recipents = new List<string>();
            for (int i = 0; i < strings.Length; ++i)
            {
                if (strings[i].Length == 0)
                    continue;
                if (strings[i].IndexOf("@") == -1)
                    strings[i] = strings[i] + "@" + WebDomain;
                else
                    if (strings[i].Split('@')[1].Trim().Length == 0)
                        strings[i] = strings[i] + WebDomain;
                recipents.Add(strings[i]);
            }
            return recipents.ToArray();
        }
        private void sendMail(string to, string bc, string bcc, string subject, string body, string attFileName, byte[] attFileData)
        {
            string[] recipents = GetRcpts(to);
            string[] ccs = GetRcpts(bc);
            string[] bces = GetRcpts(bcc);

            MimeConstructor constructor = new MimeConstructor();
            constructor.To = recipents;
            constructor.Cc = ccs;
            constructor.BCc = bces;
            constructor.From = UserID + "@" + WebDomain;
            constructor.Subject = subject;
            constructor.BodyHtml = body;
            constructor.Body = Web.RemoveHtmlTags(body, true);
            if (attFileName != null && attFileData != null && attFileData.Length > 0)
            {
                constructor.Attachments.Add(new Attachment(attFileName, attFileData));
            }

            string msg = constructor.ConstructMime();
            byte[] msgData = Encoding.ASCII.GetBytes(msg);


            using (MemoryStream stream = new MemoryStream(msgData))
            {
                MimeParser parser = new MimeParser(stream, false);
                MailDistributer distributer = new MailDistributer(parser, parser.GetAllReceivers(), this.WB, this.Domain);
                distributer.Distribute();
                // Holds the addresses the distributer reports as sent. ProcessBegin treats null or
                // empty as total failure.
                sent = distributer.Sent;
            }
        }


        private bool IsLocalDomain(string dom)
        {
            return WB.Management.Domain.IsLocalDomainOrAlias(dom);
        }

        private void GetFolders()
        {
            MessageSystem email = new MessageSystem(UserID, Domain);
            email.MakeSure();
            string[] strings = email.FolderManager.GetFolders();
            folders.Clear();
            folders.AddRange(strings);
            var["Email_Current_Mailbox"] = "";
        }

        private void SetTextvarsForRelpy(string id)
        {
            MessageSystem email = new MessageSystem(UserID, Domain);
            byte[] bMsg = email.MailManager.ReadMessage(id);
            MimeParser mimeParser = new MimeParser(bMsg, EMimeContent.OnlyHtml);
            var["EMAIL_EDITOR_SUBJECT", true] = "Re:" + mimeParser.Subject;
            var["EMAIL_EDITOR_TO", true] = GetEmail(mimeParser.From);
            if (mimeParser.BodyHtml.Length > 0)
            {
                var["EMAIL_EDITOR_TEXT"] = GetCorrectedBody(mimeParser.From, mimeParser.BodyHtml);
            }
            else
            {
                // NUL characters are removed from the plain-text body before quoting.
                var["EMAIL_EDITOR_TEXT"] = GetCorrectedBody(mimeParser.From, mimeParser.BodyText.Replace("\0", ""));
            }
        }


        /// <summary>
        /// Wraps the original body in a quoted block, then entity-encodes the whole result. '&amp;'
        /// is replaced first so the entities added by the later replacements are not encoded twice.
        /// The sender's angle brackets become parentheses before formatting.
        /// </summary>
        private string GetCorrectedBody(string from, string body)
        {
            StringBuilder sb = new StringBuilder();
            string strFormat = "<div><b><i>{0}</b></i> wrote:<BLOCKQUOTE style=\"PADDING-LEFT: 5px; MARGIN-LEFT: 5px; BORDER-LEFT: #1010ff 2px solid\">{1}</BLOCKQUOTE></div>";
            sb.Append(string.Format(strFormat, from.Replace("<", "(").Replace(">", ")"), body));
            sb.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
            sb.Replace("\"", "&quot;");
            sb.Replace("'", "&#39;");
            return sb.ToString();
        }

        /// <summary>
        /// "Ann &lt;a@b&gt;" gives "a@b". Input without '&lt;' is returned as is. A missing '&gt;'
        /// or a null input throws inside the try and yields "".
        /// </summary>
        private string GetEmail(string str)
        {
            try
            {
                int index = str.IndexOf('<');
                if (index == -1)
                    return str;
                int index2 = str.IndexOf('>', index);
                return str.Substring(index + 1, index2 - index - 1);
            }
            catch
            {
            }
            return "";
        }


        /// <summary>
        /// Called repeatedly by the page engine: 1 means call again, 0 means complete, -1 means not
        /// authenticated. In loop 0, ContinueCount indexes folders, and the table is ended once it
        /// reaches the folder count.
        /// </summary>
        public override int Process()
        {
            if (WebRequest.IsAuthenticatedOK == false)
                return -1;
            switch (dnf.Process())
            {
                case PageTemplateState.Continue:
                    if (dnf.LoopIndex == 0 && dnf.ContinueCount < folders.Count)
                    {
                        var["Email_Folder"] = folders[dnf.ContinueCount];
                    }
                    if (dnf.ContinueCount == folders.Count)
                        dnf.EndTable();
                    break;

                case PageTemplateState.Complete:
                    return 0;
            }
            return 1;
        }

        /// <summary>
        /// Restores the fields from the session value saved before an attach or detach, falling
        /// back to query parameters. The session entry is removed after reading, so it is restored
        /// only once. A part count other than five clears every field.
        /// </summary>
        private void SetTextvarsForAfterAttachment()
        {
            if (ClientSession["/email/compose"] == null)
            {

                var["EMAIL_EDITOR_TEXT", true] = par.IsValid("body") ? par["body"] : "";
                var["EMAIL_EDITOR_TO", true] = par.IsValid("to") ? par["to"] : "";
                var["EMAIL_EDITOR_BC", true] = par.IsValid("bc") ? par["bc"] : "";
                var["EMAIL_EDITOR_BCC", true] = par.IsValid("bcc") ? par["bcc"] : "";
                var["EMAIL_EDITOR_SUBJECT", true] = par.IsValid("subject") ? par["subject"] : "";
            }
            else
            {
                string str = ClientSession["/email/compose"].ToString();
                Splitter splitter = new Splitter(str);
                string[] bodies = splitter.GetContent(sepId);
                if (bodies.Length != 5)
                {
                    var["EMAIL_EDITOR_TEXT"] = "";
                    var["EMAIL_EDITOR_TO"] = "";
                    var["EMAIL_EDITOR_BC"] = "";
                    var["EMAIL_EDITOR_BCC"] = "";
                    var["EMAIL_EDITOR_SUBJECT"] = "";
                }
                else
                {
                    var["EMAIL_EDITOR_TO", true] = bodies[0];
                    var["EMAIL_EDITOR_BC", true] = bodies[1];
                    var["EMAIL_EDITOR_BCC", true] = bodies[2];
                    var["EMAIL_EDITOR_SUBJECT", true] = bodies[3];
                    var["EMAIL_EDITOR_TEXT", true] = bodies[4];
                }
                ClientSession.Remove("/email/compose");
            }
        }

        public override void ProcessEnd()
        {
            // Clears the send result so a reused instance starts the next request empty.
            sent = null;
        }
    }
}
