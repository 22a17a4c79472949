/*
 * Notification payload carrying the text of a toast message.
 */
using DesktopBroadcaster.Client.Events.Notifications.Internal;

namespace DesktopBroadcaster.Client.Dto.Notifications
{
	internal class ShowToastMessage : INotificationPayload
	{
		public string Message { get; set; }
	}
}
