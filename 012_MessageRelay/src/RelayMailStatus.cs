/*
 * Values for a relay mail's state: new, sent or failed.
 */
namespace MessageRelay
{
	public enum RelayMailStatus
	{
		NewMail,
		Sent,
		SendFail
	}
}
