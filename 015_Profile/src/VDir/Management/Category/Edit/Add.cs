/*
 * Renders the edit form for one profile category, for users who hold the master key. After
 * authentication and the key check, the required id parameter picks the category to read. Each of
 * its fields is copied into a template variable, and the resolved page is written in one step.
 */
using WB.Library;
using WB.Library.Web;


using Profile;
using Profile.DAL.Manager;
using Profile.DAL.Data;

namespace VDir.Management.Category.Edit
{
    /// <summary>
    /// Summary description for Add
    /// </summary>
    public class Add : WebApplication
    {
        private TextVariables _var = null;
        private PageTemplate _dnf = null;
        private WebParam _par = null;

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

            _par = new WebParam(WebRequest);
            if (!_par.IsValid("id"))
            {
                // A missing or invalid id sends the user back to the category list with error code
                // ERR1, and nothing is rendered.
                ProfileError.RedirectErrorTo(this, "/management/category/list", "ERR1");
                return;
            }

            _var = new TextVariables();
            _var.AutoEncodeDecode = true;
            _dnf = new PageTemplate("profile\\admin\\category\\edit.htm", _var, this);

            // The form's id variable takes the request string as given, while the lookup below
            // reads it again through GetInt.
            _var["PROFILE_CATEGORY_ID"] = _par["id"];
            ProfileCategoryManager m = new ProfileCategoryManager(Domain);
            Profile.DAL.Data.Category cat = m.Read(_par.GetInt("id"));
            _var["PROFILE_CATEGORY_NAME"] = cat.Name;
            _var["PROFILE_CATEGORY_DESC"] = cat.Description;
            _var["PROFILE_CATEGORY_ACCESS"] = cat.AccessKey;
            _var["PROFILE_CATEGORY_SYSOP"] = cat.SysopKey;
            _var["PROFILE_CATEGORY_DENIED"] = cat.DeniedKey;
            _var["PROFILE_CATEGORY_PRIORITY"] = cat.Priority;

            WebResponse.Write(_dnf.ResolvePage());
        }
    }
}
