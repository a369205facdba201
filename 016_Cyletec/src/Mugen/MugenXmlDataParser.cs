/*
 * MugenXmlDataParser is a static gateway between the model types and their XML serializers.
 * Assigning Unity registers one IMugenSerializer implementation per model type in the container.
 * Read, ReadAndInvokeMethod and Write then resolve the serializer for T from that container. Unity
 * must therefore be set before any of these calls, or _unity is null. Region and
 * DefaultEnvironment are registered by their concrete types, so T must match exactly as
 * registered.
 */
using System;
using System.Xml;
using Cyletec.Mugen.Serializers;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Core.Serializers;
using Microsoft.Practices.Unity;

namespace Cyletec.Mugen
{
  public static class MugenXmlDataParser
  {
    private static IUnityContainer _unity;

    public static IUnityContainer Unity
    {
      set
      {
        _unity = value;
        _unity.RegisterType<IMugenSerializer<IRelease>, ReleaseSerializer>();
        _unity.RegisterType<IMugenSerializer<ICompatibility>, CompatibilitySerializer>();
        _unity.RegisterType<IMugenSerializer<IDependency>, DependencySerializer>();
        _unity.RegisterType<IMugenSerializer<IFamily>, FamilySerializer>();
        _unity.RegisterType<IMugenSerializer<IFile>, PieceSerializer>();
        _unity.RegisterType<IMugenSerializer<IManifest>, ManifestSerializer>();
        _unity.RegisterType<IMugenSerializer<IExitCode>, ExitCodeSerializer>();
        _unity.RegisterType<IMugenSerializer<IEnvironmentInfo>, EnvironmentSerializer>();
        _unity.RegisterType<IMugenSerializer<IPlatform>, PlatformSerializer>();
        _unity.RegisterType<IMugenSerializer<ICategory>, CategorySerializer>();
        _unity.RegisterType<IMugenSerializer<Region>, RegionSerializer>();
        _unity.RegisterType<IMugenSerializer<IOption>, OptionSerializer>();
        _unity.RegisterType<IMugenSerializer<DefaultEnvironment>, DefaultEnvironmentSerializer>();
        _unity.RegisterType<IMugenSerializer<IMasterable>, MasterableSerializer>();
        _unity.RegisterType<IMugenSerializer<IBundle>, BundleSerializer>();
        _unity.RegisterType<IMugenSerializer<IProduct>, ProductSerializer>();
      }
    }

    public static T Read<T>(XmlReader reader = null)
    {
      // Resolves a new serializer for T on each call and delegates reading to it; the reader
      // defaults to null.
      return _unity.Resolve<IMugenSerializer<T>>().Read(reader);
    }

    public static void ReadAndInvokeMethod<T>(XmlReader reader, Action<T> action)
    {
      _unity.Resolve<IMugenSerializer<T>>().ReadAndInvokeMethod(reader, action);
    }

    public static void Write<T>(XmlWriter writer, T value)
    {
      _unity.Resolve<IMugenSerializer<T>>().Write(writer, value);
    }
  }
}
