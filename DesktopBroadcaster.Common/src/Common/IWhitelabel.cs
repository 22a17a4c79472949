/*
 * Exposes a read-only brand name and website string.
 */
namespace DesktopBroadcaster.Common
{
    public interface IWhitelabel
    {
        string Brand { get; }
        string Website { get; }
    }
}
