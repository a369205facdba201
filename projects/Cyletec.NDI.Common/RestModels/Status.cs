/*
 * Service health payload made of a list of per-dependency entries. Each entry names a service and
 * gives its status, information and detail text, and an integer time.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Cyletec.NDI.Common.RestModels
{
    public class Status
    {
        public List<DependencyStatus> DependencyStatus { get; set; }
    }

    public class DependencyStatus
    {
        public string Service { get; set; }
        /// <summary>
        /// StringEnumConverter writes the ServiceStatus member name instead of its number, and
        /// reads names back when deserializing.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ServiceStatus Status { get; set; }
        public string Information { get; set; }
        public string Details { get; set; }
        public int Time { get; set; }
    }
}
