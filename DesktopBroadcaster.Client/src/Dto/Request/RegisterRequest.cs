/*
 * Register request body: the device id and its device info text.
 */
namespace DesktopBroadcaster.Client.Dto.Request
{
	internal class RegisterRequest
	{
		public string DeviceId { get; set; }
		public string DeviceInfo { get; set; }
	}
}
