/*
 * Renders the questions linked to one category. ProcessBegin checks authentication and the master
 * key, requires an id, loads that category's question references and its name, and registers the
 * row loop. Process is then driven by the template, filling one row per Continue and ending the
 * table once the references run out.
 */
using System;
using System.Collections.Generic;
using WB.Library.Web;

namespace VDir.Management.Category.Question.List
{
    public class List : WebApplication
    {
        private TextVariables _var;
        private PageTemplate _dnf;
        private WebParam _par;
        private Profile.DAL.Data.CategoryQuestion[] _catqs;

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

            _var = new TextVariables();
            _var.AutoEncodeDecode = true;
            _dnf = new PageTemplate(@"profile\admin\category\question.htm", _var, this);

            _par = new WebParam(WebRequest);
            if (!_par.IsValid("id"))
			{
                Profile.ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1");
                return;
			}
			// The id value selects both the category whose question references are listed and the
			// category whose name is shown in the header.
			_catqs = new Profile.DAL.Manager.ProfileCategoryQuestionManager(Domain).GetQuestionRef(_par.GetInt("id"));
			_var.Register("PROFILE_CATEGORY_QUESTION_LIST");
			_var["PROFILE_CATEGORY"] = new Profile.DAL.Manager.ProfileCategoryManager(Domain).Read(_par.GetInt("id")).Name;
			_var["PROFILE_CATEGORY_ID"] = _par["id"];
        }

        /// <summary>
        /// Returns -1 when the request is not authenticated, 1 while the template needs further
        /// calls, and 0 once it reports Complete; an Error state also returns 1.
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
                            // ContinueCount serves as the row index: row n shows _catqs[n], and
                            // when the count reaches the array length, EndTable closes the loop.
                            // Example: with two references, counts 0 and 1 fill rows and count 2
                            // ends the table.
                            if (_dnf.ContinueCount < _catqs.Length)
                            {
                                Profile.DAL.Data.CategoryQuestion catq = _catqs[_dnf.ContinueCount];
                                _var["PROFILE_CATEGORY_QUESTION_ID"] = catq.ID;
                                _var["PROFILE_CATEGORY_QUESTION_PRIORITY"] = catq.Priority;
                                _var["PROFILE_CATEGORY_QUESTION_QID"] = catq.QuestionID;
                                _var["PROFILE_CATEGORY_QUESTION_TYPE"] = catq.Type;
                                _var["PROFILE_CATEGORY_QUESTION_CID"] = catq.CategoryID;

                                // Each row opens its own question lookup by type and id. When that
                                // lookup returns null, the title, question and obligatory
                                // variables are not reassigned for the row.
                                Profile.DAL.Data.QuestionBase qb = new Profile.DAL.Manager.ProfileQuestionManager(Domain).GetQuestion(catq.Type, catq.QuestionID);
                                if (qb != null)
                                {
                                    _var["PROFILE_CATEGORY_QUESTION_TITLE"] = qb.SubCategory;
                                    _var["PROFILE_CATEGORY_QUESTION"] = qb.Question;
                                    _var["PROFILE_CATEGORY_OBLIGATORY"] = qb.Obligatory;
                                }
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
