/*
 * Handles the submitted profile form for one category. It reads the multipart post, checks that
 * the user may access that category, checks each answer against its question's rules, and stores
 * the answers. Answers come from fields whose names start with "question_". Each answer's Type
 * picks one GetErrorsOn... method, which loads the question definition and adds HTML list items to
 * a shared error list. Any error sends the user back to the fill page with the original query and
 * the error list; otherwise the answers are saved and the user goes to the virtual directory root.
 * PrepareParam must run first, because every later step reads _par.
 */
using System;
using System.Collections.Generic;
using WB.Library.Web;
using Profile.DAL;
using Profile.DAL.Data;
using Profile.DAL.Manager;

namespace VDir.Fill.Update
{
    public class List : WebApplication
    {
        /// <summary>
        /// Parameters parsed from the multipart body by PrepareParam. The check helpers share them,
        /// and GetErrorsOnObject and GetAnswers also read uploaded file data from them.
        /// </summary>
        WebParam _par;
        /// <summary>
        /// Category id taken from the "id" parameter and used for the access check.
        /// </summary>
        int _id;

        public override void ProcessBegin()
        {
            // verify it is a member of the system
            if (!WebResponse.Authenticate())
            {
                return;
            }

            // The form is multipart, so parameters are parsed from the body parts, not the plain
            // request. This must come before the id check, which reads _par.
            PrepareParam();

            // verify the id
            if (!_par.IsValid("id"))
            {
                Profile.ProfileError.RedirectErrorTo(this, "", "ERR1");
                return;
            }
            else
                _id = _par.GetInt("id");

            // verify if the user has access to that category
            if (!Profile.Common.HasAccessToCategory(UserID, Domain, _id))
            {
                WebResponse.SendError403();
                return;
            }

            // get all params to update
            QuestionAnswer[] all = GetAnswers();

            // verify errors
            string[] errors = getListOfErrors(all);

            if (errors.Length > 0)
            {
                // The original query is repeated so the fill page opens the same category again.
                // The collected "<li>" items are wrapped in one "<ul>" and sent as the error
                // parameter.
                WebResponse.Redirect("/" + WebRequest.VDir + "/fill?" + _par.Query + "&error=<ul> " + string.Concat(errors) + "</ul>");
                return;
            }
            ProfileAnswerManager man = new ProfileAnswerManager(Domain);
            // Object answers with an empty Answer are left out of the save. Answers of every other
            // type are saved even when empty.
            man.RegisterAnswer(Array.FindAll(all, a => a.Type != QAType.Object || a.Answer.Length > 0));

            // to category
            WebResponse.Redirect("/" + WebRequest.VDir);
        }

        private void PrepareParam()
        {
            WebMultiPartFormManager man = new WebMultiPartFormManager(WebRequest, true);
            WebMultiPartFormPart[] parts = man.Parts.ToArray();
            _par = new WebParam(parts);
        }

        /// <summary>
        /// Goes through the answers in order and picks a check by Type. An answer whose Type
        /// matches none of the six branches adds no error. Returns an empty array when every answer
        /// passes.
        /// </summary>
        private string[] getListOfErrors(QuestionAnswer[] all)
        {
            List<string> result = new List<string>();
            ProfileQuestionManager qm = new ProfileQuestionManager(Domain);

            // loop over answers to verify if all obligatory was filled
            for (int i = 0; i < all.Length; i++)
            {
                QuestionAnswer qa = all[i];
                if (qa.Type == QAType.DateTime)
                {
                    GetErrorsOnDateTime(result, qm, qa);
                }
                else
                    if (qa.Type == QAType.List)
                    {
                        GetErrorsOnList(result, qm, qa);
                    }
                    else
                        if (qa.Type == QAType.Number)
                        {
                            GetErrorsOnNumber(result, qm, qa);
                        }
                        else
                            if (qa.Type == QAType.Object)
                            {
                                GetErrorsOnObject(result, qm, qa);
                            }
                            else
                                if (qa.Type == QAType.Text)
                                {
                                    GetErrorsOnText(result, qm, qa);
                                }
                                else
                                    if (qa.Type == QAType.YesNo)
                                    {
                                        GetErrorsOnYesNo(result, qm, qa);
                                    }
            }
            return result.ToArray();
        }

        /// <summary>
        /// The pattern places the question (argument 2) before the message (argument 1). For
        /// example, ("Invalid range", "Min:1 Max:10", "Age") gives "&lt;li&gt;Invalid range on
        /// 'Age': Min:1 Max:10&lt;/li&gt;".
        /// </summary>
        private string getErrorDescription(string title, string msg, string question)
        {
            return string.Format("<li>{0} on '{2}': {1}</li>", title, msg, question);
        }

