// Stand-in for Prism (Prism.Events.PubSubEvent and PubSubEvent<TPayload>): events that carry no
// payload or one payload, with subscribe, unsubscribe and publish.
using System;

namespace Prism.Events
{
    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action, bool keepSubscriberReferenceAlive)
        {
            return Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);
        }

        /// <summary>
        /// Subscribes the action. Unless keepSubscriberReferenceAlive, the action's target is held
        /// weakly and the subscription ends when the target is collected.
        /// </summary>
        public virtual SubscriptionToken Subscribe(Action action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            return AddSubscription(new DelegateReference(action, keepSubscriberReferenceAlive), null, threadOption);
        }

        public virtual void Publish()
        {
            PublishPayload(null, (action, filter, payload) => (Action)action);
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return Subscribe(action, ThreadOption.PublisherThread, false, null);
        }

        /// <summary>
        /// Subscribes the action. It is called only for payloads the filter (if any) accepts; the
        /// filter runs on the publisher's thread. Unless keepSubscriberReferenceAlive, the action's
        /// and the filter's targets are held weakly and the subscription ends when either is collected.
        /// </summary>
        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            var filterReference = filter == null ? null : new DelegateReference(filter, keepSubscriberReferenceAlive);
            return AddSubscription(new DelegateReference(action, keepSubscriberReferenceAlive), filterReference, threadOption);
        }

        /// <summary>Removes the first subscription of this action.</summary>
        public virtual void Unsubscribe(Action<TPayload> subscriber)
        {
            RemoveSubscription(subscriber);
        }

        public virtual void Publish(TPayload payload)
        {
            PublishPayload(payload, (action, filter, argument) =>
            {
                var value = (TPayload)argument;
                if (filter != null && !((Predicate<TPayload>)filter)(value))
                    return null;
                var subscriber = (Action<TPayload>)action;
                return () => subscriber(value);
            });
        }
    }
}
