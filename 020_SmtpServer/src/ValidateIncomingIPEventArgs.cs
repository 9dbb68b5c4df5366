/*
 * Carries a client IP, domain and Validate flag to ValidateIncomingIP handlers; Allow starts true
 * until a handler sets it false.
 */
using System;

namespace SmtpServer
{
	public class ValidateIncomingIPEventArgs : EventArgs
	{
		public string IP;
		public bool   Allow;
        public string Domain;
	    public bool   Validate;

		public ValidateIncomingIPEventArgs( string domain,string ip, bool validate )
		{
		    Domain = domain;
			IP = ip;
		    Validate = validate;
			Allow = true;
		}
	}
}
