/*
 * Public message carrying a URL and a Force flag.
 */
namespace DesktopBroadcaster.Client.Events
{
	public class LoadPage
	{
		public string Url { get; set; }
		public bool Force { get; set; }
	}
}
