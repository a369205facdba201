// Stand-in for Prism (Prism.Events): holds a subscriber's delegate strongly, or only weakly
// through its target object so that the subscription does not keep the subscriber alive.
using System;
using System.Reflection;

namespace Prism.Events
{
    internal sealed class DelegateReference
    {
        private readonly Delegate _strong;
        private readonly WeakReference _target;
        private readonly MethodInfo _method;
        private readonly Type _delegateType;

        public DelegateReference(Delegate target, bool keepReferenceAlive)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            // A static method has no object to collect, so it is held as it is.
            if (keepReferenceAlive || target.Target == null)
            {
                _strong = target;
            }
            else
            {
                _target = new WeakReference(target.Target);
                _method = target.Method;
                _delegateType = target.GetType();
            }
        }

        /// <summary>The delegate, or null once its target has been collected.</summary>
        public Delegate Target
        {
            get
            {
                if (_strong != null)
                    return _strong;
                object target = _target.Target;
                return target == null ? null : Delegate.CreateDelegate(_delegateType, target, _method);
            }
        }

        public bool Matches(Delegate other)
        {
            if (other == null)
                return false;
            if (_strong != null)
                return _strong.Equals(other);
            return ReferenceEquals(_target.Target, other.Target) && _method.Equals(other.Method);
        }
    }
}
