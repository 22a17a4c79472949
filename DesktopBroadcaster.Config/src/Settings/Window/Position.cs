/*
 * Three window position modes; Fix is the default, being value zero.
 */
namespace DesktopBroadcaster.Config.Settings.Window
{
    public enum Position
    {
        Fix,
        Docked,
        Wallpaper
    }
}
