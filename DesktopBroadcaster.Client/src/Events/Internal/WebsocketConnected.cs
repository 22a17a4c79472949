/*
 * Internal message with no fields; only its type matters.
 */
namespace DesktopBroadcaster.Client.Events.Internal
{
	internal class WebsocketConnected
	{
	}
}
