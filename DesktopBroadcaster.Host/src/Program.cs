/*
 * Runs the client as a console program. It sets up log4net, registers the configuration, hub,
 * notification service and cancellation with DependencyInjector, and builds the DeviceService. It
 * then blocks on Start until Ctrl+C cancels the shared token, and finally calls
 * DependencyInjector.Exit.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using DesktopBroadcaster.Client;
using DesktopBroadcaster.Common;
using DesktopBroadcaster.Config;
using DesktopBroadcaster.MessageHub;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;

namespace DesktopBroadcaster
{
    /// <summary>
    /// Console start: runs the device service until Ctrl+C. The browser window that consumes the
    /// hub's messages is not built here, so every message published on the hub is logged instead.
    /// </summary>
    public static class Program
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Program));

        public static void Main()
        {
            ConfigureLog();

            var cancellation = new Cancellation();
            Console.CancelKeyPress += (sender, e) =>
            {
                // Keeps Ctrl+C from ending the process at once, so Start can see the cancellation
                // and DependencyInjector.Exit still runs.
                e.Cancel = true;
                cancellation.TokenSource.Cancel();
            };

            var deviceService = Compose(new Configuration(), new MessageHub.MessageHub(), cancellation);
            try
            {
                // GetResult rethrows the task's own exception, not an AggregateException, so the
                // catch below matches a cancellation. Any other exception leaves Main before Exit
                // runs.
                deviceService.Start(cancellation.TokenSource.Token).GetAwaiter().GetResult();
            }
            catch (OperationCanceledException)
            {
            }

            DependencyInjector.Exit();
        }

        internal static IDeviceService Compose(IConfiguration configuration, IMessageHub messageHub, ICancellation cancellation)
        {
            configuration.ApplySetupConfiguration();

            DependencyInjector.RegisterInstance(configuration);
            DependencyInjector.RegisterInstance(messageHub);
            DependencyInjector.RegisterInstance<INotificationService>(new NotificationService(messageHub));
            DependencyInjector.RegisterInstance(cancellation);

            Directory.CreateDirectory(Constants.CefDataFolder);

            // Json.NET without settings writes PascalCase names and turns byte arrays such as
            // Snapshot.Image into base64 text.
            messageHub.GetEvent<object>().Subscribe(message => Log.Info($"Hub [{message.GetType().FullName}] {JsonConvert.SerializeObject(message)}"));

            return new DeviceService(configuration, new LogService(), messageHub, new Whitelabel());
        }

        private static void ConfigureLog()
        {
            // log4net layouts and appenders apply their properties only in ActivateOptions, so
            // each one is activated before it is used.
            var layout = new PatternLayout("%date %-5level %logger - %message%newline");
            layout.ActivateOptions();
            var console = new ConsoleAppender { Layout = layout };
            console.ActivateOptions();
            var file = new FileAppender { File = Path.Combine(Constants.ApplicationDataFolder, "DesktopBroadcaster.log"), Layout = layout };
            file.ActivateOptions();
            BasicConfigurator.Configure(console, file);
            ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Debug;
        }
    }
}
