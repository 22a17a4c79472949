/*
 * Routes every published value through one shared subject; each GetEvent subscriber sees only
 * values of its requested type, published after it subscribed.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace DesktopBroadcaster.MessageHub
{
    public class MessageHub : IMessageHub
    {
        private readonly Subject<object> subject;

        public MessageHub()
        {
            subject = new Subject<object>();
        }

        public IObservable<T> GetEvent<T>()
        {
            // OfType skips nulls and matches subclasses.
            return subject.OfType<T>().AsObservable();
        }

        public void Publish<T>(T value)
        {
            subject.OnNext(value);
        }

        public void Dispose()
        {
            subject.Dispose();
        }
    }
}
