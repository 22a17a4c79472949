/*
 * Holds a user command as unparsed JSON text.
 */
namespace DesktopBroadcaster.Client.Dto
{
	internal class UserCommandWrapper
	{
		public string Json { get; set; }
	}
}
