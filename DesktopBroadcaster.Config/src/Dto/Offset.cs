/*
 * Optional alignment offsets; null leaves that axis unchanged.
 */
namespace DesktopBroadcaster.Config.Dto
{
    public class Offset
    {
        public int? X { get; set; }
        public int? Y { get; set; }
    }
}
