/*
 * Lists saved searches for the management pages. ProcessBegin needs only authentication, with no
 * master-key check. It hands the template and parameters to ProfileError.SetError and loads all
 * searches. Process then fills one template row per search, indexed by ContinueCount, and closes
 * the table after the last one.
 */
using System;
using System.Collections.Generic;
using WB.Library.Web;

namespace VDir.Management.Search.List
{
    public class List : WebApplication
    {
        private TextVariables _var;
        private PageTemplate _dnf;
        private WebParam _par;
        private Profile.DAL.Data.Searching[] _srchs;

        public override void ProcessBegin()
        {
            if (!WebResponse.Authenticate())
                return;

            _var = new TextVariables();
            _var.AutoEncodeDecode = true;
            _dnf = new PageTemplate(@"profile\admin\search\list.htm", _var, this);
            _par = new WebParam(WebRequest);

            Profile.ProfileError.SetError(_dnf, _par);

            _srchs = new Profile.DAL.Manager.ProfileSearchingManager(Domain).GetList();
            _var.Register("PROFILE_SEARCH_LIST");
        }

        /// <summary>
        /// Returns -1 for an unauthenticated request, 1 while rows or template processing remain, 0
        /// on Complete and 1 on Error.
        /// </summary>
        public override int Process()
        {
            if (!WebRequest.IsAuthenticatedOK)
                return -1;


            int ret;
            switch (_dnf.Process())
            {
                case PageTemplateState.Continue:
                    switch (_dnf.LoopIndex)
                    {
                        case 0:
                            // Row n shows _srchs[n]; when ContinueCount equals the array length,
                            // EndTable stops the loop, so an empty list produces no rows.
                            if (_dnf.ContinueCount < _srchs.Length)
                            {
                                Profile.DAL.Data.Searching srch = _srchs[_dnf.ContinueCount];
                                _var["PROFILE_SEARCH_ID"] = srch.ID;
                                _var["PROFILE_SEARCH_TITLE"] = srch.Text;
                                _var["PROFILE_SEARCH_QID"] = srch.QuestionID;
                                _var["PROFILE_SEARCH_TYPE"] = srch.Type;
                                return 1;
                            }
                            else
                            {
                                _dnf.EndTable();
                                return 1;
                            }
                        default: return 1;
                    }
                case PageTemplateState.Complete: ret = 0; break;
                case PageTemplateState.Error: default: ret = 1; break;
            }
            return ret;
            
        }
        
    }
}
