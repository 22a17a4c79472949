/*
 * Base for REST clients. Subclasses serialize request bodies with the shared settings and call
 * ExecuteAsync. ExecuteAsync awaits RestSharp off the caller's context and turns any failed answer
 * into a ProtocolException holding the status, the server's parsed error body and RestSharp's
 * exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DesktopBroadcaster.Client.Dto.Response;
using DesktopBroadcaster.Client.Exceptions;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using RestSharp;

namespace DesktopBroadcaster.Client
{
	/// <summary>
	/// Base of the REST clients: one RestSharp client for the given base URI, reading JSON with
	/// JsonNetSerializer.
	/// </summary>
	internal class RestClient
	{
		protected static readonly ILog Log = LogManager.GetLogger(typeof(RestClient));

		/// <summary>
		/// Writes names in camelCase and enums as their names, so DeviceId and DeviceType.DESKTOP
		/// become "deviceId" and "DESKTOP".
		/// </summary>
		protected static readonly JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
		{
			ContractResolver = new CamelCasePropertyNamesContractResolver(),
			Converters = { new StringEnumConverter() }
		};

		private readonly RestSharp.RestClient restClient;

		protected RestClient(string restBaseUri)
		{
			restClient = new RestSharp.RestClient(restBaseUri);
			restClient.UseSerializer(() => new JsonNetSerializer());
		}

		protected Uri RestBaseUri => restClient.BaseUrl;

		/// <summary>
		/// Throws ProtocolException on any unsuccessful answer.
		/// </summary>
		protected async Task<T> ExecuteAsync<T>(IRestRequest request, CancellationToken cancellationToken)
		{
			var response = await restClient.ExecuteAsync<T>(request, cancellationToken).ConfigureAwait(false);
			if (!response.IsSuccessful)
			{
				throw new ProtocolException(response.StatusCode, ReadError(response.Content), response.ErrorException);
			}
			return response.Data;
		}

		private static ErrorResponse ReadError(string content)
		{
			try
			{
				// Null content is replaced because Json.NET rejects a null string. A body that is
				// not JSON yields null, so the request failure is not hidden by a parse error.
				return JsonConvert.DeserializeObject<ErrorResponse>(content ?? string.Empty);
			}
			catch (JsonException)
			{
				return null;
			}
		}
	}
}
