// Stand-in for Prism (Prism.Events.SubscriptionToken): names one subscription so it can be removed.
using System;

namespace Prism.Events
{
    public sealed class SubscriptionToken : IDisposable
    {
        private Action<SubscriptionToken> _unsubscribe;

        internal SubscriptionToken(Action<SubscriptionToken> unsubscribe)
        {
            _unsubscribe = unsubscribe;
        }

        /// <summary>Removes the subscription this token names.</summary>
        public void Dispose()
        {
            var unsubscribe = System.Threading.Interlocked.Exchange(ref _unsubscribe, null);
            unsubscribe?.Invoke(this);
        }
    }
}
