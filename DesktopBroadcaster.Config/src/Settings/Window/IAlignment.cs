/*
 * Window alignment section; both axes read as Center until a store holds a value.
 */
using Config.Net;
using DesktopBroadcaster.Config.Settings.Window.Alignment;

namespace DesktopBroadcaster.Config.Settings.Window
{
    public interface IAlignment
    {
        [Option(DefaultValue = Horizontal.Center)]
        Horizontal Horizontal { get; set; }

        [Option(DefaultValue = Vertical.Center)]
        Vertical Vertical { get; set; }

        IOffset Offset { get; set; }
    }
}
