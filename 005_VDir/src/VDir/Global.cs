/*
 * Application-wide hook class for the web host; the session start, session end and plugin-config
 * overrides do nothing.
 */
using WB.Library.Web;
using WB.Utility;

namespace VDir{
    public class Global : WebApplicationGlobal
    {
        public Global() { 
        }

        public override void SessionStarted() {
        }

        public override void WebPluginConfig() {
        }

        public override void SessionEnded() {
        }
    }
}
