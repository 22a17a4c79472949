/*
 * Contract for publishing values and subscribing to them by type.
 */
using System;

namespace DesktopBroadcaster.MessageHub
{
    public interface IMessageHub : IDisposable
    {
        IObservable<T> GetEvent<T>();

        void Publish<T>(T value);
    }
}
