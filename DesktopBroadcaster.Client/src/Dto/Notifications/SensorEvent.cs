/*
 * Notification payload carrying sensor data as one string.
 */
using DesktopBroadcaster.Client.Events.Notifications.Internal;

namespace DesktopBroadcaster.Client.Dto.Notifications
{
	internal class SensorEvent : INotificationPayload
	{
		public string SensorData { get; set; }
	}
}
