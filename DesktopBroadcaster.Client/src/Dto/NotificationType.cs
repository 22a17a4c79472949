/*
 * Values of Notification.Type, each telling which shape Data has.
 */
namespace DesktopBroadcaster.Client.Dto
{
	internal enum NotificationType
	{
		LOAD_PAGE,
		SENSOR_EVENT,
		SET_DEVICE_NAME,
		SET_SETTINGS,
		SHOW_TOAST_MESSAGE,
		SNOOZE,
		UPLOAD_LOG,
		USER_COMMAND,
		WAKE_UP
	}
}
