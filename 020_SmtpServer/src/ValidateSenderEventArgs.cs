/*
 * Carries a sender address and domain to ValidateSender handlers; Allow starts true until a
 * handler sets it false.
 */
using System;

namespace SmtpServer
{
	public class ValidateSenderEventArgs : EventArgs
	{
		public bool		Allow;
        public string Domain;

        public string Sender;

		public ValidateSenderEventArgs( string domain, String sender )
		{
            Sender = sender;
            Domain = domain;
			Allow = true;
		}
	}
}
