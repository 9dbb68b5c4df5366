/*
 * Handles the second recovery step, reached only by postback. The account named by "userid" must
 * exist, its hint answer must equal the posted "ha", and its stored email must pass the address
 * check. SendEmail then builds an HTML and plain-text message with the account's user ID and
 * password and queues it for outbound SMTP. On success sent.htm shows the address. Otherwise
 * hint1.htm is shown with code 100 (unknown user), 400 (wrong answer), 500 (bad address) or 300
 * (message not queued).
 */
using System;
using System.IO;
using System.Text;
using WB.Library.Web;
using WB.Library;
using WB.Library.Mime;
using WB.Library.Service;
using WB.Utility;

namespace VDir.Hint.Send
{
	public class Hint :WebApplication
	{
		const string CookieName = "WebLiteAuth";
		public Hint()
		{
		}

		PageTemplate dnf;
		TextVariables var;

		public override  void ProcessBegin()
		{
			var = new TextVariables(true);
			setError(0, "");
			
			if(!WebRequest.IsPostBack)
			{
				// The return is required because dnf is still null here, and falling through would
				// dereference it at the final Write.
				WebResponse.Close();
				return;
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
						// Unlike the identity fields in the first step, the answer is compared
						// case-sensitively.
						if(usr.HintAnswer == param["ha"])
						{
							if(HelperUtility.IsEmaillAdress(usr.Email))
							{	
								if(SendEmail(usr))
								{
									dnf = new PageTemplate("session\\sent.htm", var, this );
									var["SESSION_EMAIL"] = usr .Email;
								}
								else
								{
									dnf = new PageTemplate("session\\hint1.htm", var, this );
									// Code 300 covers both ways SendEmail can return false: a
									// same-domain address and a failed queue save.
									setError(300, "Recovery email could not be sent. Your recovery email address is not valid.");

								}
							}
							else
							{
								dnf = new PageTemplate("session\\hint1.htm", var, this );
								setError(500, "Invalid Email Address");
							}
						}
						else
						{
							dnf = new PageTemplate("session\\hint1.htm", var, this );
							setError(400, "Invalid Answer");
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

		private bool SendEmail(UserAccount usr)
		{
			// check for same domain stop
			if (this.Domain.ToLower()==usr.Email.Split('@')[1].ToLower()) 
			{
				return false;
			}

			string body;
			// The placeholders are filled by string.Format below: {0} with Domain, {1} with UserID
			// and {2} with Password.
			body="Dear user," + 
				"<br>" +
				"You requested for your password on {0} domain." + 
				"<br>" +
				"Your UserID on our system is '<b>{1}</b>' and your password is '<b>{2}</b>'." + 
				"<br><br>" +
				"Regards," + 
				"<br>" + 
				"Password Recovery Agent";

			MimeConstructor mime = new MimeConstructor();
			mime.To = new string[]{usr.Email};
			mime.From = "PasswordRecoveryAgent@" + this.Domain.ToLower();
			mime.Subject = "Your request for password";
			mime.BodyHtml = string.Format(body, Domain, usr.UserID, usr.Password);
			// The plain-text body is derived from the HTML body, so it must be assigned after
			// BodyHtml.
			mime.Body = Web.RemoveHtmlTags(mime.BodyHtml, true);
			string msg = mime.ConstructMime();
			// ASCII encoding turns any non-ASCII character in the message into '?'.
			byte[] mimeCode = Encoding.ASCII.GetBytes(msg);
			MemoryStream stream = new MemoryStream(mimeCode);
			// The message is queued through the message system of the recovering user in this
			// domain.
			MessageSystem messageSystem = new MessageSystem(usr.UserID, Domain);
			bool result = messageSystem.MailManager.SaveSmtpOut(stream) != null;
			stream.Close();
			return result;
		}

		private void sendError(int errNumber, string desc)
		{
			setError(errNumber, desc);
			WebResponse.Write(dnf.ResolvePage());
		}

		private void setError(int errNumber, string desc)
		{
			
			
			var["ERROR_DESC"] = desc;
			var["ERROR_NUMBER"] = errNumber.ToString();
		}
	}
}
