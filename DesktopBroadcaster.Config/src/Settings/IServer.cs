/*
 * Server base URL from which Configuration derives its API and WebSocket addresses.
 */
namespace DesktopBroadcaster.Config.Settings
{
    public interface IServer
    {
        string Url { get; set; }
    }
}
