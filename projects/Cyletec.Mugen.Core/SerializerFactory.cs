/*
 * Hands out serializers from the Unity container, except the release serializer, which is injected
 * once and returned as is. The recorder serializer receives its file name through a
 * ParameterOverride whose name must match a constructor parameter called recorderFile, as
 * RecorderSerializer has.
 */
using System;
using Cyletec.Mugen.Serializers;
using Cyletec.NDI.Common.Models;
using Unity;

namespace Cyletec.Mugen
{
    public class SerializerFactory : ISerializerFactory
    {
        private readonly IUnityContainer _services;
        private readonly IMugenSerializer<IRelease> _releaseSerializer;

        public SerializerFactory(IUnityContainer services, IMugenSerializer<IRelease> releaseSerializer)
        {
            _services = services;
            _releaseSerializer = releaseSerializer;
        }

        public IMugenSerializer<T> GetSerializer<T>()
        {
            return _services.Resolve<IMugenSerializer<T>>();
        }

        public IMugenSerializer<IRelease> GetReleaseSerializer()
        {
            return _releaseSerializer;
        }

        public IRecorderSerializer GetRecorderSerializer(String fileName)
        {
            return _services.Resolve<IRecorderSerializer>(new Unity.Resolution.ParameterOverride("recorderFile", fileName));
        }
    }
}
