/*
 * Reduced family view that derives only from Entity. It holds plain name and description strings,
 * with its releases nested as SimpleRelease objects.
 */
using System.Collections.Generic;

namespace Cyletec.NDI.Common.RestModels
{
    public class SimpleFamily : Entity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public IList<SimpleRelease> Releases { get; set; }
    }
}
