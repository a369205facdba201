/*
 * Product family resource that extends AtomicEntity with flags for deprecation, scope, display and
 * component status, plus an install directory, department fields and id lists linking it to
 * releases, roles and categories.
 */
using System.Collections.Generic;

namespace Cyletec.NDI.Common.RestModels
{
    public class Family : AtomicEntity
    {
        public bool IsGlobal { get; set; }
        public bool IsDeprecated { get; set; }
        public string InstallDirectory { get; set; }
        public string Department { get; set; }
        public string DepartmentKey { get; set; }
        public IList<int> ReleaseIds { get; set; }
        public IList<int> RoleIds { get; set; }
        public IList<int> CategoryIds { get; set; }
        public bool IsAddOn { get; set; }
        public bool IsSdk { get; set; }
        public bool HasMasteringRestrictions { get; set; }
        public bool ShouldDisplayOnDownloadPage { get; set; }
        public bool IsNdiOptionalComponent { get; set; }
        public bool IsNdiRequiredComponent { get; set; }
        /// <summary>
        /// Unlike the other flags this one is nullable, so an unset value stays distinct from
        /// false.
        /// </summary>
        public bool? IsZarfFamily { get; set; }
    }
}
