using System;
using Newtonsoft.Json.Converters;
using Unity;

namespace Cyletec.NDI.Infrastructure.IoC
{
    /// <summary>
    /// Lets Json.NET fill objects of type T that the container creates, so they get their
    /// constructor dependencies (LoadGS: TheGS with its settings).
    /// </summary>
    public class JsonSerializerCreateConverter<T> : CustomCreationConverter<T>
    {
        private readonly IUnityContainer _services;

        public JsonSerializerCreateConverter(IUnityContainer services)
        {
            _services = services;
        }

        public override T Create(Type objectType)
        {
            return _services.Resolve<T>();
        }
    }
}
