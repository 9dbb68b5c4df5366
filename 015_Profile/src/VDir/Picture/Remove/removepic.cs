/*
 * Deletes a user's uploaded picture file and their stored Object answer for question qid, then
 * redirects to the virtual directory root in every case after authentication.
 */
namespace VDir.Picture.Remove {
  using System;
  using System.IO;
  using WB.Library;
  using WB.Library.Web;
  using Profile.DAL.Manager;
  using Profile.DAL.Data;
  using Profile.DAL;

  public class RemovePic: WebApplication {
    
    private WebParam _par;
    
    public override void ProcessBegin() {
      if (!WebResponse.Authenticate()) {
        return;
      }
    
      _par = new WebParam(WebRequest);
      if (_par.IsValid("id") && _par.IsValid("qid")) {
        string filename = global::WB.Library.DomainUtility.GetDomainPath(Domain) + @"\Profile\Objects\" + Path.GetFileName(_par["id"]);
        // The answer is removed only when the file existed, and IndexOf returns -1 when this user
        // has no Object answer for qid.
        if (File.Exists(filename)) {
          global::WB.Utility.HelperUtility.FileDelete(filename);
          ProfileAnswerManager am = new ProfileAnswerManager(Domain);
          int id = am.IndexOf(UserID,_par.GetInt("qid"),QAType.Object);
          if (id != -1) {
            am.Remove(id);   
          }
        }
      }
      WebResponse.Redirect("/" + WebRequest.VDir);
    }

    public RemovePic() : base() {}
  }
}
