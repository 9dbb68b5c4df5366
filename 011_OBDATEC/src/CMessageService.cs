/*
 * Runs an SMTP relay plugin with two jobs: it answers the SMTP server's validation events, and it
 * sends queued outgoing mail from the domain's SmtpOut folder through RelayMail workers.
 * OnInitialize finds the SMTP event source, and OnStart clears the 'Current' list, attaches the
 * handlers, schedules trash cleanup and starts the background MainLoop thread. OnStop undoes these
 * steps. MainLoop and the RelayMail completion handlers share _relayMailDictionary, which caps how
 * many deliveries run at once. They also share two stored lists per domain: 'Current' holds mails
 * being delivered, and 'Failed' holds the recipients that could not be reached, so a retry goes
 * only to those recipients.
 */
using System;
using OBDATEC;
using System.IO;
using WB.Library;
using WB.Library.Control;
using System.Collections;
using WB.Library.Service;
using System.Collections.Generic;
using WB.Library.Mime;
using WB.Library.Net;
using WB.Library.MessageRelay.DAL;
using WB.Library.MessageRelay.DAL.Data;
using WB.Library.MessageRelay.DAL.Manager;
using WB.Library.MessageRelay.DAL.Connector;
using WB.Library.MessageRelay;
using MessageRelay;
using SmtpServer;
using WB.Utility;
using System.Threading;
using System.Text;

namespace OBDATEC
{
/// <summary>
/// Plugin that the host drives through OnInitialize, OnStart, OnStop, OnSetting and OnAbout, and
/// that raises SentError and SentSuccessful for each finished relay attempt.
/// </summary>
public class CMessageService : WBPluginBase, IMessageService
{
  #region Global Variables
  /// <summary>
  /// Background thread running MainLoop; created in OnStart and aborted in OnStop.
  /// </summary>
  Thread smtpOutThread;
  /// <summary>
  /// Age in days past which Trash messages are deleted permanently by EmptyTrashFolder.
  /// </summary>
  int _emptyTrashOlderThan = 10;
  /// <summary>
  /// In-flight relays keyed by queue file name. MainLoop uses its Count as the concurrency cap and
  /// its keys to skip files already being sent. This class never removes entries, but the
  /// dictionary is passed to each RelayMail.
  /// </summary>
  Dictionary<String, RelayMail> _relayMailDictionary = new Dictionary<String, RelayMail>();
  /// <summary>
  /// Event source found in OnInitialize; stays null if the registered object is not an ISmtpEvents,
  /// and then no SMTP handlers are attached.
  /// </summary>
  SmtpServer.ISmtpEvents _smtpEvents = null;
  /// <summary>
  /// Kept so that OnStop can unregister the same delegate instance from the reminder service and
  /// can tell whether a reminder was registered.
  /// </summary>
  EventHandler _emptyTrash = null;
  #endregion
  #region Constructor
  /// <summary>
  /// Fills in the plugin description shown by the host and names two libraries through
  /// AddDependency.
  /// </summary>
  public CMessageService()
    : base()
  {
    this.Info.Company = "Belvelor";
    this.Info.Name = "Message Service";
    this.Info.Version = "1.0.0";
    this.Info.Copyright = "(c) June, 23 2003";
    this.Info.Description = "SMTP Internet Relay";
    this.Info.Developer = "Sam Carter, Sam_Carter@mail.example";
    this.Info.Configuration = "SmtpServer.wbmsg";

    AddDependency("smtpserver.dll");
    AddDependency("pop3server.dll");
  }
  #endregion
  #region OnInitialize
  public override MethodState OnInitialize()
  {
    WB.Audit.WriteInformation(this, 1, "messageservice.dll", "Message Service", "SessionID: " + Session.ID);
    // Subscribed here rather than in OnStart, so folder checks run for domains that load even
    // before the service starts.
    WB.Management.Domain.DomainLoaded += new EventHandler(WB_DomainLoaded);
    // The `as` cast yields null when the event object is missing or of another type, which turns
    // HandleEvents and ReleaseEvents into no-ops.
    _smtpEvents = WB.Management.Module.GetRegisteredEvent("SMTP Server", Session) as SmtpServer.ISmtpEvents;
    return MethodState.Success;
  }

