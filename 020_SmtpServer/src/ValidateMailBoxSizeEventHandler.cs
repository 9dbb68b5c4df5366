/*
 * Signature of ValidateMailBoxSize handlers, taking the event source and a mutable
 * ValidateMailBoxSizeEventArgs.
 */
namespace SmtpServer
{
	public delegate void ValidateMailBoxSizeEventHandler( object sender, ValidateMailBoxSizeEventArgs e );
}
