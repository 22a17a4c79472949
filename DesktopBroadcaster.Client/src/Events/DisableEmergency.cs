/*
 * Message with no fields; receiving it is the whole signal.
 */
namespace DesktopBroadcaster.Client.Events
{
	public class DisableEmergency
	{
	}
}
