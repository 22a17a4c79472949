/*
 * Websocket client contract: Setup takes an endpoint and a device id, and ConnectAndListen runs
 * under a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DesktopBroadcaster.Client
{
	internal interface IDeviceWebsocketClient
	{
		bool IsDisposed { get; }

		void Setup(string endpointUri, string deviceId);

		Task ConnectAndListen(CancellationToken cancellationToken);
	}
}
