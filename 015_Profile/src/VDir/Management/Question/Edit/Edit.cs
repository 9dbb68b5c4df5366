/*
 * Shows the edit form for one existing question to a user who holds the domain's master key. The
 * "type" parameter chooses both the template file and which question manager getter is called;
 * "id" chooses the question. The question's fields are copied into template variables, and the
 * whole page is resolved and written within ProcessBegin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WB.Library.Web;
using Profile.DAL;
using Profile.DAL.Data;
using Profile.DAL.Manager;

namespace VDir.Management.Question.Edit
{
    public class Edit : WebApplication
    {
        TextVariables _var;
        PageTemplate _dnf;
        WebParam _par;
        QAType _type;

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

            // Get the params
            _par = new WebParam(WebRequest);

            // verify the type
            if (!_par.IsValid("type") || !_par.IsValid("id") || !IsTemplateName(_par["type"]))
            {
                Profile.ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1");
                return;
            }

            // create the template;
            _var = new TextVariables();
            _var.AutoEncodeDecode = true;
            // For example, type "Text" loads profile\admin\question\edit\Text.htm.
            _dnf = new PageTemplate(@"profile\admin\question\edit\" + (_par["type"]) + ".htm",
                _var, this);

            _var["PROFILE_QUESTION_TYPE"] = _par["type"];
            _var["PROFILE_QUESTION_ID"] = _par["id"];

            // check the type
            _type = Profile.Common.ParseQAType(_par["type"]);

            ProfileQuestionManager pman = new ProfileQuestionManager(this.Domain);

            // specific data processment
            switch (_type)
            {
                case QAType.YesNo:
                    QuestionYesNo yesNo = pman.GetYesNo(_par.GetInt("id"));
                    this._var["PROFILE_QUESTION"] = yesNo.Question;
                    this._var["PROFILE_QUESTION_TITLE"] = yesNo.SubCategory;
                    // Obligatory becomes "CHECKED" or an empty string, so the template can place
                    // it straight into a checkbox.
                    this._var["PROFILE_OBLIGATORY"] = yesNo.Obligatory ? "CHECKED" : "";
                    break;
                case QAType.List:
                    QuestionList list = pman.GetList(_par.GetInt("id"));
                    this._var["PROFILE_QUESTION"] = list.Question;
                    this._var["PROFILE_OBLIGATORY"] = list.Obligatory ? "CHECKED" : "";
                    this._var["PROFILE_QUESTION_MIN"] = list.MinimumSelection;
                    this._var["PROFILE_QUESTION_MAX"] = list.MaximumSelection;
                    this._var["PROFILE_QUESTION_TITLE"] = list.SubCategory;
                    break;
                case QAType.DateTime:
                    QuestionDateTime dateTime = pman.GetDateTime(_par.GetInt("id"));
                    this._var["PROFILE_QUESTION"] = dateTime.Question;
                    this._var["PROFILE_OBLIGATORY"] = dateTime.Obligatory ? "CHECKED" : "";
                    // Date bounds are formatted by Profile.Common.getDatetime instead of being
                    // shown as raw values.
                    this._var["PROFILE_QUESTION_MIN"] = Profile.Common.getDatetime(dateTime.Minimum);
                    this._var["PROFILE_QUESTION_MAX"] = Profile.Common.getDatetime(dateTime.Maximum);
                    this._var["PROFILE_QUESTION_TITLE"] = dateTime.SubCategory;
                    break;
                case QAType.Text:
                    QuestionText text = pman.GetText(_par.GetInt("id"));
                    this._var["PROFILE_QUESTION"] = text.Question;
                    this._var["PROFILE_OBLIGATORY"] = text.Obligatory ? "CHECKED" : "";
                    this._var["PROFILE_QUESTION_MIN"] = text.MinLength;
                    this._var["PROFILE_QUESTION_MAX"] = text.MaxLength;
                    this._var["PROFILE_QUESTION_TITLE"] = text.SubCategory;
                    break;
                case QAType.Object:
                    QuestionObject obj = pman.GetObject(_par.GetInt("id"));
                    this._var["PROFILE_QUESTION"] = obj.Question;
                    this._var["PROFILE_OBLIGATORY"] = obj.Obligatory ? "CHECKED" : "";
                    this._var["PROFILE_QUESTION_TITLE"] = obj.SubCategory;
                    break;
                case QAType.Number:
                    QuestionNumber number = pman.GetNumber(_par.GetInt("id"));
                    this._var["PROFILE_QUESTION"] = number.Question;
                    this._var["PROFILE_OBLIGATORY"] = number.Obligatory ? "CHECKED" : "";
                    this._var["PROFILE_QUESTION_MIN"] = number.Minimum;
                    this._var["PROFILE_QUESTION_MAX"] = number.Maximum;
                    this._var["PROFILE_QUESTION_TITLE"] = number.SubCategory;
                    break;
            }
            WebResponse.Write(_dnf.ResolvePage());
        }

        /// <summary>
        /// Accepts a name that is non-empty, contains no invalid file-name character (a set that
        /// includes directory separators) and contains no "..". This keeps the name a single file
        /// name with no parent-directory step. For example, "Number" passes and "..\x" fails.
        /// </summary>
        private static bool IsTemplateName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name.IndexOf("..", StringComparison.Ordinal) < 0;
        }
    }
}
