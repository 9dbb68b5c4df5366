/*
 * Shows search results for one profile question. ProcessBegin parses the item parameter, runs the
 * search for value and uses the question text as the title; without both parameters it redirects
 * to the virtual directory root. Process then emits one template row per matching answer through
 * ContinueCount. Each row shows the answer, the user and the category that holds the question.
 */
namespace VDir.Find {
  using System;
  using WB.Library;
  using WB.Library.Web;
  using WB.Utility;
  using Profile.DAL.Manager;
  using Profile.DAL.Data;
  using Profile.DAL;

  public class Find: WebApplication {

    private WebParam _par;
    private QuestionAnswer[] _answers;
    private PageTemplate _dnf;
    private TextVariables _var;

    public Find() : base() {}

    public override void ProcessBegin() {
      _var = new TextVariables();
      _var.AutoEncodeDecode = true;
      _dnf = new PageTemplate("profile\\user\\search\\index.htm",_var,this);
      _par = new WebParam(WebRequest);
      // Search
      if (_par.IsValid("value") && _par.IsValid("item")) {
        // item has the same question_{Type}_{ID} shape as the form field names, so
        // "question_Text_12" gives type Text and id 12.
        string [] items = _par["item"].Split('_');
        QAType qatype = Profile.Common.ParseQAType(items[1]);
        int id = int.Parse(items[2]);
        string value = _par["value"];
        ProfileFindManager fm = new ProfileFindManager(Domain);
        _answers = fm.Search(id, qatype, value);
        _var["PROFILE_SEARCH_TITLE"] = new ProfileQuestionManager(Domain).GetQuestion(qatype,id).Question;
      }
      else {
        WebResponse.Redirect("/" + WebRequest.VDir, true);
      }
      _var.Register(new string[] {"PROFILE_SEARCH_RESULT_LIST"});
      _var["PROFILE_SEARCH_OPTIONS", false] = Profile.Common.getSearchOptions(Domain);
    }

    public override int Process() {
      if (!WebRequest.IsAuthenticatedOK) {
  			return -1;
  		}
      PageTemplateState result = _dnf.Process();
      switch (result) {
        case PageTemplateState.Error:
          return (1); //Template.process did not end correctly

        case PageTemplateState.Complete:
          return (0); //Template.process ended correctly

        case PageTemplateState.Continue:
          switch (_dnf.LoopIndex) {
            case 0:
              // Once every found answer has been emitted, the result table is closed.
              if (_dnf.ContinueCount >= _answers.Length) {
                _dnf.EndTable();
                break;
              }

              QuestionAnswer a = _answers[_dnf.ContinueCount];
              // List answers hold an item ID, so the item's text is shown; if the item can no
              // longer be read, the row is dropped.
              if (a.Type == QAType.List) {
                ProfileQuestionManager qm = new ProfileQuestionManager(Domain);
                QuestionListItem item = qm.GetItem(a.ItemID);
                if (item != null) {
                  _var["PROFILE_SEARCH_RESULT_ANSWER", false] = item.Item;
                }
                else {
                  _dnf.IgnoreRow();
                }
              }
              else {
                _var["PROFILE_SEARCH_RESULT_ANSWER"] = a.Answer;
              }
              _var["PROFILE_SEARCH_RESULT_USERID"] = a.UserID;
              // The category is looked up from the question id and type, so each result can point
              // back to its category.
              _var["PROFILE_SEARCH_RESULT_CATEGORYID"] = new ProfileCategoryQuestionManager(Domain).GetCategoryID(
                a.QuestionID,
                a.Type
              );
              break;
          }
          break;
      }
      return (1); //Template.process still running
    }
  }
}
