/*
 * Values imported from the setup file, plus the hash of the last file applied.
 */
namespace DesktopBroadcaster.Config.Settings
{
    public interface IInstall
    {
        string Url { get; set; }
        string Key { get; set; }
        bool Force { get; set; }
        int Hash { get; set; }
    }
}
