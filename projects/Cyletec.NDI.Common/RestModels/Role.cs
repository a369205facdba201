/*
 * Role resource that ties users, families and releases together by id. It has its own name and
 * description and a nullable active flag, so an unset value stays distinct from false.
 */
using System.Collections.Generic;

namespace Cyletec.NDI.Common.RestModels
{
    public class Role : AtomicEntity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public IList<int> FamilyIds { get; set; }
        public IList<int> ReleaseIds { get; set; }
        public IList<int> UserIds { get; set; }
        public bool? IsActive { get; set; }
    }
}
