/*
 * Lists every profile category for master-key holders, one template row per category, with its
 * question count. ProcessBegin checks access, prepares the template, applies any error passed in
 * the request and loads the full category array. Process then fills one row each time the template
 * reports Continue in loop 0, and ends the table once every category has been written.
 */
using System;

using WB.Library;
using WB.Library.Web;


using Profile;
using Profile.DAL.Manager;
using Profile.DAL.Data;

namespace VDir.Management.Category.List
{
    /// <summary>
    /// Summary description for List
    /// </summary>
    public class List : WB.Library.Web.WebApplication
    {
        private TextVariables _var = null;
        private PageTemplate _dnf = null;
        private WebParam _par = null;

        /// <summary>
        /// Loaded once in ProcessBegin; Process indexes it by the template's ContinueCount.
        /// </summary>
        private Profile.DAL.Data.Category[] _cats = null;

        public override void ProcessBegin()
        {
            if (!WebResponse.Authenticate())
                return;

            if (!new Accounting(Domain).HasMasterKey(UserID))
            {
                WebResponse.SendError403();
                return;
            }

            _var = new TextVariables();
            _var.AutoEncodeDecode = true;
            _dnf = new PageTemplate("profile\\admin\\category\\list.htm", _var, this);
            _par = new WebParam(WebRequest);
            ProfileError.SetError(_dnf, _par);

            ProfileCategoryManager m = new ProfileCategoryManager(Domain);
            _cats = m.List();
            // Registers the loop variable that Process fills one row at a time.
            _var.Register("PROFILE_CATEGORY_LIST");
        }

        public override int Process()
        {
            // Returns -1 when authentication did not succeed, so no template work is done for that
            // request.
            if (!WebRequest.IsAuthenticatedOK)
                return -1;

            switch (_dnf.Process())
            {
                case PageTemplateState.Continue:

                    switch (_dnf.LoopIndex)
                    {
                        case 0:
                            // ContinueCount acts as the row number. With three categories, counts
                            // 0, 1 and 2 fill rows from _cats[0] to _cats[2], and at 3 EndTable
                            // closes the loop. An empty array ends the table on the first pass.
                            if(_dnf.ContinueCount < _cats.Length)
                            {
                                Profile.DAL.Data.Category cat = _cats[_dnf.ContinueCount];
                                _var["PROFILE_CATEGORY_ID"] = cat.ID;
                                _var["PROFILE_CATEGORY_NAME"] = cat.Name;
                                _var["PROFILE_CATEGORY_DESC"] = cat.Description;
                                _var["PROFILE_CATEGORY_PRIORITY"] = cat.Priority;
                                // A new question manager is made for each row, to count the
                                // questions linked to that category id.
                                ProfileCategoryQuestionManager m = new ProfileCategoryQuestionManager(Domain);
                                _var["PROFILE_CATEGORY_COUNT"] = m.Count(cat.ID);
                                
                            } else
                                _dnf.EndTable();
                            break;
                    }
                    break;
                case PageTemplateState.Complete:
                    return 0;
            }

            // Every state other than Complete returns 1; Complete returns 0.
            return 1;
        }
    }
}
