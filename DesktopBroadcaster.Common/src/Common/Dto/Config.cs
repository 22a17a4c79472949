/*
 * Holds the brand name and website as read from the brand JSON file.
 */
namespace DesktopBroadcaster.Common.Dto
{
    class Config
    {
        public string Brand { get; set; }
        public string Website { get; set; }
    }
}
