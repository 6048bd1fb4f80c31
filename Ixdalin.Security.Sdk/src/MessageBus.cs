/*
 * Wraps its own event aggregator so callers publish any object and subscribe to an observable
 * stream for one event type; each bus also gets a sequence number.
 */
using System;
using Reactive.EventAggregator;

namespace Ixdalin.Security.Sdk
{
    internal class MessageBus : IMessageBus
    {
        private readonly IEventAggregator _eventAggregator;
        private static int _instanceCount; // automatic initialization to zero

        public int InstanceNumber { get; private set; }

        public MessageBus()
        {
            _eventAggregator = new EventAggregator();
            // The static counter is shared across all instances, so the first bus gets 1, the
            // second 2, and so on.
            InstanceNumber = ++_instanceCount;
        }

        public void Publish(object message)
        {
            _eventAggregator.Publish(message);
        }

        public IObservable<TEvent> GetEvent<TEvent>()
        {
            return _eventAggregator.GetEvent<TEvent>();
        }
    }
}