  /// <summary>
  /// Attaches every SMTP validation and logging handler. Exceptions are swallowed, so a failure
  /// partway leaves the handlers attached so far in place.
  /// </summary>
  private void HandleEvents()
  {
    if (_smtpEvents != null)
    {
      try
      {
        _smtpEvents.MailSavedForLocal += new System.EventHandler(obj_MailSavedForLocal);
        _smtpEvents.MailSavedForRelay += new System.EventHandler(obj_MailSavedForRelay);
        _smtpEvents.ValidateSender += new SmtpServer.ValidateSenderEventHandler(obj_ValidateSender);
        _smtpEvents.ValidateReceiver += new SmtpServer.ValidateReceiverEventHandler(obj_ValidateReceiver);
        _smtpEvents.ValidateIncomingIP += new SmtpServer.ValidateIncomingIPEventHandler(obj_ValidateIncomingIP);
        _smtpEvents.ValidateMailBoxSize += new SmtpServer.ValidateMailBoxSizeEventHandler(obj_ValidateMailBoxSize);
        _smtpEvents.CommandStarted += new SmtpServer.CommandStartedEventHandler(obj_CommandStarted);
      }
      catch
      {
      }
    }
  }
  /// <summary>
  /// Detaching works with new delegate instances because delegates compare equal when they have the
  /// same target and method.
  /// </summary>
  private void ReleaseEvents()
  {
    if (_smtpEvents != null)
    {
      try
      {
        _smtpEvents.MailSavedForLocal -= new System.EventHandler(obj_MailSavedForLocal);
        _smtpEvents.MailSavedForRelay -= new System.EventHandler(obj_MailSavedForRelay);
        _smtpEvents.ValidateSender -= new SmtpServer.ValidateSenderEventHandler(obj_ValidateSender);
        _smtpEvents.ValidateReceiver -= new SmtpServer.ValidateReceiverEventHandler(obj_ValidateReceiver);
        _smtpEvents.ValidateIncomingIP -= new SmtpServer.ValidateIncomingIPEventHandler(obj_ValidateIncomingIP);
        _smtpEvents.ValidateMailBoxSize -= new SmtpServer.ValidateMailBoxSizeEventHandler(obj_ValidateMailBoxSize);
        _smtpEvents.CommandStarted -= new SmtpServer.CommandStartedEventHandler(obj_CommandStarted);
      }
      catch
      {
      }
    }
  }

  /// <summary>
  /// Refuses a HELO/EHLO greeting when the client IP, or the host name given as the command
  /// argument, matches an entry in the domain's 'reject from host' list. Other commands leave
  /// e.Cancel unchanged.
  /// </summary>
  private void obj_CommandStarted(object sender, SmtpServer.CommandStartedEventArgs e)
  {
    #region Check Host Rejection
    ServerChannel serverChannel = sender as ServerChannel;
    // The list is read from the domain the command arrived for, so each hosted domain has its own
    // rejection list.
    global::WB.Library.MessageFile smtpServerConfig = new global::WB.Library.MessageFile(e.Domain, "smtpserver.wbmsg");
    string[] rejectionList = smtpServerConfig.GetList(OptionType.Base, "reject from host");

    switch (e.Command)
    {
      case "HELO":
      case "EHLO":
        #region IP
        // The same list mixes IP entries and host entries; Filter splits out the IP ones for a
        // range check.
        string[] hostIPs = global::WB.Utility.IpRangeChecker.Filter(rejectionList, global::WB.Utility.IpRangeChecker.IPType.IP);
        global::WB.Utility.IpRangeChecker rejectedIPs = new global::WB.Utility.IpRangeChecker();
        rejectedIPs.Add(hostIPs);
        if (rejectedIPs.IsInList(serverChannel.ClientIP))
        {
          e.Cancel = true;
        }
        else
        {
          e.Cancel = false;
        }
        #endregion
        // The host-name patterns are checked only if the IP check did not already cancel.
        if (!e.Cancel)
        {
          #region Host
          string[] hosts = global::WB.Utility.IpRangeChecker.Filter(rejectionList, global::WB.Utility.IpRangeChecker.IPType.HOST);
          // The loop stops at the first pattern that validates against the greeting argument,
          // which leaves e.Cancel true.
          for (int j = 0; j < hosts.Length && !e.Cancel; j++)
          {
            global::WB.Utility.StringValidator sw = new global::WB.Utility.StringValidator(e.Args, hosts[j]);
            e.Cancel = sw.Validated;
          }
          #endregion
        }
        break;
    }
    #endregion
  }

  /// <summary>
  /// Refuses delivery when the recipient's mailbox already holds more than its quota allows;
  /// recipients in domains rejected by the domain-level AuthUser call are always allowed.
  /// </summary>
  private void obj_ValidateMailBoxSize(object sender, SmtpServer.ValidateMailBoxSizeEventArgs e)
  {
    // The address is split at '@' into mailbox and domain.
    string recipient = e.RecipientEmail.Split('@')[0];
    string domain = e.RecipientEmail.Split('@')[1];

    if (WB.Management.User.AuthUser(0, "", "", domain))
    {
      #region Quota Check
      long mailBoxSize = 0;
      // An alias domain is not found as a domain of its own, so it is mapped to its real domain
      // before the mailbox folder is located.
      if (!WB.Management.Domain.IsDomainExist(domain))
      {
        string sDomain = (WB.Management.Domain.AllDomains as DomainCollection).GetRealDomain(domain);

        if (sDomain != null)
        {
          domain = sDomain;
        }
      }

      string userFolders = global::WB.Library.MessageSystem.GetMailFolder(recipient, domain);

      // Creates the mailbox store on first use so that the size queries below have something to
      // read.
      if (!File.Exists(userFolders + "\\" + "Msgs.mdb"))
      {
        global::WB.Library.MessageSystem msgSystem = new global::WB.Library.MessageSystem(recipient, domain);
        msgSystem.MakeSure();
      }

      global::WB.Library.MessageSystem msgSystem2 = new global::WB.Library.MessageSystem(recipient, domain);
      long size = msgSystem2.MailManager.GetMailsSize();
      mailBoxSize = msgSystem2.QuotaManager.GetMailboxSize();
      // The quota is scaled by 1024 before being compared with the total mail size. For example, a
      // quota of 100 gives 102400, so a total of 102400 is already refused because the test is
      // strict; a quota of 0 refuses every message.
      e.Allow = ((mailBoxSize * 1024) > size);
      #endregion
    }
    else
    {
      e.Allow = true;
    }
  }

