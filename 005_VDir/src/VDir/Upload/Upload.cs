/*
 * Serves the upload form on a plain request and stores a posted file as a temporary attachment for
 * the compose page.
 */
using System;
using WB.Library.Web;
using WB.Library;
using WB.Utility;
namespace VDir.Upload {
    public class Upload:WebApplication    {
        private PageTemplate dnf;
        private TextVariables var;
       
        public Upload() {
        }

        public override void ProcessBegin() {
            // With no user, HasError is set and nothing else happens.
            if (UserID == null) {
                HasError = true;
                return;
            } 
            if (!WebRequest.IsPostBack) {
                var = new TextVariables();
                dnf = new PageTemplate(@"email\upload.htm", var, this);
                WebResponse.Write(dnf.ResolvePage());
            } else {
                // Only multipart posts are parsed; a postback without a boundary produces no
                // output.
                if (WebRequest.BoundaryID != null) {
                    WebMultiPartFormManager form = new WebMultiPartFormManager(WebRequest, true);
                    string path = DomainUtility.GetDomainTempPath(Domain);
                    for (int i = 0; i < form.Parts.Count; i++) {
                        WebMultiPartFormPart part = form.Parts[i];
                        // Parts without a file name or with no data are skipped.
                        if (part.FileName != null && part.Data != null && part.Data.Length > 0) {
                            string filename = Guid.NewGuid().ToString();
                            // The file is saved under a fresh GUID with a .webatt extension in the
                            // domain temp folder; the session then holds "guid;original name" for
                            // the compose page, and the browser is sent there.
                            HelperUtility.WriteFile(path + @"\" + filename + ".webatt", part.Data);

                            ClientSession["/email/attachinfo"] = filename + ";" + part.FileName;
                            
                            WebResponse.Redirect("/email/compose", true);
                        }
                    }
                }
            }
        }
    }
}
