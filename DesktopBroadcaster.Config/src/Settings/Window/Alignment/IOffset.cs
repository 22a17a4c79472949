/*
 * Read-write integer X and Y pair, exposed as an alignment offset.
 */
namespace DesktopBroadcaster.Config.Settings.Window.Alignment
{
    public interface IOffset
    {
        int X { get; set; }
        int Y { get; set; }
    }
}
