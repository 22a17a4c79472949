/*
 * Preview upload body: a device id plus the preview data as a string.
 */
namespace DesktopBroadcaster.Client.Dto.Request
{
	internal class PreviewRequest
	{
		public string DeviceId { get; set; }
		public string PreviewData { get; set; }
	}
}
