/*
 * Defines the server's event surface: ISmtpEvents holds the nine events that subscribers attach
 * to, and ISmtpEventsRaiser has a matching On-method for each one, for the code that fires them.
 * They are a command hook, four validation checks, and saving/saved pairs for local and relay
 * mail.
 */
using System;
using System.ComponentModel;

namespace SmtpServer
{
	public delegate void CommandStartedEventHandler( object sender, CommandStartedEventArgs cmd );

	public interface ISmtpEvents
	{
		event CommandStartedEventHandler CommandStarted;

		event ValidateIncomingIPEventHandler ValidateIncomingIP;

		event ValidateSenderEventHandler ValidateSender;

		event ValidateReceiverEventHandler ValidateReceiver;

		event ValidateMailBoxSizeEventHandler ValidateMailBoxSize;

		/// <summary>
		/// Saving events pass CancelEventArgs, so handlers can set Cancel; saved events pass plain
		/// EventArgs with no data.
		/// </summary>
		event CancelEventHandler MailSavingForLocal;
		event EventHandler MailSavedForLocal;

		event CancelEventHandler MailSavingForRelay;
		event EventHandler MailSavedForRelay;
	}

	public interface ISmtpEventsRaiser
	{
		void OnCommandStarted( Object sender, CommandStartedEventArgs cmd );

		void OnValidateIncomingIP(Object sender, ValidateIncomingIPEventArgs e);

		void OnValidateSender(Object sender, ValidateSenderEventArgs e);

		void OnValidateReceiver(Object sender, ValidateReceiverEventArgs e);

		void OnValidateMailBoxSize(Object sender, ValidateMailBoxSizeEventArgs e);

		void OnMailSavingForLocal( object sender, CancelEventArgs e );

		void OnMailSavedForLocal( object sender, EventArgs e );

		void OnMailSavingForRelay( object sender, CancelEventArgs e );

		void OnMailSavedForRelay( object sender, EventArgs e );
	}
}
