/*
 * Carries a recipient address and domain to ValidateMailBoxSize handlers; Allow starts true until
 * a handler sets it false.
 */
using System;

namespace SmtpServer
{
	public class ValidateMailBoxSizeEventArgs : EventArgs
	{
		public  string RecipientEmail;
		public bool		Allow;
	    public string Domain;

		public ValidateMailBoxSizeEventArgs( string domain, string recipientEmail)
		{
		    Domain = domain;
			Allow = true;
            RecipientEmail = recipientEmail;
		}
	}
}
