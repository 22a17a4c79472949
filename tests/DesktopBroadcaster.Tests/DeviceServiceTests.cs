/*
 * Tests the device service end to end against a local server process started by DeviceServer. The
 * areas covered are enrolment, registration, the command channel, and how pushed commands become
 * settings and hub events. Also covered are log and preview uploads, asset-time reporting,
 * emergency handling and forced reinstall. A typical test starts a Device, waits through
 * Subscribed until the server has recorded a subscription, and then drives it by server pushes or
 * hub publishes. Results are checked either on the hub with Next and Saw, or in the server's
 * recorded state with WaitFor.
 */
using System;
using System.Linq;
using System.Text;
using DesktopBroadcaster.Client.Events;
using DesktopBroadcaster.Common.Events;
using DesktopBroadcaster.Common.Events.Dto;
using DesktopBroadcaster.Config.Dto;
using DesktopBroadcaster.Config.Settings.Window;
using Xunit;

namespace DesktopBroadcaster.Tests
{
    [Collection("Sandbox")]
    public class DeviceServiceTests : SandboxTest
    {
        [Fact]
        public void EnrolmentInstallsByRuleAndSavesTheDevice()
        {
            using (var server = new DeviceServer())
            using (var device = new Device(server).Start())
            {
                // Subscribed returns only after the server has recorded a subscription, so by then
                // enrolment has finished and its record can be read.
                var enrolled = device.Subscribed(server);
                Assert.Equal("DESKTOP", (string)enrolled["type"]);
                Assert.Equal(device.Configuration.DeviceName, (string)enrolled["name"]);
                Assert.Contains("\"brand\":\"Desktop Broadcaster\"", (string)enrolled["deviceInfo"]);
                // A new Configuration reads the saved file, which shows that the enrolled name was
                // persisted.
                Assert.Equal(device.Configuration.DeviceName, new Config.Configuration().Settings.Client.DeviceName);
            }
        }

        [Fact]
        public void InstallFallsBackToTheLegacyDeviceTypeAfterA400()
        {
            // With the "--Legacy true" option, the device is expected to end up enrolled with the
            // "WINDOWS" type instead of "DESKTOP".
            using (var server = new DeviceServer("--Legacy true"))
            using (var device = new Device(server).Start())
            {
                Assert.Equal("WINDOWS", (string)device.Subscribed(server)["type"]);
            }
        }

        [Fact]
        public void RegistrationSavesTheAnswerAndForcesOnlyChangedContent()
        {
            using (var server = new DeviceServer())
            {
                // The device is not in a using block because the test stops it and starts it
                // again.
                var device = new Device(server).Start();
                // On the first registration the content is new, so the event is expected to force
                // a load.
                Assert.True(device.Next<Registered>().Force);
                // Stopping before reading ensures that the saved settings come from a finished
                // run.
                device.Stop();

                var saved = new Config.Configuration().Settings.Client;
                var record = server.Device(device.Id);
                // The saved content URL is the server URL followed by /public-api/content/ and the
                // device id.
                Assert.Equal($"{server.Url}/public-api/content/{device.Id}", saved.Content);
                Assert.Equal((string)record["dataRowId"], saved.DataRowId);
                Assert.Equal((string)record["datasourceId"], saved.DatasourceId);
                Assert.Equal("Budapest", saved.WeatherLocation);
                Assert.Equal(LicenseType.PROFESSIONAL, saved.LicenseType);

                device.Start();
                // The replayed history still holds the first, forced Registered event, so the
                // condition skips it and waits for an unforced one from the second start.
                device.Next<Registered>(registered => !registered.Force);
                device.Stop();
            }
        }

        [Fact]
        public void CommandChannelSubscribesByTheServersSeparatorAndReportsAFailedConnection()
        {
            // The option makes the server report a different STOMP server string. The subscription
            // then uses "/" separators, where the default server gets "." (compare the
            // ServerCommands test).
            using (var server = new DeviceServer("--StompServer ActiveMQ/6.1"))
            using (var device = new Device(server).Start())
            {
                var subscribed = device.Subscribed(server);
                Assert.Equal("/topic/device/command/" + device.Id, (string)subscribed["subscriptions"][0]);
                Assert.False(device.Saw<ConnectionFailed>());
                // Disposing the server kills its process, after which the device must publish
                // ConnectionFailed. The second Dispose from using is harmless because DeviceServer
                // checks HasExited first.
                server.Dispose();
                device.Next<ConnectionFailed>();
            }
        }

