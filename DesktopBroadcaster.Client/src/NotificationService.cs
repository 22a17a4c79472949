/*
 * Turns notification JSON from the websocket into typed payloads and publishes them on the message
 * hub. The notification type picks the payload class. A user command is unwrapped from its nested
 * JSON and sent back through the same dispatch, and only SET_SETTINGS commands go further.
 * Unsupported types are logged and dropped.
 */
using System;
using DesktopBroadcaster.Client.Dto;
using DesktopBroadcaster.Client.Dto.Notifications;
using DesktopBroadcaster.MessageHub;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DesktopBroadcaster.Client
{
	internal class NotificationService : INotificationService
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private readonly IMessageHub messageHub;

		internal NotificationService(IMessageHub messageHub)
		{
			this.messageHub = messageHub;
		}

		/// <summary>
		/// Errors are logged and never rethrown, so one bad frame does not stop the caller's
		/// message handling. Malformed JSON is logged as a warning and any other failure as an
		/// error.
		/// </summary>
		public void ProcessJson(string json)
		{
			try
			{
				var notification = JsonConvert.DeserializeObject<Notification>(json);
				ProcessNotification(notification);
			}
			catch (JsonException exception)
			{
				Log.Warn(exception);
			}
			catch (Exception exception)
			{
				Log.Error(exception);
			}
		}

		private void ProcessNotification(Notification notification)
		{
			Client.Events.Notifications.Internal.INotificationPayload payload;
			var data = notification.Data;

			// Every supported type except USER_COMMAND ends in a single publish of its payload at
			// the end of this method.
			switch (notification.Type)
			{
				case NotificationType.LOAD_PAGE:
					payload = data.ToObject<LoadPage>();
					break;
				case NotificationType.SENSOR_EVENT:
					payload = data.ToObject<SensorEvent>();
					break;
				case NotificationType.SET_DEVICE_NAME:
					payload = data.ToObject<SetDeviceName>();
					break;
				case NotificationType.SET_SETTINGS:
					payload = data.ToObject<SetSettings>();
					break;
				case NotificationType.SHOW_TOAST_MESSAGE:
					payload = data.ToObject<ShowToastMessage>();
					break;
				case NotificationType.SNOOZE:
					payload = data.ToObject<Snooze>();
					break;
				case NotificationType.UPLOAD_LOG:
					payload = data.ToObject<UploadLog>();
					break;
				case NotificationType.USER_COMMAND:
					// Returns early because any publish happens inside the recursive call that
					// ProcessUserCommand makes.
					ProcessUserCommand(data.ToObject<UserCommandWrapper>());
					return;
				case NotificationType.WAKE_UP:
					payload = data.ToObject<WakeUp>();
					break;
				default:
					Log.Warn($"Notification [{notification.Type}] is not supported");
					return;
			}

			messageHub.Publish(payload);
		}

		private void ProcessUserCommand(UserCommandWrapper userCommandWrapper)
		{
			Notification notification;
			// The wrapper's Json property is itself a JSON string, so this is a second
			// deserialization.
			var userCommand = JsonConvert.DeserializeObject<UserCommand>(userCommandWrapper.Json);

			if (userCommand.Type == UserCommandType.SET_SETTINGS)
			{
				notification = new Notification
				{
					Type = NotificationType.SET_SETTINGS,
					Data = userCommand.Data
				};
			}
			else
			{
				Log.Warn($"User command [{userCommand.Type}] is not supported");
				return;
			}

			// Re-enters dispatch as a SET_SETTINGS notification, so the command data is published
			// as a SetSettings payload.
			ProcessNotification(notification);
		}
	}
}
