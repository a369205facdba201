/*
 * Installation category that forms a tree through ParentId and the nested Children list. It embeds
 * its Icon and lists the ids of its member families.
 */
using System.Collections.Generic;

namespace Cyletec.NDI.Common.RestModels
{
    public class InstallationCategory : AtomicEntity, IResource
    {
        public IList<int> FamilyIds { get; set; }
        public int? ParentId { get; set; }
        public Icon Icon { get; set; }
        public IList<InstallationCategory> Children { get; set; }
        public bool IsPermanent { get; set; }
        /// <summary>
        /// For example, Id 5 gives "/api/installationcategories/5".
        /// </summary>
        public string Href { get { return "/api/installationcategories/" + Id.ToString(); } }
    }
}