        [Fact]
        public void ServerCommandsBecomeSettingsAndEventsOnTheHub()
        {
            using (var server = new DeviceServer())
            using (var device = new Device(server).Start())
            {
                var subscribed = device.Subscribed(server);
                Assert.Equal("/topic/device.command." + device.Id, (string)subscribed["subscriptions"][0]);
                var settings = device.Configuration.Settings;

                // A LOAD_PAGE with save and isEmergency set stores both the URL and the emergency
                // state, and the event is forced.
                server.Push(device.Id, new { type = "LOAD_PAGE", data = new { url = "http://127.0.0.1/page", save = true, isEmergency = true } });
                Assert.True(device.Next<LoadPage>().Force);
                Assert.Equal("http://127.0.0.1/page", settings.Client.Content);
                Assert.True(settings.Client.EmergencyState);

                server.Push(device.Id, new { type = "SENSOR_EVENT", data = new { sensorData = "motion" } });
                Assert.Equal("motion", device.Next<SensorEvent>().SensorData);
                server.Push(device.Id, new { type = "SHOW_TOAST_MESSAGE", data = new { message = "hello" } });
                Assert.Equal("hello", device.Next<ShowToastMessage>().Message);
                server.Push(device.Id, new { type = "SNOOZE", data = new { } });
                device.Next<Snooze>();
                server.Push(device.Id, new { type = "WAKE_UP", data = new { } });
                device.Next<WakeUp>();

                // The unknown type must not stop later commands. SET_DEVICE_NAME has no hub event
                // here, so the test polls the settings until the name shows.
                server.Push(device.Id, new { type = "NOT_A_COMMAND", data = new { } });
                server.Push(device.Id, new { type = "SET_DEVICE_NAME", data = new { deviceName = "lobby" } });
                Assert.Equal("lobby", Eventually(() => settings.Client.DeviceName == "lobby" ? "lobby" : null));

                server.Push(device.Id, new { type = "SET_SETTINGS", data = new { window = new { position = "Wallpaper", alwaysOnTop = true }, notification = new { showToast = true } } });
                // The window change is expected to report ScreenChange, and the notification part
                // publishes its own event.
                Assert.True(device.Next<SettingsWindowChanged>().ScreenChange);
                device.Next<SettingsNotificationChanged>();
                Assert.Equal(Position.Wallpaper, settings.Window.Position);
                var saved = new Config.Configuration().Settings;
                // In memory the position is Wallpaper, but the saved copy holds Fix, while the
                // notification setting is saved as sent.
                Assert.Equal(Position.Fix, saved.Window.Position);
                Assert.True(saved.Notification.ShowToast);

                // The inner command is a JSON string inside data.json. Once unwrapped, it applies
                // like a direct SET_SETTINGS.
                var command = "{\"type\": \"SET_SETTINGS\", \"data\": {\"report\": {\"diagnostics\": false}}}";
                server.Push(device.Id, new { type = "USER_COMMAND", data = new { json = command } });
                device.Next<SettingsReportChanged>();
                Assert.False(settings.Report.Diagnostics);
            }
        }

