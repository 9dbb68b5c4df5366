/*
 * Renders an editable form for one profile category. ProcessBegin authenticates the user, reads
 * the category id, checks access and loads the category's question references. Process then drives
 * the page template row by row, using ContinueCount as the index into _catqs. For each row, the
 * matching SetQuestion* method fills the template variables with the question text, its
 * subcategory title, an HTML input and its obligatory flag. Each input's starting value comes from
 * a posted field of the same name if one exists, otherwise from the user's stored answer,
 * otherwise it is left empty.
 */
namespace VDir.Fill {
  using System;
  using System.Text;
  using WB.Library;
  using WB.Library.Web;
  using WB.Utility;
  using System.Collections.Generic;
  using Profile.DAL.Manager;
  using Profile.DAL.Data;
  using Profile.DAL;

  public class List: WebApplication {

    /// <summary>
    /// Template variables shared by ProcessBegin, Process and every SetQuestion* call; writes that
    /// pass false as a second index are the ones that carry generated HTML markup.
    /// </summary>
    private TextVariables _var;

    private PageTemplate _dnf;

    private WebParam _par;

    /// <summary>
    /// Category id from the request; _catqs holds that category's question references, walked in
    /// order by Process.
    /// </summary>
    private int _id;
    private CategoryQuestion[] _catqs;

    /// <summary>
    /// Builds the yes/no drop-down with one entry preselected. The option values are 0 (later), 1
    /// (yes) and 2 (no), and selected is a value that must be turned into a position in the list.
    /// An obligatory question has no 0 option, so value 2 maps to index 1. For an optional question
    /// value and index match, so 2 selects index 2, "No".
    /// </summary>
    private string GetAnswerYesNo(QuestionYesNo q, int selected) {
      string[] text = null;
      string[] values = null;
      int selectedIndex = -1;
      if (q.Obligatory) {
        text = new string[] {"Yes", "No"};
        values = new string[] {"1","2"};
        // A value of 0 has no option in the obligatory list, so -1 is passed instead of an index.
        if (selected == 0) {
          selectedIndex = -1;
        }
        else {
          selectedIndex = selected - 1;
        }
      }
      else {
        text = new string[] {"I'll tell you later","Yes", "No"};
        values = new string[] {"0","1","2"};
        selectedIndex = selected;
      }
      return HTMLCreator.CreateCombo(String.Format("question_{0}_{1}", q.Type, q.ID),String.Format("question_{0}_{1}", q.Type, q.ID),"bbsdropdownbox",text,values, selectedIndex);
    }

    /// <summary>
    /// Same drop-down with nothing preselected, used when neither the request nor a numeric stored
    /// answer supplies a value.
    /// </summary>
    private string GetAnswerYesNo(QuestionYesNo q) {
      string[] text = null;
      string[] values = null;
      if (q.Obligatory) {
        text = new string[] {"Yes", "No"};
        values = new string[] {"1","2"};
      }
      else {
        text = new string[] {"I'll tell you later","Yes", "No"};
        values = new string[] {"0","1","2"};
      }
      return HTMLCreator.CreateCombo(String.Format("question_{0}_{1}", q.Type, q.ID),String.Format("question_{0}_{1}", q.Type, q.ID),"bbsdropdownbox",text,values);
    }

    /// <summary>
    /// A list where exactly one item must be chosen is shown as a single drop-down; any other
    /// minimum/maximum pair gets checkboxes.
    /// </summary>
    private bool NeedsCombo(QuestionList q) {
      return q.MaximumSelection == 1 && q.MinimumSelection == 1;
    }
    
    /// <summary>
    /// Drop-down of the list's items with item IDs as option values; a non-obligatory list gets a
    /// leading "later" option with value -1.
    /// </summary>
    private string GetAnswerListAsCombo(QuestionList q) {
      ProfileQuestionManager qm = new ProfileQuestionManager(this.Domain);
      QuestionListItem[] items = qm.GetItemsOf(q.ID);
      List<string> text = new List<string>();
      List<string> ids = new List<string>();
      if (!q.Obligatory) {
        text.Add("I'll tell you later");
        ids.Add("-1");
      }
      for (int j = 0; j < items.Length; j++) {
        text.Add(items[j].Item);
        ids.Add(items[j].ID.ToString());
      }
      string name = string.Format("question_{0}_{1}", q.Type, q.ID);
      return
        HTMLCreator.CreateCombo(
          name,
          name,
          "bbsdropdownbox",
          text.ToArray(),
          ids.ToArray()
          );
    }

