/*
 * Optional window dimensions; null leaves that dimension unchanged.
 */
namespace DesktopBroadcaster.Config.Dto
{
    public class Size
    {
        public int? Width { get; set; }
        public int? Height { get; set; }
    }
}
