/*
 * Lists the items of one list question for a user who holds the master key. ProcessBegin checks
 * access, loads the question and its items, and fills the header variables. Process is then called
 * repeatedly, and each Continue on loop 0 fills one item row until the items run out.
 */
using System.Collections.Generic;
using WB.Library.Web;
using Profile.DAL;
using Profile.DAL.Data;
using Profile.DAL.Manager;

namespace VDir.Management.Question.List.Items
{
    public class ListItems : WebApplication
    {
        TextVariables _var;
        PageTemplate _dnf;
        WebParam _par;
        QAType _type;
        int _id;

        /// <summary>
        /// The list question and its items, loaded once in ProcessBegin and read by Process for
        /// every row.
        /// </summary>
        Profile.DAL.Data.QuestionList _list;
        QuestionListItem[] _items;

        public override void ProcessBegin()
        {
            if (!WebResponse.Authenticate())
            {
                return;
            }

            if (!new global::WB.Library.Accounting(Domain).HasMasterKey(UserID))
            {
                WebResponse.SendError403();
                return;
            }

            _var = new TextVariables();
            _var.AutoEncodeDecode = true;
            _dnf = new PageTemplate(@"profile\admin\question\listItems.htm", _var, this);
            _par = new WebParam(WebRequest);

            _type = QAType.List;
            if (!_par.IsValid("id"))
            {
                // A missing id sends the user back to the question list with ERR5 and type=List,
                // so that page opens again on list questions.
                Profile.ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR5", "type=" + _type.ToString());
                return;
            }
            _id = _par.GetInt("id");

            ProfileQuestionManager man = new ProfileQuestionManager(this.Domain);
            _list = man.GetList(_id);
            _items = man.GetItemsOf(_id);

            _var["PROFILE_QUESTION"] = _list.Question;
            _var["PROFILE_QUESTION_MIN"] = _list.MinimumSelection;
            _var["PROFILE_QUESTION_MAX"] = _list.MaximumSelection;
            _var["PROFILE_QUESTION_OBLIGATORY"] = _list.Obligatory;
            _var["PROFILE_QUESTION_ID"] = _list.ID;
            // Registers the loop name that the template's item table uses.
            _var.Register("PROFILE_QUESTION_LIST");
            _var["PROFILE_QUESTION_LIST_ITEMS_COUNT"] = _items.Length;
        }

        /// <summary>
        /// Returns -1 when the request is not authenticated, 0 once the template is complete, and 1
        /// otherwise.
        /// </summary>
        public override int Process()
        {
            if (!WebRequest.IsAuthenticatedOK)
                return -1;

            switch (_dnf.Process())
            {
                case PageTemplateState.Continue:
                    switch (_dnf.LoopIndex)
                    {
                        case 0:
                            // ContinueCount is the row index. When it reaches the item count,
                            // EndTable closes the loop, so an empty list shows no rows.
                            if (_dnf.ContinueCount < _items.Length)
                            {
                                _var["PROFILE_QUESTION_LIST_ITEM"] = _items[_dnf.ContinueCount].Item;
                                _var["PROFILE_QUESTION_LIST_PRIORITY"] = _items[_dnf.ContinueCount].Priority;
                                _var["PROFILE_QUESTION_LIST_ITEM_ID"] = _items[_dnf.ContinueCount].ID;
                            }
                            else
                                _dnf.EndTable();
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
