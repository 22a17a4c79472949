/*
 * Notification behaviour flags, set from Notification DTOs.
 */
using Config.Net;

namespace DesktopBroadcaster.Config.Settings
{
    public interface INotification
    {
        bool BringToTop { get; set; }
        bool ShowToast { get; set; }
    }
}