        [Fact]
        public void UploadLogSendsTheApplicationAndBrowserLogsZipped()
        {
            using (var server = new DeviceServer())
            using (var device = new Device(server).Start())
            {
                // Both logs are written before the device subscribes, so both exist when
                // UPLOAD_LOG arrives.
                System.IO.File.WriteAllText(System.IO.Path.Combine(Config.Constants.ApplicationDataFolder, "DesktopBroadcaster.log"), "application");
                System.IO.File.WriteAllText(System.IO.Path.Combine(Config.Constants.CefDataFolder, "debug-1.log"), "browser");
                device.Subscribed(server);

                server.Push(device.Id, new { type = "UPLOAD_LOG", data = new { subscriptionId = "sub-42" } });
                var upload = server.WaitFor(device.Id, record => record["logUploads"].Any())["logUploads"][0];
                Assert.Equal("sub-42", (string)upload["subscriptionId"]);
                Assert.True((bool)upload["zipped"]);
                // Ordinal order puts the capital "D" before "d", which matches the expected array.
                Assert.Equal(new[] { "DesktopBroadcaster.log", "debug-1.log" }, upload["entries"].Select(entry => (string)entry).OrderBy(name => name, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void SnapshotIsUploadedAsPreview()
        {
            using (var server = new DeviceServer())
            using (var device = new Device(server).Start())
            {
                device.Subscribed(server);
                // The bytes need not be a real image. The expected size of 16 is the byte count of
                // "not really a png" in ASCII, so the image is sent unchanged.
                device.Hub.Publish(new Snapshot { Image = Encoding.ASCII.GetBytes("not really a png") });
                Assert.Equal(16, (int)server.WaitFor(device.Id, record => record["previewSizes"].Any())["previewSizes"][0]);
            }
        }

        [Fact]
        public void CustomAssetTimesAreMergedByDeviceAssetAndName()
        {
            using (var server = new DeviceServer())
            using (var device = new Device(server).Start())
            {
                device.Subscribed(server);
                // The two intro entries share device, asset id and name, so they merge: 2.5 + 3.0
                // = 5.5. With Impressions left unset they are expected to total 2. The outro entry
                // keeps its own 1.0 and 4.
                var batch = new CustomAssetTimeBatch();
                batch.CustomAssetTimes.Add(new CustomAssetTime { DeviceId = device.Id, AssetId = "a", AssetName = "intro", DisplayTime = 2.5 });
                batch.CustomAssetTimes.Add(new CustomAssetTime { DeviceId = device.Id, AssetId = "a", AssetName = "intro", DisplayTime = 3.0 });
                batch.CustomAssetTimes.Add(new CustomAssetTime { DeviceId = device.Id, AssetId = "a", AssetName = "outro", DisplayTime = 1.0, Impressions = 4 });
                device.Hub.Publish(batch);

                var times = server.WaitFor(device.Id, record => record["assetTimes"].Count() == 2)["assetTimes"].OrderBy(time => (string)time["assetName"]).ToList();
                Assert.Equal(5.5, (double)times[0]["displayTime"]);
                Assert.Equal(2, (int)times[0]["impressions"]);
                Assert.Equal(1.0, (double)times[1]["displayTime"]);
                Assert.Equal(4, (int)times[1]["impressions"]);
            }
        }

        [Fact]
        public void DisableEmergencyTellsTheServerOrElseReloadsTheSavedContent()
        {
            using (var server = new DeviceServer())
            using (var device = new Device(server).Start())
            {
                device.Subscribed(server);
                // Outside an emergency, DisableEmergency is passed to the server, which records
                // one call, and no LoadPage follows.
                device.Hub.Publish(new DisableEmergency());
                server.WaitFor(device.Id, record => (int)record["emergencyCalls"] == 1);
                Assert.False(device.Saw<LoadPage>());

                // With the emergency state set and the device's server record removed, the saved
                // content is expected to reload and the state to clear.
                device.Configuration.Settings.Client.EmergencyState = true;
                server.Forget(device.Id);
                device.Hub.Publish(new DisableEmergency());
                Assert.Equal(device.Configuration.Settings.Client.Content, device.Next<LoadPage>().Url);
                Assert.False(device.Configuration.Settings.Client.EmergencyState);
            }
        }

        [Fact]
        public void ForcedSetupReinstallsAnUnknownDevice()
        {
            using (var server = new DeviceServer())
            {
                var device = new Device(server);
                // An unreachable URL, an unknown device id and a wrong key make the first attempt
                // fail with ConnectionFailed. Force asks for a reinstall.
                device.Configuration.Settings.Server.Url = "http://127.0.0.1:1";
                device.Configuration.Settings.Client.DeviceId = "forgotten";
                device.Configuration.Settings.Install.Force = true;
                device.Configuration.Settings.Install.Key = "wrong";
                device.Start();

                device.Next<ConnectionFailed>();
                // The key is corrected while the service is still running. The service is expected
                // to retry on its own and register under a new id, ending with the install URL
                // that the Device constructor set.
                device.Configuration.Settings.Install.Key = DeviceServer.InstallKey;
                device.Next<Registered>();
                Assert.NotEqual("forgotten", device.Id);
                Assert.Equal(server.Url, device.Configuration.Settings.Server.Url);
                Assert.NotNull(server.Device(device.Id));
                device.Stop();
            }
        }
    }
}
