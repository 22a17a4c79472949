/*
 * Public message carrying an image as raw bytes.
 */
namespace DesktopBroadcaster.Client.Events
{
	public class Snapshot
	{
		public byte[] Image { get; set; }
	}
}
