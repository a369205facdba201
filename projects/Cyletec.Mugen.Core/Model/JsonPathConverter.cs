/*
 * Maps an object's public properties to and from a nested JSON object, using each property's
 * JsonProperty name, or else its own name, as a dot-separated path. ReadJson loads the whole
 * object and sets each writable property whose path holds a non-null token. WriteJson builds
 * nested objects along each path and writes every value. Both directions choose properties with
 * Properties and paths with PathOf, so they agree on where each value goes.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Reads and writes an object's public properties by JSON path: [JsonProperty("a.b")] puts a
    /// property at a nested position; [JsonIgnore] properties are skipped.
    /// </summary>
    public class JsonPathConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return false; // used only through [JsonConverter]
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var source = JObject.Load(reader);
            // Without an existing value, objectType needs a parameterless constructor for
            // Activator.CreateInstance.
            var target = existingValue ?? Activator.CreateInstance(objectType);
            foreach (var property in Properties(objectType).Where(p => p.CanWrite))
            {
                // A path such as "a.b" reaches source["a"]["b"]; a missing step yields null, so
                // that property keeps its existing or default value.
                var token = source.SelectToken(PathOf(property));
                if (token != null && token.Type != JTokenType.Null)
                {
                    property.SetValue(target, token.ToObject(property.PropertyType, serializer));
                }
            }
            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var result = new JObject();
            foreach (var property in Properties(value.GetType()))
            {
                var parts = PathOf(property).Split('.');
                var node = result;
                foreach (var part in parts.Take(parts.Length - 1))
                {
                    // If an earlier property wrote a value at "a", writing "a.b" replaces that
                    // value with an object.
                    if (!(node[part] is JObject child))
                    {
                        node[part] = child = new JObject();
                    }
                    node = child;
                }
                var item = property.GetValue(value);
                // Null values are written as explicit JSON nulls, not omitted.
                node[parts.Last()] = item == null ? JValue.CreateNull() : JToken.FromObject(item, serializer);
            }
            result.WriteTo(writer);
        }

        private static System.Collections.Generic.IEnumerable<PropertyInfo> Properties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                       .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(JsonIgnoreAttribute), true));
        }

        private static string PathOf(PropertyInfo property)
        {
            return property.GetCustomAttribute<JsonPropertyAttribute>(true)?.PropertyName ?? property.Name;
        }
    }
}
