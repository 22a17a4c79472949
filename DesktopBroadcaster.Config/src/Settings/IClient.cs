/*
 * Client section holding device identity, current content and data source, license tier and
 * emergency flag.
 */
using Config.Net;
using DesktopBroadcaster.Config.Dto;

namespace DesktopBroadcaster.Config.Settings
{
    public interface IClient
    {
        string DeviceId { get; set; }
        string DeviceName { get; set; }
        string Content { get; set; }
        string DataRowId { get; set; }
        string DatasourceId { get; set; }
        string WeatherLocation { get; set; }
        bool EmergencyState { get; set; }
        LicenseType LicenseType { get; set; }

        /// <summary>
        /// Reads as false while no store holds a value.
        /// </summary>
        [Option(DefaultValue = false)]
        bool EnabledConsole { get; set; }

    }
}
