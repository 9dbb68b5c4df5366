/*
 * Loads one domain's signup settings from its signup.wbmsg message file once, in the constructor,
 * into public fields that the signup page reads. The file handle is kept so that error texts can
 * be fetched later by number.
 */
using System.Text;
using WB.Library;

namespace VDir
{
    class CSignupOptions
    {
        public bool Company;
        public bool Email;
        public bool Firstname;
        public bool Lastname;
        public bool Country;
        public bool Zipcode;
        public bool Address;
        public bool Phone;
        public bool BDay;
        public string Class;
        public int Max;

        /// <summary>
        /// Kept after construction so that GetError can read the Err section on demand.
        /// </summary>
        MessageFile msg;

        public CSignupOptions(string domain)
        {
            msg = new MessageFile(domain, "signup.wbmsg");
            Address = msg.GetBoolean(OptionType.System, "ask address");
            Company = msg.GetBoolean(OptionType.System, "ask company");
            Country = msg.GetBoolean(OptionType.System, "ask country");
            Email = msg.GetBoolean(OptionType.System, "ask email");
            Firstname = msg.GetBoolean(OptionType.System, "ask first name");
            Lastname = msg.GetBoolean(OptionType.System, "ask last name");
            Phone = msg.GetBoolean(OptionType.System, "ask phone");
            Zipcode = msg.GetBoolean(OptionType.System, "ask zipcode");
            Class = msg.GetString(OptionType.System, "start class");
            BDay = msg.GetBoolean(OptionType.System, "ask bday");
            Max = msg.GetInteger(OptionType.System, "max");
        }

        /// <summary>
        /// Builds the key from the number, so GetError(6) reads entry "ERR6" of the Err section.
        /// </summary>
        public string GetError(int i)
        {
            return msg.GetString(OptionType.Err, "ERR" + i.ToString());
        }
    }
}
