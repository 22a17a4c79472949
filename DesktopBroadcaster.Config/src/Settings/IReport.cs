/*
 * Reporting flags; both read as true until a store holds a value.
 */
using Config.Net;

namespace DesktopBroadcaster.Config.Settings
{
    public interface IReport
    {
        [Option(DefaultValue = true)]
        bool SystemInfo { get; set; }

        [Option(DefaultValue = true)]
        bool Diagnostics { get; set; }
    }
}
