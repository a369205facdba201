/*
 * Base class whose Serialize writes the runtime object, including subclass properties, as indented
 * JSON with camel-cased property names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Cyletec.Zarf.v1
{
    public class JsonFile
    {
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this,
                Formatting.Indented,
                new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                });
        }
    }
}
