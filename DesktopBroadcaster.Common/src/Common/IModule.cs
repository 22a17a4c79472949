/*
 * Declares a component that is started asynchronously with a cancellation token.
 */
using System.Threading.Tasks;
using System.Threading;

namespace DesktopBroadcaster.Common
{
    public interface IModule
    {
        Task Start(CancellationToken cancellationToken);
    }
}