  /// <summary>
  /// Writes an audit entry with sender and all recipient lists when the SMTP server stores a mail
  /// for a local mailbox; the sender is expected to be the MimeParser.
  /// </summary>
  private void obj_MailSavedForLocal(object sender, System.EventArgs e)
  {
    global::WB.Library.Mime.MimeParser mp = sender as global::WB.Library.Mime.MimeParser;
    WB.Audit.WriteInformation(this, 2, "messageservice.dll", "Mail saved for local user [From:" + mp.From + "]",
      "To:" + GetStrings(mp.To) + " Cc:" + GetStrings(mp.Cc) + " BCc:" + GetStrings(mp.BCc));
  }

  /// <summary>
  /// Same audit entry for mails stored in the relay queue.
  /// </summary>
  private void obj_MailSavedForRelay(object sender, System.EventArgs e)
  {
    global::WB.Library.Mime.MimeParser mp = sender as global::WB.Library.Mime.MimeParser;
    WB.Audit.WriteInformation(this, 3, "messageservice.dll", "Mail saved for Relay [From:" + mp.From + "]", "To:" + GetStrings(mp.To) +
      " Cc:" + GetStrings(mp.Cc) + " BCc:" + GetStrings(mp.BCc));
  }

  /// <summary>
  /// Rejects the connection when the client IP falls in the domain's 'invalid ips' list; an empty
  /// list allows everyone.
  /// </summary>
  private void obj_ValidateIncomingIP(object sender, SmtpServer.ValidateIncomingIPEventArgs e)
  {
    global::WB.Utility.IpRangeChecker invalidIPs = new global::WB.Utility.IpRangeChecker();
    global::WB.Library.MessageFile smtpConfig = new global::WB.Library.MessageFile(e.Domain, "SmtpServer.wbmsg");
    string[] rejectionList = smtpConfig.GetList(OptionType.Base, "invalid ips");

    invalidIPs.Add(rejectionList);
    e.Allow = !invalidIPs.IsInList(e.IP);
  }

  /// <summary>
  /// A sender in the receiving domain must be a known user and, if 'smtp access send' names a
  /// rights key, must hold that key. An external sender is allowed unless the 'valid sender relay'
  /// option demands that the sender's domain has MX records.
  /// </summary>
  private void obj_ValidateSender(object sender, SmtpServer.ValidateSenderEventArgs e)
  {
    string from = e.Sender;

    // The comparison is case-insensitive through ToUpper on both sides.
    if (from.Split('@')[1].ToUpper() == e.Domain.ToUpper())
    {
      #region Local Sender
      if (WB.Management.User.AuthUser(1, e.Sender.Split('@')[0], "", e.Sender.Split('@')[1]))
      {
        #region Manage Send Rights
        global::WB.Library.MessageFile smtpSv = new MessageFile(e.Domain, "smtpserver.wbmsg");
        // An empty key means no send-rights restriction is configured.
        string rightsKey = smtpSv.GetString(OptionType.Base, "smtp access send").Trim().ToUpper();
        if (rightsKey != "")
        {
          global::WB.Library.Accounting _acc = new global::WB.Library.Accounting(e.Domain);
          // Local senders return here, so the MX check below applies only to external senders.
          e.Allow = _acc.HasKey(rightsKey, e.Sender.Split('@')[0]);
          return;
        }
        else
        {
          e.Allow = true;
          return;
        }
        #endregion
      }
      else
      {
        e.Allow = false;
        return;
      }
      #endregion
    }
    else
    {
      #region External Sender
      e.Allow = true;
      #endregion
    }

    #region Check Unknown Mail Sender Relay
    // This option is read from the session domain's config, not from e.Domain as in the local
    // branch.
    MessageFile mFile = new MessageFile(Session.Domain, "smtpserver.wbmsg");
    if (mFile.GetBoolean(OptionType.Base, "valid sender relay"))
    {
      #region Get domain
      XmlMessageFile mainConfig = new XmlMessageFile("WBMain.wbmsg");
      // DnsServers is static on DnsEx, so the primary and secondary servers from the main config
      // apply to every DnsEx query made afterwards.
      DnsEx.DnsServers = new String[] { 
        mainConfig.GetString(OptionType.Server, "dns"), 
        mainConfig.GetString(OptionType.Server, "dns2") 
      };
      DnsEx dns = new DnsEx();
      DnsServerResponse dnsSR = dns.Query(e.Sender.Split('@')[1], QTYPE.MX);
      MX_Record[] mx = dnsSR.GetMXRecords();
      // The sender passes only if the query succeeded and returned an MX array. A domain with no
      // mail exchanger, or a failed lookup, is refused.
      e.Allow = ((dnsSR.ResponseCode == RCODE.SUCCESS) && (mx != null));
      #endregion
     }
    #endregion
  }

