/*
 * Holds one static Unity container. Initialize must run before Get, which resolves types from it;
 * calling Get first throws MugenException. Calling Initialize again replaces the container.
 */
using Microsoft.Practices.Unity;

namespace Cyletec.Mugen
{
    public static class ServiceLocator
    {
        private static IUnityContainer _unity;

        public static void Initialize(IUnityContainer unity)
        {
            Argument.ValidateNotNull(() => unity);
            _unity = unity;
        }

        public static T Get<T>()
        {
            ValidateInitialization();
            return _unity.Resolve<T>();
        }

        private static void ValidateInitialization()
        {
            if (_unity == null)
                throw new MugenException("ServiceLocator has not been properly initialized.");
        }
    }
}
