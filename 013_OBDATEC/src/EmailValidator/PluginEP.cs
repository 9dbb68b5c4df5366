/*
 * Runs as a mail-server plugin that holds back newly created accounts until the user confirms by
 * mail. Account-created events put each new user on a queue. A reminder registered in OnStart
 * fires EmailServices, which drains that queue and notifies sysops. For users created in the
 * inactive class, it also persists a pending activation and mails the registration id. When a
 * local mail's subject carries that id, the MailSavingForLocal handler activates the account and
 * can send a welcome mail. OnInitialize must run before OnStart, because it creates the queue, the
 * reminder delegate, the config and the SMTP event source.
 */
using System;
namespace OBDATEC.EmailValidator
{
    using WB.Library;
    using WB.Library.Control;
    using WB.Library.Mime;
    using WB.Library.Service;
    using OBDATEC.Controller;
    using OBDATEC.Controller.DAL;
    using WB.Utility;
    using System.Collections.Generic;

    public class PluginEP : WBPluginBase
    {
        private Queue<UserAccount> _lstNewUsers;
        /// <summary>
        /// The same delegate instance is registered and later unregistered, so OnStop can remove
        /// exactly the reminder that OnStart added.
        /// </summary>
        private EventHandler _emailer;
        private ConfigData _cfg;
        private SmtpServer.ISmtpEvents _smtpEvents;

        /// <summary>
        /// Must match the subject prefix that EmailingService writes into activation mails.
        /// </summary>
        internal const String INSUBJECT = "-- Account Reg# ";
        internal const String MSGFILE = "NewUserController.wbmsg";
        internal const String MSGFILE_PUNISHMENTS = "NewUserController.Punishments.wbmsg";

        internal const String NAMESPACE = "WB.Controller";
        internal const String DBNAME = "newusercontroller.mdb";

        /// <summary>
        /// This is the interval argument passed to RegisterReminder in OnStart.
        /// </summary>
        private int timer = 10;
        public PluginEP()
        {
            // General Information
            this.Info.Name = "New User Controller";
            this.Info.Version = "1.0.0";
            this.Info.Description = "New User Controller Service";
            this.Info.Company = "Example Software";
            this.Info.Copyright = "(c) July, 19-2005";
            this.Info.Developer = "Jane Doe, jane.doe@example.com";
            this.Info.Configuration = PluginEP.MSGFILE;

            // Add any necessary plugin dependencies
            this.AddDependency("messageservice.dll");
            this.AddDependency("smtpserver.dll");
        }

        private ConfigData Config
        {
            get
            {
                return _cfg;
            }
        }

        private void readConfig()
        {
            // Each load creates a new config object; EmailServices and the mail handler read
            // Config at every use, so a restart takes effect without subscribing again.
            _cfg = new ConfigData(this.Session.Domain);
            _cfg.Read();
        }

        #region Override Methods
        public override MethodState OnInitialize()
        {
            _lstNewUsers = new Queue<UserAccount>();
            _emailer = new EventHandler(EmailServices);
            readConfig();
            // Looks up the SMTP server's event source for this session; OnStart and OnStop attach
            // and detach MailSavingForLocal on it.
            _smtpEvents = this.WB.Management.Module.GetRegisteredEvent("SMTP Server", this.Session) as SmtpServer.ISmtpEvents;
            return MethodState.Success;
        }

        public override MethodState OnRestart()
        {
            readConfig();
            return MethodState.Success;

        }

        public override MethodState OnAbout()
        {
            WBFormPluginAbout form = new WBFormPluginAbout(this.Info);
            form.ShowDialog();
            return MethodState.Success;

        }

        public override MethodState OnStart()
        {
            // OnStop detaches with newly built delegates; removal still works because delegates
            // with the same target and method compare equal.
            this.WB.Management.User.UserAccountCreated += new UserAccountCreatedEventHandler(User_UserAccountCreated);
            this._smtpEvents.MailSavingForLocal += new System.ComponentModel.CancelEventHandler(_smtpEvents_MailSavingForLocal);
            this.WB.Management.Reminder.RegisterReminder(_emailer, timer, false, true);
            return MethodState.Success;

        }

        public override MethodState OnStop()
        {
            this.WB.Management.User.UserAccountCreated -= new UserAccountCreatedEventHandler(User_UserAccountCreated);
            this._smtpEvents.MailSavingForLocal -= new System.ComponentModel.CancelEventHandler(_smtpEvents_MailSavingForLocal);
            this.WB.Management.Reminder.UnregisterReminder(_emailer);
            return MethodState.Success;

        }
        public override MethodState OnSetting()
        {
            // Open the configuration file and display it
            HelperUtility.LoadWbCnf(this.Session.Domain,PluginEP.MSGFILE, true);
            return MethodState.Success;

        }
        public override MethodState OnInstall(string domain)
        {

            String domPath = DomainUtility.GetDomainPath(domain);

            // Install the configuration and the database
            System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            // Both files come from embedded resources named NAMESPACE plus the file name; because
            // of &&, the database copy is skipped if the config install failed.
            bool getState = this.InstallConfig(PluginEP.MSGFILE, this.GetResource(asm, PluginEP.NAMESPACE + "." + PluginEP.MSGFILE), domain);
            getState = getState && HelperUtility.GetResource(asm, PluginEP.NAMESPACE + "." + PluginEP.DBNAME, domPath + "\\" + PluginEP.DBNAME);
            // Check if we were unable to install the resources
            if (!getState)
            {
                return MethodState.Failure;
            }

            return MethodState.Success;

        }

