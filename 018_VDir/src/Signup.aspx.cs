/*
 * Serves the self-signup page: a plain request gets the form, and a post-back is validated and
 * turned into a new account. ProcessBegin prepares three templates (form, error, success), each
 * bound to its own variable set. Process then uses the CSignupOptions cached in the plugin session
 * and checks the start class and the user limit before anything else. Each path writes exactly one
 * page and returns 0, and validation stops at the first failing check.
 */
using System;
using System.Web;
using System.Web.SessionState;
using WB.Library;
using WB.Library.Web;
using WB.Utility;
namespace VDir
{
	public class Signup : WebApplication
	{
        WebParam par;
        TextVariables var;
        TextVariables errVar, okVar;
        PageTemplate dnf, errDnf, okDnf;

        public Signup()
        {
        }

        /// <summary>
        /// Clears buffered output, then gives each template its own TextVariables, so form, error
        /// and success values stay apart.
        /// </summary>
        public override void ProcessBegin()
        {
            // clean up
            WebResponse.BufferClear();
            // load vairalbes
            var = new TextVariables(true);
            dnf = new PageTemplate("signup\\signup.htm",
                var, this);

            errVar = new TextVariables(true);
            errDnf = new PageTemplate("signup\\error.htm", errVar, this);

            okVar = new TextVariables(true);
            okDnf = new PageTemplate("signup\\ok.htm", okVar, this);
        }

