/*
 * Declares packing log files into zip bytes and choosing the current CEF log path.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DesktopBroadcaster.Common
{
    public interface ILogService
    {
        Task<byte[]> ZipLogFiles(CancellationToken cancellationToken);

        string RotateCefLogs();
    }
}