    /// <summary>
    /// Same drop-down, but selected arrives as an item ID rather than a position.
    /// </summary>
    private string GetAnswerListAsCombo(QuestionList q, int selected) {
      ProfileQuestionManager qm = new ProfileQuestionManager(this.Domain);
      QuestionListItem[] items = qm.GetItemsOf(q.ID);
      List<string> text = new List<string>();
      List<string> ids = new List<string>();
      if (!q.Obligatory) {
        text.Add("I'll tell you later");
        ids.Add("-1");
      }
      for (int j = 0; j < items.Length; j++) {
        text.Add(items[j].Item);
        ids.Add(items[j].ID.ToString());
      }
      // Converts the ID into a position in ids. With the leading -1 option, item ID 42 stored at
      // items[1] becomes index 2; an ID not in the list gives -1.
      selected = ids.IndexOf(selected.ToString());
      string name = string.Format("question_{0}_{1}", q.Type, q.ID);
      return
        HTMLCreator.CreateCombo(
          name,
          name,
          "bbsdropdownbox",
          text.ToArray(),
          ids.ToArray(),
          selected
          );
    }
    
    /// <summary>
    /// Checkbox grid with two items per table row; items whose ID appears in selected are marked
    /// CHECKED. Each box is named question_listitem_{ListID}.{ItemID}, the pattern SetQuestionList
    /// parses out of a posted form. The hidden question_List_{ID} field is placed ahead of the
    /// table.
    /// </summary>
    private string GetAnswerListAsCheckedBox(QuestionList q, string[] selected) {
      ProfileQuestionManager qm = new ProfileQuestionManager(this.Domain);
      QuestionListItem[] items = qm.GetItemsOf(q.ID);
      string check = "<input name=\"question_{0}_{1}.{2}\" type=\"checkbox\" class=\"bbscheckbox\" {4}>{3}";
      StringBuilder sb = new StringBuilder();
      sb.Append("<table width=\"100%\">");
      // j steps by two, and the second cell is written only when items[j+1] exists, so with 5
      // items the last row holds one cell.
      for (int j = 0; j < items.Length; j += 2) {
        bool sel = false;
        sb.Append("<tr>");
        sb.Append("<td nowarp width=\"50%\">");
        QuestionListItem i = items[j];
        // IDs are compared as strings, the same form they take in posted names and in the
        // ';'-split stored answer.
        sel = (Array.IndexOf(selected, i.ID.ToString()) != -1)?true:false;
        sb.Append(
          string.Format(
            check, "listitem", i.ListID, i.ID, i.Item, sel?"CHECKED":""
            )
          );
        sb.Append("</td>");
        if (j < items.Length - 1) {
          sb.Append("<td nowarp width=\"50%\">");
          i = items[j+1];
          sel = (Array.IndexOf(selected, i.ID.ToString()) != -1)?true:false;
          sb.Append(
            string.Format(
              check, "listitem", i.ListID, i.ID, i.Item, sel?"CHECKED":""
              )
            );
          sb.Append("</td>");
          sb.Append("</tr>");
        }
      }
      sb.Append("</table>");
      string hidden = string.Format("<INPUT type=\"hidden\" name=\"question_List_{0}\">", q.ID);
      return (hidden + sb.ToString());
    }

    /// <summary>
    /// Unchecked variant, used when neither the request nor a stored answer names any items.
    /// </summary>
    private string GetAnswerListAsCheckedBox(QuestionList q) {
      ProfileQuestionManager qm = new ProfileQuestionManager(this.Domain);
      QuestionListItem[] items = qm.GetItemsOf(q.ID);
      string check = "<input name=\"question_{0}_{1}.{2}\" type=\"checkbox\" class=\"bbscheckbox\">{3}";
      StringBuilder sb = new StringBuilder();
      sb.Append("<table width=\"100%\">");
      for (int j = 0; j < items.Length; j += 2) {
        sb.Append("<tr>");
        sb.Append("<td nowarp width=\"50%\">");
        QuestionListItem i = items[j];
        sb.Append(string.Format(check, "listitem", i.ListID, i.ID, i.Item));
        sb.Append("</td>");
        if (j < items.Length - 1) {
          sb.Append("<td nowarp width=\"50%\">");
          i = items[j+1];
          sb.Append(string.Format(check, "listitem", i.ListID, i.ID, i.Item));
          sb.Append("</td>");
          sb.Append("</tr>");
        }
      }
      sb.Append("</table>");
      string hidden = string.Format("<INPUT type=\"hidden\" name=\"question_List_{0}\">", q.ID);
      return (hidden + sb.ToString());
    }

