/*
 * Shows all questions of one type to a user who holds the master key, with a combo box for
 * switching the type. ProcessBegin works out the type, its column names and its questions. Process
 * is then called repeatedly: it fills loop 0 with column headers and loop 1 with one row per
 * question. Each row also tells the template whether the question can still be sent to search.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WB.Library.Web;
using Profile.DAL;
using Profile.DAL.Data;
using Profile.DAL.Manager;

namespace VDir.Management.Question.List
{
    public class QuestionList : WebApplication
    {
        TextVariables var;
        PageTemplate dnf;
        WebParam par;
        QAType _type;
        string[] _fields;
        object[] _ques;

        public override void ProcessBegin()
        {
            if (!WebResponse.Authenticate())
            {
                return;
            }

            // Check if user can manage.
            if (!new global::WB.Library.Accounting(Domain).HasMasterKey(UserID))
            {
                WebResponse.SendError403();
                return;
            }

            var = new TextVariables();
            var.AutoEncodeDecode = true;
            dnf = new PageTemplate(@"profile\admin\question\list.htm", var, this);
            par = new WebParam(WebRequest);
            // Carries an "error" parameter from a redirect, such as ERR5 from the items page, into
            // the template.
            Profile.ProfileError.SetError(dnf, par);

            _type = GetQAType();
            _fields = Profile.Common.getFields(_type);
            _ques = new ProfileQuestionManager(Domain).GetQuestion(_type);

            // IndexOfSelected uses the same Enum.GetNames order as the options, so the current
            // type is preselected.
            var["PROFILE_TYPE_COMBO_OPTIONS", false] = HTMLCreator.CreateComboOptions(Enum.GetNames(typeof(QAType)), IndexOfSelected(_type));
            var["PROFILE_QUESTION_TYPE"] = _type.ToString();
            // Set to one more than the number of fields.
            var["PROFILE_QUESTION_ITEMS"] = _fields.Length + 1;
            var.Register("PROFILE_QUESTION_COLUMNS_LIST", "PROFILE_QUESTION_LIST");
        }

        public override int Process()
        {
            if (!WebRequest.IsAuthenticatedOK)
                return -1;

            switch (dnf.Process())
            {
                case PageTemplateState.Continue:
                    switch (dnf.LoopIndex)
                    {
                        case 0:
                            if (dnf.ContinueCount < _fields.Length)
                            {
                                var["PROFILE_QUESTION_COLUMN_NAME"] = changeFormat(_fields[dnf.ContinueCount]);
                            }
                            else
                                dnf.EndTable();
                            break;
                        case 1:
                            if (dnf.ContinueCount < _ques.Length)
                            {
                                object[] values = Profile.Common.getFieldsValue(_type, _ques[dnf.ContinueCount]);

                                // modifying the output
                                if (_type == QAType.List)
                                {
                                    // For list questions, the value at index 5 is wrapped in a
                                    // link to that question's item page.
                                    int index = 5; //Items
                                    values[index] = "<a href='/" + WebRequest.VDir + "/management/question/list/items?id=" + ((QuestionBase)_ques[dnf.ContinueCount]).ID.ToString() + "'>" + values[index] + "</a>";
                                }

                                var["PROFILE_QUESTION_ROW", false] = getTDFormatedRow(values);

                                var["PROFILE_QUESTION_ID"] = ((QuestionBase)_ques[dnf.ContinueCount]).ID;
                                var["PROFILE_QUESTION_TYPE"] = _type.ToString();

                                // Only list, text, yes/no and number questions can be sent to
                                // search, and only when they are not yet registered. The flag is
                                // written as lowercase "true" or "false".
                                bool registerEnable = (_type == QAType.List || _type == QAType.Text || _type == QAType.YesNo || _type == QAType.Number) && 
                                    !new ProfileSearchingManager(Domain).IsRegistered(((QuestionBase)_ques[dnf.ContinueCount]).ID, _type);
                                var["PROFILE_QUESTION_SENDTO_FIND"] =  registerEnable.ToString().ToLower();
                            }
                            else
                                dnf.EndTable();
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
        /// Strips brackets and lowercases the name, then capitalizes only the first letter; "id" is
        /// handled separately. For example, "[SubCategory]" gives "Subcategory" and "[ID]" gives
        /// "ID".
        /// </summary>
        private string changeFormat(string columnName)
        {
            string cname = columnName.Replace("[", "").Replace("]", "").ToLower();
            if (cname == "id")
                cname = "ID";
            else
            {
                char first = cname[0];
                cname = cname.Remove(0, 1);
                cname = first.ToString().ToUpper() + cname;
            }
            return cname;
        }

        /// <summary>
        /// A missing or unparsable type falls back to DateTime. Parsing ignores case, so "yesno"
        /// gives YesNo.
        /// </summary>
        private QAType GetQAType()
        {
            QAType res;
            if (par.IsValid("type"))
            {
                string type = par["type"];
                try
                {
                    res = (QAType)Enum.Parse(typeof(QAType), type, true);
                }
                catch
                {
                    res = QAType.DateTime;
                }
            }
            else
                res = QAType.DateTime;
            return res;
        }

        private int IndexOfSelected(QAType type)
        {
            string[] values = Enum.GetNames(typeof(QAType));
            return Array.IndexOf<string>(values, type.ToString());
        }

        /// <summary>
        /// Wraps the string form of each value in its own table cell, in order, without adding a
        /// row tag.
        /// </summary>
        private string getTDFormatedRow(params object[] values)
        {
            string pattern = "<td class=\"messagecellbody\">{0}</td>";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                sb.Append(string.Format(pattern, values[i].ToString()));
            }
            return sb.ToString();
        }
    }
}
