/*
 * Console configuration hands the domain's signup.wbmsg settings to the shared helper loader.
 */
using WB.Library;
using WB.Library.Web;

namespace VDir
{
    class ConsoleAdmin : WebAdministration
    {
        public override void Config(string domain)
        {
            WB.Utility.HelperUtility.LoadWbCnf(domain,"signup.wbmsg",true);
        }
    }
}
