/*
 * A user command: a type tag plus raw JSON data whose shape depends on it.
 */
using Newtonsoft.Json.Linq;

namespace DesktopBroadcaster.Client.Dto
{
	internal class UserCommand
	{
		public UserCommandType Type { get; set; }
		public JToken Data { get; set; }
	}
}
