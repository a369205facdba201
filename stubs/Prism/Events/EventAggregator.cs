// Stand-in for Prism (Prism.Events.EventAggregator): one instance per event type, each given the
// synchronization context that was current when the aggregator was made (for UIThread subscribers).
using System;
using System.Collections.Generic;
using System.Threading;

namespace Prism.Events
{
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out EventBase existing))
                {
                    existing = new TEventType();
                    if (_synchronizationContext != null)
                        existing.SynchronizationContext = _synchronizationContext;
                    _events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }
}
