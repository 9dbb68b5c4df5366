/*
 * Carries one SMTP command, its arguments, domain and reply text to CommandStarted handlers; all
 * fields are public and writable, and Cancel starts false.
 */
using System;

namespace SmtpServer
{
	public class CommandStartedEventArgs : EventArgs
	{
		public String	Command;
		public String	Args;
        public String   ReturnedMessage;
		public bool		Cancel;
		public String	Domain;

		public CommandStartedEventArgs( string domain, String command, String args, string returnMessage )
		{
			Domain = domain;
			Command = command;
			Args = args;
			Cancel = false;
            ReturnedMessage = returnMessage;
		}
	}
}
