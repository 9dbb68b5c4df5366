/*
 * Signature of ValidateSender handlers, taking the event source and a mutable
 * ValidateSenderEventArgs.
 */
namespace SmtpServer
{
	public delegate void ValidateSenderEventHandler( object sender, ValidateSenderEventArgs e );

}