        private string getErrorDescription(string title, string msg)
        {
            return string.Format("<li>{0}: {1}</li>", title, msg);
        }

        /// <summary>
        /// Only a required yes/no question is checked, and only for an empty answer.
        /// </summary>
        private void GetErrorsOnYesNo(List<string> lst, ProfileQuestionManager qm, QuestionAnswer qa)
        {
            QuestionYesNo qyn = qm.GetYesNo(qa.QuestionID);
            if (qyn.Obligatory)
            {
                if (qa.Answer.Length == 0)
                {
                    lst.Add("<li>Required: " + qyn.Question + "</li>");
                }
            }
        }

        private void GetErrorsOnText(List<string> lst, ProfileQuestionManager qm, QuestionAnswer qa)
        {
            QuestionText qt = qm.GetText(qa.QuestionID);
            // A required text must be non-empty and then within the length bounds. An optional
            // text is length-checked only when something was typed. Each branch stops at its first
            // error, so one answer adds at most one item.
            if (qt.Obligatory)
            {
                if (qa.Answer.Length == 0)
                {
                    lst.Add(getErrorDescription("Required", qt.Question));
                    return;
                }
                if (qt.Obligatory && qa.Answer.Length > qt.MaxLength || qa.Answer.Length < qt.MinLength)
                {
                    lst.Add(getErrorDescription("Not a valid length"
                                                , string.Format("Min:{0} Max:{1}", qt.MinLength, qt.MaxLength)
                                                , qt.Question));
                    return;
                }
            }
            else
            {
                if (qa.Answer.Length != 0)
                {

                    if (qa.Answer.Length > qt.MaxLength || qa.Answer.Length < qt.MinLength)
                    {
                        lst.Add(getErrorDescription("Not a valid length"
                                                    , string.Format("Min:{0} Max:{1}", qt.MinLength, qt.MaxLength)
                                                    , qt.Question));
                    }
                }
            }
        }

        private void GetErrorsOnObject(List<string> lst, ProfileQuestionManager qm, QuestionAnswer qa)
        {
            QuestionObject qo = qm.GetObject(qa.QuestionID);
            // A required object needs both a non-empty answer and uploaded bytes under
            // "question_object_<id>". Optional objects are not checked here.
            if (qo.Obligatory)
            {
                if (qa.Answer.Length == 0)
                {
                    lst.Add("<li>Required: " + qo.Question + "</li>");
                    return;
                }
                byte[] objData = _par.GetObject("question_object_" + qa.QuestionID);

                if (objData == null)
                    lst.Add("<li>Required: " + qo.Question + "</li>");
            }
        }

        private void GetErrorsOnNumber(List<string> lst, ProfileQuestionManager qm, QuestionAnswer qa)
        {
            QuestionNumber qn = qm.GetNumber(qa.QuestionID);
            if (qn.Obligatory)
            {
                if (qa.Answer.Length == 0)
                {
                    lst.Add(getErrorDescription("Required", qn.Question));
                    return;
                }

                // The numeric check runs before int.Parse, so non-numeric input gives a "Number
                // only" item. The range check then compares the value with the question's Minimum
                // and Maximum, both included. With bounds 1..10, "11" fails and "10" passes.
                if (!global::WB.Utility.HelperUtility.IsNumber(qa.Answer))
                {
                    lst.Add(getErrorDescription("Invalid type:", "Number only", qn.Question));
                    return;
                }
                if (int.Parse(qa.Answer) > qn.Maximum || int.Parse(qa.Answer) < qn.Minimum)
                {
                    lst.Add(getErrorDescription("Invalid range"
                                                , string.Format("Min:{0} Max:{1}", qn.Minimum, qn.Maximum)
                                                , qn.Question));
                    return;
                }
            }
            else
            {
                if (qa.Answer.Length != 0)
                {
                    if (!global::WB.Utility.HelperUtility.IsNumber(qa.Answer))
                    {
                        lst.Add(getErrorDescription("Invalid type:", "Number only", qn.Question));
                        return;
                    }
                    if (int.Parse(qa.Answer) > qn.Maximum || int.Parse(qa.Answer) < qn.Minimum)
                    {
                        lst.Add(getErrorDescription("Invalid range"
                                                    , string.Format("Min:{0} Max:{1}", qn.Minimum, qn.Maximum)
                                                    , qn.Question));
                    }
                }
            }
        }

