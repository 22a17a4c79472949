/*
 * Tests three shared services against the sandbox folders that SandboxTest prepares. One test
 * covers how LogService picks or rotates the embedded browser's debug log, one covers what
 * Whitelabel reports, and one covers how MessageHub routes published values to subscribers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DesktopBroadcaster.Common;
using DesktopBroadcaster.Config;
using Xunit;

namespace DesktopBroadcaster.Tests
{
    [Collection("Sandbox")]
    public class CommonTests : SandboxTest
    {
        [Fact]
        public void BrowserLogIsReusedUnder1MbAndRotatedOverIt()
        {
            var logService = new LogService();
            var folder = Directory.CreateDirectory(Constants.CefDataFolder).FullName;
            // With an empty folder, RotateCefLogs is expected to return a new path whose name
            // starts with "debug-".
            Assert.StartsWith(Path.Combine(folder, "debug-"), logService.RotateCefLogs());

            var names = new[] { "debug-a.log", "old-1.log", "old-2.log", "old-3.log", "old-4.log", "old-5.log" };
            File.WriteAllText(Path.Combine(folder, names[0]), "small");
            // A small debug log already in the folder is expected back unchanged, so it is reused
            // rather than rotated.
            Assert.Equal(Path.Combine(folder, names[0]), logService.RotateCefLogs());

            foreach (var name in names.Skip(1))
            {
                // Spacing the writes apart gives each file a distinct write time, so the files
                // have a clear order by age.
                Thread.Sleep(20);
                // Only old-5.log, the newest file, gets 1024 * 1024 + 1 = 1048577 bytes, just over
                // the size limit that the test name refers to. The others get one byte each.
                File.WriteAllBytes(Path.Combine(folder, name), new byte[name == "old-5.log" ? 1024 * 1024 + 1 : 1]);
            }
            var rotated = logService.RotateCefLogs();
            Assert.StartsWith(Path.Combine(folder, "debug-"), rotated);
            // The rotated path is returned but not created, so the caller creates the file.
            Assert.False(File.Exists(rotated));
            // Six files existed before this call and five are expected afterwards. The oldest,
            // debug-a.log, is removed and old-1 to old-5 remain.
            Assert.Equal(names.Skip(2), Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name));
        }

        [Fact]
        public void WhitelabelReadsTheBrandFile()
        {
            Assert.Equal("Desktop Broadcaster", new Whitelabel().Brand);
            Assert.Equal("https://", new Whitelabel().Website);
        }

        [Fact]
        public void HubDeliversByRuntimeTypeAndDropsNulls()
        {
            using (var hub = new MessageHub.MessageHub())
            {
                var received = new System.Collections.Generic.List<object>();
                hub.GetEvent<Exception>().Subscribe(received.Add);
                hub.GetEvent<string>().Subscribe(received.Add);

                object boxed = new InvalidOperationException();
                // The value's static type is object, yet the Exception subscriber receives it, so
                // delivery follows the runtime type.
                hub.Publish(boxed);
                hub.Publish<string>(null);
                hub.Publish("text");
                // A null and an int with no int subscriber produce no deliveries, which leaves
                // exactly the two items checked below.
                hub.Publish(42);

                Assert.Equal(new[] { boxed, "text" }, received);
            }
        }
    }
}