  /// <summary>
  /// Decides whether RCPT TO is accepted, in three stages that run in order: local recipient
  /// rights, the blocked-sender list, then the relay rule. Each stage can turn e.Allow to false.
  /// </summary>
  private void obj_ValidateReceiver(object sender, SmtpServer.ValidateReceiverEventArgs e)
  {
    string rcpt = e.RCPT;
    if (rcpt.Split('@')[1].ToUpper() == e.Domain.ToUpper())
    {
      #region Local Recipient
      // A local recipient who is not a known user is refused at once.
      if (WB.Management.User.AuthUser(1, e.RCPT.Split('@')[0], "", e.RCPT.Split('@')[1]))
      {
        #region Manage Receive Rights
        global::WB.Library.MessageFile smtp = new MessageFile(e.Domain, "smtpserver.wbmsg");
        string rightsKey = smtp.GetString(OptionType.Base, "smtp access rcv").Trim().ToUpper();
        if (rightsKey != "")
        {
          global::WB.Library.Accounting _acc = new global::WB.Library.Accounting(e.Domain);
          e.Allow = _acc.HasKey(rightsKey, e.RCPT.Split('@')[0]);
        }
        else
        {
          e.Allow = true;
        }
        #endregion
        if (e.Allow)
        {
          // Makes sure the allowed local recipient's mailbox exists before the mail is saved to
          // it.
          global::WB.Library.MessageSystem msgSystem = new global::WB.Library.MessageSystem(e.RCPT, e.Domain, false);
          msgSystem.MakeSure();
        }
        else
        {
          return;
        }
      }
      else
      {
        e.Allow = false;
        return;
      }
      #endregion
    }
    else
    {
      #region External Recipient
      e.Allow = true;
      #endregion
    }

    // Both checks below use the session domain's config.
    MessageFile msgFile = new MessageFile(Session.Domain, "smtpserver.wbmsg");
    #region Check Blocked RCPT
    // Although the option is named for addresses, its patterns are matched against the sender of
    // the message, not the recipient.
    string[] blockedRcptTo = msgFile.GetList(OptionType.Base, "reject from address");
    if (blockedRcptTo != null && blockedRcptTo.Length > 0)
    {
      foreach (string blockedRcpt in blockedRcptTo)
      {
        global::WB.Utility.StringValidator sw = new StringValidator(GetEmail(e.Sender), blockedRcpt);
        // Each pattern overwrites e.Allow, and the loop breaks on the first match, so the result
        // is true only if no pattern matched. An empty or missing list leaves the earlier
        // decision.
        e.Allow = !sw.Validated;
        if (!e.Allow)
          break;
      }
    }
    #endregion

    #region Check Relay Type
    // An earlier refusal is final and skips the relay rule.
    if (e.Allow)
    {
      // With 'local relay' on, a sender who is not a local user may only reach recipients who are
      // local users. A local user may send to any address. For example, outsider@x to
      // user@ourdomain passes, but outsider@x to other@y is refused.
      if (msgFile.GetBoolean(OptionType.Base, "local relay"))
      {
        if (!WB.Management.User.AuthUser(1, e.Sender.Split('@')[0], "", e.Sender.Split('@')[1]))
        {
          string toAddress = GetEmail(e.RCPT);
          e.Allow = WB.Management.User.AuthUser(1,
            toAddress.Split('@')[0], "", toAddress.Split('@')[1]);
        }
        else
        {
          e.Allow = true;
        }
      }
      else
      {
        //external
        e.Allow = true;
      }
    }
    #endregion
  }