        public override int Process()
        {
            var["Domain"] = WebRequest.Session.Domain;

            // Relies on Global.WebPluginConfig having stored the options under "options".
            CSignupOptions option = PluginSession["options"] as CSignupOptions;


            // Flags reach the template as lowercase text: true becomes "True" and then "true".
            var["Need_Address"] = option.Address.ToString().ToLower();
            var["Need_Company"] = option.Company.ToString().ToLower();
            var["Need_Country"] = option.Country.ToString().ToLower();
            var["Need_Email"] = option.Email.ToString().ToLower();
            var["Need_FirstName"] = option.Firstname.ToString().ToLower();
            var["Need_LastName"] = option.Lastname.ToString().ToLower();
            var["Need_Phone"] = option.Phone.ToString().ToLower();
            var["Need_Zipcode"] = option.Zipcode.ToString().ToLower();

            var["Need_Birthday"] = option.BDay.ToString().ToLower();

            
            Accounting accounting = new Accounting(this.Domain);
            // The configured start class must exist, because its DaysPass and ReturnClass seed the
            // new account later.
            UserClass userClass = accounting.GetClass(option.Class);

            if (userClass == null)
            {
                sendError(-10, option.GetError(6));
                return 0;
            }

            // Check max
            if (option .Max != -1 && accounting.UsersCount() >= option .Max )
            {
                // The limit applies only when Max is not -1. With Max 50, a count of 50 already
                // refuses the form, even before any post-back.
                sendError(100, option.GetError(4));
                return 0;
            }

            // page not post back, send signup page
            if (!WebRequest.IsPostBack)
            {
                // A first visit only shows the form; the field checks run only on post-back.
                WebResponse.Write(dnf.ResolvePage());
                return 0;
            }

            // parse parameters
            par = new WebParam(WebRequest);
            // check.

            if (!par.IsValid("userid") ||
                !UserAccount.IsValidUserObject(par["userid"]))
            {
                // Checks run in a fixed order and most have their own error number, so the number
                // shown usually identifies the first failing check.
                sendError(200, option.GetError(5));
                return 0;
            }
            // The password must be present and equal to its confirmation field vpw.
            if (par["pw"] != par["vpw"] || !par.IsValid("pw"))
            {
                sendError(300, option.GetError(2));
                return 0;
            }
            // The hint question and answer are always required, unlike the fields below, which are
            // checked only when their ask option is on.
            if (!par.IsValid("hq") || !par.IsValid("ha"))
            {
                sendError(400, String.Format(option.GetError(3),"Hint Question and Hint Answer"));
                return 0;
            }

            // ERR3 is used as a format string, with the field name as its first argument.
            if (option.Address && !par.IsValid("address"))
            {
                sendError(1000, String.Format(option.GetError(3), "Address"));
                return 0;
            }

            if (option.Company && !par.IsValid("company"))
            {
                sendError(2000, String.Format(option.GetError(3), "Company"));
                return 0;
            }

            if (option.Email && (
                !par.IsValid("email") || !HelperUtility.IsEmaillAdress(par["email"])))
            {
                sendError(3000, String.Format(option.GetError(3), "Email"));
                return 0;
            }

            if (option.Firstname && !par.IsValid("fname"))
            {
                sendError(4000, String.Format(option.GetError(3), "First Name"));
                return 0;
            }

            if (option.Lastname && !par.IsValid("lname"))
            {
                sendError(5000, String.Format(option.GetError(3), "Last Name"));
                return 0;
            }
            
            if (option.Phone && !par.IsValid("phone"))
            {
                sendError(6000, String.Format(option.GetError(3), "Phone"));
                return 0;
            }

            if (option.Zipcode && !par.IsValid("zipcode"))
            {
                sendError(7000, String.Format(option.GetError(3), "ZipCode"));
                return 0;
            }

            if (option.Country && !par.IsValid("country"))
            {
                sendError(8000, String.Format(option.GetError(3), "Country"));
                return 0;
            }

            DateTime bday;
            // bday must parse as a date; the parsed value is not kept, and the text is parsed
            // again when the account is filled.
            if (option.BDay && (!par.IsValid("bday") || !DateTime.TryParse(par["bday"], out bday)))
            {
                sendError(9000, String.Format(option.GetError(3), "Birthday"));
                return 0;
            }

            // Check userid exists.
            if (accounting.IsUserExist(par["userid"]))
            {
                // An existing id is checked only after every field passes, so it is reported only
                // for an otherwise valid form.
                sendError(100, option .GetError(1));
                return 0;
            }

            // Create new user
            UserAccount account = new UserAccount();

            account.UserID = par["userid"];
            // Only the value "1" sets Sex to true; any other or missing value gives false.
            account.Sex = (par["sex"] == "1");
            account.Password = par["pw"];
            account.HintQuestion = par["hq"];
            account.HintAnswer = par["ha"];
            // The class name is stored uppercased, while the lookup above used it as configured.
            account.CurrentClass = option.Class.ToUpper();
            
            // Fields that are not asked for are stored as empty strings rather than whatever was
            // posted.
            if (option.Address)
                account.Adrress = par["address"];
            else
                account.Adrress = "";

            if (option.Company)
                account.Company = par["company"];
            else
                account.Company = "";
            if (option.Email)
                account.Email = par["email"];
            else
                account.Email = "";
            if (option.Firstname)
                account.FirstName = par["fname"];
            else
                account.FirstName = "";
            if (option.Lastname)
                account.LastName = par["lname"];
            else
                account.LastName = "";
            if (option.Phone)
                account.Phone = par["phone"];
            else
                account.Phone = "";
            if (option.Zipcode)
                account.ZipCode = par["zipcode"];
            else
                account.ZipCode = "";
            if (option.Country)
                account.Country = par["country"];
            else
                account.Country = "";
            if (option.BDay)
                account.Birthday = DateTime.Parse(par["bday"]);
            else
                account.Birthday = DateTime.Now;


            account.Age = 0;
            account.Credits = 0;
            account.CreateDate = DateTime.Now;
            // Remaining days come from the start class; the counters and flags start at zero.
            account.DaysLeft = userClass.DaysPass;
            account.LastUsedDate = DateTime.Now;
            account.EmailFolder  = WebRequest.ClientIP;
            account.Flags = 0;
            account.Paid = 0;
            account.ReturnClass  = userClass .ReturnClass  ;
            account.Total = 0;
            account.UsedSeconds = 0;

            // Check max
            if (option .Max != -1 && accounting.UsersCount() >= option .Max )
            {
                // The limit is read again just before SignUp, so users created while this
                // post-back was being validated also count.
                sendError(100, option .GetError(4));
                return 0;
            }

            // A false result from SignUp shows the same message as a missing start class, but with
            // error number -100.
            if (!this.WB .Management.User.SignUp(account,  WebRequest.Session.Domain  ))
            {
                    sendError(-100, option.GetError(6));
               
                return 0;
            }

            okVar["UserID"] = account.UserID;
            okVar["System_Domain"] = this.Domain;
            WebResponse.Write(okDnf.ResolvePage());

            return 0;
        }

        /// <summary>
        /// Writes the error page; every caller returns 0 right after, so no other page follows.
        /// </summary>
        void sendError(int errNumber, string desc)
        {
            setError(errNumber, desc);
            WebResponse.Write(errDnf.ResolvePage());
        }
        /// <summary>
        /// Only fills the error template's variables; sendError is what writes the page.
        /// </summary>
        void setError(int errNumber, string desc)
        {
            errVar["ERROR_DESC"] = desc;
            errVar["ERROR_NUMBER"] = errNumber.ToString();
        }
	}
}
