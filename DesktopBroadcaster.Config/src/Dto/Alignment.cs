/*
 * Partial-update alignment data; null members, including a null Offset, leave the current setting
 * unchanged.
 */
using DesktopBroadcaster.Config.Settings;

namespace DesktopBroadcaster.Config.Dto
{
    public class Alignment
    {
        public DesktopBroadcaster.Config.Settings.Window.Alignment.Horizontal? Horizontal { get; set; }
        public DesktopBroadcaster.Config.Settings.Window.Alignment.Vertical? Vertical { get; set; }
        public Offset Offset { get; set; }
    }
}