  /// <summary>
  /// Checks a recipient address and, when validate is false, accepts it without checks. The user
  /// folders are created first in every case.
  /// </summary>
  private bool ValidateReceiver(string recipientEmail, string domain, bool validate)
  {
    global::WB.Library.MessageSystem ms = new global::WB.Library.MessageSystem(recipientEmail, domain);

    if (!ms.UserFoldersExist)
    {
      ms.CreateUserFolders();
    }

    bool valid = false;

    // An address with '@' is checked against its own domain, and only if that domain passes the
    // domain-level AuthUser call; other domains pass. A bare mailbox name is checked against the
    // given domain.
    if (validate)
    {
      if (recipientEmail.IndexOf('@') != -1)
      {
        if (WB.Management.User.AuthUser(0, "", "", recipientEmail.Split('@')[1]))
        {
          valid = WB.Management.User.AuthUser(1, recipientEmail.Split('@')[0], "", recipientEmail.Split('@')[1]);
        }
        else
        {
          valid = true;
        }
      }
      else
      {
        valid = WB.Management.User.AuthUser(1, recipientEmail, "", domain);
      }
    }
    else
    {
      valid = true;
    }

    return valid;
  }
  #endregion
  #region OnSetting
  /// <summary>
  /// Opens the admin form for the session domain without blocking the caller.
  /// </summary>
  public override MethodState OnSetting()
  {
    frmAdmin admin = new frmAdmin(Session.Domain);
    admin.Show();
    return MethodState.Success;
  }
  #endregion
  #region OnAbout
  /// <summary>
  /// Shows the plugin information in a modal dialog.
  /// </summary>
  public override MethodState OnAbout()
  {
    (new WBFormPluginAbout(Info)).ShowDialog();
    return MethodState.Success;
  }
  #endregion
  #region OnStart
  /// <summary>
  /// Startup order: stale 'Current' entries are cleared before any relay can add new ones. The
  /// handlers and reminder come next, and the send thread is started last. Any exception makes the
  /// whole start report Failure.
  /// </summary>
  public override MethodState OnStart()
  {
    try
    {
      clearCurrentList();
      HandleEvents();
      WB.Management.Module.RegisterPluginEvent(this);
      _emptyTrash = new EventHandler(EmptyTrashFolder);
      // The interval is 1440 * 60 = 86400, passed together with two flags to the reminder service.
      WB.Management.Reminder.RegisterReminder(_emptyTrash, 1440 * 60, false, true);
      smtpOutThread = new Thread(new ThreadStart(MainLoop));
      // As a background thread it does not keep the process alive on shutdown.
      smtpOutThread.IsBackground = true;
      smtpOutThread.Start();
      return MethodState.Success;
    }
    catch { return MethodState.Failure; }
  }
  #endregion
  #region OnStop
  /// <summary>
  /// Reverses OnStart: detaches the handlers and drops the reminder if one was registered, then
  /// aborts the send thread. An exception reports Failure.
  /// </summary>
  public override MethodState OnStop()
  {
    try
    {
      ReleaseEvents();
      if (_emptyTrash != null)
      {
        WB.Management.Reminder.UnregisterReminder(_emptyTrash);
        _emptyTrash = null;
        WB.Management.Module.UnregisterPluginEvent(this);
      }
      smtpOutThread.Abort();
      return MethodState.Success;
    }
    catch { return MethodState.Failure; }
  }
  #endregion
  #region Methods
  /// <summary>
  /// Ensures the mail folders exist when the session's own domain loads; the sender's text is taken
  /// as the domain name and compared case-insensitively.
  /// </summary>
  private void WB_DomainLoaded(object sender, System.EventArgs e)
  {
    string domain = sender.ToString();
    if (Session.Domain.ToLower() != domain.ToLower())
      return;

    if (!global::WB.Library.MessageSystem.IsDomainFoldersOK(domain))
    {
      global::WB.Library.MessageSystem.CreateDomainFolders(domain);
    }
  }
  /// <summary>
  /// Reminder callback that purges old Trash messages for every user of the session domain and
  /// audits each mailbox where something was deleted.
  /// </summary>
  private void EmptyTrashFolder(object sender, System.EventArgs e)
  {
    global::WB.Library.Accounting accounting = new global::WB.Library.Accounting(Session.Domain);
    string[] userList = accounting.GetUserList();

    if (userList != null)
    {
      for (int i = userList.GetLowerBound(0); i <= userList.GetUpperBound(0); i++)
      {
        global::WB.Library.MessageSystem msgSystem = new global::WB.Library.MessageSystem(userList[i], Session.Domain);
        // The cutoff is midnight of the current day minus _emptyTrashOlderThan days, that is ten
        // days back with the default.
        int deletedMailCount =
          msgSystem.MailManager.DeletePermanently("Trash", DateTime.Today.AddDays(-1 * _emptyTrashOlderThan));

        if (deletedMailCount > 0)
        {
          WB.Audit.WriteInformation(this, 4,
            "messageservice.dll",
            string.Format("MessageService: Trash emptied older than {0} day(s).", _emptyTrashOlderThan),
            string.Format("{0} message(s) deleted permanently from user {1}@{2} mailbox." , 
            deletedMailCount, userList[i], Session.Domain));
        }
      }
    }
  }
  /// <summary>
  /// Endless polling loop on smtpOutThread that starts a RelayMail for each queued .msg file while
  /// fewer than maxThreads relays are registered.
  /// </summary>
  private void MainLoop()
  {
    // The connection limit from settings is read once, so a change takes effect only after a
    // restart of the thread.
    int maxThreads = Settings.Connections;
    int waitForMailToGoOut = 10;
    int waitForSendBetween = 10;
    while (true)
    {
      // When the cap is already reached, the loop sleeps without scanning; otherwise it waits
      // before each scan so new files can settle.
      if (_relayMailDictionary.Count < maxThreads)
      {
        Thread.Sleep(1000 * waitForMailToGoOut);

        string[] mails = GetAllMails();
        if (mails != null)
        {
          #region PumpOut
          for (int i = 0; i < mails.Length; i++)
          {
            // Blocks inside the batch until a slot frees up; the Count only drops when entries are
            // removed outside this method.
            while (_relayMailDictionary.Count >= maxThreads)
            {
              Thread.Sleep(1000 * waitForSendBetween);
            }

            WaitedMail eml = new WaitedMail(mails[i]);
            #region Mail Exists and Initialization
            // Skips files already in delivery and files that WaitedMail cannot initialize; both
            // are seen again on a later scan.
            if (_relayMailDictionary.ContainsKey(eml.FileInfo.Name) || !eml.Initialize(WB))
            {
              continue;
            }
            #endregion
            #region Send Rights valid
            global::WB.Library.Mime.EAddress sender = new global::WB.Library.Mime.EAddress(eml.MimeFile.From);
            // A sender without relay access gets a notice in their own mailbox with the queued
            // file attached. The failed record is then cleared and the file deleted, so it is
            // never sent.
            if (!WB.Management.User.HasAccess(this, sender.Mailbox, sender.Domain))
            {
              global::WB.Library.MessageSystem msgSystem = new global::WB.Library.MessageSystem(eml.MimeFile.From, Session.Domain);
              if (!msgSystem.MailManager.PutMessageInMailBox(
                "MessageDelivery@" + Session.Domain,
                "Undelivered Message / Access denied.",
                "You do not have permission to relay mail to internet.",
                new string[] { eml.FileInfo.FullName }))
              {
                WB.Audit.WriteError(this, 5, "messageservice.dll", "Undelivery service: Error for " + eml.FileInfo.Name,
                  "Could not send undelivery notification to " + eml.MimeFile.From + " for inappropriate permission");
              }

              // isExistInFailed and removeFromFailed parse the file name as a GUID, so queue files
              // are expected to be named like GUID.msg.
              if (isExistInFailed(eml))
              {
                removeFromFailed(eml);
              }

              try
              {
                HelperUtility.FileDelete(eml.FileInfo.FullName);
              }
              catch
              {
                WB.Audit.WriteError(this, 6, "messageservice.dll",
                  "MessageService: Error, Coult not delete the file.", "File: " + eml.FileInfo.FullName);
              }
            }
            else
            {
              #endregion

              // Re-checked so that a file cannot get a second RelayMail within the same pass.
              if (!_relayMailDictionary.ContainsKey(eml.FileInfo.Name))
              {
                #region Start Relay
                // A mail that failed before is retried only to the addresses stored as affected.
                // For example, a mail to b@ours and c@other, with session domain 'ours', first
                // goes to c@other only, and a retry uses whatever addresses the failure recorded.
                string[] failedTos = getAffectedFromFailed(eml);
                // Without a failed record, every receiver outside the session domain is chosen;
                // local receivers are delivered elsewhere.
                if (failedTos == null || failedTos.Length == 0)
                  failedTos = Array.FindAll(eml.MimeFile.GetAllReceivers(), r => new global::WB.Library.Mime.EAddress(r).Domain.ToLower() != Session.Domain.ToLower());
                // A mail with no external receivers cannot be relayed and is set aside.
                if (failedTos == null || failedTos.Length == 0)
                {
                  MoveToNoRecipientsFolder(eml);
                }
                else
                {
                  RelayMail rm = new RelayMail(eml, Session.Domain, WB, this, _relayMailDictionary);
                  rm.SentError += new EventHandler(relMail_SentError);
                  rm.SentSuccessful += new EventHandler(relMail_SentSuccessful);
                  // Lock taken on the dictionary itself so the add is serialized with other code
                  // locking the same object.
                  lock (_relayMailDictionary) _relayMailDictionary.Add(rm.Mail.FileInfo.Name, rm);

                  #region Add To CurrentList
                  addToCurrent(rm);
                  #endregion

                  // Handlers and the 'Current' record are in place before Deliver is called, so
                  // the completion events find everything they clean up.
                  rm.Deliver(failedTos);
                }
                #endregion
              }
            }
          }
          #endregion
        }
      }
      else
      {
        Thread.Sleep(1000 * waitForSendBetween);
        continue;
      }
    }
  }

