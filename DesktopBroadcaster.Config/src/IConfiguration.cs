/*
 * Contract for the configuration service: URIs derived from the server URL, the persisted
 * settings, setup-file import, a clearable override layer and partial updates from DTOs.
 */
using DesktopBroadcaster.Config.Dto;
using DesktopBroadcaster.Config.Settings;

namespace DesktopBroadcaster.Config
{
    public interface IConfiguration
    {
        string ContentApiUri { get; }
        string DeviceApiUri { get; }
        string DeviceEndpointUri { get; }
        string DeviceName { get; }

        ISettings Settings { get; }

        bool ClearContentSettings();

        string GetContentApiUri(string baseAddress);
        string GetDeviceApiUri(string baseAddress);
        string GetDeviceEndpointUri(string baseAddress);

        bool ApplySetupConfiguration();
        /// <summary>
        /// With contentSettings true, the update targets the override layer that
        /// ClearContentSettings empties.
        /// </summary>
        void SetSettingsWindow(Window window, bool contentSettings = false);
        void SetSettingsNotification(Notification notification);
        void SetSettingsReport(Report report);
    }
}
