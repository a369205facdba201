/*
 * A language-code-to-text dictionary whose constants are the keys for English and Japanese
 * entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ProtoBuf;

namespace Cyletec.Zarf.v1
{
    [JsonDictionary]
    [ProtoContract]
    public class DualText : Dictionary<string, string>
    {
        public const string English = "en";
        public const string Japanese = "ja";
    }
}
