/*
 * Publish/subscribe contract: Publish accepts any object, and GetEvent returns an observable
 * stream for one event type.
 */
using System;

namespace Ixdalin.Security.Sdk
{
    public interface IMessageBus
    {
        IObservable<TEvent> GetEvent<TEvent>();
        void Publish(object message);
    }
}
