// Stand-in for the broadcaster server that enrols and commands the devices (not rebuilt here): it answers
// the device and content APIs and the STOMP websocket as the client's code expects, keeps what it receives
// in memory, and prints a line for each request and frame.
// Options: --urls (loopback only, default http://127.0.0.1:5080), --InstallKey (default install-key),
// --Legacy true (answers 400 to device type DESKTOP, as an older server does),
// --StompServer (the CONNECTED frame's server header, default RabbitMQ/3.13.7).
// Control calls: POST /control/devices/{id}/notifications (body: a notification's JSON, sent as one MESSAGE
// frame), GET /control/state, DELETE /control/devices/{id}.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");
var installKey = builder.Configuration["InstallKey"] ?? "install-key";
var legacy = string.Equals(builder.Configuration["Legacy"], "true", StringComparison.OrdinalIgnoreCase);
var stompServer = builder.Configuration["StompServer"] ?? "RabbitMQ/3.13.7";
var app = builder.Build();
var devices = new ConcurrentDictionary<string, Device>();
var sockets = new ConcurrentDictionary<string, Session>();
var web = new JsonSerializerOptions(JsonSerializerDefaults.Web);

app.UseWebSockets();
app.Use(async (context, next) =>
{
    await next();
    Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString} -> {context.Response.StatusCode}");
});

IResult Error(int status, string message) => Results.Json(new { message }, statusCode: status);
string ETag(string content) => "\"" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(content)))[..16] + "\"";

var device = app.MapGroup("/public-api/device");
device.MapGet("/helloServer", () => Results.Json(new { server = "DeviceServer stand-in" }));
device.MapPost("/installDeviceByRule", (JsonObject body) =>
{
    if ((string?)body["installKey"] != installKey) return Error(403, "Install key is not valid.");
    if (legacy && (string?)body["type"] == "DESKTOP") return Error(400, "Device type is not supported.");
    var id = Guid.NewGuid().ToString("N");
    devices[id] = new Device(id) { Name = (string?)body["name"], Type = (string?)body["type"], DeviceInfo = (string?)body["deviceInfo"] };
    return Results.Json(new { deviceId = id });
});
device.MapPost("/register", (JsonObject body, HttpRequest request) =>
{
    if (!devices.TryGetValue((string?)body["deviceId"] ?? "", out var d)) return Error(404, "Device not found.");
    d.Registrations++;
    d.DeviceInfo = (string?)body["deviceInfo"];
    var path = "/public-api/content/" + d.Id;
    return Results.Json(new
    {
        deviceName = d.Name, content = $"{request.Scheme}://{request.Host}{path}", dataRowId = d.DataRowId, datasourceId = d.DatasourceId,
        weatherLocation = d.WeatherLocation, emergencyState = d.EmergencyState, licenseType = d.LicenseType,
        resourcesToCache = new { reloadContentIfChangedResources = new[] { new { absolutePath = path, eTag = (string?)null } } }
    });
});
device.MapPost("/emergency/{id}/{state}", (string id, bool state) =>
{
    if (!devices.TryGetValue(id, out var d)) return Error(404, "Device not found.");
    d.EmergencyState = state;
    d.EmergencyCalls++;
    return Results.Ok();
});
device.MapPost("/uploadLog/{id}/{subscriptionId}", async (string id, string subscriptionId, bool zipped, HttpRequest request) =>
{
    if (!devices.TryGetValue(id, out var d)) return Error(404, "Device not found.");
    var file = (await request.ReadFormAsync()).Files["log"];
    if (file == null) return Error(400, "No log.");
    using var zip = new ZipArchive(file.OpenReadStream());
    d.LogUploads.Add(new LogUpload(subscriptionId, zipped, file.Length, zip.Entries.Select(e => e.FullName).ToList()));
    return Results.Ok();
});
device.MapPost("/uploadPreview", (JsonObject body) =>
{
    if (!devices.TryGetValue((string?)body["deviceId"] ?? "", out var d)) return Error(404, "Device not found.");
    d.PreviewSizes.Add(Convert.FromBase64String((string?)body["previewData"] ?? "").Length);
    return Results.Ok();
});
app.MapPost("/public-api/content/customAssetTime", (JsonObject body) =>
{
    if (!devices.TryGetValue((string?)body["deviceId"] ?? "", out var d)) return Error(404, "Device not found.");
    d.AssetTimes.Add(body);
    return Results.Ok();
});
app.MapGet("/public-api/content/{id}", (string id, HttpResponse response) =>
{
    if (!devices.TryGetValue(id, out var d)) return Error(404, "Content not found.");
    var html = $"<html><body><h1>{d.Name}</h1></body></html>";
    response.Headers.ETag = ETag(html);
    return Results.Content(html, "text/html");
});

