/*
 * Serves the profile page for the signed-in user, showing the stored values and which fields may
 * be edited, and on postback validating and saving the editable ones. ProcessBegin builds the
 * three templates, and Process fills them from the user's account and from the CAccountOption that
 * Global keeps in PluginSession under "options". Each request writes a single page: the form, the
 * ok page or the error page.
 */
using System;
using WB.Library;
using WB.Library.Web;

using Account;

namespace VDir
{
  public class Account : WebApplication
  {
    private WebParam par;
	  private TextVariables var;
    private TextVariables errVar;
    private TextVariables okVar;
    private PageTemplate dnf;
    private PageTemplate errDnf;
    private PageTemplate okDnf;
    private CAccountOption opt;
    private int end;
			
    public Account()
		{ }

    public override void ProcessBegin()
    {
      if (!WebResponse.Authenticate())
        return;
		
      var = new TextVariables(true);
      dnf = new PageTemplate(@"account\account.htm", var, this);
      errVar = new TextVariables(true);
      errDnf = new PageTemplate(@"account\error.htm", errVar, this);
      okVar = new TextVariables(true);
      okDnf = new PageTemplate(@"account\ok.htm", okVar, this);
    }

    public override int Process()
    {
      // Returns -1 before any account or template work when the request did not authenticate.
      if (!WebRequest.IsAuthenticatedOK)
        return -1;

      Accounting acc = new Accounting(base.Domain);
      UserAccount ua = acc.GetUser(WebRequest.UserID);
      opt = PluginSession["options"] as CAccountOption;

      var["Account_UserID"] = ua.UserID;
      var["Account_Name"] = ua.FirstName;
      var["Account_Family"] = ua.LastName;
      // Stored false shows as "Male" and true as "Female", matching how the posted sex value is
      // converted further down.
      var["Account_Sex"] = ua.Sex == false ? "Male" : "Female";
      var["Account_Birthday"] = ua.Birthday.ToShortDateString();
      var["Account_Company"] = ua.Company;
      var["Account_Address"] = ua.Adrress;
      var["Account_Country"] = ua.Country;
      var["Account_Zipcode"] = ua.ZipCode;
      var["Account_Phone"] = ua.Phone;
      var["Account_Email"] = ua.Email;
      // Flags go to the template as "1" or "0" strings, one per field plus the overall CanUpdate
      // flag.
      var["Account_Field_Name"] = opt.HasName(base.UserID) ? "1" : "0";
      var["Account_Field_Family"] = opt.HasFamily(base.UserID) ? "1" : "0";
      var["Account_Field_Sex"] = opt.HasSex(base.UserID) ? "1" : "0";
      var["Account_Field_Birthday"] = opt.HasBirthday(base.UserID) ? "1" : "0";
      var["Account_Field_Company"] = opt.HasCompany(base.UserID) ? "1" : "0";
      var["Account_Field_Address"] = opt.HasAddress(base.UserID) ? "1" : "0";
      var["Account_Field_Country"] = opt.HasCountry(base.UserID) ? "1" : "0";
      var["Account_Field_Zipcode"] = opt.HasZipcode(base.UserID) ? "1" : "0";
      var["Account_Field_Phone"] = opt.HasPhone(base.UserID) ? "1" : "0";
      var["Account_Field_Email"] = opt.HasEmail(base.UserID) ? "1" : "0";
      var["Account_CanUpdate"] = opt.Update(base.UserID) ? "1" : "0";

      WebParam wp;
      DateTime bday;

      if (!WebRequest.IsPostBack)
        WebResponse.Write(dnf.ResolvePage());
      else
      {
        // A postback from a user with no editable profile field gets -1 and no page.
        if (!opt.Update(base.UserID))
          return -1;
        wp = new WebParam(WebRequest);
        // Checks run in a fixed order and only the first failing field is reported, with error
        // numbers rising by 100 from name (100) to email (1000). A field that is not editable is
        // never required. Birthday must also parse as a date, which the DateTime.Parse below
        // depends on.
        if (opt.HasName(base.UserID) && wp["name"] == null)
          sendError(100, "Name field needed");
        else if (opt.HasFamily(base.UserID) && wp["family"] == null)
          sendError(200, "Family field needed");
        else if (opt.HasBirthday(base.UserID) && (wp["bday"] == null || !DateTime.TryParse(wp["bday"], out bday)))
          sendError(300, "Birthday field needed");
        else if (opt.HasSex(base.UserID) && wp["sex"] == null)
          sendError(400, "Sex field needed");
        else if (opt.HasCompany(base.UserID) && wp["comp"] == null)
          sendError(500, "Company field needed");
        else if (opt.HasAddress(base.UserID) && wp["adr"] == null)
          sendError(600, "Address field needed");
        else if (opt.HasCountry(base.UserID) && wp["coun"] == null)
          sendError(700, "Country field needed");
        else if (opt.HasZipcode(base.UserID) && wp["zip"] == null)
          sendError(800, "Zipcode field needed");
        else if (opt.HasPhone(base.UserID) && wp["phone"] == null)
          sendError(900, "Phone field needed");
        else if (opt.HasEmail(base.UserID) && wp["email"] == null)
          sendError(1000, "Email field needed");
        else
        {
          // Only editable fields are copied onto the loaded account, so the others keep their
          // stored values when it is saved.
          if (opt.HasName(base.UserID))
            ua.FirstName = wp["name"];
          if (opt.HasFamily(base.UserID))
            ua.LastName = wp["family"];
          if (opt.HasBirthday(base.UserID))
            ua.Birthday = DateTime.Parse(wp["bday"]);
          // The posted value is read as a number, then as a boolean: "0" gives false (Male), while
          // "1" or any other non-zero number gives true (Female).
          if (opt.HasSex(base.UserID))
            ua.Sex = System.Convert.ToBoolean(System.Convert.ToInt16(wp["sex"]));
          if (opt.HasCompany(base.UserID))
            ua.Company = wp["comp"];
          if (opt.HasAddress(base.UserID))
            ua.Adrress = wp["adr"];
          if (opt.HasCountry(base.UserID))
            ua.Country = wp["coun"];
          if (opt.HasZipcode(base.UserID))
            ua.ZipCode = wp["zip"];
          if (opt.HasPhone(base.UserID))
            ua.Phone = wp["phone"];
          if (opt.HasEmail(base.UserID))
            ua.Email = wp["email"];
          // Success shows the ok template with the user ID and domain; a false result from
          // UpdateUser shows error -100.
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
    /// Sets the error variables and writes the error template in one step.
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
