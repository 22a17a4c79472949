/*
 * Builds the application's settings objects on Config.Net and offers helpers around them. Reads go
 * through a chain of command-line arguments, an in-memory override dictionary and an encrypted
 * JSON settings file in the application data folder. A second settings object writes into that
 * same dictionary, so values pushed there take effect on reads until ClearContentSettings empties
 * it. ApplySetupConfiguration copies values from a setup file beside the executing assembly into
 * the persisted settings whenever that file's content hash changes. The URI helpers derive REST
 * and WebSocket addresses from the configured server URL.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Config.Net;
using DesktopBroadcaster.Config.Dto;
using DesktopBroadcaster.Config.Settings;
using DesktopBroadcaster.Config.Stores;

namespace DesktopBroadcaster.Config
{
    public class Configuration : IConfiguration
    {
        private const string ContentApi = "/public-api/content";
        private const string DeviceApi = "/public-api/device";
        private const string DeviceEndpoint = "/public-endpoint/device";
        private const string EncryptionKey = "PLACEHOLDER_ENCRYPTION_KEY_32CHR";
        private const string SetupFileName = "setup.json";
        private const string SettingsFileName = "settings.json";
        /// <summary>
        /// Shared backing store for the override layer: both memory stores built in the constructor
        /// wrap this one instance, and keys that differ only in case name the same entry.
        /// </summary>
        private readonly IDictionary<string, string> contentSettings = new Dictionary<string, string>(System.StringComparer.InvariantCultureIgnoreCase);
        private string ServerUrl => Settings.Server.Url;
        /// <summary>
        /// Recomputed on every access from Settings.Server.Url, so a changed server URL is picked
        /// up at once.
        /// </summary>
        public string ContentApiUri => GetContentApiUri(ServerUrl);
        public string DeviceApiUri => GetDeviceApiUri(ServerUrl);
        public string DeviceEndpointUri => GetDeviceEndpointUri(ServerUrl);
        /// <summary>
        /// Account name of the Windows identity the process runs under, read on each access.
        /// </summary>
        public string DeviceName => System.Security.Principal.WindowsIdentity.GetCurrent().Name;

        public ISettings Settings { get; }
        /// <summary>
        /// Write side of the override layer, reached only through SetSettingsWindow with
        /// contentSettings set to true.
        /// </summary>
        private ISettings ContentSettings { get; }

        public Configuration()
        {
            // Read-only view of contentSettings for the Settings chain, so overrides written
            // through ContentSettings are visible there.
            IConfigStore memoryStore = new MemoryConfigStore(ref this.contentSettings);
            IConfigStore memoryContentStore = new MemoryConfigStore(ref this.contentSettings, canWrite: true);
            IConfigStore encryptedFileStore = new EncryptedFileConfigStore(Path.Combine(Constants.ApplicationDataFolder, SettingsFileName), EncryptionKey);
            // Store order sets read precedence in Config.Net: command line, then overrides, then
            // the encrypted settings.json. The memory store here cannot write, so writes through
            // Settings don't land in it.
            Settings = new ConfigurationBuilder<ISettings>().UseCommandLineArgs().UseConfigStore(memoryStore).UseConfigStore(encryptedFileStore).Build();
            ContentSettings = new ConfigurationBuilder<ISettings>().UseConfigStore(memoryContentStore).Build();
        }

        /// <summary>
        /// The setup store uses the same EncryptionKey, and its read fallback also accepts a
        /// plain-JSON setup file.
        /// </summary>
        public SetupConfig GetSetupConfiguration(string installFolder)
        {
            return new SetupConfig(Path.Combine(installFolder, SetupFileName), EncryptionKey);
        }

        /// <summary>
        /// Returns true only when at least one override existed; afterwards Settings reads fall
        /// back to the command line, the file or option defaults.
        /// </summary>
        public bool ClearContentSettings()
        {
            var cleared = contentSettings.Count > 0;
            contentSettings.Clear();
            return cleared;
        }

        public string GetContentApiUri(string baseAddress) => baseAddress?.TrimEnd(new[] { '/' }) + ContentApi;

        public string GetDeviceApiUri(string baseAddress) => baseAddress?.TrimEnd(new[] { '/' }) + DeviceApi;

        public string GetDeviceEndpointUri(string baseAddress) => "ws" + Regex.Replace(baseAddress?.TrimEnd(new[] { '/' }) ?? string.Empty, "^http", string.Empty) + DeviceEndpoint;

        /// <summary>
        /// Partial update: only members with a value are copied, so a DTO with just CanMove set
        /// changes nothing else. With contentSettings true the values go to the clearable override
        /// layer instead of the persisted settings.
        /// </summary>
        public void SetSettingsWindow(Window window, bool contentSettings = false)
        {
            var settings = contentSettings ? ContentSettings.Window : Settings.Window;
            if (window.AlwaysOnTop.HasValue) settings.AlwaysOnTop = window.AlwaysOnTop.Value;
            if (window.CanExit.HasValue) settings.CanExit = window.CanExit.Value;
            if (window.CanMinimize.HasValue) settings.CanMinimize = window.CanMinimize.Value;
            if (window.CanMove.HasValue) settings.CanMove = window.CanMove.Value;
            if (window.ShowInTaskbar.HasValue) settings.ShowInTaskbar = window.ShowInTaskbar.Value;
            if (window.Position.HasValue) settings.Position = window.Position.Value;
            // A null nested DTO skips its whole group, leaving the current alignment, offset or
            // size as they are.
            if (window.Alignment != null)
            {
                if (window.Alignment.Horizontal.HasValue) settings.Alignment.Horizontal = window.Alignment.Horizontal.Value;
                if (window.Alignment.Vertical.HasValue) settings.Alignment.Vertical = window.Alignment.Vertical.Value;
                if (window.Alignment.Offset != null)
                {
                    if (window.Alignment.Offset.X.HasValue) settings.Alignment.Offset.X = window.Alignment.Offset.X.Value;
                    if (window.Alignment.Offset.Y.HasValue) settings.Alignment.Offset.Y = window.Alignment.Offset.Y.Value;
                }
            }
            if (window.Size != null)
            {
                if (window.Size.Height.HasValue) settings.Size.Height = window.Size.Height.Value;
                if (window.Size.Width.HasValue) settings.Size.Width = window.Size.Width.Value;
            }
        }

        /// <summary>
        /// Same partial-update rule, always against the persisted settings.
        /// </summary>
        public void SetSettingsNotification(Notification notification)
        {
            if (notification.BringToTop.HasValue) Settings.Notification.BringToTop = notification.BringToTop.Value;
            if (notification.ShowToast.HasValue) Settings.Notification.ShowToast = notification.ShowToast.Value;
        }

        public void SetSettingsReport(Report report)
        {
            if (report.Diagnostics.HasValue) Settings.Report.Diagnostics = report.Diagnostics.Value;
            if (report.SystemInfo.HasValue) Settings.Report.SystemInfo = report.SystemInfo.Value;
        }

        /// <summary>
        /// Compares the setup file's content hash with Settings.Install.Hash. On a mismatch the
        /// install values are reset, the new values applied and the hash recorded, and it returns
        /// true; otherwise it returns false and changes nothing.
        /// </summary>
        public bool ApplySetupConfiguration()
        {
            var installFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var setup = GetSetupConfiguration(installFolder);
            var newConfigHash = setup.Hash;
            if (Settings.Install.Hash != newConfigHash)
            {
                // Flattened setup values keyed by JSON path. Install fields are reset below so a
                // key dropped from the setup file loses its old value; window settings get no
                // reset and keep prior values for absent keys.
                var configuration = setup.Dictionary;

                //Clear
                Settings.Install.Url = null;
                Settings.Install.Key = null;
                Settings.Install.Force = false;
                Settings.Install.Hash = 0;
                //Apply config
                ApplyInstall(configuration);
                ApplySettings(configuration);

                // Recorded only after both apply steps finish; if either throws, Hash stays 0 and
                // the next call applies the file again.
                Settings.Install.Hash = newConfigHash;

                return true; // New Config detected
            }
            return false;
        }

        /// <summary>
        /// Keys such as INSTALL.URL match nested JSON {"INSTALL":{"URL":...}} and compare
        /// case-sensitively. Blank values keep the reset values. Force accepts "true" or "false" in
        /// any case; anything else leaves it false.
        /// </summary>
        private void ApplyInstall(Dictionary<string, string> configuration)
        {
            string url = configuration.GetValueOrDefault(Constants.Session.Install.Url);
            string key = configuration.GetValueOrDefault(Constants.Session.Install.Key);
            string force = configuration.GetValueOrDefault(Constants.Session.Install.Force);

            if (!string.IsNullOrWhiteSpace(url)) Settings.Install.Url = url;
            if (!string.IsNullOrWhiteSpace(key)) Settings.Install.Key = key;
            if (!string.IsNullOrWhiteSpace(force) && bool.TryParse(force, out bool f)) Settings.Install.Force = f;
        }

        /// <summary>
        /// Each value is applied only when present and parseable; otherwise the current setting
        /// stays. Enum.TryParse is case-sensitive here and also accepts numeric text. An offset of
        /// "-20" sets -20, while "20px" is ignored.
        /// </summary>
        private void ApplySettings(Dictionary<string, string> configuration)
        {
            var position = configuration.GetValueOrDefault(Constants.Session.Window.Position);
            var alwaysOnTop = configuration.GetValueOrDefault(Constants.Session.Window.AlwaysOnTop);
            var canMinimize = configuration.GetValueOrDefault(Constants.Session.Window.CanMinimize);
            var canMove = configuration.GetValueOrDefault(Constants.Session.Window.CanMove);
            var canExit = configuration.GetValueOrDefault(Constants.Session.Window.CanExit);
            var showInTaskbar = configuration.GetValueOrDefault(Constants.Session.Window.ShowInTaskbar);
            if (!string.IsNullOrWhiteSpace(position) && System.Enum.TryParse(position, out DesktopBroadcaster.Config.Settings.Window.Position p)) Settings.Window.Position = p;
            if (!string.IsNullOrWhiteSpace(alwaysOnTop) && bool.TryParse(alwaysOnTop, out bool aot)) Settings.Window.AlwaysOnTop = aot;
            if (!string.IsNullOrWhiteSpace(canMinimize) && bool.TryParse(canMinimize, out bool cm)) Settings.Window.CanMinimize = cm;
            if (!string.IsNullOrWhiteSpace(canMove) && bool.TryParse(canMove, out bool cmo)) Settings.Window.CanMove = cmo;
            if (!string.IsNullOrWhiteSpace(canExit) && bool.TryParse(canExit, out bool ce)) Settings.Window.CanExit = ce;
            if (!string.IsNullOrWhiteSpace(showInTaskbar) && bool.TryParse(showInTaskbar, out bool sit)) Settings.Window.ShowInTaskbar = sit;

            var alignH = configuration.GetValueOrDefault(Constants.Session.Window.Alignment.Horizontal);
            var alignV = configuration.GetValueOrDefault(Constants.Session.Window.Alignment.Vertical);
            if (!string.IsNullOrWhiteSpace(alignH) && System.Enum.TryParse(alignH, out DesktopBroadcaster.Config.Settings.Window.Alignment.Horizontal hor)) Settings.Window.Alignment.Horizontal = hor;
            if (!string.IsNullOrWhiteSpace(alignV) && System.Enum.TryParse(alignV, out DesktopBroadcaster.Config.Settings.Window.Alignment.Vertical ver)) Settings.Window.Alignment.Vertical = ver;

            var offsetX = configuration.GetValueOrDefault(Constants.Session.Window.Alignment.Offset.X);
            var offsetY = configuration.GetValueOrDefault(Constants.Session.Window.Alignment.Offset.Y);
            if (!string.IsNullOrWhiteSpace(offsetX) && int.TryParse(offsetX, out int x)) Settings.Window.Alignment.Offset.X = x;
            if (!string.IsNullOrWhiteSpace(offsetY) && int.TryParse(offsetY, out int y)) Settings.Window.Alignment.Offset.Y = y;

            var width = configuration.GetValueOrDefault(Constants.Session.Window.Size.Width);
            var height = configuration.GetValueOrDefault(Constants.Session.Window.Size.Height);
            if (!string.IsNullOrWhiteSpace(width) && int.TryParse(width, out int w)) Settings.Window.Size.Width = w;
            if (!string.IsNullOrWhiteSpace(height) && int.TryParse(height, out int h)) Settings.Window.Size.Height = h;
        }
    }
}
