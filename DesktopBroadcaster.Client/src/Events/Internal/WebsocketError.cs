/*
 * Internal message with no fields; no error detail travels with it.
 */
namespace DesktopBroadcaster.Client.Events.Internal
{
	internal class WebsocketError
	{
	}
}
