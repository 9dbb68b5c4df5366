/*
 * Sends one attachment of a stored message as a download. It reads the message named by the id
 * parameter and extracts the attachment named by file. It writes that attachment to a per-request
 * folder under the domain's temp path, sends the file, and deletes the folder afterwards.
 */
using System;
using WB.Library.Web;
using WB.Library;
using WB.Library.Mime;
using System.IO;
using WB.Utility;

namespace VDir.ViewAtt {
    public class ViewAtt:WebApplication {
        private WebParam par;

        public ViewAtt() {
        }

        public override void ProcessBegin() {
            if (!WebResponse.Authenticate())
                return;
            
            par=new WebParam(WebRequest);
            
            string id = par["id"];
            string file = par["file"];

            MessageSystem system = new MessageSystem(UserID, Domain);
            system.FolderManager.GetFolders();

            Guid gid = new Guid(id);
            byte[] msgData = system.MailManager.ReadMessage(gid);
            MimeParser msg=new MimeParser(msgData,file);
            byte[] att=msg.GetAttachment(file);
            
            if(att!=null){
                // The folder name is the hexadecimal hash of the current time-of-day ticks.
                string tempPath=DomainUtility.GetDomainPath(Domain)+ "\\temp\\" + DateTime.Now.TimeOfDay.Ticks.GetHashCode().ToString("X");
                string tempFile = Path.GetFullPath(tempPath + @"\" + file);
                string tempRoot = Path.GetFullPath(tempPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // The request returns with nothing sent unless the full file path sits directly
                // inside the temp folder, with no further directory separator after the folder
                // prefix.
                if (!tempFile.StartsWith(tempRoot, StringComparison.OrdinalIgnoreCase)
                    || tempFile.IndexOf(Path.DirectorySeparatorChar, tempRoot.Length) >= 0)
                    return;
                if (!Directory.Exists(tempPath)) Directory.CreateDirectory(tempPath);
                try {
                    using (FileStream fs = File.Create(tempFile))
                        fs.Write(att, 0, att.Length);
                    WebResponse.setStatus("200 OK");
                    WebResponse.addHeader(WebRequest.Version, "application/octet-stream", att.Length.ToString());
                    WebResponse.addHeader();
                    WebResponse.SendFile(tempFile, 0, false);
                } finally {
                    try {
                        Directory.Delete(tempPath, true);
                    } catch { }
                }
            }
        }
    }
}
