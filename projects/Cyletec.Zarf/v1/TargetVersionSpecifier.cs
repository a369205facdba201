/*
 * Names one target version, optionally narrowed by contents locale, console region and console
 * platform.
 */
using Newtonsoft.Json;
using ProtoBuf;

namespace Cyletec.Zarf.v1
{
    [ProtoContract]
    public class TargetVersionSpecifier
    {
        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(1)]
        public string Version { get; set; }

        [ProtoMember(2)]
        public string ContentsLocale { get; set; }

        [ProtoMember(3)]
        public string ConsoleRegion { get; set; }

        [ProtoMember(4)]
        public string ConsolePlatform { get; set; }

        /// <summary>
        /// Explicit cast from a bare version string: (TargetVersionSpecifier)"3.0.0-1" sets only
        /// Version and leaves the other three fields null.
        /// </summary>
        public static explicit operator TargetVersionSpecifier(string src)
        {
            return new TargetVersionSpecifier { Version = src };
        }
    }
}