  /// <summary>
  /// Sets aside a queued mail that has no external receivers. Its failed record is dropped and the
  /// file is moved to Mailbox\NoRecepients. If the move fails, the file is deleted instead.
  /// </summary>
  private void MoveToNoRecipientsFolder(WaitedMail eml)
  {
    try
    {
      #region Delete FailedStatus
      // The GUID parse in removeFromFailed can throw, and then the outer catch deletes the file.
      this.removeFromFailed(eml);
      #endregion

      #region Move File
      string noRecipientsFolder = global::WB.Library.DomainUtility.GetDomainPath(this.Session.Domain) + @"\Mailbox\NoRecepients";
      if (!Directory.Exists(noRecipientsFolder))
      {
        Directory.CreateDirectory(noRecipientsFolder);
      }

      try
      {
        File.Move(eml.File, noRecipientsFolder + "\\" + eml.FileInfo.Name);
        this.WB.Audit.WriteError(this, 7, "messageservice.dll", "MessageService: File moved to NoRecipients folder", "File: " + eml.File);
      }
      catch
      {
        // After a failed move the file is deleted so MainLoop does not pick it up again on every
        // scan.
        this.WB.Audit.WriteError(this, 8, "messageservice.dll", "MessageService: Error, Could not move file to NoRecipients folder", "File: " + eml.File);
        try
        {
          eml.FileInfo.Delete();
        }
        catch { }
      }
      #endregion
    }
    catch
    {
      //Delete File
      try
      {
        eml.FileInfo.Delete();
      }
      catch
      {
      }
    }
  }

