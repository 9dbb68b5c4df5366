/*
 * Carries the sender, the recipient in RCPT, and the domain to ValidateReceiver handlers; Allow
 * starts true until a handler sets it false.
 */
using System;

namespace SmtpServer
{
	public class ValidateReceiverEventArgs : EventArgs
	{
		public  string RCPT;
		public	bool	Allow;
        public  string Domain;
        public string Sender;

		public ValidateReceiverEventArgs( string domain, string sender, String rcpt )
		{
            Sender = sender;
            Domain = domain;
			RCPT = rcpt;
			Allow = true;
		}
	}
}
