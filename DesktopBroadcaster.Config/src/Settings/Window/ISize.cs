/*
 * Read-write integer Width and Height pair describing a window size.
 */
namespace DesktopBroadcaster.Config.Settings.Window
{
    public interface ISize
    {
        int Width { get; set; }
        int Height { get; set; }
    }
}
