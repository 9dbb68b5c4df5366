/*
 * Hooks into the plugin lifecycle. Registering installs the embedded signup.wbmsg resource for the
 * domain, configuring caches a CSignupOptions in the plugin session for the signup page, and
 * unregistering clears that message file.
 */
using System.Reflection;
using WB.Library;
using WB.Library.Web;

namespace VDir
{
	public class Global : WebApplicationGlobal
	{
		public Global()
		{
		}
		public override void WebPluginRegistered(string domain)
		{
			byte[] data = WB.Utility.HelperUtility.GetResource(Assembly.GetExecutingAssembly(), "VDir.signup.wbmsg");
            MessageFile.InstallConfig("signup.wbmsg", data, domain);
		}

        public override void WebPluginConfig()
        {
            Application.PluginSession["options"] = new CSignupOptions(this.Domain);   
        }

        public override void WebPluginUnregistered(string domain)
        {
            MessageFile msg = new MessageFile(domain, "signup.wbmsg");

            msg.Clear();
        }
	}
}
