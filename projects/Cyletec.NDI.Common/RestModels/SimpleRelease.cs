/*
 * Reduced release view that derives from Entity. It has single-string name and description, nested
 * ReleaseFile records, and regions and locales given as strings instead of id lists. It declares
 * its own created and modified times, which the full models inherit from AtomicEntity.
 */
using System;
using System.Collections.Generic;

namespace Cyletec.NDI.Common.RestModels
{
    public class SimpleRelease : Entity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public IList<ReleaseFile> Files { get; set; }
        public string PackagingFormat { get; set; }
        public IList<int> CategoryIds { get; set; }
        public string Version { get; set; }
        public bool IsPreRelease { get; set; }
        public bool IsInternal { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime ModifiedTime { get; set; }
        public IList<string> Regions { get; set; }
        public IList<string> Locales { get; set; }
    }
}
