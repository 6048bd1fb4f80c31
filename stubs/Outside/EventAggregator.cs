// Stand-in for the Reactive.EventAggregator package, which no registry here serves: a System.Reactive
// subject that every message passes through, filtered by type for each subscriber.
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Reactive.EventAggregator
{
    public interface IEventAggregator
    {
        IObservable<TEvent> GetEvent<TEvent>();
        void Publish<TEvent>(TEvent sampleEvent);
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly ISubject<object> _subject = Subject.Synchronize(new Subject<object>());

        public IObservable<TEvent> GetEvent<TEvent>() => _subject.OfType<TEvent>().AsObservable();

        public void Publish<TEvent>(TEvent sampleEvent) => _subject.OnNext(sampleEvent);
    }
}
