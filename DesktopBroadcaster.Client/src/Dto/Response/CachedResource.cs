/*
 * A resource's absolute path with its ETag, the HTTP validator that changes with the content.
 */
namespace DesktopBroadcaster.Client.Dto.Response
{
	internal class CachedResource
	{
		public string AbsolutePath { get; set; }
		public string ETag { get; set; }
	}
}
