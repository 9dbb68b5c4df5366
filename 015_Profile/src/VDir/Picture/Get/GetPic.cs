/*
 * Serves a stored profile picture as image/jpeg. ProcessBegin checks the id, w and h parameters.
 * getImage then reads the file from the domain's Profile\Objects folder and, for nonzero sizes,
 * returns it scaled to w×h.
 */
namespace VDir.Picture.Get {
  using System;
  using System.IO;
  using System.Security.Cryptography;
  using WB.Library;
  using WB.Library.Web;
  using Profile.DAL.Manager;
  using Profile.DAL.Data;
  using Profile.DAL;

  public class GetPic: WebApplication {
    
    private WebParam _par;

    public override void ProcessBegin() {
      _par = new WebParam(WebRequest);
      if (_par.IsValid("id") && _par.IsValidNumber("w") && _par.IsValidNumber("h")) {
        int w = _par.GetInt("w");
        int h = _par.GetInt("h");
        byte[] data = getImage(_par["id"],w,h);
        // When no image data comes back, no status, header or body is written here.
        if (data != null) {
    			WebResponse.setStatus("200 OK");
    			WebResponse.addHeader(WebRequest.Version, "image/jpeg", data.Length.ToString());
    			WebResponse.addHeader();
    			/* Write the file */ 
    			WebResponse.Write(data);    
        }
      }
    }
    
    private byte[] getImage(string id, int w, int h) {
      byte[] data = null;
      // Path.GetFileName keeps only the last path segment of id, so the file is looked up directly
      // inside the Objects folder.
      string filename = global::WB.Library.DomainUtility.GetDomainPath(Domain) + @"\Profile\Objects\" + Path.GetFileName(_par["id"]);
      if (File.Exists(filename)) {
        // A zero width or height returns the file bytes unchanged. Otherwise the image is scaled
        // to exactly w×h and re-encoded as JPEG. A failure while decoding or scaling leaves data
        // null.
        if (w != 0 && h != 0) {
          MemoryStream ms = null;
          try {
            ms = new MemoryStream();
            using (var bitmap = new System.Drawing.Bitmap(new MemoryStream(File.ReadAllBytes(filename))))
            using (var resizedBitmap = bitmap.GetThumbnailImage(w, h, null, IntPtr.Zero))
              resizedBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
            data = ms.ToArray();
          } catch {
          }
          finally {
            if (ms != null) {
              ms.Close();
            }
          }
        }
        else {
          data = File.ReadAllBytes(filename);           
        }
      }
      return data;
    }

    public GetPic() : base() {}
  }
}
