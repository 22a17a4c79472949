/*
 * Four horizontal alignment choices; Left is the default, being value zero.
 */
namespace DesktopBroadcaster.Config.Settings.Window.Alignment
{
    public enum Horizontal
    {
        Left,
        Center,
        Right,
        Stretch
    }
}
