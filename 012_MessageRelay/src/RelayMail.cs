/*
 * Relays one queued mail file to its recipients over SMTP on a background thread and reports the
 * outcome. Deliver starts MailRelay, which sends the parsed MIME buffer through SMTP_Client using
 * the system DNS servers and collects its errors. On errors it writes non-delivery notices into
 * the local sender's mailbox and moves the file to the domain Retry folder; otherwise it deletes
 * the file. The entry in the shared dictionary, keyed by file name and locked on itself, is then
 * removed, and SentError or SentSuccessful is raised; DeliverAbort follows the same cleanup when
 * it stops the thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using WB.Library.Net;
using WB.Library;
using WB.Library.Mime;


namespace MessageRelay
{
    public class RelayMail : IDisposable
    {
        private string _domain;
        private WaitedMail _mail;
        private WB.Library.Service.WBPluginBase _plugin;
        private DateTime _startTime;
        /// <summary>
        /// Stays null until a send has finished; it is then copied from the client's Errors.
        /// </summary>
        private SMTP_Error[] _errors;
        /// <summary>
        /// Shared with other instances; every removal locks the dictionary itself.
        /// </summary>
        private Dictionary<string, RelayMail> _relayMailDic;
        private Thread th;
        private MemoryStream _ms;
        private SMTP_Client _sc;
        private WB.Library.IWBServer _wb;

        public event EventHandler SentSuccessful;
        public event EventHandler SentError;
        
        public RelayMail(WaitedMail msg, System.String dom, WB.Library.IWBServer wb, WB.Library.Service.WBPluginBase plugin, 
            Dictionary<string, RelayMail> relayMailDic)
        {
            _wb = wb;
            _mail = msg;
            _domain = dom;
            _plugin = plugin;
            // Captured at construction and exposed through the DateTime property.
            _startTime = DateTime.Now;
            _relayMailDic = relayMailDic;
        }

        public string Domain
        {
            get
            {
                return _domain;
            }
        }

        public DateTime DateTime
        {
            get
            {
                return _startTime;
            }
        }
        public WaitedMail Mail
        {
            get
            {
                return _mail;
            }
        }
        public SMTP_Error[] Errors
        {
            get
            {
                return _errors;
            }
        }
        /// <summary>
        /// Acts only when Deliver has started the thread and it is still running. Whatever the
        /// abort does, the finally block logs, removes the dictionary entry and raises SentError.
        /// </summary>
        public void DeliverAbort()
        {
            
            if (th != null)
            {
                if (th.IsAlive)
                {
                    try
                    {
                        th.Abort();
                    }
                    catch
                    {
                        
                    }
                    finally
                    {
                        _wb.Audit.WriteError(1, "messageservice.library.dll", "SMTP Mail Delivery Aborted: Error", "File: " + _mail.File);
                        try
                        {
                            lock (_relayMailDic) _relayMailDic.Remove(_mail.FileInfo.Name);
                        }
                        catch
                        {
                        }
                        if (SentError != null)
                            SentError(this, EventArgs.Empty);
                    }
                }
            }
        }
        /// <summary>
        /// A null or empty array makes MailRelay send to every receiver parsed from the MIME file.
        /// As a background thread it does not keep the process alive.
        /// </summary>
        public void Deliver(string[] affecteds)
        {
            th = new Thread(new ParameterizedThreadStart(MailRelay));
            th.IsBackground = true;
            th.Priority = ThreadPriority.Lowest;
            th.Start(affecteds);
          
                
        }
        /// <summary>
        /// Reads the primary and secondary DNS server options from WBMain.wbmsg.
        /// </summary>
        private string[] GetDNSOfSystem()
        {
            XmlMessageFile xf = new XmlMessageFile("WBMain.wbmsg");
            return new string[] { xf.GetString(OptionType.Server, "dns"), xf.GetString(OptionType.Server, "dns2")  };
        }
        private void MailRelay(System.Object affecteds)
        {
            _sc = new SMTP_Client(_wb);
            _sc.DnsServers = GetDNSOfSystem();
            string[] aff = affecteds as string[];
            if (aff == null || aff.Length == 0) //Not specified
                aff = GetReceiverList(_mail.MimeFile);
            // Closed in the finally below and again by Dispose.
            _ms = new MemoryStream(_mail.MimeFile.Buffer);
            try
            {
                string frm = GetEmail(_mail.MimeFile.From);
                try
                {
                    // Exceptions from Send are swallowed; the result is judged only from the
                    // client's Errors.
                    _sc.Send(aff, frm, _ms);
                }
                catch
                {
                }
                _errors = _sc.Errors;
                // A single error entry is enough to send the whole file to Retry and notify the
                // sender.
                bool bHadErrors = (_errors != null && _errors.Length > 0);
                try
                {
                    if (bHadErrors)
                        SendUndeliveredEmails(_sc.Errors);
                }
                catch
                {
 
                }
                MoveFileToProperFolder(bHadErrors);
            }
            catch
            {
                
            }
            finally
            {
                _ms.Close();
            }
            // Runs after the file has been moved or deleted, so the entry stays in the dictionary
            // while the file is still in use.
            lock (_relayMailDic) _relayMailDic.Remove(_mail.FileInfo.Name);
            // When Errors is null, neither event is raised.
            if (_sc.Errors != null)
            {
                if (_sc.Errors.Length > 0)
                {
                    if (SentError != null)
                        SentError(this, EventArgs.Empty);
                }
                else if(SentSuccessful != null)
                    SentSuccessful(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// The Retry path is the domain path plus \Mailbox\Retry. On failure, a file of the same
        /// name already in Retry is replaced, and the status becomes SendFail even if the move
        /// fails, which is only logged. On success, the status is set to Sent before the delete; if
        /// File.Delete throws, the exception reaches MailRelay's catch and the information entry is
        /// not written.
        /// </summary>
        private void MoveFileToProperFolder(bool hadError)
        {
            string domainPath = DomainUtility.GetDomainPath(_domain);
            string retryFolder = domainPath + @"\Mailbox\Retry";
            if (hadError)
            {
                if (!Directory.Exists(retryFolder))
                    Directory.CreateDirectory(retryFolder);
                try
                {
                    //If file is already in Retry folder, delete by the same name
                    
                    if (File.Exists(retryFolder + @"\" + _mail.FileInfo.Name))
                        File.Delete(retryFolder + @"\" + _mail.FileInfo.Name);
                    File.Move(_mail.File, retryFolder + @"\" + _mail.FileInfo.Name);
                }
                catch (Exception c)
                {
                    _wb.Audit.WriteError(_plugin, 2, "messageservice.library.dll", "Error in removing file: " + _mail.File, c.Message);
                }
                _mail.Status = RelayMailStatus.SendFail;
            }
            else
            {
                _mail.Status = RelayMailStatus.Sent;
                File.Delete(_mail.File);
                _wb.Audit.WriteInformation(_plugin, 3, "messageservice.library.dll", "SMTP Client sent mail successfully.", "From: " + GetEmail(_mail.MimeFile.From) + " To: " + string.Join(";", GetReceiverList(_mail.MimeFile)));
            }
        }
        private void SendUndeliveredEmails(SMTP_Error[] errs)
        {
            Accounting ac;
            
            for (int i = 0; i < errs.Length; i++)
            {
                MimeParser mp = _mail.MimeFile;
                FileInfo fi = _mail.FileInfo;
                string mailFrom = GetEmail(mp.From);
                string[] arr = mailFrom.Split('@');
                if (arr.Length != 2)
                {
                    continue;
                }
                ac = new Accounting(arr[1]);
                if (!ac.IsUserExist(arr[0]))
                    continue;
                _wb.Audit.WriteError(_plugin, 4, "messageservice.library.dll", "Undelivered email from " + fi.Name + " - " + errs[i].ErrorText, string.Join(";", errs[i].AffectedEmails));

                MessageSystem ms = new MessageSystem(arr[0], arr[1]);
                StringBuilder sb = new StringBuilder();
                sb.Append("The following message could not be delivered:");
                sb.Append("\r\n");
                sb.Append("\r\n");
                sb.Append("Date: ");
                sb.Append(mp.MessageDate.ToString());
                sb.Append("\r\n");
                sb.Append("Subject: ");
                sb.Append((mp.Subject ?? "").Replace("<", "[").Replace(">", "]"));
                sb.Append("\r\n");
                sb.Append("Affected: " + string.Join(";", errs[i].AffectedEmails).Replace("<", "[").Replace(">", "]"));
                sb.Append("\r\n");
                sb.Append("Error Type: " + errs[i].ErrorType.ToString());
                sb.Append("\r\n");
                sb.Append("Error: " + errs[i].ErrorText.Replace("<", "[").Replace(">", "]"));
                sb.Append("\r\n");
                // Uses the file name with the extension text removed; Replace removes every
                // occurrence of that text.
                sb.Append("Ticket number: " + fi.Name.Replace(fi.Extension, ""));
                sb.Append("\r\n");
                sb.Append("\r\n");
                sb.Append("\r\n");
                sb.Append("Message Header:\r\n " + mp.Headers.Replace("<", "[").Replace(">", "]"));
                // The notice comes from MessageDelivery at the relay's own domain. A failed
                // placement is only logged and is not retried.
                bool bSent = ms.MailManager.PutMessageInMailBox("MessageDelivery@" + _domain, "Undelivered Message", sb.ToString().Replace("\r\n", "<br>"));
                if (!bSent)
                    _wb.Audit.WriteError(_plugin, 5, "messageservice.library.dll", "Undelivery service: Error for " + fi.Name, "Could not send undelivery notification to " + mp.From);
            }
        }
        
        private string[] GetReceiverList(MimeParser mp)
        {
            return mp.GetAllReceivers();
        }
        private string GetEmail(string str)
        {
            int start, end;
            try
            {
                start = str.IndexOf("<");
                if (start == -1)
                {
                    return str;
                }
                end = str.IndexOf(">", start);
                return str.Substring(start + 1, end - start - 1);
            }
            catch
            {
             
            }
            return "";
        }
        /// <summary>
        /// Returns the trimmed text between the first and second '@'. For "a@b@c" it returns "b",
        /// and it returns "" when there is no '@'.
        /// </summary>
        private string GetDomain(string str)
        {
            if (str.IndexOf("@") == -1)
                return "";
            return str.Split('@')[1].Trim();
        }
        /// <summary>
        /// Closes the buffer stream only if MailRelay has created it.
        /// </summary>
        public void Dispose()
        {
            if (_ms != null)
                _ms.Close();
        }
    }
}
