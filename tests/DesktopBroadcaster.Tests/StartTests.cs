/*
 * Runs the built program under mono as a child process, passing setting overrides such as
 * Install.Url=... as arguments. Each test then checks the process's standard output and whether it
 * exits. Every run gets its own folder, which is used both as the working directory and as the
 * config home. Dispose kills a process that is still running when the test ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace DesktopBroadcaster.Tests
{
    [Collection("Sandbox")]
    public class StartTests : SandboxTest, IDisposable
    {
        private readonly StringBuilder output = new StringBuilder();
        private Process process;

        private void Run(params string[] arguments)
        {
            // A fresh folder per run keeps the child from seeing settings saved by the test
            // process or by other runs.
            var home = Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(Output.FullName, "DesktopBroadcaster.exe")}\" {string.Join(" ", arguments)}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = home
            };
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = home;
            process = Process.Start(start);
            // Lines arrive on another thread while Logged reads the buffer, so both lock on it.
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
        }

        public void Dispose()
        {
            if (process?.HasExited == false) process.Kill();
        }

        /// <summary>
        /// Logged returns the text once it has appeared in the output, or lets Eventually throw
        /// after 30 seconds.
        /// </summary>
        private string Logged(string text) => Eventually(() => { lock (output) return output.ToString().Contains(text) ? text : null; });

        [Fact]
        public void StartRunsTheDeviceServiceUntilCtrlC()
        {
            using (var server = new DeviceServer())
            {
                Run("Install.Url=" + server.Url, "Install.Key=" + DeviceServer.InstallKey);
                Logged("Device registered");
                // The id of the first device in the server state is read, and then the test waits
                // until that device has a subscription.
                var device = server.WaitFor(Eventually(() => (string)server.State()["devices"].First?["id"]), record => record["subscriptions"].HasValues);

                server.Push((string)device["id"], new { type = "SHOW_TOAST_MESSAGE", data = new { message = "hello" } });
                // The program writes each hub message as its type name followed by its JSON.
                Logged("Hub [DesktopBroadcaster.Client.Events.ShowToastMessage] {\"Message\":\"hello\"}");

                // SIGINT is what Ctrl+C sends, and the program must exit within 10 seconds of it.
                Process.Start("kill", "-INT " + process.Id).WaitForExit();
                Assert.True(process.WaitForExit(10000));
            }
        }

        [Fact]
        public void StartStopsWhenTheInstallKeyIsMissing()
        {
            using (var server = new DeviceServer())
            {
                Run("Install.Url=" + server.Url);
                // With no install key the program must exit by itself.
                Assert.True(process.WaitForExit(30000));
                Logged("Install key is missing");
            }
        }
    }
}
