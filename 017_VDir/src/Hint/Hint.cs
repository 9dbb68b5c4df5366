/*
 * Handles the first step of hint-based account recovery. A first request gets the blank hint1.htm
 * form. On postback, the account named by "userid" is looked up and its first name, last name,
 * birthday and country are compared with the posted fn, ln, bd and con. A full match renders
 * hint2.htm with the account's hint question and user ID. Any failure re-renders hint1.htm with
 * error 100. Every path ends by writing the resolved template.
 */
using System;
using WB.Library.Web;
using WB.Library;

namespace VDir.Hint
{
	public class Hint :WebApplication
	{
		public Hint()
		{
		}

		PageTemplate dnf;
		TextVariables var;

		public override  void ProcessBegin()
		{
			var = new TextVariables(true);
			// The error variables are preset to 0 and empty, so the templates always have values
			// for them, even on success.
			setError(0, "");
			
			if(!WebRequest.IsPostBack)
			{
				dnf = new PageTemplate("session\\hint1.htm", var, this );
					
			}
				//if postback
			else
			{
				WebParam param = new WebParam(WebRequest);
				if(param.IsValid("userid"))
				{
					Accounting acc = new Accounting(WebRequest.Session.Domain);
					UserAccount usr = acc.GetUser(param["userid"]);
					if(usr != null)
					{
						DateTime bd;
						// Null fields fall back to "" so ToLower never runs on null. Names and
						// country are compared case-insensitively. The birthday must parse and
						// equal the stored value exactly, so a missing or malformed "bd" fails the
						// whole check.
						if(	usr.FirstName.ToLower() == (param["fn"] ?? "").ToLower() 
							&& usr.LastName.ToLower() == (param["ln"] ?? "").ToLower()
							&& DateTime.TryParse(param["bd"], out bd) && usr.Birthday == bd
							&& usr.Country.ToLower() == (param["con"] ?? "").ToLower())
						{

							dnf = new PageTemplate("session\\hint2.htm", var, this );
							var["SESSION_HINT_QUESTION"] = usr .HintQuestion;
							var["SESSION_USERID"] = usr .UserID;
							
						}
						else
						{
							dnf = new PageTemplate("session\\hint1.htm", var, this );
							setError(100, "Invalid Identity");

						}
					}
					else 
					{
						dnf = new PageTemplate("session\\hint1.htm", var, this );
						setError(100, "Invalid UserID");
					}
				}
				else 
				{
					dnf = new PageTemplate("session\\hint1.htm", var, this );
					setError(100, "Invalid UserID");
				}
			}
			WebResponse.Write(dnf.ResolvePage());
		}

		private void sendError(int errNumber, string desc)
		{
			setError(errNumber, desc);
			WebResponse.Write(dnf.ResolvePage());
		}

		/// <summary>
		/// This writes into var, so it is only valid after var has been created at the start of
		/// ProcessBegin.
		/// </summary>
		private void setError(int errNumber, string desc)
		{
			
			
			var["ERROR_DESC"] = desc;
			var["ERROR_NUMBER"] = errNumber.ToString();
		}


	}
}
