/*
 * Optional notification flags; null keeps the stored value.
 */
namespace DesktopBroadcaster.Config.Dto
{
    public class Notification
    {
        public bool? BringToTop { get; set; }
        public bool? ShowToast { get; set; }
    }
}
