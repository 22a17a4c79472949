/*
 * Window behaviour and layout section. The Option defaults apply while no store has a value, so a
 * window starts not topmost but minimizable, movable, allowed to exit and shown in the taskbar.
 */
using Config.Net;
using DesktopBroadcaster.Config.Settings.Window.Alignment;

namespace DesktopBroadcaster.Config.Settings
{
    public interface IWindow
    {
        Window.Position Position { get; set; }
        Window.ISize Size { get; set; }
        Window.IAlignment Alignment { get; }
        
        [Option(DefaultValue = false)]
        bool AlwaysOnTop { get; set; }

        [Option(DefaultValue = true)]
        bool CanMinimize { get; set; }

        [Option(DefaultValue = true)]
        bool CanMove { get; set; }

        [Option(DefaultValue = true)]
        bool CanExit { get; set; }

        [Option(DefaultValue = true)]
        bool ShowInTaskbar { get; set; }
    }
}
