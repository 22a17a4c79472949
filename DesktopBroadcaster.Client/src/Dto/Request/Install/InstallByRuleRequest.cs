/*
 * Install request body: install key, name, device info text, type and platform.
 */
namespace DesktopBroadcaster.Client.Dto.Request.Install
{
	internal class InstallByRuleRequest
	{
		public string InstallKey { get; set; }
		public string Name { get; set; }
		public string DeviceInfo { get; set; }
		public DeviceType Type { get; set; }
		public DevicePlatform Platform { get; set; }
	}
}
