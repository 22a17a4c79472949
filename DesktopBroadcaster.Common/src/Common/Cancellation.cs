using System.Threading;

namespace DesktopBroadcaster.Common
{
    /// <summary>
    /// A single instance used either to cancel the application, or, indicate that the application has been cancelled.
    /// </summary>
    public class Cancellation : ICancellation
    {
        /// <summary>
        /// Created once per instance. Cancelling it signals every holder of the same Cancellation.
        /// </summary>
        public CancellationTokenSource TokenSource { get; } = new CancellationTokenSource();
    }
}
