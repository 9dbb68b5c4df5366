/*
 * Lets a master-key holder send a question to a category, or record a search for it. After
 * checking id, type and to, ProcessBegin loads all categories. When to is anything other than
 * find, it registers the category loop, which Process renders the same way the category list does.
 * Otherwise it stores a Searching entry for the question and value and redirects to the question
 * list. In the find case Process returns 0 at once, so no page is rendered.
 */
using System;

using WB.Library;
using WB.Library.Web;


using Profile;
using Profile.DAL;
using Profile.DAL.Manager;
using Profile.DAL.Data;

namespace VDir.Management.Question.SendTo
{
    /// <summary>
    /// Summary description for List
    /// </summary>
    public class List : WebApplication
    {
        private TextVariables _var = null;
        private PageTemplate _dnf = null;
        private WebParam _par = null;

        /// <summary>
        /// Question id and type taken from the request; the search branch stores them with the
        /// value.
        /// </summary>
        private int _id = 0;
        private QAType _type;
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
            _dnf = new PageTemplate("profile\\admin\\question\\sendto\\send.htm", _var, this);

            _par = new WebParam(WebRequest);
            if(!_par.IsValid("id") || !_par.IsValid("type") || !_par.IsValid("to"))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1");
                return;
            }
            _id = _par.GetInt("id");
            _type = Common.ParseQAType(_par["type"]);

            _var["PROFILE_QUESTION_TYPE"] = _par["type"];
            _var["PROFILE_QUESTION_ID"] = _par["id"];

            ProfileCategoryManager m = new ProfileCategoryManager(Domain);
            _cats = m.List();
            // The total number of categories goes to the page as its own variable.
            _var["PROFILE_CATEGORY_LIST_COUNT"] = _cats.Length;

            // The comparison is exact and case-sensitive, so only a lowercase find takes the
            // search branch.
            if (_par["to"] != "find")
            {
                _var.Register("PROFILE_CATEGORY_LIST");
            }
            else
            {
                ProfileSearchingManager mm = new ProfileSearchingManager(Domain);
                // value is passed on as given; only id, type and to were checked above.
                mm.Register(new Searching(_id, _type, _par["value"]));
                WebResponse.Redirect("/" + WebRequest.VDir + "/management/question/list?type=" + _type.ToString());
            }
        }

        public override int Process()
        {
            if (!WebRequest.IsAuthenticatedOK)
                return -1;

            // In the find case ProcessBegin has already called Redirect, so template processing is
            // skipped and 0 is returned.
            if (_par["to"] == "find")
                return 0;

            switch (_dnf.Process())
            {
                case PageTemplateState.Continue:

                    switch (_dnf.LoopIndex)
                    {
                        case 0:
                            // Rows follow the same rule as the category list: ContinueCount
                            // indexes _cats, and EndTable is called once it equals the array
                            // length, which happens on the first pass when there are no
                            // categories.
                            if(_dnf.ContinueCount < _cats.Length)
                            {
                                Profile.DAL.Data.Category cat = _cats[_dnf.ContinueCount];
                                _var["PROFILE_CATEGORY_ID"] = cat.ID;
                                _var["PROFILE_CATEGORY_NAME"] = cat.Name;
                                _var["PROFILE_CATEGORY_DESC"] = cat.Description;
                                _var["PROFILE_CATEGORY_PRIORITY"] = cat.Priority;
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

            return 1;
        }
    }
}
