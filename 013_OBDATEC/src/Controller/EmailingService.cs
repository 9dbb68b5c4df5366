/*
 * Builds and sends the three notification mails of the new-user workflow: a sign-up notice to the
 * configured sysop addresses, an activation request to the user's own address, and a welcome
 * message after activation. Each send fills a config text template through GetEmailText and sets
 * the sender to the sysop name at the session's domain. It then turns the message into MIME text
 * and parses it back, so that a MailDistributer can route it. The sysop notice goes through
 * Distribute, which is also given the plugin; the two user mails go through SendInternetEmails.
 */
using System;
using System.Data;
using OBDATEC.Controller;
using WB.Library;
using WB.Library.Mime;
using WB.Library.Service;


namespace OBDATEC.Controller
{
    public class EmailingService
    {
        private IWBServer _wb;
        private String _domain;
        private Session _ses;
        private WBPluginBase _plugin;
        private ConfigData _config;


        public EmailingService(IWBServer wb, Session ses, WBPluginBase plugin, ConfigData config)
        {
            _plugin = plugin;
            _wb = wb;
            _ses = ses;
            // The domain is read from the session once, here; every From address built later uses
            // this captured value instead of reading the session again.
            _domain = _ses.Domain;
            _config = config;
        }
        public void SendEmailToSysops(UserAccount newUser)
        {
            // A null or empty recipient list means nothing is built or sent; the other two send
            // methods have no such guard.
            if (_config.Emails != null && _config.Emails.Length > 0)
            {
                MimeConstructor constructor = new MimeConstructor();
                constructor.To = _config.Emails;
                constructor.Body = GetEmailText(newUser, _config.NewEmailText);
                constructor.From = _config.Sysop + "@" + _domain;
                constructor.Subject = "New user signed up!";

                String mime = constructor.ConstructMime();
                // The MIME text is encoded back to bytes and parsed, and the parser supplies the
                // receiver list passed to the distributer.
                MimeParser mimeParser = new MimeParser(System.Text.Encoding.Default.GetBytes(mime));
                MailDistributer distributer = new MailDistributer(mimeParser, mimeParser.GetAllReceivers(), _wb, _ses, _plugin);
                distributer.Distribute();
            }
        }

        public void SendEmailToNewUserExternalAddress( UserAccount user, Guid id)
        {
            MimeConstructor constructor = new MimeConstructor();
            constructor.From = _config.Sysop + "@" + _domain;
            constructor.To = new String[] { user.Email };
            constructor.Body = GetEmailText(user, _config.ActivateEmailText);
            // The registration id follows a fixed prefix that equals PluginEP.INSUBJECT.
            // PluginEP's MailSavingForLocal handler finds that prefix in an incoming subject,
            // takes the rest as the id and activates the account.
            constructor.Subject = "-- Account Reg# " + id.ToString();
            String mime = constructor.ConstructMime();
            // Unlike the sysop notice, this parses ASCII bytes, passes false as a second parser
            // argument, and builds the distributer without the plugin.
            MimeParser mimeParser = new MimeParser(System.Text.Encoding.ASCII.GetBytes(mime),false);
            MailDistributer distributer = new MailDistributer(mimeParser, mimeParser.GetAllReceivers(), _wb, _ses);
            distributer.SendInternetEmails();
        }

        public void SendWelcomeEmailToNewUser(UserAccount user)
        {
            MimeConstructor constructor = new MimeConstructor();
            constructor.From = _config.Sysop + "@" + _domain;
            constructor.To = new String[] { user.Email };
            constructor.Body = GetEmailText(user, _config.WelcomeEmailText);
            constructor.Subject = "Welcome!";

            String mime = constructor.ConstructMime();
            MimeParser mimeParser = new MimeParser(System.Text.Encoding.ASCII.GetBytes(mime), false);
            MailDistributer distributer = new MailDistributer(mimeParser, mimeParser.GetAllReceivers(), _wb, _ses);
            distributer.SendInternetEmails();
        }


        /// <summary>
        /// Fills a template by plain, case-sensitive replacement of each bracketed token with an
        /// account field; any other text stays as written. Example: 'Hi [NAME] ([USERID])' with
        /// FirstName Sam and UserID sam1 becomes 'Hi Sam (sam1)'.
        /// </summary>
        private String GetEmailText(UserAccount usr, String txtTemplate)
        {
            string newEmailText = txtTemplate;
            newEmailText = newEmailText.Replace("[USERID]", usr.UserID);
            // [IP] is filled from the account's EmailFolder value.
            newEmailText = newEmailText.Replace("[IP]", usr.EmailFolder);
            newEmailText = newEmailText.Replace("[DOMAIN]", usr.Domain);
            newEmailText = newEmailText.Replace("[NAME]", usr.FirstName);
            newEmailText = newEmailText.Replace("[FAMILY]", usr.LastName);
            // The birthday uses the current culture's short date format.
            newEmailText = newEmailText.Replace("[BDAY]", usr.Birthday.ToShortDateString());
            // Sex true yields Female and false yields Male.
            newEmailText = newEmailText.Replace("[SEX]", (usr.Sex)? "Female":"Male");
            newEmailText = newEmailText.Replace("[COMPANY]", usr.Company);
            newEmailText = newEmailText.Replace("[ADDRESS]", usr.Adrress);
            newEmailText = newEmailText.Replace("[COUNTRY]", usr.Country);
            newEmailText = newEmailText.Replace("[ZIPCODE]", usr.ZipCode);
            newEmailText = newEmailText.Replace("[PHONE]", usr.Phone);
            newEmailText = newEmailText.Replace("[EMAIL]", usr.Email);
            newEmailText = newEmailText.Replace("[QUESTION]", usr.HintQuestion);
            newEmailText = newEmailText.Replace("[ANSWER]", usr.HintAnswer);
            newEmailText = newEmailText.Replace("[CLASS]", usr.CurrentClass);
            newEmailText = newEmailText.Replace("[PASSWORD]", usr.Password);


            return newEmailText;
        }
    }
}
