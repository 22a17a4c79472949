/*
 * Notification payload carrying only a subscription id.
 */
using DesktopBroadcaster.Client.Events.Notifications.Internal;

namespace DesktopBroadcaster.Client.Dto.Notifications
{
	internal class UploadLog : INotificationPayload
	{
		public string SubscriptionId { get; set; }
	}
}
