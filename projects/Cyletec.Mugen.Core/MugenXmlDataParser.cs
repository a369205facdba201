/*
 * Registers the XML serializers of the manifest model types in a Unity container and routes reads
 * and writes through the serializer factory resolved from it. The extension overloads ask a given
 * factory for the serializer of T and pass the reader, writer or action on to it. The static
 * overloads resolve the factory from the container that UseSerializers stored, so UseSerializers
 * has to run before any of them. A later call to UseSerializers replaces that stored container.
 */
using System;
using System.Xml;
using Cyletec.Mugen.Serializers;
using Cyletec.NDI.Common.Models;
using Unity;
using Unity.Lifetime;

namespace Cyletec.Mugen
{
    public static class MugenXmlDataParser
    {
        /// <summary>
        /// Shared by every static overload, so all of them resolve from whichever container was
        /// passed to UseSerializers most recently.
        /// </summary>
        private static IUnityContainer _unity;

        public static IUnityContainer UseSerializers(this IUnityContainer services)
        {
            // The container is stored before anything is registered, and it is returned at the end
            // so the call can be chained with other setup, such as UseModules.
            _unity = services;
            // Only the release serializer is registered as a single shared instance; every other
            // serializer is created fresh on each resolve.
            services.RegisterType<IMugenSerializer<IRelease>, ReleaseSerializer>(new ContainerControlledLifetimeManager());
            services.RegisterType<IMugenSerializer<ICompatibility>, CompatibilitySerializer>();
            services.RegisterType<IMugenSerializer<IDependency>, DependencySerializer>();
            services.RegisterType<IMugenSerializer<IFamily>, FamilySerializer>();
            services.RegisterType<IMugenSerializer<IFile>, PieceSerializer>();
            services.RegisterType<IMugenSerializer<IManifest>, ManifestSerializer>();
            services.RegisterType<IMugenSerializer<IExitCode>, ExitCodeSerializer>();
            services.RegisterType<IMugenSerializer<IEnvironmentInfo>, EnvironmentSerializer>();
            services.RegisterType<IMugenSerializer<IPlatform>, PlatformSerializer>();
            services.RegisterType<IMugenSerializer<ICategory>, CategorySerializer>();
            services.RegisterType<IMugenSerializer<Region>, RegionSerializer>();
            services.RegisterType<IMugenSerializer<IOption>, OptionSerializer>();
            services.RegisterType<IMugenSerializer<DefaultEnvironment>, DefaultEnvironmentSerializer>();
            services.RegisterType<IMugenSerializer<IMasterable>, Cyletec.NDI.Core.Serializers.MasterableSerializer>();
            services.RegisterType<IMugenSerializer<IBundle>, BundleSerializer>();
            services.RegisterType<IMugenSerializer<IProduct>, ProductSerializer>();
            // The factory, and through it RecorderSerializer, must be resolved from the same
            // container these registrations were made on.
            services.RegisterType<ISerializerFactory, SerializerFactory>();

            // Registered under its own interface rather than as an IMugenSerializer, alongside the
            // factory it is resolved through.
            services.RegisterType<IRecorderSerializer, RecorderSerializer>();

            return services;
        }

        /// <summary>
        /// Each call resolves a new serializer from the container, except for IRelease.
        /// </summary>
        public static T Read<T>(this ISerializerFactory serializerFactory, XmlReader reader = null)
        {
            return serializerFactory.GetSerializer<T>().Read(reader);
        }

        public static void ReadAndInvokeMethod<T>(this ISerializerFactory serializerFactory, XmlReader reader, Action<T> action)
        {
            serializerFactory.GetSerializer<T>().ReadAndInvokeMethod(reader, action);
        }

        public static void Write<T>(this ISerializerFactory serializerFactory, XmlWriter writer, T value)
        {
            serializerFactory.GetSerializer<T>().Write(writer, value);
        }

        // Static API of the older serializers (016): they resolve from the container given to UseSerializers.
        public static T Read<T>(XmlReader reader = null)
        {
            // SerializerFactory is registered without a lifetime manager, so Unity creates a new
            // factory on every static call; only the release serializer behind it is shared.
            return _unity.Resolve<ISerializerFactory>().Read<T>(reader);
        }

        public static void ReadAndInvokeMethod<T>(XmlReader reader, Action<T> action)
        {
            _unity.Resolve<ISerializerFactory>().ReadAndInvokeMethod(reader, action);
        }

        public static void Write<T>(XmlWriter writer, T value)
        {
            _unity.Resolve<ISerializerFactory>().Write(writer, value);
        }
    }
}
