/*
 * Payload with no fields; the notification type alone carries the meaning.
 */
using DesktopBroadcaster.Client.Events.Notifications.Internal;

namespace DesktopBroadcaster.Client.Dto.Notifications
{
	internal class Snooze : INotificationPayload
	{
	}
}
