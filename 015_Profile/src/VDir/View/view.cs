/*
 * Renders, for one category and one user, a read-only page that lists each of the category's
 * questions with that user's stored answer. ProcessBegin authenticates, reads the id and userid
 * request parameters, and loads the category's question references and header values into the
 * shared TextVariables. Process then drives the page template row by row. For each row a Set*
 * method chosen by question type fills PROFILE_QUESTION, PROFILE_QUESTION_TITLE and
 * PROFILE_QUESTION_ASK, using the GetAnswer* helpers to turn stored values into display text or
 * HTML. A row whose question cannot be loaded or has no usable answer is skipped, so only answered
 * questions appear.
 */
using System;
using System.Collections.Generic;
using Profile.DAL;
using Profile.DAL.Data;
using Profile.DAL.Manager;
using WB.Library;
using WB.Library.Managers;
using WB.Library.Web;

namespace VDir.View
{
    /// <summary>
    ///  Diplays the questions categorized by an category
    /// </summary>
    public class View : WebApplication
    {
        /// <summary>
        /// Template variables shared by ProcessBegin, Process and every Set* method; each row
        /// overwrites the same PROFILE_QUESTION keys.
        /// </summary>
        private TextVariables _var;
        private PageTemplate _dnf;
        private WebParam _par;
        private int _id;
        /// <summary>
        /// Comes from the userid request parameter, not from the signed-in account, and selects
        /// whose answers are read.
        /// </summary>
        private string _userid;
        /// <summary>
        /// Question references of the category, indexed by the template's ContinueCount in Process.
        /// </summary>
        private CategoryQuestion[] _catqs;
        #region PRIVATE METHODS

        private string GetAnswerYesNo(QuestionYesNo q, int selected)
        {
            string ret;
            if (q.Obligatory)
            {
                string[] arr = new string[] { "Yes", "No" };
                if (selected == 0)
                    ret = "";
                else
                    ret = arr[selected - 1];
            }
            else
            {
                string[] arr = new string[] { "I'll tell you later", "Yes", "No" };
                ret = arr[selected];
            }
            return ret;
        }

        /// <summary>
        /// A list that requires exactly one selection stores a single item id and is shown as one
        /// label; any other minimum/maximum pair stores several ids and is shown as a table.
        /// </summary>
        private bool NeedsCombo(QuestionList q)
        {
            return q.MaximumSelection == 1 && q.MinimumSelection == 1;
        }

        /// <summary>
        /// Resolves a stored item id to its label by building parallel label and id lists and using
        /// the index found for the id. Example: items 7 and 9 on a non-obligatory question give ids
        /// ["-1", "7", "9"], so selected 9 is found at index 2 and returns item 9's HTML-encoded
        /// label. An id not in the list returns an empty string.
        /// </summary>
        private string GetAnswerListAsCombo(QuestionList q, int selected)
        {
            ProfileQuestionManager man = new ProfileQuestionManager(Domain);
            QuestionListItem[] arr = man.GetItemsOf(q.ID);
            List<string> itemList = new List<string>(), itemIDList = new List<string>();
            // The placeholder is added to both lists at the same position so their indexes stay
            // aligned.
            if (!q.Obligatory)
            {
                itemList.Add("I'll tell you later");
                itemIDList.Add("-1");
            }
            for (int i = 0; i < arr.Length; i++)
            {
                itemList.Add(arr[i].Item);
                itemIDList.Add(arr[i].ID.ToString());
            }
            selected = itemIDList.IndexOf(selected.ToString());
            return selected < 0 ? "" : System.Net.WebUtility.HtmlEncode(itemList[selected]);
        }

