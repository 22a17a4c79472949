/*
 * Message with no fields; its type alone is the signal.
 */
namespace DesktopBroadcaster.Client.Events
{
	public class WakeUp
	{
	}
}
