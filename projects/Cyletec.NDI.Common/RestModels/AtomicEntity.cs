/*
 * Base shape for REST resources that add audit data, ordering, string-to-string text maps and
 * alternate keys on top of the integer Id inherited from Entity. Most catalog models here,
 * including commands, families, files and releases, derive from it.
 */
using System;
using System.Collections.Generic;

namespace Cyletec.NDI.Common.RestModels
{
    public class AtomicEntity : Entity
    {
        public Guid Guid { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime ModifiedTime { get; set; }
        public IDictionary<string, string> Names { get; set; }
        public IDictionary<string, string> Descriptions { get; set; }
        public IDictionary<string, string> EULAs { get; set; }
        public int? ModifiedById { get; set; }
        public int? CreatedById { get; set; }
        public int Ordinal { get; set; }
        public Guid? OriginGuid { get; set; }
        public int? OriginId { get; set; }
        public IList<string> AlternateKeys { get; set; }
    }
}