    /// <summary>
    /// Text box 200 wide, limited to the question's MaxLength; every caller quote-encodes value
    /// before passing it.
    /// </summary>
    private string GetAnswerText(QuestionText q, string value) {
      return string.Format("<input name=\"question_{0}_{1}\" style=\"width:{3}\" maxlength=\"{2}\" type=\"Text\" class=\"bbstextbox\" value=\"{4}\">", q.Type, q.ID, q.MaxLength, 200, value);
    }

    /// <summary>
    /// Empty text box used when there is no posted or stored answer.
    /// </summary>
    private string GetAnswerText(QuestionText q) {
      return
        string.Format(
          "<input name=\"question_{0}_{1}\" style=\"width:{3}\" maxlength=\"{2}\" type=\"Text\" class=\"bbstextbox\">",
          q.Type,
          q.ID,
          q.MaxLength,
          200
        );
    }

    /// <summary>
    /// Numbers get a fixed maxlength of 10 and width of 100 rather than limits taken from the
    /// question.
    /// </summary>
    private string GetAnswerNumber(QuestionNumber q, string value) {
      return
        string.Format(
          "<input name=\"question_{0}_{1}\" style=\"width:{3}\" maxlength=\"{2}\" type=\"Text\" class=\"bbstextbox\" value=\"{4}\">",
          q.Type.ToString(),
          q.ID.ToString(),
          10,
          100,
          value
        );
    }

    private string GetAnswerNumber(QuestionNumber q) {
      return
        string.Format(
          "<input name=\"question_{0}_{1}\" style=\"width:{3}\" maxlength=\"{2}\" type=\"Text\" class=\"bbstextbox\">",
          q.Type.ToString(),
          q.ID.ToString(),
          10,
          100
        );
    }
    
    /// <summary>
    /// Date box with maxlength 10, exactly the length of the mm/dd/yyyy format printed after it.
    /// </summary>
    private string GetAnswerDateTime(QuestionDateTime q, string date) {
      return string.Format("<input name=\"question_{0}_{1}\" style=\"width:{3}\" maxlength=\"{2}\" type=\"Text\" class=\"bbstextbox\" value=\"{4}\"> (mm/dd/yyyy)", q.Type, q.ID, 10, 80, date);
    }

    private string GetAnswerDateTime(QuestionDateTime q) {
      return string.Format("<input name=\"question_{0}_{1}\" style=\"width:{3}\" maxlength=\"{2}\" type=\"Text\" class=\"bbstextbox\"> (mm/dd/yyyy)", q.Type, q.ID, 10, 80);
    }

    /// <summary>
    /// File upload input, shown when no picture name is posted or stored.
    /// </summary>
    private string GetAnswerObject(QuestionObject q) {
      return string.Format("<input name=\"question_{0}_{1}\" type=\"file\" class=\"bbstextbox\">", q.Type, q.ID);
    }

    /// <summary>
    /// Shows the existing picture as a 50x50 thumbnail from picture/get and keeps its file name in
    /// a hidden field under the question's input name. The Remove link passes the file name and
    /// question ID to picture/remove. This variant has no file input, so a new upload is only
    /// offered after the old picture is removed.
    /// </summary>
    private string GetAnswerObject(QuestionObject q, string name, string vdir) {
      return string.Format("<img src=\"/{3}/picture/get?id={2}&w=50&h=50\" \"><input type=\"hidden\" name=\"question_{0}_{1}\" value=\"{2}\" ><br><small> to update the picture, you must <a href=\"/{3}/picture/remove?id={2}&qid={4}\">Remove</a> it first.</small>", q.Type, q.ID, name, vdir, q.ID);
    }

