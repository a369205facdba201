/*
 * Category resource that lists linked release ids. Its Href is derived from Id, so Id 12 gives
 * "/api/categories/12".
 */
using System.Collections.Generic;

namespace Cyletec.NDI.Common.RestModels
{
    public class ThreePTCategory : AtomicEntity, IResource
    {
        public IList<int> ReleaseIds { get; set; }

        public string Href { get { return "/api/categories/" + Id.ToString(); } }
    }
}
