/*
 * Locale resource that adds a single name and description to AtomicEntity's maps, plus the ids of
 * linked releases.
 */
using System.Collections.Generic;

namespace Cyletec.NDI.Common.RestModels
{
    public class Locale : AtomicEntity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public IList<int> ReleaseIds { get; set; }
    }
}
