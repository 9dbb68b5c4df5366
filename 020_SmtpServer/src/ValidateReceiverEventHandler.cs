/*
 * Signature of ValidateReceiver handlers, taking the event source and a mutable
 * ValidateReceiverEventArgs.
 */
namespace SmtpServer
{
	public delegate void ValidateReceiverEventHandler( object sender, ValidateReceiverEventArgs e );

}
