/*
 * Root settings shape that Configuration builds with Config.Net; each property is a section of
 * related options.
 */
using DesktopBroadcaster.Config.Settings;
using DesktopBroadcaster.Config.Settings.Window.Alignment;

namespace DesktopBroadcaster.Config
{
    public interface ISettings
    {
        IClient Client { get; }
        IServer Server { get; }
        IWindow Window { get; }
        INotification Notification { get; }
        IReport Report { get; }
        IInstall Install { get; }
    }
}
