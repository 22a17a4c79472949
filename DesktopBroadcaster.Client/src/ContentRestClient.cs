/*
 * Sends one asset's display time and impression count to the content API. It builds a
 * CustomAssetTime, serializes it with the shared camelCase settings and POSTs it to
 * customAssetTime under the base URI. A failed answer faults the returned task with
 * ProtocolException.
 */
using System.Threading;
using System.Threading.Tasks;
using DesktopBroadcaster.Common.Events.Dto;
using Newtonsoft.Json;
using RestSharp;

namespace DesktopBroadcaster.Client
{
	internal class ContentRestClient : RestClient
	{
		public ContentRestClient(string restBaseUri) : base(restBaseUri)
		{
		}

		public Task AddCustomAssetTime(string deviceId, string assetId, string assetName, double displayTime, int impressions, CancellationToken cancellationToken)
		{
			var request = new RestRequest("customAssetTime", Method.POST);
			var customAssetTime = new CustomAssetTime
			{
				DeviceId = deviceId,
				AssetId = assetId,
				AssetName = assetName,
				DisplayTime = displayTime,
				Impressions = impressions
			};

			request.AddParameter("application/json", JsonConvert.SerializeObject(customAssetTime, jsonSerializerSettings), ParameterType.RequestBody);

			return ExecuteAsync<object>(request, cancellationToken);
		}
	}
}
