/*
 * Carries out one management action on profile questions and then redirects. ProcessBegin requires
 * authentication, the master key and both the cmd and quesType parameters. It computes the default
 * redirect from cmd, parses quesType into _type and passes cmd to execCommand, which picks a
 * create, update, delete, list-item, category-link or search-removal helper. Each helper checks
 * its own parameters and calls a DAL manager; when a check or the manager call fails, it sends the
 * user to the question list with an error code. _url must be set before execCommand runs, because
 * some commands overwrite it.
 */
using System;


using WB.Library;
using WB.Library.Web;


using Profile;
using Profile.DAL;
using Profile.DAL.Manager;
using Profile.DAL.Data;

namespace VDir.Management.Question.Action
{
    /// <summary>
    /// Summary description for DoAction
    /// </summary>
    public class DoAction : WebApplication
    {
        private WebParam _par = null;
        /// <summary>
        /// Question type parsed from quesType. It selects which Question class the create and
        /// update helpers build, and it is passed on to removal and category links.
        /// </summary>
        private QAType _type;

        /// <summary>
        /// Destination after a successful action. getRedirect sets it first; the list-item and
        /// search commands then replace it.
        /// </summary>
        private string _url;

        public DoAction() { }

        public override void ProcessBegin()
        {
            if (!WebResponse.Authenticate())
                return;

            if (!new Accounting(Domain).HasMasterKey(UserID))
            {
                WebResponse.SendError403();
                return;
            }

            _par = new WebParam(WebRequest);
            if (!_par.IsValid("cmd"))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1");
                return;
            }
            // Both cmd and quesType are needed before any helper runs; ERR1 and ERR2 tell the two
            // cases apart.
            if (!_par.IsValid("quesType"))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR2");
                return;
            }

