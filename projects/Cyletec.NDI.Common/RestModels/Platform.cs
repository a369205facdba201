/*
 * Platform resource with linked release ids, an IsPermanent flag and an embedded Icon. Its Href is
 * derived from Id, so Id 3 gives "/api/platforms/3".
 */
using System.Collections.Generic;

namespace Cyletec.NDI.Common.RestModels
{
    public class Platform : AtomicEntity
    {
        public IList<int> ReleaseIds { get; set; }
        public bool IsPermanent { get; set; }
        public Icon Icon { get; set; }
        public string Href { get { return "/api/platforms/" + Id.ToString(); } }
    }
}