    /// <summary>
    /// Lower-case "true" or "false" for the template.
    /// </summary>
    private string GetObligatory(QuestionBase q) {
      return q.Obligatory.ToString().ToLower();
    }

    /// <summary>
    /// Order matters here: authentication first, then a present id, then access to the category,
    /// and only after that are the questions and the category name read.
    /// </summary>
    public override void ProcessBegin() {
      if (!WebResponse.Authenticate()) {
        return;
      }
      _var = new TextVariables();
      _var.AutoEncodeDecode = true;
      _dnf = new PageTemplate("profile\\user\\fill\\index.htm",_var,this);
      _par = new WebParam(WebRequest);
      if (!_par.IsValid("id")) {
        // A missing id sends the user to the error page with code ERR1 and stops setup.
        Profile.ProfileError.RedirectErrorTo(this, "","ERR1");
        return;
      }
      else {
        _id = _par.GetInt("id");
      }

      // Users without access to this category get a 403 before any question data is read.
      if (!Profile.Common.HasAccessToCategory(UserID, Domain, _id)) {
        WebResponse.SendError403();
        return;
      }
      
      Profile.ProfileError.SetError(_dnf,_par);

      _catqs = new ProfileCategoryQuestionManager(Domain).GetQuestionRef(_id);

      _var["PROFILE_CATEGORY_NAME"] = new ProfileCategoryManager(Domain).Read(_id).Name;
      _var["PROFILE_CATEGORY_ID"] = _id;
      // Registers the loop in which Process emits one row per question.
      _var.Register(new string[] {"PROFILE_CATEGORY_QUESTION_LIST"});
    }

