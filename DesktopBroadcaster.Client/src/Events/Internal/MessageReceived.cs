/*
 * Internal message carrying the text that was received.
 */
namespace DesktopBroadcaster.Client.Events.Internal
{
	internal class MessageReceived
	{
		public string Text { get; set; }
	}
}
