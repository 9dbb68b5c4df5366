/*
 * Installs the embedded account.wbmsg resource as the domain's Account.wbmsg config on
 * registration, and clears it on unregistration.
 */
using System;
using WB.Library;
using WB.Library.Web;
using WB.Utility;

using Account;

namespace VDir
{
  public class Global : WebApplicationGlobal
  {
    public Global()
    { }
    public override void WebPluginUnregistered(string domain)
    {
      new MessageFile(domain, "Account.wbmsg").Clear();
    }

    public override void WebPluginRegistered(string domain)
    {
      System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
      Byte[] resByte = HelperUtility.GetResource(asm, @"VDir.account.wbmsg");
      MessageFile.InstallConfig("Account.wbmsg", resByte, domain);
    }

    /// <summary>
    /// The profile, hint and password pages read this instance from PluginSession "options".
    /// </summary>
    public override void WebPluginConfig()
    {
      base.Application.PluginSession["options"] = new CAccountOption(base.Domain);
    }
  }
}
