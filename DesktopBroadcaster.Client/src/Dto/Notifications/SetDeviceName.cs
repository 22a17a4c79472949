/*
 * Notification payload carrying a new device name.
 */
using DesktopBroadcaster.Client.Events.Notifications.Internal;

namespace DesktopBroadcaster.Client.Dto.Notifications
{
	internal class SetDeviceName : INotificationPayload
	{
		public string DeviceName { get; set; }
	}
}