        /// <summary>
        /// Shows the labels of the list items whose ids appear in selected as a two-column HTML
        /// table, in the order GetItemsOf returns the items. Ids in selected that match no item are
        /// ignored.
        /// </summary>
        private string GetAnswerListAsCheckedBox(QuestionList q, string[] selected)
        {
            ProfileQuestionManager man = new ProfileQuestionManager(Domain);
            QuestionListItem[] arr = man.GetItemsOf(q.ID);
            int i;
            List<string> itemList = new List<string>();
            for (i = 0; i < arr.Length; i++)
            {
                QuestionListItem item = arr[i];
                bool isSelected = Array.IndexOf(selected, item.ID.ToString()) != -1;
                if (isSelected)
                    itemList.Add(System.Net.WebUtility.HtmlEncode(item.Item));
            }

            System.Text.StringBuilder ch = new System.Text.StringBuilder();
            ch.Append("<table width=\"100%\">");
            string k;
            // Walks the labels two at a time: each pass opens a row with label i and adds label
            // i+1 when it exists. With three labels, the first row holds labels 0 and 1 and the
            // second row holds label 2 alone.
            for (i = 0; i < itemList.Count; i += 2)
            {
                if (i < itemList.Count)
                {
                    k = itemList[i];
                    ch.Append("<tr>");
                    ch.Append("<td nowarp width=\"50%\">");
                    ch.Append(k);
                    ch.Append("</td>");
                }
                if (i < itemList.Count - 1)
                {
                    k = itemList[i + 1];
                    ch.Append("<td nowarp width=\"50%\">");
                    ch.Append(k);
                    ch.Append("</td>");
                    ch.Append("</tr>");
                }
            }
            ch.Append("</table>");
            return ch.ToString();
        }

        /// <summary>
        /// Text, number and date answers are returned unchanged, because their callers HTML-encode
        /// them before passing them in.
        /// </summary>
        private string GetAnswerText(QuestionText q, string value)
        {
            return value;
        }

        private string GetAnswerNumber(QuestionNumber q, string value)
        {
            return value;
        }

        private string GetAnswerDateTime(QuestionDateTime q, string date)
        {
            return date;
        }

        /// <summary>
        /// Builds a picture link. {3} is the virtual directory and {2} is the encoded name, used as
        /// the picture id. The image loads at w=100&amp;h=100, and the link opens it with
        /// w=0&amp;h=0. A hidden input named question_{type}_{id} carries the same value.
        /// </summary>
        private string GetAnswerObject(QuestionObject q, string name, string vdir)
        {
            string format;

            format = "<a target=\"_blank\" href=\"/{3}/picture/get?id={2}&w=0&h=0\"><img border=\"0\" src=\"/{3}/picture/get?id={2}&w=100&h=100\" \"><input type=\"hidden\" name=\"question_{0}_{1}\" value=\"{2}\" ></a>";
            return String.Format(format, q.Type, q.ID, System.Net.WebUtility.HtmlEncode(name), vdir, q.ID);
        }

        /// <summary>
        /// Returns Obligatory as lowercase "true" or "false".
        /// </summary>
        private string GetObligatory(QuestionBase q)
        {
            return q.Obligatory.ToString().ToLower();
        }
        #endregion

        /// <summary>
        /// Returns without setting any field when authentication fails; Process separately checks
        /// WebRequest.IsAuthenticatedOK before it uses them.
        /// </summary>
        public override void ProcessBegin()
        {
            if (!WebResponse.Authenticate())
            {
                return;
            }
            _var = new TextVariables();
            _var.AutoEncodeDecode = true;
            _dnf = new PageTemplate("profile\\user\\view\\index.htm", _var,this);
            _par = new WebParam(WebRequest);
            // Both id and userid must be valid; otherwise the request is redirected with error
            // code ERR1 and no category data is loaded.
            if (!_par.IsValid("id") || !_par.IsValid("userid"))
            {
                Profile.ProfileError.RedirectErrorTo(this, "", "ERR1");
                return;
            }
            else
            {
                _id = _par.GetInt("id");
                _userid = _par["userid"];
            }
            // Loads everything rows and header need before Process runs: the category's question
            // references, its name and id, and the viewed user's full name.
            _catqs = new ProfileCategoryQuestionManager(Domain).GetQuestionRef(_id);
            _var["PROFILE_CATEGORY_NAME"] = new ProfileCategoryManager(Domain).Read(_id).Name;
            _var["PROFILE_CATEGORY_ID"] = _id;
            _var["PROFILE_USERID"] = new Accounting(Domain).GetUserIDField(_userid, UserIDField.FullName);
            _var.Register("PROFILE_CATEGORY_QUESTION_LIST");

        }

