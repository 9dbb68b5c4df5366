/*
 * Loads the new-user controller's settings for one domain from a message file into public fields,
 * adding that domain to bare sysop addresses. The constructor only stores the domain. Callers must
 * call Read, and check its result, before using any field.
 */
using System;
using System.Text;
using WB.Library;

namespace OBDATEC.Controller
{
    public class ConfigData
    {

        #region Member-Variablen

        public bool EmailingService;
        public bool AccountActivatorService;
        public int CreditFree;
        public int CreditPaied;
        public bool SendWelcome;
        public string[] Keys;
        public string[] Emails;
        public string Class;
        public string Sysop;
        public string InactiveClass;
        /// <summary>
        /// Domain given to the constructor; Read uses it to open the message file and as the suffix
        /// for addresses that lack one.
        /// </summary>
        private string _domain;

        public string NewEmailText;
        public string ActivateEmailText;
        public string WelcomeEmailText;
        #endregion


        #region Konstruktoren

        public ConfigData(string domain)
        {
            _domain = domain;
        }

        #endregion


        #region Funktionen

        /// <summary>
        /// Lesen Einstellungen
        /// </summary>
        public bool Read()
        {
            bool result = false;

            try
            {
                MessageFile fh = new MessageFile(_domain, "NewUserController.wbmsg");
                EmailingService = fh.GetBoolean(OptionType.Public, "sysop emailing service");
                AccountActivatorService = fh.GetBoolean(OptionType.Public, "account activator service");
                Emails = fh.GetList(OptionType.Public, "sysops");
                Sysop = fh.GetString(OptionType.Public, "sysop userid");
                InactiveClass = fh.GetString(OptionType.Private, "inactive class");
                for (int i = 0; Emails != null && i < Emails.Length; i++)
                {
                    if (Emails[i].IndexOf("@") == -1)
                    {
                        Emails[i] = Emails[i] + "@" + _domain;
                    }
                }
                Keys = fh.GetList(OptionType.Private, "keys");
                Class = fh.GetString(OptionType.Private, "new class");
                CreditFree = fh.GetInteger(OptionType.Public, "free credit");
                CreditPaied = fh.GetInteger(OptionType.Public, "paid credit");
                SendWelcome = fh.GetBoolean(OptionType.Public, "send welcome");
                NewEmailText= fh.GetHTML(OptionType.Template, "new email");
                ActivateEmailText = fh.GetHTML(OptionType.Template, "activate email");
                WelcomeEmailText = fh.GetHTML(OptionType.Template, "welcome email");
                // Reached only when every read above completed without throwing.
                result = true;
            }
            catch
            {
                // Any exception ends up here. Fields assigned before the failing call keep their
                // new values; later ones keep whatever they held before.
                result = false;
            }
            return result;
        }

        #endregion

    }
}
