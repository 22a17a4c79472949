namespace DesktopBroadcaster.Config.Settings.Window
{
    public enum Position
    {
        /// <summary>
        /// Config.Net stores enum values by name, so renaming a member orphans saved settings.
        /// </summary>
        Fix,
        Docked,
        Wallpaper
    }
}
