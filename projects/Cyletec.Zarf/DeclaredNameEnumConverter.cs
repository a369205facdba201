// Added: Command.HandlerKind and Command.PredicateKind carry alias members (other files' names for
// the same values). StringEnumConverter may pick an alias name for a value; this one always writes
// the declared member's [EnumMember] string, so the on-disk JSON stays as it was. Reading is as before.
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Cyletec.Zarf.v1
{
    public class DeclaredNameEnumConverter : StringEnumConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var declared = value?.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => Equals(f.GetValue(null), value))
                .Select(f => f.GetCustomAttribute<EnumMemberAttribute>())
                .FirstOrDefault(m => m != null);
            if (declared != null)
                writer.WriteValue(declared.Value);
            else
                base.WriteJson(writer, value, serializer);
        }
    }
}
