/*
 * Settings payload with Window, Notification and Report sections; any section is null when the
 * JSON omits it.
 */
using DesktopBroadcaster.Client.Events.Notifications.Internal;

namespace DesktopBroadcaster.Client.Dto.Notifications
{
	internal class SetSettings : INotificationPayload
	{
		public DesktopBroadcaster.Config.Dto.Window Window { get; set; }
		public DesktopBroadcaster.Config.Dto.Notification Notification { get; set; }
		public DesktopBroadcaster.Config.Dto.Report Report { get; set; }
	}
}
