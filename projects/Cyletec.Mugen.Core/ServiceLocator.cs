/*
 * Static access to a single Unity container. Initialize must run before either Get, or Get throws
 * MugenException. Get<T> turns each name/value tuple into a parameter override.
 */
using Unity;
using Unity.Resolution;
using Cyletec.NDI.Utilities;
using System;
using System.Linq;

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

        public static T Get<T>(params Tuple<string, object>[] args)
        {
            ValidateInitialization();
            // For example, Get<Foo>(Tuple.Create("name", (object)x)) resolves Foo with its
            // parameter named name set to x.
            return _unity.Resolve<T>(args.Select(a => new ParameterOverride(a.Item1, a.Item2)).Cast<ResolverOverride>().ToArray());
        }

        public static object Get(Type type)
        {
            ValidateInitialization();
            return _unity.Resolve(type);
        }

        private static void ValidateInitialization()
        {
            if (_unity == null)
            {
                throw new MugenException("ServiceLocator has not been properly initialized.");
            }
        }

        public static bool IsInitialized { get { return _unity != null; } }

        public static void Dispose()
        {
            if (null != _unity)
            {
                _unity.Dispose();
            }
        }
    }
}
