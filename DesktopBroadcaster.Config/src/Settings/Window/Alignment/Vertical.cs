/*
 * Four vertical alignment choices; Top is the default, being value zero.
 */
namespace DesktopBroadcaster.Config.Settings.Window.Alignment
{
    public enum Vertical
    {
        Top,
        Center,
        Bottom,
        Stretch
    }
}
