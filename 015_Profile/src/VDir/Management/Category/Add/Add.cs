/*
 * Shows the category creation form. After authentication, a user without the master key receives a
 * 403. Anyone else gets the add.htm template, resolved with an empty auto-encoding variable set
 * and written whole to the response.
 */
using WB.Library.Web;

namespace VDir.Management.Category.Add
{
    public class Add : WebApplication
    {
        private TextVariables _var;
        private PageTemplate _dnf;
        private WebParam _par;

        public override void ProcessBegin()
        {
            if (!WebResponse.Authenticate())
                return;

            global::WB.Library.Accounting acc = new global::WB.Library.Accounting(Domain);
            if (!acc.HasMasterKey(UserID))
            {
                this.WebResponse.SendError403();
                return;
            }

            _par = new WebParam(WebRequest);

            _var = new TextVariables();
            _var.AutoEncodeDecode = true;
            _dnf = new PageTemplate(@"profile\admin\category\add.htm", _var, this);
            WebResponse.Write(_dnf.ResolvePage());
        }
    }
}
