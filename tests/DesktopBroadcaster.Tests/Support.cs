/*
 * Shared support for the tests. SandboxTest points the config home and working directory into a
 * temporary root and clears saved state before each test, and SandboxCollection deletes that root
 * when the collection ends. DeviceServer runs the server project as a dotnet child process and
 * wraps its control endpoints. Device composes the program's service with its own Configuration
 * and hub and records every message published on that hub. The environment variable, current
 * directory and Constants are process-wide, so the tests that use them share one xUnit collection
 * and therefore do not run in parallel.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DesktopBroadcaster.Client;
using DesktopBroadcaster.Common;
using DesktopBroadcaster.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DesktopBroadcaster.Tests
{
    /// <summary>
    /// Keeps the settings and logs of the run in a temporary folder; each test starts with none, and with no setup file.
    /// </summary>
    public abstract class SandboxTest
    {
        /// <summary>
        /// A new GUID per test run keeps concurrent runs from sharing a root.
        /// </summary>
        internal static readonly string Root = Path.Combine(Path.GetTempPath(), "desktopbroadcaster-tests-" + Guid.NewGuid().ToString("N"));
        internal static readonly DirectoryInfo Output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);

        /// <summary>
        /// Beside the program, while the tests run in another working folder.
        /// </summary>
        internal static readonly string SetupFile = Path.Combine(Output.FullName, "setup.json");

        static SandboxTest()
        {
            // This runs once, before the first test instance, so the environment and the current
            // directory are set before Clean first touches Constants.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Root, "work")).FullName);
        }

        protected SandboxTest()
        {
            Clean();
        }

        /// <summary>
        /// Apart from the constructor, since Mono may initialize Constants when it compiles a method that reads it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Clean()
        {
            // File.Delete does not throw for a missing file, so the setup file needs no existence
            // check.
            if (Directory.Exists(Constants.ApplicationDataFolder)) Directory.Delete(Constants.ApplicationDataFolder, true);
            File.Delete(SetupFile);
        }

        /// <summary>
        /// Probes every 100 ms for up to 30 seconds and returns the first non-null value. If the
        /// probe itself throws, the exception propagates at once.
        /// </summary>
        internal static T Eventually<T>(Func<T> probe) where T : class
        {
            for (var until = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < until; Thread.Sleep(100))
            {
                var value = probe();
                if (value != null) return value;
            }
            throw new TimeoutException();
        }
    }

    [Xunit.CollectionDefinition("Sandbox")]
    public class SandboxCollection : Xunit.ICollectionFixture<SandboxCollection>, IDisposable
    {
        public void Dispose()
        {
            // The current directory is moved out of the root before the root is deleted.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(SandboxTest.Root, true);
            File.Delete(SandboxTest.SetupFile);
        }
    }

    /// <summary>
    /// The server stand-in, started on a free loopback port.
    /// </summary>
    internal sealed class DeviceServer : IDisposable
    {
        public const string InstallKey = "test-key";
        private static readonly HttpClient Http = new HttpClient();
        private readonly Process process;

        public DeviceServer(string options = "")
        {
            // Binding to port 0 lets the OS choose a free port. The listener is then stopped so
            // the server can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // With Output at tests/<project>/bin/<configuration>/<framework>, five parents up is
            // the folder above tests, and Output.Parent.Name selects the same build configuration.
            var root = SandboxTest.Output.Parent.Parent.Parent.Parent.Parent.FullName;
            var dll = Path.Combine(root, "stubs", "DeviceServer", "bin", SandboxTest.Output.Parent.Name, "net10.0", "DeviceServer.dll");
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url} --InstallKey {InstallKey} {options}") { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading the child's output keeps its pipe drained so the child does not block on
            // writes.
            process.OutputDataReceived += (sender, e) => { };
            process.BeginOutputReadLine();
            // A faulted request maps to null so Eventually retries. Any HTTP response, whatever
            // its status, counts as the server being up.
            SandboxTest.Eventually(() => Http.GetAsync(Url + "/public-api/device/helloServer").ContinueWith(t => t.IsFaulted ? null : t.Result).Result);
        }

        public string Url { get; }

        public JObject State() => JObject.Parse(Http.GetStringAsync(Url + "/control/state").Result);

        /// <summary>
        /// Returns null when the server has no device with that id.
        /// </summary>
        public JToken Device(string id) => State()["devices"].FirstOrDefault(device => (string)device["id"] == id);

        /// <summary>
        /// Waits until the device exists and also meets the condition.
        /// </summary>
        public JToken WaitFor(string id, Func<JToken, bool> condition) => SandboxTest.Eventually(() => Device(id) is JToken device && condition(device) ? device : null);

        public void Push(string id, object notification)
        {
            var body = new StringContent(JsonConvert.SerializeObject(notification), Encoding.UTF8, "application/json");
            Http.PostAsync($"{Url}/control/devices/{id}/notifications", body).Result.EnsureSuccessStatusCode();
        }

        public void Forget(string id) => Http.DeleteAsync($"{Url}/control/devices/{id}").Result.EnsureSuccessStatusCode();

        public void Dispose()
        {
            // Waiting after the kill also makes a second Dispose harmless.
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// The back end joined as the start joins it, with every message published on its hub kept.
    /// </summary>
    internal sealed class Device : IDisposable
    {
        /// <summary>
        /// A ReplaySubject keeps every message, so Next and Saw also see messages published before
        /// they were called.
        /// </summary>
        private readonly ReplaySubject<object> published = new ReplaySubject<object>();
        private CancellationTokenSource cancellation;
        private Task running;

        public Device(DeviceServer server)
        {
            // The hub is wired before composing, so no message from the service is missed. The
            // install URL and key are set only after composing, and are read when Start runs.
            Hub.GetEvent<object>().Subscribe(published);
            Service = Program.Compose(Configuration, Hub, new Cancellation());
            Configuration.Settings.Install.Url = server.Url;
            Configuration.Settings.Install.Key = DeviceServer.InstallKey;
        }

        public Configuration Configuration { get; } = new Configuration();
        public MessageHub.MessageHub Hub { get; } = new MessageHub.MessageHub();
        public IDeviceService Service { get; }
        /// <summary>
        /// This is null until the device has enrolled.
        /// </summary>
        public string Id => Configuration.Settings.Client.DeviceId;

        public Device Start()
        {
            cancellation = new CancellationTokenSource();
            // Running on the thread pool keeps Start from blocking the test, and the token ends
            // the service on Stop.
            running = Task.Run(() => Service.Start(cancellation.Token));
            return this;
        }

        /// <summary>
        /// Returns the first matching message, including replayed ones. A null condition accepts
        /// any message, and if nothing matches within 30 seconds Wait throws.
        /// </summary>
        public T Next<T>(Func<T, bool> condition = null) => published.OfType<T>().FirstAsync(message => condition?.Invoke(message) ?? true).Timeout(TimeSpan.FromSeconds(30)).Wait();

        /// <summary>
        /// Collects at most one message of type T. If none arrives within 100 ms it falls back to
        /// an empty array, so the result is false.
        /// </summary>
        public bool Saw<T>() => published.OfType<T>().Take(1).ToList().Timeout(TimeSpan.FromMilliseconds(100), Observable.Return(new T[0])).Wait().Any();

        /// <summary>
        /// Waits first for an enrolled id and then for the server to record a subscription for it.
        /// </summary>
        public JToken Subscribed(DeviceServer server) => server.WaitFor(SandboxTest.Eventually(() => Id), device => device["subscriptions"].Any());

        public void Stop()
        {
            cancellation?.Cancel();
            // ContinueWith returns the exception instead of rethrowing it, so a faulted run does
            // not fail Stop, and the wait is capped at 10 seconds.
            running?.ContinueWith(task => task.Exception).Wait(TimeSpan.FromSeconds(10));
        }

        public void Dispose() => Stop();
    }
}
