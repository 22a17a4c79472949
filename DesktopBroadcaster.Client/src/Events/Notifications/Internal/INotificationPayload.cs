/*
 * Marker interface with no members, implemented by the notification payload classes.
 */
namespace DesktopBroadcaster.Client.Events.Notifications.Internal
{
	internal interface INotificationPayload
	{
	}
}