app.Map("/public-endpoint/device", async (HttpContext context) =>
{
    if (!context.WebSockets.IsWebSocketRequest) return Results.BadRequest();
    using var socket = await context.WebSockets.AcceptWebSocketAsync();
    var session = new Session(socket);
    using var stop = new CancellationTokenSource();
    string? id = null;
    var buffer = new byte[8192];
    try
    {
        while (socket.State == WebSocketState.Open)
        {
            using var text = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(buffer, context.RequestAborted);
                text.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);
            if (result.MessageType == WebSocketMessageType.Close) break;
            var frame = Encoding.UTF8.GetString(text.ToArray()).TrimEnd('\0');
            if (frame == "\n") continue;
            Console.WriteLine("<<< " + frame.Replace("\n", "|"));
            var lines = frame.Split('\n');
            string? Header(string name) => lines.Skip(1).TakeWhile(l => l != "").FirstOrDefault(l => l.StartsWith(name + ":"))?[(name.Length + 1)..];
            if (lines[0] == "CONNECT")
            {
                id = Header("deviceId");
                if (id == null || !devices.ContainsKey(id))
                {
                    await session.Send("ERROR\nmessage:Device not found.\n\n");
                    break;
                }
                sockets[id] = session;
                // This stub always answers with version 1.1 and 10-second heartbeats, whatever
                // accept-version and heart-beat the client sent, and the loop below then beats
                // every 10 s regardless. STOMP negotiates both, and a server sends no heartbeats
                // to a client that asks for none.
                await session.Send($"CONNECTED\nversion:1.1\nheart-beat:10000,10000\nserver:{stompServer}\n\n");
                _ = Task.Run(async () =>
                {
                    while (!stop.IsCancellationRequested)
                    {
                        await Task.Delay(10000, stop.Token);
                        await session.Send("\n", heartbeat: true);
                    }
                });
            }
            else if (lines[0] == "SUBSCRIBE" && id != null)
            {
                // Only CONNECT and SUBSCRIBE are acted on; SEND, UNSUBSCRIBE and DISCONNECT are
                // ignored. A DISCONNECT with a receipt header therefore gets no RECEIPT frame,
                // unlike from a STOMP server.
                devices[id].Subscriptions.Add(Header("destination")!);
                session.Destination = Header("destination");
            }
        }
    }
    catch (Exception e) when (e is WebSocketException or OperationCanceledException)
    {
    }
    stop.Cancel();
    if (id != null) sockets.TryRemove(new KeyValuePair<string, Session>(id, session));
    Console.WriteLine($"websocket closed [{id}]");
    return Results.Empty;
});

var control = app.MapGroup("/control");
control.MapPost("/devices/{id}/notifications", async (string id, JsonObject notification) =>
{
    if (!sockets.TryGetValue(id, out var session) || session.Destination == null) return Error(404, "Device is not subscribed.");
    var body = notification.ToJsonString();
    // The subscription header is fixed at sub-0 instead of echoing the id from the client's
    // SUBSCRIBE frame, as STOMP requires. It therefore matches only a subscription made with that
    // id.
    await session.Send($"MESSAGE\nsubscription:sub-0\nmessage-id:{Guid.NewGuid():N}\ndestination:{session.Destination}\ncontent-type:application/json\n\n{body}");
    return Results.Ok();
});
control.MapGet("/state", () => Results.Json(new { devices = devices.Values, connected = sockets.Keys }, web));
control.MapDelete("/devices/{id}", (string id) => devices.TryRemove(id, out _) ? Results.Ok() : Error(404, "Device not found."));

app.Run();

class Device(string id)
{
    public string Id { get; } = id;
    public string? Name { get; set; }
    public string? Type { get; set; }
    public string? DeviceInfo { get; set; }
    public string DataRowId { get; } = "row-" + id[..8];
    public string DatasourceId { get; } = "datasource-" + id[..8];
    public string WeatherLocation { get; set; } = "Budapest";
    public bool EmergencyState { get; set; }
    public string LicenseType { get; set; } = "PROFESSIONAL";
    public int Registrations { get; set; }
    public int EmergencyCalls { get; set; }
    public ConcurrentBag<string> Subscriptions { get; } = new();
    public ConcurrentBag<LogUpload> LogUploads { get; } = new();
    public ConcurrentBag<int> PreviewSizes { get; } = new();
    public ConcurrentBag<JsonObject> AssetTimes { get; } = new();
}

record LogUpload(string SubscriptionId, bool Zipped, long Size, List<string> Entries);

class Session(WebSocket socket)
{
    private readonly SemaphoreSlim sending = new(1, 1);
    public string? Destination { get; set; }

    public async Task Send(string frame, bool heartbeat = false)
    {
        if (!heartbeat) Console.WriteLine(">>> " + frame.Replace("\n", "|"));
        await sending.WaitAsync();
        try { await socket.SendAsync(Encoding.UTF8.GetBytes(heartbeat ? frame : frame + "\0"), WebSocketMessageType.Text, true, CancellationToken.None); }
        catch (WebSocketException) { }
        finally { sending.Release(); }
    }
}