    /// <summary>
    /// Called repeatedly while the template runs. Returns -1 when the user is not authenticated, 0
    /// once the template is complete, and 1 otherwise, including after a template error.
    /// </summary>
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
              // ContinueCount counts the rows handled so far, so once every question reference has
              // been used the table is closed.
              if (_dnf.ContinueCount >= _catqs.Length) {
                _dnf.EndTable();
                break;
              }
              CategoryQuestion q = _catqs[_dnf.ContinueCount];
              // References to questions that can no longer be read are skipped rather than
              // rendered.
              if (new ProfileQuestionManager(Domain).GetQuestion(q.Type, q.QuestionID) == null) {
                _dnf.IgnoreRow();
                break;
              }
              if (q.Type == QAType.Text) {
                SetQuestionText(q);
                break;
              }
              if (q.Type == QAType.YesNo) {
                SetQuestionYesNo(q);
                break;
              }
              if (q.Type == QAType.List) {
                SetQuestionList(q);
                break;
              }
              if (q.Type == QAType.Number) {
                SetQuestionNumber(q);
                break;
              }
              if (q.Type == QAType.DateTime) {
                SetQuestionDateTime(q);
                break;
              }
              // Any type not matched above is handled as an Object (picture) question.
              SetQuestionObject(q);
              break;
            }
            break;
        }
      return (1); //Template.process still running
    }

    /// <summary>
    /// A posted value (a picture file name) takes priority over the stored answer's Filename; with
    /// neither, an upload input is shown.
    /// </summary>
    private void SetQuestionObject(CategoryQuestion cq) {
      QuestionObject q = new ProfileQuestionManager(Domain).GetObject(cq.QuestionID);
      _var["PROFILE_QUESTION"] = q.Question;
      _var["PROFILE_QUESTION_TITLE"] = q.SubCategory;
      string name = string.Format("question_{0}_{1}", q.Type, q.ID);
      if (_par.Exist(name)) {
        // The posted name is quote-encoded because it goes into an attribute and into link URLs.
        _var["PROFILE_QUESTION_ASK", false] = GetAnswerObject(q, Web.quotEncode(_par[name]), WebRequest.VDir);
      }
      else {
        ProfileAnswerManager am = new ProfileAnswerManager(Domain);
        QuestionAnswer a = am.Read(UserID, q.ID, q.Type);
        if (a != null) {
          _var["PROFILE_QUESTION_ASK", false] = GetAnswerObject(q, a.Filename.ToString(), WebRequest.VDir);
        }
        else {
           _var["PROFILE_QUESTION_ASK", false] = GetAnswerObject(q);
        }
      }
      
      _var["PROFILE_QUESTION_OBLIGATORY", false] = GetObligatory(q);
    }
    
    /// <summary>
    /// Same order as the other setters: posted value, then stored answer, then empty. Both sources
    /// are quote-encoded before they go into the value attribute.
    /// </summary>
    private void SetQuestionDateTime(CategoryQuestion cq) {
      QuestionDateTime q = new ProfileQuestionManager(Domain).GetDateTime(cq.QuestionID);
      _var["PROFILE_QUESTION"] = q.Question;
      _var["PROFILE_QUESTION_TITLE"] = q.SubCategory;
      string name = string.Format("question_{0}_{1}", q.Type, q.ID);
      if (_par.Exist(name)) {
        _var["PROFILE_QUESTION_ASK", false] = GetAnswerDateTime(q, Web.quotEncode(_par[name]));
      }
      else {
        ProfileAnswerManager am = new ProfileAnswerManager(Domain);
        QuestionAnswer a = am.Read(UserID, q.ID, q.Type);
        if (a != null) {
          _var["PROFILE_QUESTION_ASK", false] = GetAnswerDateTime(q, Web.quotEncode(a.Answer));
        }
        else {
           _var["PROFILE_QUESTION_ASK", false] = GetAnswerDateTime(q);
        }
      }
      
      _var["PROFILE_QUESTION_OBLIGATORY", false] = GetObligatory(q);
    }

    /// <summary>
    /// Same posted, then stored, then empty order as SetQuestionDateTime, with the number-specific
    /// input sizes.
    /// </summary>
    private void SetQuestionNumber(CategoryQuestion cq) {
      QuestionNumber q = new ProfileQuestionManager(Domain).GetNumber(cq.QuestionID);
      _var["PROFILE_QUESTION"] = q.Question;
      _var["PROFILE_QUESTION_TITLE"] = q.SubCategory;
      string name = string.Format("question_{0}_{1}", q.Type, q.ID);
      if (_par.Exist(name)) {
        _var["PROFILE_QUESTION_ASK", false] = GetAnswerNumber(q, Web.quotEncode(_par[name]));
      }
      else {
        ProfileAnswerManager am = new ProfileAnswerManager(Domain);
        QuestionAnswer a = am.Read(UserID, q.ID, q.Type);
        if (a != null) {
          _var["PROFILE_QUESTION_ASK", false] = GetAnswerNumber(q, Web.quotEncode(a.Answer));
        }
        else {
           _var["PROFILE_QUESTION_ASK", false] = GetAnswerNumber(q);
        }
      }
      
      _var["PROFILE_QUESTION_OBLIGATORY", false] = GetObligatory(q);
    }

    /// <summary>
    /// NeedsCombo picks drop-down or checkbox rendering, and the current selection is then filled
    /// from the request or the stored answer.
    /// </summary>
    private void SetQuestionList(CategoryQuestion cq) {
      QuestionList q = new ProfileQuestionManager(Domain).GetList(cq.QuestionID);
      _var["PROFILE_QUESTION"] = q.Question;
      _var["PROFILE_QUESTION_TITLE"] = q.SubCategory;
      if (NeedsCombo(q)) {
        string name = string.Format("question_{0}_{1}", q.Type, q.ID);
        bool selected = _par.Exist(name);
        if (selected) {
          // The posted combo value is an item ID (or -1), which GetAnswerListAsCombo maps to a
          // position.
          _var["PROFILE_QUESTION_ASK", false] = GetAnswerListAsCombo(q,_par.GetInt(name));
        }
        else {
          ProfileAnswerManager am = new ProfileAnswerManager(Domain); 
          QuestionAnswer a = am.Read(UserID,q.ID,q.Type);
          if (a != null) {
            // A stored answer that is not a number cannot name an item, so it is deleted and the
            // combo is shown unselected.
            if (!HelperUtility.IsNumber(a.Answer)) {
              am.Remove(a.ID);
              _var["PROFILE_QUESTION_ASK", false] = GetAnswerListAsCombo(q);
            }
            else {
              _var["PROFILE_QUESTION_ASK", false] = GetAnswerListAsCombo(q,int.Parse(a.Answer));
            }
          }
          else {
            _var["PROFILE_QUESTION_ASK", false] = GetAnswerListAsCombo(q);
          }
        }
      }
      else {
        // Checkbox posts have no single field; each checked box arrives as its own parameter. For
        // example, "question_listitem_7.15" splits on '_' to "7.15", giving list 7 and item 15.
        // Only items whose list id equals q.ID are kept.
        string [] names = _par.GetParamNames();
        List<string> selected = new List<string>();
        for (int j = 0; j < names.Length; j++) {
          if (names[j].StartsWith("question_listitem_")) {
            string itemId = names[j].Split('_')[2].Split('.')[1];
            int id = int.Parse(names[j].Split('_')[2].Split('.')[0]);
            if (id == q.ID) {
              selected.Add(itemId);
            }
          }
        }
        if (selected.Count > 0) {
          _var["PROFILE_QUESTION_ASK", false] = GetAnswerListAsCheckedBox(q, selected.ToArray());
        }
        else {
          ProfileAnswerManager am = new ProfileAnswerManager(Domain); 
          QuestionAnswer a = am.Read(UserID,q.ID,q.Type);
          if (a != null) {
            // Stored multi-select answers are read as item IDs separated by ';'.
            string[] items = a.Answer.Split(';');
            _var["PROFILE_QUESTION_ASK", false] = GetAnswerListAsCheckedBox(q, items);
          }
          else {
            _var["PROFILE_QUESTION_ASK", false] = GetAnswerListAsCheckedBox(q);
          }
        }
      }
      _var["PROFILE_QUESTION_OBLIGATORY", false] = GetObligatory(q);
    }

    /// <summary>
    /// The posted or stored value is the numeric yes/no value. A stored non-numeric answer is
    /// ignored and the drop-down is shown unselected, but unlike SetQuestionList it is not removed.
    /// </summary>
    private void SetQuestionYesNo(CategoryQuestion cq) {
      QuestionYesNo q = new ProfileQuestionManager(Domain).GetYesNo(cq.QuestionID);
      _var["PROFILE_QUESTION"] = q.Question;
      _var["PROFILE_QUESTION_TITLE"] = q.SubCategory;
      string name = string.Format("question_{0}_{1}", q.Type, q.ID);
      if (_par.Exist(name)) {
        _var["PROFILE_QUESTION_ASK", false] = GetAnswerYesNo(q,_par.GetInt(name));
      }
      else {
        ProfileAnswerManager am = new ProfileAnswerManager(Domain); 
        QuestionAnswer a = am.Read(UserID,q.ID,q.Type);
        if (a != null) {
          if (HelperUtility.IsNumber(a.Answer)) {
            _var["PROFILE_QUESTION_ASK", false] = GetAnswerYesNo(q,int.Parse(a.Answer));
          }
          else {
            _var["PROFILE_QUESTION_ASK", false] = GetAnswerYesNo(q);
          }
        }
        else {
          _var["PROFILE_QUESTION_ASK", false] = GetAnswerYesNo(q);
        }
      }
      
      _var["PROFILE_QUESTION_OBLIGATORY", false] = GetObligatory(q);
    }

    /// <summary>
    /// Same posted, then stored, then empty order as the other setters, with the question's own
    /// MaxLength on the text box.
    /// </summary>
    private void SetQuestionText(CategoryQuestion cq) {
      QuestionText q = new ProfileQuestionManager(Domain).GetText(cq.QuestionID);
      _var["PROFILE_QUESTION"] = q.Question;
      _var["PROFILE_QUESTION_TITLE"] = q.SubCategory;
      string name = string.Format("question_{0}_{1}", q.Type, q.ID);
      if (_par.Exist(name)) {
        _var["PROFILE_QUESTION_ASK", false] = GetAnswerText(q,Web.quotEncode(_par[name]));
      }
      else {
        ProfileAnswerManager am = new ProfileAnswerManager(Domain);
        QuestionAnswer a = am.Read(UserID, q.ID, q.Type);
        if (a != null) {
          _var["PROFILE_QUESTION_ASK", false] = GetAnswerText(q, Web.quotEncode(a.Answer));
        }
        else {
           _var["PROFILE_QUESTION_ASK", false] = GetAnswerText(q);
        }
      }
      
      _var["PROFILE_QUESTION_OBLIGATORY", false] = GetObligatory(q);
    }
  }
}