            _url = getRedirect(_par["cmd"]);
            // Parsed before execCommand runs, because every helper reads _type.
            _type = Common.ParseQAType(_par["quesType"]);
            execCommand(_par["cmd"]);
            // When HasError is set, the success redirect to _url is skipped, so a helper that
            // reported an error does not also send the user on.
            if (!HasError)
                WebResponse.Redirect(_url);
        }

        private void execCommand(String cmd)
        {
            // Commands match without regard to case, through ToLower. An unknown command does
            // nothing, and ProcessBegin still redirects to the list URL.
            switch (cmd.ToLower())
            {
                // add and more run the same create helper. They differ only in the URL getRedirect
                // builds: more returns to the add form.
                case "add":
                case "more":
                    // A _type that matches none of these six values takes no branch, so nothing is
                    // created.
                    if(_type == QAType.YesNo)
                        createYesNo();
                    else if (_type == QAType.Object)
                        createObject();
                    else if (_type == QAType.DateTime)
                        createDateTime();
                    else if (_type == QAType.Number)
                        createNumber();
                    else if (_type == QAType.Text)
                        createText();
                    else if (_type == QAType.List)
                        createList();
                    break;
                case "remove":
                    removeById();
                    break;
                case "update":
                    if (_type == QAType.YesNo)
                        updateYesNo();
                    else if (_type == QAType.Object)
                        updateObject();
                    else if (_type == QAType.DateTime)
                        updateDateTime();
                    else if (_type == QAType.Number)
                        updateNumber();
                    else if (_type == QAType.Text)
                        updateText();
                    else if (_type == QAType.List)
                        updateList();
                    break;
                case "addlistitem":
                    createListItem();
                    // List-item commands return to the items page of the question given by id; for
                    // example, id=7 gives /{VDir}/management/question/list/items?id=7.
                    _url = "/" + WebRequest.VDir + "/management/question/list/items?id=" + _par["id"];
                    break;
                case "removelistitem":
                    removeListItem();
                    _url = "/" + WebRequest.VDir + "/management/question/list/items?id=" + _par["id"];
                    break;
                case "setlistitempriority":
                    setPriorityListItem();
                    _url = "/" + WebRequest.VDir + "/management/question/list/items?id=" + _par["id"];
                    break;
                // sendto keeps the URL that getRedirect computed.
                case "sendto":
                    sendQuestionTo();
                    break;
                case "removesearch":
                    removeSearch();
                    _url = "/" + WebRequest.VDir + "/management/search/list";
                    break;
            }
        }

        private void removeSearch()
        {
            // sid must be numeric before it is passed to Remove.
            if (!_par.IsValidNumber("sid"))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1", "type=" + _type.ToString());
                return;
            }

            ProfileSearchingManager m = new ProfileSearchingManager(Domain);
            m.Remove(_par.GetInt("sid"));
        }

        /// <summary>
        /// Creates a yes/no question from the question text. obl counts as set when it is present
        /// and valid, and subc becomes the subcategory. A false result from Create redirects with
        /// ERR3.
        /// </summary>
        private void createYesNo()
        {
            if (!_par.IsValid("question"))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1", "type=" + _type.ToString());
                return;
            }

            ProfileQuestionManager m = new ProfileQuestionManager(Domain);
            // Verificar obligatorio
            QuestionYesNo qyn = new QuestionYesNo(_par["question"], _par.IsValid("obl"));
            qyn.SubCategory = _par["subc"];
            if (!m.Create(qyn))
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR3");
        }

        /// <summary>
        /// Like createYesNo, but it also requires id, rebuilds the question under that id and calls
        /// Update, reporting ERR4 on failure.
        /// </summary>
        private void updateYesNo()
        {
            if (!_par.IsValid("id") || !_par.IsValid("question"))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1", "type=" + _type.ToString());
                return;
            }

            ProfileQuestionManager m = new ProfileQuestionManager(Domain);
            // Verificar obligatorio
            QuestionYesNo qyn = new QuestionYesNo(_par.GetInt("id"), _par["question"], _par.IsValid("obl"));
            qyn.SubCategory = _par["subc"];
            if (!m.Update(qyn))
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR4");
        }

        /// <summary>
        /// Object questions follow the same create path as yes/no questions, with ERR3 when Create
        /// returns false.
        /// </summary>
        private void createObject()
        {
            if (!_par.IsValid("question"))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1", "type=" + _type.ToString());
                return;
            }

            ProfileQuestionManager m = new ProfileQuestionManager(Domain);
            // Verificar obligatorio
            QuestionObject qobj = new QuestionObject(_par["question"], _par.IsValid("obl"));
            qobj.SubCategory = _par["subc"];
            if (!m.Create(qobj))
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR3");
        }

        /// <summary>
        /// Requires id and question, rebuilds the object question under that id and reports ERR4 if
        /// Update returns false.
        /// </summary>
        private void updateObject()
        {
            if (!_par.IsValid("id") || !_par.IsValid("question"))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1", "type=" + _type.ToString());
                return;
            }

            ProfileQuestionManager m = new ProfileQuestionManager(Domain);
            // Verificar obligatorio
            QuestionObject qobj = new QuestionObject(_par.GetInt("id"), _par["question"], _par.IsValid("obl"));
            qobj.SubCategory = _par["subc"];
            if (!m.Update(qobj))
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR4");
        }

        private void createDateTime()
        {
            if (!_par.IsValid("question") || !_par.IsValid("min") || !_par.IsValid("max"))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1", "type=" + _type.ToString());
                return;
            }

            // DateTime.Parse throws on text it cannot read as a date. The catch turns that, or any
            // exception from the manager, into ERR3.
            try
            {
                ProfileQuestionManager m = new ProfileQuestionManager(Domain);
                // Verificar obligatorio
                QuestionDateTime qdt = new QuestionDateTime(_par["question"], _par.IsValid("obl"), DateTime.Parse(_par["min"]), DateTime.Parse(_par["max"]));
                qdt.SubCategory = _par["subc"];
                if (!m.Create(qdt))
                    ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR3");
            }
            catch
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR3");
            }
        }

        /// <summary>
        /// Checks question, min and max, parses min and max with DateTime.Parse and reports ERR4 if
        /// Update returns false. A parse error here is not caught inside this method.
        /// </summary>
        private void updateDateTime()
        {
            if (!_par.IsValid("question") || !_par.IsValid("min") || !_par.IsValid("max"))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1", "type=" + _type.ToString());
                return;
            }

            ProfileQuestionManager m = new ProfileQuestionManager(Domain);
            // Verificar obligatorio
            QuestionDateTime qdt = new QuestionDateTime(_par.GetInt("id"), _par["question"], _par.IsValid("obl"), DateTime.Parse(_par["min"]), DateTime.Parse(_par["max"]));
            qdt.SubCategory = _par["subc"];
            if (!m.Update(qdt))
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR4");
        }

        /// <summary>
        /// min and max are converted with int.Parse, so a non-numeric value throws FormatException
        /// instead of producing an error code. For example, min=1 and max=10 build a QuestionNumber
        /// with 1 and 10 as its min and max arguments.
        /// </summary>
        private void createNumber()
        {
            if (!_par.IsValid("question") || !_par.IsValid("min") || !_par.IsValid("max"))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1", "type=" + _type.ToString());
                return;
            }

            ProfileQuestionManager m = new ProfileQuestionManager(Domain);
            // Verificar obligatorio
            QuestionNumber qnum = new QuestionNumber(_par["question"], _par.IsValid("obl"), int.Parse(_par["min"]), int.Parse(_par["max"]));
            qnum.SubCategory = _par["subc"];
            if (!m.Create(qnum))
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR3");
        }

        private void updateNumber()
        {
            if (!_par.IsValid("id") || !_par.IsValid("question") || !_par.IsValid("min") || !_par.IsValid("max"))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1", "type=" + _type.ToString());
                return;
            }

            ProfileQuestionManager m = new ProfileQuestionManager(Domain);
            // Verificar obligatorio
            QuestionNumber qnum = new QuestionNumber(_par.GetInt("id"), _par["question"], _par.IsValid("obl"), int.Parse(_par["min"]), int.Parse(_par["max"]));
            qnum.SubCategory = _par["subc"];
            if (!m.Update(qnum))
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR4");
        }

        /// <summary>
        /// Text questions take min and max as integers, followed by a fixed trailing argument of 0.
        /// A failed Create reports ERR3.
        /// </summary>
        private void createText()
        {
            if (!_par.IsValid("question") || !_par.IsValid("min") || !_par.IsValid("max"))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1", "type=" + _type.ToString());
                return;
            }

            ProfileQuestionManager m = new ProfileQuestionManager(Domain);
            // Verificar obligatorio
            QuestionText qtxt = new QuestionText(_par["question"], _par.IsValid("obl"), int.Parse(_par["min"]), int.Parse(_par["max"]), 0);
            qtxt.SubCategory = _par["subc"];
            if (!m.Create(qtxt))
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR3");
        }

        /// <summary>
        /// Requires id as well as question, min and max, builds the text question under that id and
        /// reports ERR4 if Update returns false.
        /// </summary>
        private void updateText()
        {
            if (!_par.IsValid("id") || !_par.IsValid("question") || !_par.IsValid("min") || !_par.IsValid("max"))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1", "type=" + _type.ToString());
                return;
            }

            ProfileQuestionManager m = new ProfileQuestionManager(Domain);
            // Verificar obligatorio
            QuestionText qtxt = new QuestionText(_par.GetInt("id"), _par["question"], _par.IsValid("obl"), int.Parse(_par["min"]), int.Parse(_par["max"]), 0);
            qtxt.SubCategory = _par["subc"];
            if (!m.Update(qtxt))
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR4");
        }

        /// <summary>
        /// List questions take integer min and max. int.Parse throws on non-numeric input, and a
        /// false result from Create reports ERR3.
        /// </summary>
        private void createList()
        {
            if (!_par.IsValid("question") || !_par.IsValid("min") || !_par.IsValid("max"))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1", "type=" + _type.ToString());
                return;
            }

            ProfileQuestionManager m = new ProfileQuestionManager(Domain);
            // Verificar obligatorio
            QuestionList qlst = new QuestionList(_par["question"], _par.IsValid("obl"), int.Parse(_par["min"]), int.Parse(_par["max"]));
            qlst.SubCategory = _par["subc"];
            if (!m.Create(qlst))
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR3");
        }

        private void updateList()
        {
            if (!_par.IsValid("id") || !_par.IsValid("question") || !_par.IsValid("min") || !_par.IsValid("max"))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1", "type=" + _type.ToString());
                return;
            }

            ProfileQuestionManager m = new ProfileQuestionManager(Domain);
            // Verificar obligatorio
            QuestionList qlst = new QuestionList(_par.GetInt("id"), _par["question"], _par.IsValid("obl"), _par.GetInt("min"), _par.GetInt("max"));
            qlst.SubCategory = _par["subc"];
            if (!m.Update(qlst))
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR4");
        }

        /// <summary>
        /// Adds one item to the list question id. priority defaults to 0 when the parameter is
        /// missing or invalid, and a failed Create reports ERR6.
        /// </summary>
        private void createListItem()
        {
            if (!_par.IsValid("item") || !_par.IsValid("id"))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1", "type=" + _type.ToString());
                return;
            }

            int pr = 0;
            if (_par.IsValid("priority")) pr = _par.GetInt("priority");
            ProfileQuestionManager m = new ProfileQuestionManager(Domain);
            // Verificar obligatorio
            QuestionListItem qlst = new QuestionListItem(_par.GetInt("id"), _par["item"], pr);
            if (!m.Create(qlst))
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR6");
        }

        private void removeListItem()
        {
            // An itemid that reads as -1 through GetInt is refused, along with a missing one.
            if (!_par.IsValid("itemid") || _par.GetInt("itemid") == -1)
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1", "type=" + _type.ToString());
                return;
            }

            ProfileQuestionManager m = new ProfileQuestionManager(Domain);
            if (!m.DeleteItem(_par.GetInt("itemid")))
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR6");
        }

        /// <summary>
        /// Needs itemid and priority. If UpdateItemPriority returns false, ERR6 is reported.
        /// </summary>
        private void setPriorityListItem()
        {
            if (!_par.IsValid("itemid") || _par.GetInt("itemid") == -1 || !_par.IsValid("priority"))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1", "type=" + _type.ToString());
                return;
            }

            ProfileQuestionManager m = new ProfileQuestionManager(Domain);
            if (!m.UpdateItemPriority(_par.GetInt("itemid"), _par.GetInt("priority")))
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR6");
        }

        /// <summary>
        /// Links question id, of type _type, to category cid. IsAdded is checked first, so a pair
        /// that is already linked redirects with ERR14 instead of being added twice. A failed Add
        /// gives ERR10.
        /// </summary>
        private void sendQuestionTo()
        {
            // A cid that reads as -1 through GetInt is refused.
            if (!_par.IsValid("id") || _par.GetInt("cid") == -1)
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1", "type=" + _type.ToString());
                return;
            }

            ProfileCategoryQuestionManager m = new ProfileCategoryQuestionManager(Domain);
            CategoryQuestion cat = new CategoryQuestion(_par.GetInt("cid"), _par.GetInt("id"), _type);
            if (m.IsAdded(cat))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR14", "type=" + _type.ToString());
                return;
            }
            if (!m.Add(cat))
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR10", "type=" + _type.ToString());
        }

        /// <summary>
        /// Deletes by both type and id, because the manager's Delete takes the type. A false result
        /// reports ERR3.
        /// </summary>
        private void removeById()
        {
            if (!_par.IsValid("id"))
            {
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1", "type=" + _type.ToString());
                return;
            }

            ProfileQuestionManager m = new ProfileQuestionManager(Domain);
            if (!m.Delete(_type, _par.GetInt("id")))
                ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR3");
        }

        /// <summary>
        /// Builds the return URL from cmd and quesType. cmd "More" with quesType Text gives
        /// /{VDir}/management/question/add?type=Text, and any other cmd gives
        /// /{VDir}/management/question/list?type=Text.
        /// </summary>
        private string getRedirect(string cmd)
        {
            string red = "/" + WebRequest.VDir + "/management/question/{0}";
            if (cmd.ToLower() == "more")
                red = String.Format(red, "add?type=" + _par["quesType"]);
            else
                red = String.Format(red, "list?type=" + _par["quesType"]);

            return red;
        }
    }
}
