/*
 * A package group that adds a conflict flag and a validity rule: no errors and at least one family
 * or release. It can be copied from another bundle, or built from an option whose families fill
 * both the family list and the family id list.
 */
using System;
using System.Linq;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.UI;
using Cyletec.NDI.Utilities.Extensions;

namespace Cyletec.Mugen
{
    public class Bundle : PackageGroup, IBundle
    {
        public bool HasConflicts { get; set; }

        public bool IsValid => !Errors.Any() && (Families.Any() || Releases.Any());

        public IBundle Clone()
        {
            var c = new Bundle();
            c.Copy(this);
            c.HasConflicts = HasConflicts;
            return c;
        }

        /// <summary>
        /// Order is offset from int.MinValue, so an option with Order 3 gives int.MinValue + 3 and
        /// sorts ahead of any bundle with a non-negative order.
        /// </summary>
        public IBundle Clone(IOption option)
        {
            return new Bundle()
            {
                Name = option.Name,
                Description = option.Description,
                Id = new Guid(option.Id.ToString()),
                FamilyRefs = option.GetFamilies(true).Select(f => f.Id).ToList(),
                Families = option.GetFamilies(true).ToList(),
                Order = int.MinValue + option.Order
            };
        }
    }
}
