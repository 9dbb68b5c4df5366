/*
 * Renders the profile welcome page that lists the categories returned for the signed-in user, one
 * template row per category, together with the user's sysop status and the search options.
 * ProcessBegin authenticates and loads the categories and page values. Process then fills each row
 * from the loaded array.
 */
using System;
using WB.Library.Web;
using Profile.DAL.Manager;
using Profile.DAL.Data;

namespace VDir
{
    /// <summary>
    /// Displays a list of profile categories
    /// </summary>
    public class List : WB.Library.Web.WebApplication
    {
        private TextVariables _var;
        private PageTemplate _dnf;
        private WebParam _par;
        /// <summary>
        /// Categories returned for the signed-in UserID, indexed by ContinueCount in Process.
        /// </summary>
        private Category[] _cats;

        public override void ProcessBegin()
        {
            // Returns without loading anything when authentication fails; Process checks
            // WebRequest.IsAuthenticatedOK before using the fields.
            if (!WebResponse.Authenticate())
            {
                return;
            }
            _var = new TextVariables();
            _var.AutoEncodeDecode = true;
            _dnf = new PageTemplate("profile\\user\\Welcome\\index.htm", _var,this);
            _par = new WebParam(WebRequest);
            _cats = new ProfileCategoryManager(Domain).List(UserID);
            Profile.ProfileError.SetError(_dnf, _par);
            // Stored as lowercase "true" or "false".
            _var["PROFILE_IS_SYSOP"] = Profile.Common.IsSysop(UserID, Domain).ToString().ToLower();
            _var.Register("PROFILE_CATEGORY_LIST");
            _var["PROFILE_SEARCH_OPTIONS", false] = Profile.Common.getSearchOptions(Domain);
        }

        /// <summary>
        /// Returns -1 when the request is not authenticated, 0 when the template is complete, and 1
        /// otherwise. Loop 0 sets the name, description and id for each category and calls EndTable
        /// once every category has been shown.
        /// </summary>
        public override int Process()
        {
            if (!WebRequest.IsAuthenticatedOK)
            {
                return -1;
            }
            Category cat;
            PageTemplateState ret = _dnf.Process();
            switch (ret)
            {
                case PageTemplateState.Continue:
                    switch (_dnf.LoopIndex)
                    {
                        case 0:
                            if (_dnf.ContinueCount < _cats.Length)
                            {
                                cat = _cats[_dnf.ContinueCount];
                                _var["PROFILE_CATEGORY_NAME"] = cat.Name;
                                _var["PROFILE_CATEGORY_DESCRIPTION"] = cat.Description;
                                _var["PROFILE_CATEGORY_ID"] = cat.ID;
                            }
                            else
                            {
                                _dnf.EndTable();
                            }
                            break;
                        default:
                            break;
                    }
                    break;

                case PageTemplateState.Complete:
                    return 0;

                case PageTemplateState.Error:
                default:
                    break;
            }
            return 1;
        }

    }
}