        public override MethodState OnUninstall(string domain)
        {
            bool state = true;

            // Clear the message file for this domain
            MessageFile file = new MessageFile(domain, PluginEP.MSGFILE);
            // Clear always runs because it comes before &&; the database file is deleted only if
            // the clear succeeded.
            state = file.Clear() && state;
            state = state && HelperUtility.FileDelete(domain, PluginEP.DBNAME);
            
            // Check if we failed
            if (!state)
            {
                return MethodState.Failure;
            }

            return MethodState.Success;

        }

        #endregion

        #region Class Methods
        /// <summary>
        /// Runs on each reminder tick until the queue is empty. Each user is handled in its own
        /// try, so a failure does not stop the rest. A user whose processing throws has already
        /// been dequeued and is not retried.
        /// </summary>
        private void EmailServices(object sender, EventArgs e)
        {
            while (_lstNewUsers.Count > 0)
            {
                try
                {
                    UserAccount newUser = null;
                    lock (_lstNewUsers)
                    {
                        newUser = _lstNewUsers.Dequeue();
                    }

                    if (Config.EmailingService)
                    {
                        EmailingService emailingService = new EmailingService(this.WB, this.Session, this, Config);
                        emailingService.SendEmailToSysops(newUser);
                    }

                    // Activation is set up only when the user's class differs from the configured
                    // active class and equals the inactive class, compared case-insensitively
                    // through ToLower. Example: with Class 'Member' and InactiveClass 'Pending', a
                    // user in class 'PENDING' qualifies.
                    if (Config.AccountActivatorService && newUser.CurrentClass.ToLower() != Config.Class.ToLower()
                        && newUser.CurrentClass.ToLower() == Config.InactiveClass.ToLower())
                    {
                        // The Guid passed here only satisfies the constructor; Persist generates
                        // and returns its own registration id.
                        NewUserControllerManager manager = new NewUserControllerManager(Guid.NewGuid().ToString(), this.Session.Domain);
                        Guid? id = manager.Persist(newUser, Config);

                        // A null id means Persist failed, so no activation mail is sent.
                        if (id != null)
                        {
                            EmailingService emailingService = new EmailingService(this.WB, this.Session, this, Config);
                            emailingService.SendEmailToNewUserExternalAddress(newUser, id.Value);
                        }
                    }
                }
                catch{}

                
            }
        }

        private void User_UserAccountCreated(UserAccountCreatedEventArgs e)
        {
            // Locks the plugin instance, so concurrent account-created events run their lookups
            // one at a time.
            lock (this)
            {
                Accounting acnt= new Accounting(e.Domain);
                UserAccount newUser= acnt.GetUser(e.UserID);

                // Users the accounting lookup cannot find are not queued.
                if (newUser != null)
                {
                    lock (_lstNewUsers)
                    {
                        _lstNewUsers.Enqueue(newUser);
                    }
                }
            }


        }

        #endregion

        /// <summary>
        /// Handles a local mail only when the sender is its parser. This handler never sets
        /// e.Cancel, so the mail is still saved as usual.
        /// </summary>
        void _smtpEvents_MailSavingForLocal(object sender, System.ComponentModel.CancelEventArgs e)
        {
            MimeParser parser = sender as MimeParser;

            if(parser == null)
                return;

            if(parser.To.Length != 1)
                return;

            try
            {
                //Check the subject for sub ID
                int idx = parser.Subject.IndexOf(INSUBJECT);

                if(idx == -1)
                    return;
         
                // Only mails with exactly one To address and no Cc or Bcc addresses go on to
                // activation.
                if(parser.To.Length == 1 ) //The email is one receiver only
                {
                    if(parser.Cc == null || parser.Cc.Length == 0)
                    {
                        if( parser.BCc == null || parser.BCc.Length == 0)
                        {
                            //we got one
                            String sId = parser.Subject.Substring( idx + INSUBJECT.Length).Trim();
                            NewUserControllerManager manager = new NewUserControllerManager(sId, this.Session.Domain);
                            String userId = manager.GetUserID();
                            Accounting acnt = new Accounting(this.Session.Domain);
                            UserAccount newUser = acnt.GetUser(userId);

                            // ActivatAccount runs only when a user is found, and the welcome mail
                            // is sent only when activation succeeds and SendWelcome is set.
                            if(  newUser != null && manager.ActivatAccount(newUser))
                            {
                                if( Config.SendWelcome)
                                {
                                    EmailingService emailingService = new EmailingService(this.WB, this.Session, this, Config);
                                    emailingService.SendWelcomeEmailToNewUser(newUser);
                                }
                            }
                        }
                    }
                }
            }
            catch{}
        }

      
    }
}