        private void GetErrorsOnList(List<string> lst, ProfileQuestionManager qm, QuestionAnswer qa)
        {
            QuestionList ql = qm.GetList(qa.QuestionID);

            // An item id of -1 with an empty answer means no single choice arrived in this field,
            // so the whole form is scanned for item fields of this list. The prefix ends with a
            // dot so that, for list 7, "question_listitem_7.3" matches but
            // "question_listitem_70.1" does not.
            if (qa.ItemID == -1 &&
                qa.Answer == "")
            {
                string[] names = _par.GetParamNames();
                bool hasValue = false;
                for (int i = 0; i < names.Length; i++)
                {
                    if (names[i].StartsWith("question_listitem_" + ql.ID + "."))
                    {
                        hasValue = true;
                        break;
                    }
                }

                if (ql.Obligatory && !hasValue)
                {
                    lst.Add("<li>Required: " + ql.Question + "</li>");
                    return;
                }
            }
            else
            {
                // This path loads the same question again. When the list is obligatory, it only
                // requires a non-empty answer.
                ql = qm.GetList(qa.QuestionID);
                if (ql.Obligatory)
                {
                    if (qa.Answer.Length == 0)
                    {
                        lst.Add("<li>Required: " + ql.Question + "</li>");
                    }
                }
            }
        }

        private void GetErrorsOnDateTime(List<string> result, ProfileQuestionManager qm, QuestionAnswer qa)
        {
            QuestionDateTime dt = qm.GetDateTime(qa.QuestionID);
            if (dt.Obligatory)
            {
                if (qa.Answer.Length == 0)
                {
                    result.Add(getErrorDescription("Required", dt.Question));
                    return;
                }
                // Dates must be month/day/year with three numeric parts. For example, "3/15/2021"
                // builds year 2021, month 3, day 15.
                string[] parts = qa.Answer.Split('/');
                if (parts.Length != 3 ||
                    !global::WB.Utility.HelperUtility.IsNumber(parts[0]) ||
                    !global::WB.Utility.HelperUtility.IsNumber(parts[1]) ||
                    !global::WB.Utility.HelperUtility.IsNumber(parts[2]))
                {
                    result.Add(getErrorDescription("Required", "mm/dd/yyyy", dt.Question));
                    return;
                }
                // The DateTime constructor throws for dates that cannot exist, such as
                // "2/30/2021", and the catch reports them as invalid dates. A real date outside
                // Minimum..Maximum is reported together with those bounds.
                try
                {
                    DateTime date = new DateTime(int.Parse(parts[2]), int.Parse(parts[0]), int.Parse(parts[1]));
                    if (date < dt.Minimum || date > dt.Maximum)
                        result.Add(getErrorDescription("Not a valid length"
                                    , string.Format("Min:{0} Max:{1}", dt.Minimum, dt.Maximum)
                                    , dt.Question));
                }
                catch
                {
                    result.Add(getErrorDescription("Invalid date", dt.Question));
                }
            }
            else
            {
                // An optional date is checked the same way, but only when an answer is present.
                if (qa.Answer.Length != 0)
                {
                    string[] parts = qa.Answer.Split('/');
                    if (parts.Length != 3 ||
                        !global::WB.Utility.HelperUtility.IsNumber(parts[0]) ||
                        !global::WB.Utility.HelperUtility.IsNumber(parts[1]) ||
                        !global::WB.Utility.HelperUtility.IsNumber(parts[2]))
                    {
                        result.Add(getErrorDescription("Required", "mm/dd/yyyy", dt.Question));
                        return;
                    }
                    try
                    {
                        DateTime date = new DateTime(int.Parse(parts[2]), int.Parse(parts[0]), int.Parse(parts[1]));
                        if (date < dt.Minimum || date > dt.Maximum)
                            result.Add(getErrorDescription("Not a valid length"
                                        , string.Format("Min:{0} Max:{1}", dt.Minimum, dt.Maximum)
                                        , dt.Question));
                    }
                    catch
                    {
                        result.Add(getErrorDescription("Invalid date", dt.Question));
                    }
                }
            }
        }

        /// <summary>
        /// Pairs names and values by position, so both arrays must follow _par's order and hold
        /// _par.Count entries. Each "question_" field becomes a QuestionAnswer built from the user
        /// id, the field name and its value. Object answers take their bytes from the same field
        /// and are dropped when no bytes were uploaded.
        /// </summary>
        private QuestionAnswer[] GetAnswers()
        {
            List<QuestionAnswer> all = new List<QuestionAnswer>();
            string[] names = _par.GetParamNames();
            string[] values = _par.GetParamValues();

            for (int i = 0; i < _par.Count; i++)
            {
                if (names[i].StartsWith("question_"))
                {
                    QuestionAnswer qa = new QuestionAnswer(UserID, names[i], values[i]);

                    if (qa.Type == QAType.Object)
                    {
                        qa.Data = _par.GetObject(names[i]);
                        if (qa.Data == null)
                        {
                            continue;
                        }
                    }

                    all.Add(qa);
                }
            }

            return all.ToArray();
        }
    }
}
