/*
 * Public message carrying content text and a Force flag.
 */
namespace DesktopBroadcaster.Client.Events
{
	public class Registered
	{
		public string Content { get; set; }
		public bool Force { get; set; }
	}
}
