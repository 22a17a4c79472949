/*
 * Tests Configuration's handling of the setup file kept beside the program, of the settings it
 * saves under the application data folder, and of the URIs it builds from a server URL. Each test
 * starts with no saved settings and no setup file. A fresh Configuration is used to read back what
 * an earlier one saved.
 */
using System.IO;
using System.Linq;
using DesktopBroadcaster.Config;
using DesktopBroadcaster.Config.Settings.Window;
using Xunit;

namespace DesktopBroadcaster.Tests
{
    [Collection("Sandbox")]
    public class ConfigurationTests : SandboxTest
    {
        /// <summary>
        /// Every value is a JSON string, booleans and numbers included. WIDTH holds "wide", which
        /// is not a number, and the test expects Width to stay 0.
        /// </summary>
        private const string SetupJson = "{\"INSTALL\": {\"URL\": \"http://127.0.0.1:1\", \"KEY\": \"key\", \"FORCE\": \"true\"}, \"WINDOW\": {\"POSITION\": \"Docked\", \"ALWAYSONTOP\": \"true\", \"SIZE\": {\"WIDTH\": \"wide\", \"HEIGHT\": \"300\"}}}";

        [Fact]
        public void SetupFileIsAppliedOncePerChangeOfItsContent()
        {
            File.WriteAllText(SetupFile, SetupJson);
            var configuration = new Configuration();

            Assert.True(configuration.ApplySetupConfiguration());
            var settings = configuration.Settings;
            Assert.Equal("http://127.0.0.1:1", settings.Install.Url);
            Assert.Equal("key", settings.Install.Key);
            Assert.True(settings.Install.Force);
            Assert.Equal(Position.Docked, settings.Window.Position);
            Assert.True(settings.Window.AlwaysOnTop);
            Assert.Equal(300, settings.Window.Size.Height);
            Assert.Equal(0, settings.Window.Size.Width);

            // After a local edit, a new Configuration sees the saved key. Applying the unchanged
            // setup file again returns false and does not overwrite the edit, so the content
            // applied last is remembered across instances.
            settings.Install.Key = "changed since";
            Assert.False(new Configuration().ApplySetupConfiguration());
            Assert.Equal("changed since", new Configuration().Settings.Install.Key);

            // Changing the file's content makes it apply again. Sections missing from the new
            // content come back as defaults (Key null, Force false) rather than keeping the
            // earlier values.
            File.WriteAllText(SetupFile, "{\"INSTALL\": {\"URL\": \"http://127.0.0.1:2\"}}");
            Assert.True(configuration.ApplySetupConfiguration());
            Assert.Equal("http://127.0.0.1:2", settings.Install.Url);
            Assert.Null(settings.Install.Key);
            Assert.False(settings.Install.Force);
        }

        [Fact]
        public void SettingsAreKeptEncryptedAndContentSettingsInMemoryOnly()
        {
            var configuration = new Configuration();
            configuration.Settings.Server.Url = "http://127.0.0.1:5080";
            // With contentSettings: true, the window values change only the in-memory settings.
            // The reloaded instance below still sees AlwaysOnTop as false.
            configuration.SetSettingsWindow(new Config.Dto.Window { AlwaysOnTop = true, Size = new Config.Dto.Size { Width = 640 } }, contentSettings: true);
            configuration.SetSettingsReport(new Config.Dto.Report { SystemInfo = false });

            var file = Path.Combine(Constants.ApplicationDataFolder, "settings.json");
            // The server URL is set but must not appear as plain text in the saved file.
            Assert.DoesNotContain("127.0.0.1", File.ReadAllText(file));
            Assert.True(configuration.Settings.Window.AlwaysOnTop);
            Assert.Equal(640, configuration.Settings.Window.Size.Width);

            var reloaded = new Configuration();
            Assert.Equal("http://127.0.0.1:5080", reloaded.Settings.Server.Url);
            Assert.False(reloaded.Settings.Report.SystemInfo);
            Assert.False(reloaded.Settings.Window.AlwaysOnTop);

            // ClearContentSettings returns true only when there was something to clear, so a
            // second call returns false.
            Assert.True(configuration.ClearContentSettings());
            Assert.False(configuration.Settings.Window.AlwaysOnTop);
            Assert.False(configuration.ClearContentSettings());
        }

        [Fact]
        public void SetupFileIsWrittenEncryptedAndAppliedFromThere()
        {
            // The setup configuration is opened for the program folder, where SetupFile lives.
            var setup = new Configuration().GetSetupConfiguration(Output.FullName);
            // Write returns true only when the stored value changes. Writing the same value again,
            // or a value that is only whitespace, returns false.
            Assert.True(setup.Write(Constants.Session.Install.Key, "written"));
            Assert.False(setup.Write(Constants.Session.Install.Key, "written"));
            Assert.False(setup.Write(Constants.Session.Install.Url, " "));
            Assert.Equal("written", setup.Read(Constants.Session.Install.Key));
            // The value must not appear in the file as written, but it is still applied by
            // ApplySetupConfiguration below.
            Assert.DoesNotContain("written", File.ReadAllText(SetupFile));

            var configuration = new Configuration();
            Assert.True(configuration.ApplySetupConfiguration());
            Assert.Equal("written", configuration.Settings.Install.Key);

            // After Clear, a new setup configuration over the same folder reads null for the key.
            setup.Clear();
            Assert.Null(new Configuration().GetSetupConfiguration(Output.FullName).Read(Constants.Session.Install.Key));
        }

        [Fact]
        public void UrisAreBuiltFromTheServerUrl()
        {
            var configuration = new Configuration();
            // http maps to ws and https to wss. The port is kept, and a trailing slash on the
            // server URL makes no difference to the result.
            Assert.Equal("ws://host:8080/public-endpoint/device", configuration.GetDeviceEndpointUri("http://host:8080/"));
            Assert.Equal("wss://host/public-endpoint/device", configuration.GetDeviceEndpointUri("https://host"));
            Assert.Equal("https://host/public-api/device", configuration.GetDeviceApiUri("https://host/"));
            Assert.Equal("https://host/public-api/content", configuration.GetContentApiUri("https://host"));

            // These properties are derived from Settings.Server.Url each time they are read, so
            // setting the URL is enough.
            configuration.Settings.Server.Url = "https://host/";
            Assert.Equal("wss://host/public-endpoint/device", configuration.DeviceEndpointUri);
            Assert.Equal("https://host/public-api/device", configuration.DeviceApiUri);
        }
    }
}
