/*
 * Install answer holding the device id the server assigned.
 */
namespace DesktopBroadcaster.Client.Dto.Response
{
	internal class InstallByRuleResponse
	{
		public string DeviceId { get; set; }
	}
}
