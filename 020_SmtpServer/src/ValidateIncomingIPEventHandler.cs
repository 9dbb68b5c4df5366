/*
 * Signature of ValidateIncomingIP handlers, taking the event source and a mutable
 * ValidateIncomingIPEventArgs.
 */
namespace SmtpServer
{
	public delegate void ValidateIncomingIPEventHandler( object sender, ValidateIncomingIPEventArgs e );
}
