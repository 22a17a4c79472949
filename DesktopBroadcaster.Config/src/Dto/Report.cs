/*
 * Optional report flags; null leaves the stored flag unchanged.
 */
namespace DesktopBroadcaster.Config.Dto
{
    public class Report
    {
        public bool? SystemInfo { get; set; }
        public bool? Diagnostics { get; set; }
    }
}
