/*
 * Lets the signed-in user view and change their hint question and answer, but only when
 * CAccountOption.HasHint allows it for them. A plain request shows the current hint through the
 * hint template. A postback validates both fields, saves them on the loaded account, and shows the
 * ok or error template.
 */
using System;
using WB.Library;
using WB.Library.Web;

using Account;

namespace VDir.Hint
{ 
  public class Hint : WebApplication
  {
    private TextVariables var;
    private TextVariables errVar;
    private TextVariables okVar;
    private PageTemplate dnf;
    private PageTemplate errDnf;
    private PageTemplate okDnf;
    private CAccountOption opt;

    public Hint()
    { }

    public override void ProcessBegin()
    {
      if (!WebResponse.Authenticate())
        return;
		
      var = new TextVariables(true);
      dnf = new PageTemplate(@"account\hint\hint.htm", var, this);
      errVar = new TextVariables(true);
      errDnf = new PageTemplate(@"account\error.htm", errVar, this);
      okVar = new TextVariables(true);
      okDnf = new PageTemplate(@"account\ok.htm", okVar, this);
    }

    public override int Process()
    {
      if (!WebRequest.IsAuthenticatedOK)
        return -1;

      Accounting acc = new Accounting(base.Domain);
      UserAccount ua = acc.GetUser(WebRequest.UserID);
      opt = PluginSession["options"] as CAccountOption;
      
      var["Account_UserID"] = ua.UserID;
      var["Account_Hint_Question"] = ua.HintQuestion;
      var["Account_Hint_Answer"] = ua.HintAnswer;

      // Without hint permission, both a plain request and a postback return -1 and write nothing.
      if (!WebRequest.IsPostBack)
      {
        if (opt.HasHint(base.UserID))
          WebResponse.Write(dnf.ResolvePage());
        else
          return -1;
      }
      else
      {
        if (!opt.HasHint(base.UserID))
          return -1;
        WebParam wp = new WebParam(WebRequest);
        // A value made only of spaces counts as missing, yet values that pass are saved untrimmed,
        // so " blue " keeps its spaces. Error numbers are 100 for the question and 300 for the
        // answer.
        if (wp["hq"] == null || wp["hq"].Trim().Length == 0)
          sendError(100, "Hint Question field needed");
        else if (wp["ha"] == null || wp["ha"].Trim().Length == 0)
          sendError(300, "Hint Answer field needed");
        else
        {
          ua.HintQuestion = wp["hq"];
          ua.HintAnswer = wp["ha"];
          if (acc.UpdateUser(ua))
          {
            okVar["UserID"] = ua.UserID;
            okVar["System_Domain"] = base.Domain;
            WebResponse.Write(okDnf.ResolvePage());
          }
          else
            this.sendError(-100, "Could not update the UserID: " + ua.UserID);
        }
      }

      return 0;
    }

    /// <summary>
    /// Sets the error text and number, then writes the error template.
    /// </summary>
    private void sendError(int errNumber, string desc)
    {
      setError(errNumber, desc);
      WebResponse.Write(errDnf.ResolvePage());
    }

    private void setError(int errNumber, string desc)
    {
      errVar["ERROR_DESC"] = desc;
      errVar["ERROR_NUMBER"] = errNumber.ToString();
	  }
  }
}
