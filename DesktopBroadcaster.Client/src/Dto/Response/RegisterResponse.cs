/*
 * Register answer: device name, content, data row and data source ids, weather location, emergency
 * state, license type and the resources to cache.
 */
using DesktopBroadcaster.Config.Dto;

namespace DesktopBroadcaster.Client.Dto.Response
{
	internal class RegisterResponse
	{
		public string DeviceName { get; set; }
		public string Content { get; set; }
		public string DataRowId { get; set; }
		public string DatasourceId { get; set; }
		public string WeatherLocation { get; set; }
		public bool EmergencyState { get; set; }
		public LicenseType LicenseType { get; set; }
		public ResourcesToCache ResourcesToCache { get; set; }
	}
}
