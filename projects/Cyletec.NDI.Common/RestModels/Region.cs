/*
 * Region resource that lists linked release ids. Its Href is built from Id, so Id 9 gives
 * "/api/regions/9".
 */
using System.Collections.Generic;

namespace Cyletec.NDI.Common.RestModels
{
    public class Region : AtomicEntity
    {
        public IList<int> ReleaseIds { get; set; }
        public string Href { get { return "/api/regions/" + Id.ToString(); } }
    }
}
