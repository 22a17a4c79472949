/*
 * Runs a STOMP session over a websocket and turns incoming MESSAGE frames into notifications.
 * Setup must be called first, because it stores the endpoint and device id that ConnectAndListen
 * uses. ConnectAndListen subscribes Rx handlers to internal subjects and connects with a timeout.
 * It then reads frames until the socket leaves the Open state. Opening the socket sends CONNECT;
 * the server's CONNECTED reply sends SUBSCRIBE and starts the heartbeat tasks. Failures are
 * reported by publishing WebsocketError on the message hub. The receive loop and the heartbeat
 * watchdog share the lastMessageReceived timestamp.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DesktopBroadcaster.Client.Events.Internal;
using DesktopBroadcaster.MessageHub;
using log4net;


namespace DesktopBroadcaster.Client
{
	internal class DeviceWebsocketClient : IDeviceWebsocketClient, IDisposable
	{
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private readonly ClientWebSocket websocketClient = new ClientWebSocket();
		private readonly IMessageHub messageHub;
		private readonly INotificationService notificationService;

		/// <summary>
		/// Bounds only the ConnectAsync call, not the receive loop that follows.
		/// </summary>
		private readonly int websocketTimeoutInSeconds = 20;
		/// <summary>
		/// STOMP heart-beat values in milliseconds. Index 0 is how often this client can send a
		/// heartbeat, and index 1 is how often it wants to receive one.
		/// </summary>
		private readonly long[] clientHeartbeat = { 10000, 10000 };

		/// <summary>
		/// Internal event sources. connectedSubject triggers STOMP CONNECT, and messageSubject fans
		/// each text frame out to the handlers set up in ConnectAndListen.
		/// </summary>
		private readonly Subject<WebsocketConnected> connectedSubject = new Subject<WebsocketConnected>();
		private readonly Subject<MessageReceived> messageSubject = new Subject<MessageReceived>();

		private Uri websocketEndpoint;
		private string deviceId;
		/// <summary>
		/// Updated on connect and on every text frame. The heartbeat receive task reads it to
		/// detect a silent server.
		/// </summary>
		private DateTime lastMessageReceived = DateTime.UtcNow;

		private IObservable<WebsocketConnected> Connected => connectedSubject.AsObservable();
		private IObservable<MessageReceived> MessageReceived => messageSubject.AsObservable();

		public bool IsDisposed { get; private set; }

		public DeviceWebsocketClient(IMessageHub messageHub, INotificationService notificationService)
		{
			this.messageHub = messageHub;
			this.notificationService = notificationService;
		}

		public void Setup(string endpointUri, string deviceId)
		{
			// Both checks run before anything is stored, so a failed Setup leaves the previous
			// endpoint and device id in place.
			if (!Uri.TryCreate(endpointUri, UriKind.Absolute, out var endpoint))
			{
				throw new ArgumentException("Invalid Websocket endpoint.");
			}
			if (string.IsNullOrWhiteSpace(deviceId))
			{
				throw new ArgumentException("Invalid deviceId.");
			}

			websocketEndpoint = endpoint;
			this.deviceId = deviceId;
		}

		public async Task ConnectAndListen(CancellationToken cancellationToken)
		{
			// The connect token fires after 20 seconds or when the caller cancels. The heartbeat
			// token fires when the caller cancels or when the finally block below ends the
			// session.
			using (var wsConnectTimeout = new CancellationTokenSource(TimeSpan.FromSeconds(websocketTimeoutInSeconds)))
			using (var wsConnectTimeoutRegistration = cancellationToken.Register(() => wsConnectTimeout.Cancel()))
			using (var heartbeatCancel = new CancellationTokenSource())
			using (var heartbeatCancelRegistration = cancellationToken.Register(() => heartbeatCancel.Cancel()))
			{
				// Concat runs each async handler only after the previous one has finished, so
				// frames are sent in order.
				Connected.Select(websocketConnected => Observable.FromAsync(async () =>
				{
					await StompConnect(deviceId, cancellationToken).ConfigureAwait(false);
				})).Concat().Subscribe();

				MessageReceived.Subscribe(message =>
				{
					lastMessageReceived = DateTime.UtcNow;
				});

				// A lone "\n" is a STOMP heartbeat, so it is kept out of the debug log.
				MessageReceived.Where(message => !message.Text.Equals("\n")).Subscribe(message =>
				{
					Log.DebugFormat("<<< {0}", message.Text.TrimEnd('\0'));
				});


				// The SUBSCRIBE frame is sent before the heartbeats start. The header lines of the
				// CONNECTED frame decide both the destination format and the heartbeat intervals.
				MessageReceived.Where(message => message.Text.StartsWith("CONNECTED", StringComparison.Ordinal)).Select(message => Observable.FromAsync(async () =>
				{
					var lines = message.Text.TrimEnd('\0').Split('\n');
					await StompSubscribe(deviceId, lines, cancellationToken).ConfigureAwait(false);
					StartHeartbeat(lines, heartbeatCancel.Token);
				})).Concat().Subscribe();

				MessageReceived.Where(message => message.Text.StartsWith("MESSAGE", StringComparison.Ordinal)).Subscribe(message =>
				{
					// Only the text after the last newline is passed on as the notification JSON.
					// The NUL terminator is trimmed first, so that text is the frame body.
					var json = message.Text.TrimEnd('\0').Split('\n').Last();
					notificationService.ProcessJson(json);
				});

				Log.InfoFormat("Connecting to [{0}]", websocketEndpoint.AbsoluteUri);
				try
				{

					// If this is cancelled, the catch publishes WebsocketError and returns without
					// entering the receive loop.
					await websocketClient.ConnectAsync(websocketEndpoint, wsConnectTimeout.Token).ConfigureAwait(false);
				}
				catch (TaskCanceledException)
				{
					Log.WarnFormat("Websocket connection timeout [{0} seconds].", websocketTimeoutInSeconds);
					messageHub.Publish(new WebsocketError());
					return;
				}

				// Reset here so the watchdog does not count the time spent connecting as silence.
				lastMessageReceived = DateTime.UtcNow;
				Log.Info("Websocket connected");

				// Must come after the subscriptions above, because this event is what sends the
				// STOMP CONNECT frame.
				connectedSubject.OnNext(new WebsocketConnected());
				try
				{
					// A single 4096-byte buffer is reused. The fragments of one message are
					// gathered in the memory stream until EndOfMessage.
					var buffer = new ArraySegment<byte>(new Byte[4096]);
					while (websocketClient.State == WebSocketState.Open)
					{
						using (var memoryStream = new MemoryStream())
						{
							WebSocketReceiveResult wsResult;
							do
							{
								wsResult = await websocketClient.ReceiveAsync(buffer, cancellationToken).ConfigureAwait(false);
								if (buffer.Array != null)
								{
									await memoryStream.WriteAsync(buffer.Array, 0, wsResult.Count, cancellationToken).ConfigureAwait(false);
								}
							} while (!wsResult.EndOfMessage);

							memoryStream.Seek(0, SeekOrigin.Begin);
							switch (wsResult.MessageType)
							{
								case WebSocketMessageType.Text:
									messageSubject.OnNext(new MessageReceived { Text = Encoding.UTF8.GetString(memoryStream.ToArray()) });
									break;
								case WebSocketMessageType.Binary:
									Log.Warn("Websocket binary message is not supported!");
									break;
								// A close frame is not handled here. The loop stops once the
								// socket state is no longer Open.
								case WebSocketMessageType.Close:
									break;
							}
						}
					}
				}
				catch (TaskCanceledException)
				{
					// Ignore.
				}
				catch (OperationCanceledException)
				{
					// Ignore.
				}
				catch (Exception exception)
				{
					Log.Error("Error while listening on websocket", exception);
					messageHub.Publish(new WebsocketError());
				}
				finally
				{
					// Runs on every exit from the loop, so both heartbeat tasks stop with the
					// session.
					heartbeatCancel.Cancel();
				}
				Log.Info($"Websocket disonnected [{websocketClient.State}]");
			}
		}

		private async Task StompConnect(string deviceId, CancellationToken cancellationToken)
		{
			messageHub.Publish(new WebsocketConnected());

			// STOMP frame layout is the command, header lines, a blank line and a NUL byte. For
			// example, device "abc" gives
			// "CONNECT\ndeviceId:abc\naccept-version:1.1,1.0\nheart-beat:10000,10000\n\n\0".
			var connectFrame = string.Format("CONNECT\ndeviceId:{0}\naccept-version:1.1,1.0\nheart-beat:{1},{2}\n\n\0", deviceId,
				clientHeartbeat[0], clientHeartbeat[1]);
			Log.DebugFormat(">>> {0}", connectFrame);

			var buffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(connectFrame));
			await websocketClient.SendAsync(buffer, WebSocketMessageType.Text, true, cancellationToken).ConfigureAwait(false);
		}

		private async Task StompSubscribe(string deviceId, string[] lines, CancellationToken cancellationToken)
		{
			var server = lines.FirstOrDefault(line => line.StartsWith("server"));
			var rabbitMqServer = ParseServerHeader(server);

			// A RabbitMQ server gets dot separators, for example "/topic/device.command.abc". Any
			// other server, or no server header, gets "/topic/device/command/abc".
			var destination = string.Format("/topic/device{0}command{0}{1}", rabbitMqServer ? "." : "/", deviceId);
			var subscribeFrame = string.Format("SUBSCRIBE\nid:sub-0\ndestination:{0}\n\n\0", destination);

			Log.DebugFormat(">>> {0}", subscribeFrame);
			var buffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(subscribeFrame));
			await websocketClient.SendAsync(buffer, WebSocketMessageType.Text, true, cancellationToken).ConfigureAwait(false);
		}

		private void StartHeartbeat(string[] lines, CancellationToken cancellationToken)
		{
			// For example, the header "heart-beat:0,5000" yields "0,5000". If the header is absent
			// this is null, and ParseHeartbeatResponse returns zeros.
			var heartbeatResponse = lines.FirstOrDefault(line => line.StartsWith("heart-beat"))?.Split(':')[1];
			var serverHeartbeat = ParseHeartbeatResponse(heartbeatResponse);

			// The send side pairs the client's send value with the server's receive value, and the
			// receive side pairs the opposite two. With client 10000,10000 and server 0,5000,
			// sending runs every 10000 ms and receiving is disabled, because the server send value
			// is 0.
			StartHeartbeatSend(websocketClient, clientHeartbeat[0], serverHeartbeat[1], cancellationToken);
			StartHeartbeatReceive(websocketClient, clientHeartbeat[1], serverHeartbeat[0], cancellationToken);
		}

		private bool ParseServerHeader(string server)
		{
			var rabbitMqServer = false;
			if (string.IsNullOrWhiteSpace(server))
			{
				return rabbitMqServer;
			}

			try
			{
				// Splits "server:RabbitMQ/…" on colons and tests each piece for the RabbitMQ
				// prefix, ignoring case.
				rabbitMqServer = server.Split(':').Any(component => component.StartsWith("RabbitMQ", StringComparison.CurrentCultureIgnoreCase));
			}
			catch (Exception exception)
			{
				Log.Warn("Unable to parse 'server' header", exception);
			}

			return rabbitMqServer;
		}

		/// <summary>
		/// Returns {0,0} when the header is missing or unparsable, which turns both heartbeats off.
		/// If only the first value parses, it is kept and the second stays 0, which still disables
		/// both directions.
		/// </summary>
		private long[] ParseHeartbeatResponse(string heartbeatResponse)
		{
			var serverHeartbeat = new long[2];
			if (string.IsNullOrWhiteSpace(heartbeatResponse))
			{
				return serverHeartbeat;
			}

			try
			{
				var tokens = heartbeatResponse.Split(',');
				serverHeartbeat[0] = Int64.Parse(tokens[0]);
				serverHeartbeat[1] = Int64.Parse(tokens[1]);
			}
			catch (Exception exception)
			{
				Log.Warn(String.Format("Unable to parse heartbeat response [{0}]", heartbeatResponse), exception);
			}

			return serverHeartbeat;

		}


		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes both subjects and the socket whatever the flag is. After this, ConnectAndListen
		/// can no longer be used.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			connectedSubject.Dispose();
			messageSubject.Dispose();
			websocketClient.Dispose();

			IsDisposed = true;
		}

		private void StartHeartbeatSend(ClientWebSocket websocketClient, long client, long server, CancellationToken cancellationToken)
		{
			if (client == 0 || server == 0)
			{
				return;
			}

			// The task is started and not awaited. It loops until cancelled or until the socket is
			// no longer Open.
			Task.Factory.StartNew(async _ =>
			{
				// Uses the larger of the two intervals, so 10000 and 5000 give one heartbeat every
				// 10000 ms.
				var heartbeatInterval = Math.Max(client, server);
				Log.DebugFormat("Sending heartbeat in every [{0} milliseconds]", heartbeatInterval);

				try
				{
					// The heartbeat is a single newline frame, matching what the receive side
					// filters out of its log.
					var buffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes("\n"));
					do
					{
						await Task.Delay(TimeSpan.FromMilliseconds(heartbeatInterval), cancellationToken).ConfigureAwait(false);
						if (websocketClient.State != WebSocketState.Open)
						{
							break;
						}
						await websocketClient.SendAsync(buffer, WebSocketMessageType.Text, true, cancellationToken).ConfigureAwait(false);

					} while (!cancellationToken.IsCancellationRequested);
				}
				catch (TaskCanceledException)
				{
					// Ignore.
				}
				catch (WebSocketException exception)
				{
					Log.Warn("Unable to send STOMP Heartbeat", exception);
				}

				Log.Debug($"Heartbeat send task stopped - websocket state [{websocketClient.State}]");

			}, TaskCreationOptions.LongRunning);
		}

		private void StartHeartbeatReceive(ClientWebSocket websocketClient, long client, long server, CancellationToken cancellationToken)
		{
			if (client == 0 || server == 0)
			{
				return;
			}

			Task.Factory.StartNew(async _ =>
			{
				var heartbeatInterval = Math.Max(client, server);
				// Allows three missed intervals before giving up. A 10000 ms interval gives 30000
				// ms, checked once a second.
				var tolerance = heartbeatInterval * 3;
				Log.DebugFormat("Should receive heartbeat in every [{0} milliseconds]", heartbeatInterval);

				try
				{
					do
					{
						await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken).ConfigureAwait(false);
						var diff = (long)DateTime.UtcNow.Subtract(lastMessageReceived).TotalMilliseconds;
						// A negative gap means the clock moved back past the last message, so the
						// timestamp is reset instead of being treated as silence.
						if (diff < 0)
						{
							Log.WarnFormat("Difference between the date of the last message received and now is negative [{0} milliseconds], set last message to now", diff);
							lastMessageReceived = DateTime.UtcNow;
						}
						else if (diff > tolerance)
						{
							Log.WarnFormat("Did not receive heartbeat for [{0} milliseconds]", diff);
							messageHub.Publish(new WebsocketError());
							Log.Debug($"Sending websocket close [{WebSocketCloseStatus.ProtocolError} - STOMP Heartbeat]");
							// Publishes the error, sends a ProtocolError close and stops the
							// watchdog. The finally block then aborts the socket.
							await websocketClient.CloseOutputAsync(WebSocketCloseStatus.ProtocolError, "STOMP Heartbeat", cancellationToken).ConfigureAwait(false);
							break;
						}


					} while (!cancellationToken.IsCancellationRequested);
				}
				catch (TaskCanceledException)
				{
					// Ignore.
				}
				finally
				{
					// Aborts on every exit, including normal cancellation, which drops the socket
					// out of Open and so ends the receive loop.
					websocketClient.Abort();
				}

				Log.Debug($"Heartbeat receive task stopped - websocket state [{websocketClient.State}]");

			}, TaskCreationOptions.LongRunning);
		}
	}
}
