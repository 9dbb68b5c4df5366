/*
 * Shows the add-question form for one question type, for master-key holders. The type parameter
 * names the template file. It must be present, contain none of the characters that
 * GetInvalidFileNameChars reports and not contain "..". Otherwise the user goes back to the
 * question list with ERR1.
 */
using WB.Library;
using WB.Library.Web;


using Profile;
using Profile.DAL.Manager;
using Profile.DAL.Data;

namespace VDir.Management.Question.Add
{
    /// <summary>
    /// Summary description for Add
    /// </summary>
    public class Add : WebApplication
    {
        private TextVariables var = null;
        private PageTemplate dnf = null;
        private WebParam par = null;

        public Add() { }

        public override void ProcessBegin()
        {
            if (!WebResponse.Authenticate())
                return;

            if (!new Accounting(Domain).HasMasterKey(UserID))
            {
                WebResponse.SendError403();
                return;
            }

            par = new WebParam(WebRequest);
            if(!par.IsValid("type") || par["type"].IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0 || par["type"].Contains(".."))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1");
                return;
            }
            var = new TextVariables();
            var.AutoEncodeDecode = true;
            // The type value picks the file; for example, Text selects
            // profile\admin\question\add\Text.htm.
            dnf = new PageTemplate("profile\\admin\\question\\add\\" + par["type"] + ".htm", var, this);
            // Any error code passed in the request is applied to the template before the page is
            // written.
            ProfileError.SetError(dnf, par);
            var["PROFILE_QUESTION_TYPE"] = par["type"];
            WebResponse.Write(dnf.ResolvePage());
        }
    }
}
