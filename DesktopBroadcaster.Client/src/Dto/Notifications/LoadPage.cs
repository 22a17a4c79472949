/*
 * Notification payload carrying a URL with Save and IsEmergency flags.
 */
using DesktopBroadcaster.Client.Events.Notifications.Internal;

namespace DesktopBroadcaster.Client.Dto.Notifications
{
	internal class LoadPage : INotificationPayload
	{
		public string Url { get; set; }
		public bool Save { get; set; }
		public bool IsEmergency { get; set; }
	}
}
