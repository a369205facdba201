/*
 * Resolves pin creators from a Unity container by registration name. When a name has no
 * registration, it falls back to the creator registered as "Default"; the extension method asks
 * for "Default" directly.
 */
using Unity;

namespace Cyletec.Mugen
{
    public class PinCreatorFactory : IPinCreatorFactory
    {
        private readonly IUnityContainer _container;

        public PinCreatorFactory(IUnityContainer container)
        {
            _container = container;
        }

        public IPinCreator GetPinCreator(string name)
        {
            if (_container.IsRegistered<IPinCreator>(name))
            {
                return _container.Resolve<IPinCreator>(name);
            }
            else
            {
                return _container.Resolve<IPinCreator>("Default");
            }
        }
    }

    public static class PinCreatorFactoryExtensions
    {
        public static IPinCreator GetDefaultPinCreator(this IPinCreatorFactory factory)
        {
            return factory.GetPinCreator("Default");
        }
    }
}
