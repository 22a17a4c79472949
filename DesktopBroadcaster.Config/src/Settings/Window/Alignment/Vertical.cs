namespace DesktopBroadcaster.Config.Settings.Window.Alignment
{
    public enum Vertical
    {
        Top,
        Center,
        Bottom,
        /// <summary>
        /// Member names mirror Horizontal; keep both enums in step when adding values.
        /// </summary>
        Stretch
    }
}
