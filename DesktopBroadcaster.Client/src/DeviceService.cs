/*
 * Keeps the device installed, registered and connected to its server, and relays server
 * notifications to the rest of the client. Start first subscribes handlers on the message hub,
 * then loops through a service check, Install, Register and a websocket session until cancellation
 * or a FatalException stops it. Notification handlers either update configuration and republish a
 * client-side event, or run REST calls; the REST calls of each kind are chained with Concat so
 * they run one after another. errorCounter is shared by the websocket event subscriptions and
 * WaitBeforeRetry, so a successful websocket connection shortens the next retry delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using DesktopBroadcaster.Client.Dto.Notifications;
using DesktopBroadcaster.Client.Dto.Response;
using DesktopBroadcaster.Client.Events;
using DesktopBroadcaster.Client.Events.Internal;
using DesktopBroadcaster.Client.Exceptions;
using DesktopBroadcaster.Common;
using DesktopBroadcaster.Common.Events;
using DesktopBroadcaster.Common.Events.Dto;
using DesktopBroadcaster.Config;
using DesktopBroadcaster.DeviceInfo;
using DesktopBroadcaster.MessageHub;
using log4net;
using Snooze = DesktopBroadcaster.Client.Events.Snooze;

namespace DesktopBroadcaster.Client
{
    internal class DeviceService : IDeviceService
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Compared ordinally with the server's error message in Register, so case and the trailing
        /// period must match exactly.
        /// </summary>
        private const string DeviceNotFoundMessage = "Device not found.";

        /// <summary>
        /// Delay before a forced re-install, used only when the server reports the device missing
        /// and no registration has succeeded yet in this Start call.
        /// </summary>
        private const int WaitSecondsBeforeReinstall = 5;

        /// <summary>
        /// Caps the backoff exponent, so the longest wait in WaitBeforeRetry is 2^5 = 32 seconds.
        /// </summary>
        private const int MaxErrorPow = 5;

        private readonly IConfiguration configuration;
        private readonly ILogService logService;
        private readonly IMessageHub messageHub;
        private readonly IWhitelabel whitelabel;
        /// <summary>
        /// Used only by GetEtag for plain GET requests; the 10-second timeout bounds each etag
        /// lookup.
        /// </summary>
        private readonly HttpClient httpClient;

        /// <summary>
        /// Exponent for the retry backoff: set to zero on a websocket connect, raised by one on
        /// each websocket error and after each WaitBeforeRetry.
        /// </summary>
        private int errorCounter;

        /// <summary>
        /// Concatenated content etags from the previous registration. It starts empty, so the first
        /// registration is never judged valid and always forces a reload.
        /// </summary>
        private string lastEtag = string.Empty;

        internal DeviceService(IConfiguration configuration, ILogService logService, IMessageHub messageHub, IWhitelabel whitelabel)
        {
            this.configuration = configuration;
            this.logService = logService;
            this.messageHub = messageHub;
            this.whitelabel = whitelabel;
            httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

            // Resetting here makes the first retry after a working connection wait 2^0 = 1 second.
            messageHub.GetEvent<WebsocketConnected>().Subscribe(connected => { errorCounter = 0; });

            messageHub.GetEvent<WebsocketError>().Subscribe(error => { errorCounter++; });
        }

        /// <summary>
        /// Returns only when cancellation is seen between passes, or after a FatalException, which
        /// ends the loop for good.
        /// </summary>
        public async Task Start(CancellationToken cancellationToken)
        {
            Log.Info($"{nameof(DeviceService)} started");

            var settings = configuration.Settings;

            // Local copy, because settings.Install.Force is cleared just below while forcing must
            // stay active until a registration succeeds.
            var forceSetup = settings.Install.Force;

            // The install URL replaces the server URL when none is set, or when an install URL is
            // given and forcing is on. Clearing Install.Force keeps a later Start from overriding
            // the server URL again.
            if (string.IsNullOrWhiteSpace(settings.Server.Url) || (!string.IsNullOrWhiteSpace(settings.Install.Url) && forceSetup))
            {
                settings.Server.Url = settings.Install.Url;
                settings.Install.Force = false;
            }

            // Each event becomes a lazy FromAsync observable, and Concat subscribes to them in
            // order, so a batch only starts after the previous one has finished. The wrappers
            // catch their exceptions, which keeps the stream from ending with an error.
            messageHub.GetEvent<CustomAssetTimeBatch>().Select(customAssetTimeBatch => CustomAssetTimeBatch(customAssetTimeBatch, cancellationToken)).Concat().Subscribe();
            messageHub.GetEvent<DisableEmergency>().Select(disableEmergency => DisableEmergency(disableEmergency, cancellationToken)).Concat().Subscribe();
            messageHub.GetEvent<Dto.Notifications.LoadPage>().Subscribe(LoadPage);
            messageHub.GetEvent<Dto.Notifications.SensorEvent>().Subscribe(SensorEvent);
            messageHub.GetEvent<SetDeviceName>().Subscribe(SetDeviceName);
            messageHub.GetEvent<Dto.Notifications.ShowToastMessage>().Subscribe(ShowToastMessage);
            messageHub.GetEvent<Dto.Notifications.Snooze>().Subscribe(Snooze);
            messageHub.GetEvent<Dto.Notifications.WakeUp>().Subscribe(WakeUp);
            // Three filtered subscriptions on the same event: a SetSettings carrying several
            // sections runs each matching handler, and each handler publishes its own change
            // event.
            messageHub.GetEvent<SetSettings>().Where(setSettings => setSettings.Window != null).Subscribe(SetSettingsWindow);
            messageHub.GetEvent<SetSettings>().Where(setSettings => setSettings.Notification != null).Subscribe(SetSettingsNotification);
            messageHub.GetEvent<SetSettings>().Where(setSettings => setSettings.Report != null).Subscribe(SetSettingsReport);
            messageHub.GetEvent<Snapshot>().Select(snapshot => UploadPreview(snapshot, cancellationToken)).Concat().Subscribe();
            messageHub.GetEvent<UploadLog>().Select(uploadLog => UploadLog(uploadLog, cancellationToken)).Concat().Subscribe();

            do
            {
                // Rebuilt on every pass so changes to report settings or the server URL are picked
                // up.
                var deviceInfo = DeviceInfoProvider.GetAsJson(configuration.Settings.Report.SystemInfo, configuration.Settings.Server.Url, whitelabel.Brand);

                try
                {
                    // The order matters. CheckService fails fast before any install attempt,
                    // Install does nothing when a device id is already stored, and Register needs
                    // that id.
                    await CheckService(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    await Install(deviceInfo, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    await Register(deviceInfo, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                    // it's now safe to reset this, since we completed a registration successfully
                    forceSetup = false;

                    // Awaits the whole websocket session; when it ends without cancellation, the
                    // pass falls through to ConnectionFailed and the backoff.
                    await Websocket(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                    // Turns a cancelled session into OperationCanceledException, so the loop
                    // breaks without publishing ConnectionFailed.
                    cancellationToken.ThrowIfCancellationRequested();
                }
                catch (FatalException fe)
                {
                    Log.Error(fe);

                    break;
                }
                catch (DeviceNotFoundException dnfe)
                {
                    Log.Warn(dnfe);

                    // Once a registration has succeeded, a missing device is only logged. The pass
                    // then continues with backoff, and Install is skipped again because the stored
                    // device id is still there.
                    if (forceSetup)
                    {
                        Log.Info($"Wait [{WaitSecondsBeforeReinstall} seconds] before forcing re-install");

                        await Task.Delay(TimeSpan.FromSeconds(WaitSecondsBeforeReinstall), cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                        // A failed re-install is handled like a failed pass, so the loop goes on
                        // retrying and the next Register finds the device missing again.
                        try
                        {
                            // skipCheck bypasses the stored-id check, so the install replaces the
                            // stale device id with a new one.
                            await Install(deviceInfo, cancellationToken, skipCheck: true).ConfigureAwait(continueOnCapturedContext: false);
                        }
                        catch (FatalException fe)
                        {
                            Log.Error(fe);

                            break;
                        }
                        catch (Exception e) when (!(e is OperationCanceledException))
                        {
                            Log.Error(e);
                        }
                    }
                }
                catch (TooManyRequestsException tmre)
                {
                    Log.Warn(tmre);

                    // Random.Next excludes the upper bound, so the wait is 30 to 59 seconds. The
                    // normal backoff below still follows it.
                    var waitSeconds = new Random().Next(30, 60);

                    Log.Info($"Randomized wait [{waitSeconds} seconds] before continue to retry");

                    await Task.Delay(TimeSpan.FromSeconds(waitSeconds), cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }

                // Published after every pass that did not break, including one where the websocket
                // session ended normally.
                messageHub.Publish(new ConnectionFailed());

                await WaitBeforeRetry(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            while (!cancellationToken.IsCancellationRequested);
        }

        /// <summary>
        /// Resolves a fresh client for each pass and disposes it when ConnectAndListen returns or
        /// throws.
        /// </summary>
        private async Task Websocket(CancellationToken cancellationToken)
        {
            using (var websocketClient = DependencyInjector.Resolve<DeviceWebsocketClient>())
            {
                websocketClient.Setup(configuration.DeviceEndpointUri, configuration.Settings.Client.DeviceId);

                await websocketClient.ConnectAndListen(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        private async Task WaitBeforeRetry(CancellationToken cancellationToken)
        {
            // Wait is 2^min(errorCounter, 5): counter 0 gives 1 s, 3 gives 8 s, and 5 or more
            // gives 32 s. Failures with no websocket connect in between give 1, 2, 4, 8, 16, 32,
            // 32 seconds.
            double waitSeconds = Math.Pow(2, errorCounter <= MaxErrorPow ? errorCounter : MaxErrorPow);

            Log.Debug($"Wait [{waitSeconds} seconds] before retrying");

            await Task.Delay(TimeSpan.FromSeconds(waitSeconds), cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            // Raised after the wait, so the next failed pass waits twice as long unless a
            // websocket connect resets the counter.
            errorCounter++;
        }

        /// <summary>
        /// Installs by rule using the install key and returns the new device id through
        /// configuration.
        /// </summary>
        private async Task Install(string deviceInfo, CancellationToken cancellationToken, bool skipCheck = false)
        {
            if (!skipCheck)
            {
                // With skipCheck false, an existing device id makes the install a no-op.
                if (!string.IsNullOrEmpty(configuration.Settings.Client.DeviceId))
                {
                    return;
                }
            }

            // Both settings checks throw before any network call is made.
            if (string.IsNullOrWhiteSpace(configuration.Settings.Server.Url))
            {
                throw new MissingServerUrlException();
            }

            var installKey = configuration.Settings.Install.Key;
            if (string.IsNullOrWhiteSpace(installKey))
            {
                throw new MissingInstallKeyException();
            }

            var deviceRestClient = new DeviceRestClient(configuration.DeviceApiUri);

            InstallByRuleResponse installResponse;

            try
            {
                // A 400 response triggers one attempt at the legacy endpoint. Other status codes,
                // and any failure of the legacy call, propagate to Start.
                installResponse = await deviceRestClient.InstallDeviceByRule(installKey, configuration.DeviceName, deviceInfo, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (ProtocolException pe) when (pe.StatusCode == HttpStatusCode.BadRequest)
            {
                installResponse = await deviceRestClient.InstallDeviceByRuleLegacy(installKey, configuration.DeviceName, deviceInfo, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }

            // Register and the other REST calls read this id from configuration, so it must be set
            // before they run.
            configuration.Settings.Client.DeviceId = installResponse.DeviceId;
            configuration.Settings.Client.DeviceName = configuration.DeviceName;

            Log.Info("Device installed");
        }

        /// <summary>
        /// Uses the stored device id and copies the server's view of the device into the client
        /// settings.
        /// </summary>
        private async Task Register(string deviceInfo, CancellationToken cancellationToken)
        {
            var deviceRestClient = new DeviceRestClient(configuration.DeviceApiUri, configuration.Settings.Client.DeviceId);

            try
            {
                var registerResponse = await deviceRestClient.Register(deviceInfo, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                configuration.Settings.Client.DeviceName = registerResponse.DeviceName;
                configuration.Settings.Client.Content = registerResponse.Content;
                configuration.Settings.Client.DataRowId = registerResponse.DataRowId;
                configuration.Settings.Client.DatasourceId = registerResponse.DatasourceId;
                configuration.Settings.Client.WeatherLocation = registerResponse.WeatherLocation;
                configuration.Settings.Client.EmergencyState = registerResponse.EmergencyState;
                configuration.Settings.Client.LicenseType = registerResponse.LicenseType;

                Log.Info("Device registered");

                // A null resource list gives false here, so the published Registered event forces
                // a reload.
                var valid = await CheckContentValidity(registerResponse.ResourcesToCache?.ReloadContentIfChangedResources, cancellationToken);

                // Force is the inverse of validity: content is reloaded unless its etags match the
                // previous registration.
                messageHub.Publish(new Registered { Content = registerResponse.Content, Force = !valid });
            }
            catch (ProtocolException pe)
            {
                // Status codes are mapped in order: 429 becomes TooManyRequestsException; other
                // non-404 codes are rethrown unchanged.
                if (pe.StatusCode == (HttpStatusCode)429)
                {
                    throw new TooManyRequestsException();
                }

                if (pe.StatusCode != HttpStatusCode.NotFound)
                {
                    throw;
                }

                // Only a 404 carrying the exact DeviceNotFoundMessage means the device is gone.
                // Any other 404 is rethrown as is.
                if (pe.Error == null || string.IsNullOrEmpty(pe.Error.Message) || !pe.Error.Message.Equals(DeviceNotFoundMessage, StringComparison.Ordinal))
                {
                    throw;
                }

                throw new DeviceNotFoundException();
            }
        }

        /// <summary>
        /// Keeps resources whose path starts with the content API prefix and appends their etags in
        /// list order. The result is valid only when it is non-empty and equals lastEtag. Example:
        /// etags "a" then "b" give "ab", which matches a previous "ab". lastEtag is always
        /// overwritten, even with an empty string when there are no resources or no etags.
        /// </summary>
        private async Task<bool> CheckContentValidity(List<CachedResource> resources, CancellationToken cancellationToken)
        {
            var etag = string.Empty;
            var valid = false;

            var contentResources = resources?.Where(resource => resource.AbsolutePath.StartsWith("/public-api/content/"));
            if (contentResources != null)
            {
                foreach (var resource in contentResources)
                {
                    var resourceEtag = await GetEtag(resource, cancellationToken).ConfigureAwait(false);

                    if (!string.IsNullOrWhiteSpace(resourceEtag))
                    {
                        etag += resourceEtag;
                    }
                }

                if (!string.IsNullOrWhiteSpace(etag))
                {
                    if (etag.Equals(lastEtag))
                    {
                        valid = true;
                    }
                }
            }

            lastEtag = etag;

            return valid;
        }

        /// <summary>
        /// Prefers the etag supplied in the resource list. Without one, it fetches the resource and
        /// reads the ETag header. It returns null on a non-success status or any exception,
        /// including cancellation.
        /// </summary>
        private async Task<string> GetEtag(CachedResource resource, CancellationToken cancellationToken)
        {
            if (resource.ETag != null)
            {
                return resource.ETag;
            }

            // AbsolutePath begins with a slash, so trimming the server URL's trailing slash avoids
            // a double slash when they are joined.
            var resourceUrl = configuration.Settings.Server.Url.TrimEnd('/') + resource.AbsolutePath;

            try
            {
                var response = await httpClient.GetAsync(resourceUrl, cancellationToken).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    return response.Headers.ETag?.Tag;
                }
            }
            catch (Exception e)
            {
                Log.Warn($"Unable to get etag [{resourceUrl}]", e);
            }

            return null;
        }

        /// <summary>
        /// Merges entries with the same device id, asset id and asset name, summing their values.
        /// Two entries for one asset with display times 1.5 and 2.5 and one impression each become
        /// a single entry with 4.0 and 2.
        /// </summary>
        private IObservable<Unit> CustomAssetTimeBatch(CustomAssetTimeBatch customAssetTimeBatch, CancellationToken cancellationToken) => Observable.FromAsync(
            async () =>
            {
                try
                {
                    var customAssetTimes = new List<CustomAssetTime>();
                    customAssetTimes.AddRange(customAssetTimeBatch.CustomAssetTimes.GroupBy(customAsset => new { customAsset.DeviceId, customAsset.AssetId, customAsset.AssetName }).Select(
                        group => new CustomAssetTime
                        {
                            DeviceId = group.Key.DeviceId,
                            AssetId = group.Key.AssetId,
                            AssetName = group.Key.AssetName,
                            DisplayTime = group.Aggregate(0.0, (res, groupedAsset) => res + groupedAsset.DisplayTime),
                            Impressions = group.Aggregate(0, (res, groupedAsset) => res + groupedAsset.Impressions)
                        }));

                    await CustomAssetTimeBatch(customAssetTimes, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }
                catch (Exception e)
                {
                    Log.Warn("Unable to report custom asset time", e);
                }
            });

        /// <summary>
        /// Sends one request per merged entry, in sequence. An exception stops the remaining
        /// entries of the batch; the wrapper logs it.
        /// </summary>
        private async Task CustomAssetTimeBatch(ICollection<CustomAssetTime> customAssets, CancellationToken cancellationToken)
        {
            ContentRestClient contentRestClient = new ContentRestClient(configuration.ContentApiUri);

            foreach (var customAsset in customAssets)
            {
                await contentRestClient.AddCustomAssetTime(customAsset.DeviceId, customAsset.AssetId, customAsset.AssetName, customAsset.DisplayTime, customAsset.Impressions, cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);

                Log.Debug($"Custom asset time reported [{customAsset.DeviceId}] [{customAsset.AssetId}] [{customAsset.AssetName}] [{customAsset.DisplayTime}] [{customAsset.Impressions}]");
            }
        }

        /// <summary>
        /// On failure, the emergency state is cleared locally anyway and the saved content page is
        /// loaded. On success, this handler publishes nothing.
        /// </summary>
        private IObservable<Unit> DisableEmergency(DisableEmergency disableEmergency, CancellationToken cancellationToken) => Observable.FromAsync(
            async () =>
            {
                try
                {
                    await DisableEmergency(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }
                catch (Exception e)
                {
                    Log.Warn("Unable to disable emergency state", e);

                    configuration.Settings.Client.EmergencyState = false;
                    messageHub.Publish(new Events.LoadPage { Url = configuration.Settings.Client.Content });
                }
            });

        private async Task DisableEmergency(CancellationToken cancellationToken)
        {
            var deviceRestClient = new DeviceRestClient(configuration.DeviceApiUri, configuration.Settings.Client.DeviceId);
            await deviceRestClient.SetEmergency(false, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            Log.Debug("Emergency state disabled");
        }

        /// <summary>
        /// Save makes the URL the stored default content. The emergency flag is taken from the
        /// notification every time, and the page load is always forced.
        /// </summary>
        private void LoadPage(Dto.Notifications.LoadPage loadPage)
        {
            if (loadPage.Save)
            {
                configuration.Settings.Client.Content = loadPage.Url;
            }

            configuration.Settings.Client.EmergencyState = loadPage.IsEmergency;

            messageHub.Publish(new Events.LoadPage { Url = loadPage.Url, Force = true });
        }

        private void SensorEvent(Dto.Notifications.SensorEvent sensorEvent)
        {
            messageHub.Publish(new Events.SensorEvent { SensorData = sensorEvent.SensorData });
        }

        /// <summary>
        /// Updates the setting only; no client event is published.
        /// </summary>
        private void SetDeviceName(SetDeviceName setDeviceName)
        {
            configuration.Settings.Client.DeviceName = setDeviceName.DeviceName;
        }

        private void ShowToastMessage(Dto.Notifications.ShowToastMessage showToastMessage)
        {
            messageHub.Publish(new Events.ShowToastMessage { Message = showToastMessage.Message });
        }

        private void Snooze(Dto.Notifications.Snooze snooze)
        {
            messageHub.Publish(new Events.Snooze());
        }

        private void WakeUp(Dto.Notifications.WakeUp wakeUp)
        {
            messageHub.Publish(new Events.WakeUp());
        }

        private void SetSettingsWindow(SetSettings setSettings)
        {
            // True only when a position is supplied and it differs from the current one.
            var screenChange = setSettings.Window.Position.HasValue && configuration.Settings.Window.Position != setSettings.Window.Position.Value;

            // contentSettings: true holds the window settings in memory without saving them.
            configuration.SetSettingsWindow(setSettings.Window, contentSettings: true);

            messageHub.Publish(new SettingsWindowChanged(screenChange));
        }

        private void SetSettingsNotification(SetSettings setSettings)
        {
            configuration.SetSettingsNotification(setSettings.Notification);

            messageHub.Publish(new SettingsNotificationChanged());
        }

        private void SetSettingsReport(SetSettings setSettings)
        {
            configuration.SetSettingsReport(setSettings.Report);

            messageHub.Publish(new SettingsReportChanged());
        }

        private IObservable<Unit> UploadLog(UploadLog uploadLog, CancellationToken cancellationToken) => Observable.FromAsync(
            async () =>
            {
                try
                {
                    await UploadLog(uploadLog.SubscriptionId, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }
                catch (Exception e)
                {
                    Log.Warn("Unable to uploade device log", e);
                }
            });

        /// <summary>
        /// Zips the device's log files and uploads them under the notification's subscription id.
        /// </summary>
        private async Task UploadLog(string subscriptionId, CancellationToken cancellationToken)
        {
            var deviceRestClient = new DeviceRestClient(configuration.DeviceApiUri, configuration.Settings.Client.DeviceId);

            var file = await logService.ZipLogFiles(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            await deviceRestClient.UploadLog(file, subscriptionId, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            Log.Debug($"Log uploaded [{file.LongLength} bytes]");
        }

        private IObservable<Unit> UploadPreview(Snapshot snapshot, CancellationToken cancellationToken) => Observable.FromAsync(
            async () =>
            {
                try
                {
                    await UploadPreview(snapshot.Image, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }
                catch (Exception e)
                {
                    Log.Warn("Unable to upload device snapshot", e);
                }
            });

        private async Task UploadPreview(byte[] image, CancellationToken cancellationToken)
        {
            var deviceRestClient = new DeviceRestClient(configuration.DeviceApiUri, configuration.Settings.Client.DeviceId);

            // The image bytes are sent as a base64 string.
            var base64Image = Convert.ToBase64String(image);

            await deviceRestClient.UploadPreview(base64Image, cancellationToken);

            Log.Debug($"Preview uploaded [{image.LongLength} bytes]");
        }

        /// <summary>
        /// Checks, in order, that the device API URL is absolute, that its host resolves in DNS,
        /// and that the API answers HelloServer. Each failure throws its own exception.
        /// </summary>
        private async Task CheckService(CancellationToken cancellationToken)
        {
            var deviceApiUrl = configuration.DeviceApiUri;
            if (!Uri.TryCreate(deviceApiUrl, UriKind.Absolute, out Uri deviceApiUri))
            {
                throw new ServerUriFormatException(deviceApiUrl);
            }

            var serverHost = deviceApiUri.Host;

            if (!await CheckNetwork(serverHost, cancellationToken).ConfigureAwait(continueOnCapturedContext: false))
            {
                throw new NetworkUnavailableException(serverHost);
            }

            if (!await CheckDeviceApi(deviceApiUrl, cancellationToken).ConfigureAwait(continueOnCapturedContext: false))
            {
                throw new DeviceApiUnavailableException(deviceApiUrl);
            }
        }

        /// <summary>
        /// Tests only that DNS resolution succeeds. A SocketException yields false; other
        /// exceptions propagate. The token passed to Task.Run only prevents the lookup from
        /// starting if cancellation was already requested.
        /// </summary>
        private async Task<bool> CheckNetwork(string hostNameOrAddress, CancellationToken cancellationToken)
        {
            try
            {
                await Task.Run(async () => await Dns.GetHostAddressesAsync(hostNameOrAddress).ConfigureAwait(continueOnCapturedContext: false), cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);

                return true;
            }
            catch (SocketException se)
            {
                Log.Warn("There is no internet connection", se);
            }

            return false;
        }

        /// <summary>
        /// Any exception from HelloServer, cancellation included, is logged and reported as false.
        /// </summary>
        private async Task<bool> CheckDeviceApi(string address, CancellationToken cancellationToken)
        {
            try
            {
                var deviceRestClient = new DeviceRestClient(address);
                await deviceRestClient.HelloServer(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                return true;
            }
            catch (Exception e)
            {
                Log.Warn("Service is down", e);
            }

            return false;
        }
    }
}
