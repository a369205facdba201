// Stand-in for Prism (Prism.Events.EventBase): the subscriber list of one event and its delivery
// on the thread each subscriber asked for.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Prism.Events
{
    public abstract class EventBase
    {
        private readonly List<EventSubscription> _subscriptions = new List<EventSubscription>();

        protected EventBase()
        {
            SynchronizationContext = SynchronizationContext.Current;
        }

        /// <summary>Where UIThread subscribers are called. Set by the aggregator that made the event.</summary>
        public SynchronizationContext SynchronizationContext { get; set; }

        /// <summary>Removes the subscription the token names.</summary>
        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
                _subscriptions.RemoveAll(s => s.Token == token);
        }

        internal SubscriptionToken AddSubscription(DelegateReference action, DelegateReference filter, ThreadOption threadOption)
        {
            var subscription = new EventSubscription(action, filter, threadOption, new SubscriptionToken(Unsubscribe));
            lock (_subscriptions)
                _subscriptions.Add(subscription);
            return subscription.Token;
        }

        internal void RemoveSubscription(Delegate subscriber)
        {
            lock (_subscriptions)
            {
                int index = _subscriptions.FindIndex(s => s.Action.Matches(subscriber));
                if (index >= 0)
                    _subscriptions.RemoveAt(index);
            }
        }

        /// <summary>
        /// Calls every live subscriber whose filter takes the payload, in subscription order.
        /// Subscribers whose target was collected are dropped.
        /// </summary>
        internal void PublishPayload(object payload, Func<Delegate, Delegate, object, Action> prepare)
        {
            var toRun = new List<KeyValuePair<Action, ThreadOption>>();
            lock (_subscriptions)
            {
                for (int i = 0; i < _subscriptions.Count; i++)
                {
                    var subscription = _subscriptions[i];
                    Delegate action = subscription.Action.Target;
                    Delegate filter = subscription.Filter?.Target;
                    if (action == null || (subscription.Filter != null && filter == null))
                    {
                        _subscriptions.RemoveAt(i--);
                        continue;
                    }
                    Action run = prepare(action, filter, payload);
                    if (run != null)
                        toRun.Add(new KeyValuePair<Action, ThreadOption>(run, subscription.ThreadOption));
                }
            }

            foreach (var item in toRun)
                Deliver(item.Key, item.Value);
        }

        private void Deliver(Action run, ThreadOption threadOption)
        {
            switch (threadOption)
            {
                case ThreadOption.BackgroundThread:
                    ThreadPool.QueueUserWorkItem(_ => run());
                    break;
                // With no context, a UIThread subscriber runs on the publisher's thread in this
                // stub; Prism instead refuses a UIThread subscription with an
                // InvalidOperationException when the event has no SynchronizationContext.
                case ThreadOption.UIThread when SynchronizationContext != null:
                    SynchronizationContext.Post(_ => run(), null);
                    break;
                default:
                    run();
                    break;
            }
        }

        private sealed class EventSubscription
        {
            public EventSubscription(DelegateReference action, DelegateReference filter, ThreadOption threadOption, SubscriptionToken token)
            {
                Action = action;
                Filter = filter;
                ThreadOption = threadOption;
                Token = token;
            }

            public DelegateReference Action { get; }
            public DelegateReference Filter { get; }
            public ThreadOption ThreadOption { get; }
            public SubscriptionToken Token { get; }
        }
    }
}
