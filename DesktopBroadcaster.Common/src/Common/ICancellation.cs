/*
 * Gives consumers a shared CancellationTokenSource to request or observe cancellation.
 */
using System.Threading;

namespace DesktopBroadcaster.Common
{
    public interface ICancellation
    {
        CancellationTokenSource TokenSource { get; }
    }
}
