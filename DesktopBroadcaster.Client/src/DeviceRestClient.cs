/*
 * Calls the device-facing REST endpoints of the broadcast server: a hello check, installation by
 * rule, registration, the emergency flag, log upload and preview upload. Each method builds a
 * RestRequest and returns the pending ExecuteAsync task without awaiting it. Bodies are JSON made
 * with jsonSerializerSettings, or values go into URL segments. Every call that needs a device id
 * uses the one fixed in the constructor.
 */
using System.Threading;
using System.Threading.Tasks;
using DesktopBroadcaster.Client.Dto.Request;
using DesktopBroadcaster.Client.Dto.Request.Install;
using DesktopBroadcaster.Client.Dto.Response;
using DesktopBroadcaster.Config;
using DesktopBroadcaster.Common;
using Newtonsoft.Json;
using RestSharp;

namespace DesktopBroadcaster.Client
{
	internal class DeviceRestClient : RestClient
	{
		private readonly IConfiguration configuration;
		private readonly string deviceId;

		public DeviceRestClient(string restBaseUri, string deviceId = null) : base(restBaseUri)
		{
			configuration = DependencyInjector.Resolve<IConfiguration>();
			// The configured id is used only when the argument is null. An empty string passed in
			// is kept, and it then takes the shorter log line below.
			this.deviceId = deviceId ?? configuration.Settings.Client.DeviceId;
			if (string.IsNullOrEmpty(this.deviceId))
			{
				Log.Info($"RestClient created [{RestBaseUri.AbsoluteUri}]");
			}
			else
			{
				Log.Info($"RestClient created [{RestBaseUri.AbsoluteUri}] [{this.deviceId}]");
			}
		}

		/// <summary>
		/// Sends no body and no device id, so it can be used before the device is installed or
		/// registered.
		/// </summary>
		public Task<HelloResponse> HelloServer(CancellationToken cancellationToken)
		{
			var request = new RestRequest("helloServer");
			return ExecuteAsync<HelloResponse>(request, cancellationToken);
		}

		/// <summary>
		/// Differs from InstallDeviceByRule only in the device type it sends, WINDOWS instead of
		/// DESKTOP. Both send the WINDOWS platform.
		/// </summary>
		[System.Obsolete("Legacy Server (1.8.111) Support - Will be removed", false)]
		public Task<InstallByRuleResponse> InstallDeviceByRuleLegacy(string installKey, string name, string deviceInfo, CancellationToken cancellationToken)
		{
			return InstallDeviceByRuleInternal(installKey, name, deviceInfo, DeviceType.WINDOWS, cancellationToken);
		}

		public Task<InstallByRuleResponse> InstallDeviceByRule(string installKey, string name, string deviceInfo, CancellationToken cancellationToken)
		{
			return InstallDeviceByRuleInternal(installKey, name, deviceInfo, DeviceType.DESKTOP, cancellationToken);
		}

		/// <summary>
		/// Shared by both install variants. The install key, name and device info go in a JSON
		/// body, and this request carries no device id.
		/// </summary>
		private Task<InstallByRuleResponse> InstallDeviceByRuleInternal(string installKey, string name, string deviceInfo, DeviceType type, CancellationToken cancellationToken)
		{
			var request = new RestRequest("installDeviceByRule", Method.POST);
			var installByRuleRequest = new InstallByRuleRequest
			{
				InstallKey = installKey,
				Name = name,
				DeviceInfo = deviceInfo,
				Type = type,
				Platform = DevicePlatform.WINDOWS
			};

			// For a RequestBody parameter, RestSharp reads the parameter name as the body's
			// content type, which is why "application/json" sits in the name position.
			request.AddParameter("application/json", JsonConvert.SerializeObject(installByRuleRequest, jsonSerializerSettings), ParameterType.RequestBody);

			return ExecuteAsync<InstallByRuleResponse>(request, cancellationToken);
		}

		/// <summary>
		/// Sends the device id fixed at construction. If neither the argument nor the configuration
		/// supplied one, that null or empty value is what gets posted.
		/// </summary>
		public Task<RegisterResponse> Register(string deviceInfo, CancellationToken cancellationToken)
		{
			var request = new RestRequest("register", Method.POST);
			var registerRequest = new RegisterRequest
			{
				DeviceId = deviceId,
				DeviceInfo = deviceInfo
			};

			request.AddParameter("application/json", JsonConvert.SerializeObject(registerRequest, jsonSerializerSettings), ParameterType.RequestBody);

			return ExecuteAsync<RegisterResponse>(request, cancellationToken);
		}

		public Task SetEmergency(bool emergencyStatus, CancellationToken cancellationToken)
		{
			// Both values are substituted into the path template, so the boolean travels as text
			// in the URL, not in a body.
			var request = new RestRequest("emergency/{deviceId}/{emergencyStatus}", Method.POST);
			request
				.AddParameter("deviceId", deviceId, ParameterType.UrlSegment)
				.AddParameter("emergencyStatus", emergencyStatus, ParameterType.UrlSegment);

			// The response is read as object and the returned Task exposes no result, so callers
			// only learn whether the call completed or failed.
			return ExecuteAsync<object>(request, cancellationToken);
		}

		public Task UploadLog(byte[] file, string subscriptionId, CancellationToken cancellationToken)
		{
			// The log is posted as multipart form data in the field "log", with the device id as
			// its file name and a gzip content type. The query flag zipped=true goes with it.
			var request = new RestRequest("uploadLog/{deviceId}/{subscriptionId}", Method.POST);
			request
				.AddParameter("deviceId", deviceId, ParameterType.UrlSegment)
				.AddParameter("subscriptionId", subscriptionId, ParameterType.UrlSegment)
				.AddParameter("zipped", true, ParameterType.QueryString)
				.AddHeader("Content-Type", "multipart/form-data")
				.AddFileBytes("log", file, deviceId, "application/x-gzip");

			return ExecuteAsync<object>(request, cancellationToken);
		}

		/// <summary>
		/// Takes the preview already Base64-encoded and sends it with the device id in a JSON body.
		/// </summary>
		public Task UploadPreview(string base64, CancellationToken cancellationToken)
		{
			var request = new RestRequest("/uploadPreview", Method.POST);
			var previewRequest = new PreviewRequest()
			{
				DeviceId = deviceId,
				PreviewData = base64
			};

			request.AddParameter("application/json", JsonConvert.SerializeObject(previewRequest, jsonSerializerSettings), ParameterType.RequestBody);
			return ExecuteAsync<object>(request, cancellationToken);

		}
	}
}
