/*
 * A notification: a type tag plus an unparsed JSON payload whose shape depends on Type.
 */
using Newtonsoft.Json.Linq;

namespace DesktopBroadcaster.Client.Dto
{
	internal class Notification
	{
		public NotificationType Type { get; set; }
		public JToken Data { get; set; }
	}
}