        /// <summary>
        /// Advances the template one step per call. Returns -1 when the request is not
        /// authenticated, 0 once the template reports Complete, and 1 otherwise, including on
        /// Error.
        /// </summary>
        public override int Process()
        {
            if (!WebRequest.IsAuthenticatedOK)
            {
                return -1;
            }
            CategoryQuestion cq;
            PageTemplateState ret = _dnf.Process();
            switch (ret)
            {
                case PageTemplateState.Continue:
                    switch (_dnf.LoopIndex)
                    {
                        // Loop 0 produces one row per entry of _catqs, using ContinueCount as the
                        // index; once the count reaches the array length, EndTable closes the
                        // loop.
                        case 0:
                            if (_dnf.ContinueCount < _catqs.Length)
                            {
                                cq = _catqs[_dnf.ContinueCount];
                                // A reference whose question cannot be loaded is skipped rather
                                // than rendered.
                                if (new ProfileQuestionManager(Domain).GetQuestion(cq.Type, cq.QuestionID) == null)
                                    return _dnf.IgnoreRow();
                                // Each Set* method returns false when the user has no usable
                                // answer, and the row is then ignored. Any type not matched by the
                                // earlier branches, which leaves Object, goes to
                                // SetQuestionObject.
                                if (cq.Type == QAType.Text)
                                {
                                    if (SetQuestionText(cq) == false)
                                        return _dnf.IgnoreRow();
                                }
                                else if (cq.Type == QAType.YesNo)
                                {
                                    if (SetQuestionYesNo(cq) == false)
                                        return _dnf.IgnoreRow();
                                }
                                else if (cq.Type == QAType.List)
                                {
                                    if (SetQuestionList(cq) == false)
                                        return _dnf.IgnoreRow();
                                }
                                else if (cq.Type == QAType.Number)
                                {
                                    if (SetQuestionNumber(cq) == false)
                                        return _dnf.IgnoreRow();
                                }
                                else if (cq.Type == QAType.DateTime)
                                {
                                    if (SetQuestionDateTime(cq) == false)
                                        return _dnf.IgnoreRow();
                                }
                                else if (SetQuestionObject(cq) == false)
                                    return _dnf.IgnoreRow();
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

        /// <summary>
        /// Any stored answer counts here: the picture is shown from ans.Filename, with no emptiness
        /// check as in the text, number and date setters.
        /// </summary>
        private bool SetQuestionObject(CategoryQuestion cq)
        {
            bool ret = false;
            QuestionObject q = new ProfileQuestionManager(Domain).GetObject(cq.QuestionID);
            _var["PROFILE_QUESTION"] = q.Question;
            _var["PROFILE_QUESTION_TITLE"] = q.SubCategory;
            ProfileAnswerManager manager = new ProfileAnswerManager(Domain);
            QuestionAnswer ans = manager.Read(_userid, q.ID, q.Type);
            if (ans != null)
            {
                _var["PROFILE_QUESTION_ASK", false] = GetAnswerObject(q, ans.Filename.ToString(), WebRequest.VDir);
                ret = true;
            }
            return ret;
        }

        private bool SetQuestionDateTime(CategoryQuestion cq)
        {
            bool ret = false;
            QuestionDateTime q = new ProfileQuestionManager(Domain).GetDateTime(cq.QuestionID);
            _var["PROFILE_QUESTION"] = q.Question;
            _var["PROFILE_QUESTION_TITLE"] = q.SubCategory;
            ProfileAnswerManager manager = new ProfileAnswerManager(Domain);
            QuestionAnswer ans = manager.Read(_userid, q.ID, q.Type);
            // An empty answer string counts as unanswered and hides the row; the value is
            // HTML-encoded here before it is stored.
            if (ans != null && ans.Answer.Length > 0)
            {
                _var["PROFILE_QUESTION_ASK", false] = GetAnswerDateTime(q, System.Net.WebUtility.HtmlEncode(ans.Answer));
                ret = true;
            }
            return ret;
        }

        private bool SetQuestionNumber(CategoryQuestion cq)
        {
            bool ret = false;
            QuestionNumber q = new ProfileQuestionManager(Domain).GetNumber(cq.QuestionID);
            _var["PROFILE_QUESTION"] = q.Question;
            _var["PROFILE_QUESTION_TITLE"] = q.SubCategory;
            ProfileAnswerManager manager = new ProfileAnswerManager(Domain);
            QuestionAnswer ans = manager.Read(_userid, q.ID, q.Type);
            // Same rule as for dates: an empty number answer hides the row, and a non-empty one is
            // HTML-encoded before it is stored.
            if (ans != null && ans.Answer.Length > 0)
            {
                _var["PROFILE_QUESTION_ASK", false] = GetAnswerNumber(q, System.Net.WebUtility.HtmlEncode(ans.Answer));
                ret = true;
            }
            return ret;
        }

        private bool SetQuestionList(CategoryQuestion cq)
        {
            bool ret = false;
            QuestionList q = new ProfileQuestionManager(Domain).GetList(cq.QuestionID);
            _var["PROFILE_QUESTION"] = q.Question;
            _var["PROFILE_QUESTION_TITLE"] = q.SubCategory;

            ProfileAnswerManager manager;
            QuestionAnswer ans;
            if (NeedsCombo(q))
            {
                manager = new ProfileAnswerManager(Domain);
                ans = manager.Read(_userid, q.ID, q.Type);
                if (ans != null && ans.Answer != "-1")
                {
                    if (global::WB.Utility.HelperUtility.IsNumber(ans.Answer) == false)
                        manager.Remove(ans.ID);
                    else
                    {
                        _var["PROFILE_QUESTION_ASK", false] = GetAnswerListAsCombo(q, int.Parse(ans.Answer));
                        ret = true;
                    }
                }
            }
            else
            {
                manager = new ProfileAnswerManager(Domain);
                ans = manager.Read(_userid, q.ID, q.Type);
                if (ans != null && ans.Answer != "-1")
                {
                    // Multiple-choice answers are item ids joined by ';', so "7;9" becomes ["7",
                    // "9"].
                    string[] selecteds = ans.Answer.Split(';');
                    _var["PROFILE_QUESTION_ASK", false] = GetAnswerListAsCheckedBox(q, selecteds);
                    ret = true;
                }
            }
            return ret;
        }

        private bool SetQuestionYesNo(CategoryQuestion cq)
        {
            bool ret = false;
            QuestionYesNo q = new ProfileQuestionManager(Domain).GetYesNo(cq.QuestionID);
            _var["PROFILE_QUESTION"] = q.Question;
            _var["PROFILE_QUESTION_TITLE"] = q.SubCategory;
            ProfileAnswerManager manager = new ProfileAnswerManager(Domain);
            QuestionAnswer ans = manager.Read(_userid, q.ID, q.Type);
            // "0" counts as unanswered and hides the row. A non-numeric value also hides it but,
            // unlike a bad list answer, is left in the store.
            if (ans != null && ans.Answer != "0")
            {
                if (global::WB.Utility.HelperUtility.IsNumber(ans.Answer) == true)
                    _var["PROFILE_QUESTION_ASK", false] = GetAnswerYesNo(q, int.Parse(ans.Answer));
                else
                    return false;
                ret = true;
            }
            return ret;
        }

        private bool SetQuestionText(CategoryQuestion cq)
        {
            bool ret = false;
            QuestionText q = new ProfileQuestionManager(Domain).GetText(cq.QuestionID);
            _var["PROFILE_QUESTION"] = q.Question;
            _var["PROFILE_QUESTION_TITLE"] = q.SubCategory;
            ProfileAnswerManager manager = new ProfileAnswerManager(Domain);
            QuestionAnswer ans = manager.Read(_userid, q.ID, q.Type);
            // An empty text answer hides the row; otherwise the answer is HTML-encoded before it
            // is stored.
            if (ans != null && ans.Answer.Length > 0)
            {
                _var["PROFILE_QUESTION_ASK", false] = GetAnswerText(q, System.Net.WebUtility.HtmlEncode(ans.Answer) );
                ret = true;
            }
            return ret;
        }
    }
}
