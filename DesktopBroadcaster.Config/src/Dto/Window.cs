/*
 * Partial window update for Configuration.SetSettingsWindow: only non-null members are copied, and
 * a null Size or Alignment skips its whole group of settings.
 */
using DesktopBroadcaster.Config.Settings;

namespace DesktopBroadcaster.Config.Dto
{
    public class Window
    {
        public DesktopBroadcaster.Config.Settings.Window.Position? Position { get; set; }
        public Size Size { get; set; }
        public Alignment Alignment { get; set; }
        public bool? AlwaysOnTop { get; set; }
        public bool? CanMinimize { get; set; }
        public bool? CanMove { get; set; }
        public bool? CanExit { get; set; }
        public bool? ShowInTaskbar { get; set; }
    }
}