  /// <summary>
  /// Empties the session domain's 'Current' list; called at start because nothing can be in
  /// delivery yet.
  /// </summary>
  private void clearCurrentList()
  {
    global::WB.Library.MessageRelay.DAL.Manager.CurrentMailManager cmm = new CurrentMailManager(Session.Domain);
    if (!cmm.Clear())
    {
      WB.Audit.WriteError(this, 9, "messageservice.dll",
        "MessageService: Error on clearing 'Current' list.", "List could not be cleared.");
    }
  }
  /// <summary>
  /// Rebuilds the record from the same values addToCurrent used and removes it by the ID that
  /// record carries.
  /// </summary>
  private void removeFromCurrent(RelayMail mail)
  {
    global::WB.Library.MessageRelay.DAL.Data.CurrentData cd = 
      new CurrentData(mail.Mail.FileInfo, mail.DateTime, mail.Mail.MimeFile.From, String.Join("; ", mail.Mail.MimeFile.GetAllReceivers()));
    global::WB.Library.MessageRelay.DAL.Manager.CurrentMailManager cmm = new CurrentMailManager(Session.Domain);
    if (!cmm.Remove(cd.ID))
    {
      WB.Audit.WriteError(this, 10, "messageservice.dll",
        "MessageService: Error on removing from 'Current' list.", "File: " + mail.Mail.File);
    }
  }
  /// <summary>
  /// Deletes the 'Failed' record whose ID is the queue file name with '.msg' removed; the Guid
  /// constructor throws FormatException if the rest is not a GUID.
  /// </summary>
  private void removeFromFailed(WaitedMail mail)
  {
    string fileNameWithoutExtension = mail.FileInfo.Name.Replace(@".msg", "");
    Guid fileId = new Guid(fileNameWithoutExtension);
    global::WB.Library.MessageRelay.DAL.Manager.FailedMailManager fmm = new FailedMailManager(Session.Domain);
    if (!fmm.Delete(fileId))
    {
      WB.Audit.WriteError(this, 11, "messageservice.dll",
        "MessageService: Error on removing from 'Failed' list.", "File: " + mail.File);
    }
  }
  /// <summary>
  /// Tells whether a 'Failed' record exists for the file's GUID.
  /// </summary>
  private bool isExistInFailed(WaitedMail mail)
  {
    string fileNameWithoutExtension = mail.FileInfo.Name.Replace(@".msg", "");
    Guid fileId = new Guid(fileNameWithoutExtension);
    global::WB.Library.MessageRelay.DAL.Manager.FailedMailManager fmm = new FailedMailManager(Session.Domain);
    return fmm.Exist(fileId);
  }
  /// <summary>
  /// Returns the addresses stored when the file last failed; MainLoop treats null or empty as no
  /// earlier failure.
  /// </summary>
  private string[] getAffectedFromFailed(WaitedMail mail)
  {
    string fileNameWithoutExtension = mail.FileInfo.Name.Replace(@".msg", "");
    Guid fileId = new Guid(fileNameWithoutExtension);
    global::WB.Library.MessageRelay.DAL.Manager.FailedMailManager fmm = new FailedMailManager(Session.Domain);
    return fmm.GetAffectedEmails(fileId);
  }
  /// <summary>
  /// Records a relay in the 'Current' list; a failure is only audited and does not stop delivery.
  /// </summary>
  private void addToCurrent(RelayMail mail)
  {
    global::WB.Library.MessageRelay.DAL.Data.CurrentData cd =
      new CurrentData(mail.Mail.FileInfo, mail.DateTime, mail.Mail.MimeFile.From, String.Join("; ", mail.Mail.MimeFile.GetAllReceivers()));
    global::WB.Library.MessageRelay.DAL.Manager.CurrentMailManager cmm = new CurrentMailManager(Session.Domain);
    if (!cmm.Add(cd))
    {
      WB.Audit.WriteError(this, 12, "messageservice.dll",
        "MessageService: Error on adding to 'Current' list.", "File: " + mail.Mail.File);
    }
  }
  /// <summary>
  /// Completion handler for a successful relay. It forwards the event to this service's
  /// subscribers, clears any failed record and the 'Current' entry, and then detaches itself from
  /// the RelayMail.
  /// </summary>
  private void relMail_SentSuccessful(object sender, EventArgs e)
  {
    // Locking on the RelayMail serializes its own callbacks, so a success and an error for the
    // same mail do not clean up at the same time.
    lock (sender)
    {
      if (_SentSuccessful != null)
      {
        _SentSuccessful(sender, e);
      }

      RelayMail relMail = sender as RelayMail;

      #region Remove From Failed List
      if (isExistInFailed(relMail.Mail))
      {
        removeFromFailed(relMail.Mail);
      }
      #endregion

      if (relMail != null)
      {
        #region Remove From CurrentList
        removeFromCurrent(relMail);
        #endregion

        relMail.SentError -= new EventHandler(relMail_SentError);
        relMail.SentSuccessful -= new EventHandler(relMail_SentSuccessful);
      }
    }
  }
  /// <summary>
  /// Completion handler for a failed relay: forwards the event, moves the mail from 'Current' to
  /// 'Failed' and detaches.
  /// </summary>
  private void relMail_SentError(object sender, EventArgs e)
  {
    lock (sender)
    {
      if (_SentError != null)
      {
        _SentError(sender, e);
      }

      RelayMail relMail = sender as RelayMail;
      if (relMail != null)
      {
        #region Remove From CurrentList
        removeFromCurrent(relMail);
        #endregion

        #region Move Mail To Failed List
        // The affected addresses stored here are what MainLoop reads back through
        // getAffectedFromFailed when the same file is picked up again.
        addToFailedList(relMail);
        #endregion

        relMail.SentError -= new EventHandler(relMail_SentError);
        relMail.SentSuccessful -= new EventHandler(relMail_SentSuccessful);
      }
    }
  }
  /// <summary>
  /// Gathers the affected addresses from every error of the relay into one 'Failed' record. With no
  /// errors the record holds an empty list, and the next attempt then falls back to all external
  /// receivers.
  /// </summary>
  private void addToFailedList(RelayMail rm)
  {
    global::WB.Library.MessageRelay.DAL.Manager.FailedMailManager fmm = new FailedMailManager(Session.Domain);
    List<String> affectedEmails = new List<String>();
    if (rm.Errors != null)
    {
      for (int i = 0; i < rm.Errors.Length; i++)
      {
        affectedEmails.AddRange(rm.Errors[i].AffectedEmails);
      }
    }
    global::WB.Library.MessageRelay.DAL.Data.FailedData fd =
      new FailedData(rm.Mail.FileInfo, Session.Domain, rm.DateTime, rm.Mail.MimeFile.From, affectedEmails.ToArray());
    if (!fmm.Add(fd))
    {
      WB.Audit.WriteError(this, 13, "messageservice.dll", "MessageService: Error on adding to 'Failed' list.", "File: " + rm.Mail.File);
    }
  }
  #endregion
  #region Misc
  /// <summary>
  /// Reduces an address string to its plain e-mail part through EAddress.
  /// </summary>
  private string GetEmail(string str)
  {
    return new global::WB.Library.Mime.EAddress(str).Email;
  }
  /// <summary>
  /// Joins addresses for audit text. For example, null gives "&lt;Empty&gt;" and ["a@x","b@y"]
  /// gives "a@x;b@y".
  /// </summary>
  private string GetStrings(string[] strs)
  {
    if (strs == null)
      return "<Empty>";
    else
      return string.Join(";", strs);
  }
  /// <summary>
  /// Lists queued .msg files in the session domain's Mailbox\SmtpOut folder. Any error, such as a
  /// missing folder, returns null, which MainLoop treats as an empty queue.
  /// </summary>
  private string[] GetAllMails()
  {
    try
    {
      string domainPath = DomainUtility.GetDomainPath(Session.Domain);
      string smtpOutFolder = domainPath + @"\Mailbox\SmtpOut";
      return Directory.GetFiles(smtpOutFolder, "*.msg");
    }
    catch
    {
      return null;
    }
  }
  #endregion
  #region IMessageService Members
  /// <summary>
  /// Backing delegates for the public events; the relay completion handlers invoke them directly.
  /// </summary>
  private EventHandler _SentError, _SentSuccessful;
  public event EventHandler SentError
  {
    // Synchronized accessors lock the instance while adding or removing, so concurrent
    // subscriptions do not lose a handler.
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    add
    {
      _SentError += value;
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    remove
    {
      _SentError -= value;
    }
  }
  public event EventHandler SentSuccessful
  {
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    add
    {
      _SentSuccessful += value;
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    remove
    {
      _SentSuccessful -= value;
    }
  }
  #endregion
}
}
