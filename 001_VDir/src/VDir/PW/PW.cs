/*
 * Handles the change-password page for the signed-in user, which is allowed only when
 * CAccountOption.HasPassword is true for them. A plain request shows the password form. A postback
 * checks the current, new and verify fields, compares the current one with the stored password,
 * and saves the new one through Accounting.UpdateUser.
 */
using System;
using WB.Library;
using WB.Library.Web;

using Account;

namespace VDir.PW
{
  public class PW : WebApplication
  {
    private TextVariables var;
    private TextVariables errVar;
    private TextVariables okVar;
    private PageTemplate dnf;
    private PageTemplate errDnf;
    private PageTemplate okDnf;
    private CAccountOption opt;
    private bool err;

    public PW()
    { }

    public override void ProcessBegin()
    {
      if (!WebResponse.Authenticate())
        return;
		
      var = new TextVariables(true);
      dnf = new PageTemplate(@"account\password\pw.htm", var, this);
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

      // Without password permission, -1 is returned and no page is written, on both plain requests
      // and postbacks.
      if (!WebRequest.IsPostBack)
      {
        if (opt.HasPassword(base.UserID))
          WebResponse.Write(dnf.ResolvePage());
        else
          return -1;
      }
      else
      {
        if (!opt.HasPassword(base.UserID))
          return -1;
        WebParam wp = new WebParam(WebRequest);
        // Each field must hold something other than spaces, and the first empty one decides the
        // error: 100, 200 or 300.
        if (wp["cpw"] == null || wp["cpw"].Trim().Length == 0)
          sendError(100, "Current Password field needed");
        else if (wp["pw"] == null || wp["pw"].Trim().Length == 0)
          sendError(200, "Password field needed");
        else if (wp["vpw"] == null || wp["vpw"].Trim().Length == 0)
          sendError(300, "Verify field needed");
        else
        {
          // Both comparisons are exact and case-sensitive on the untrimmed values. Each failure
          // writes its error and returns 0 at once, leaving the password unchanged.
          if (wp["cpw"] != ua.Password)
          {
            sendError(400, "Current password is not correct!");
            return 0;
          }
          if (wp["vpw"] != wp["pw"])
          {
            sendError(500, "New password did not verify.");
            return 0;
          }
          // A new password such as " pass " passes the blank check and is stored with its spaces.
          ua.Password = wp["pw"];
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
