/*
 * Admin console configuration loads the account.wbmsg settings for a domain.
 */
using System;

using WB.Library;
using WB.Library.Web;
using WB.Utility;

namespace VDir
{
  class ConsoleAdmin : WebAdministration
  {
    public override void Config(String domain)
    {
      HelperUtility.LoadWbCnf(domain, "account.wbmsg", true);
    }
  }
}
