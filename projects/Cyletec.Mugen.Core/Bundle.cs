/*
 * Bundle is a package group that reports whether it is valid and clones itself, either as a full
 * copy that keeps its conflict and toolset flags or as a new bundle built from an option's
 * families.
 */
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Common.Models;

using System;
using System.Linq;

namespace Cyletec.Mugen
{
    public class Bundle : PackageGroup, IBundle, IPackageGroup
    {
        public bool HasConflicts { get; set; }

        /// <summary>
        /// A bundle without errors is still invalid when it has neither families nor releases.
        /// </summary>
        public bool IsValid =>
            !Errors.Any() &&
            (Families.Any() || Releases.Any());

        public IBundle Clone()
        {
            Bundle clonedBundle = new Bundle();
            clonedBundle.Copy( this );
            clonedBundle.HasConflicts = HasConflicts;
            clonedBundle.ToolsetAutoSelect = ToolsetAutoSelect;
            return clonedBundle;
        }

        public IBundle Clone( IOption option )
        {
            // Order is offset from int.MinValue, so option Order 5 gives int.MinValue + 5, placing
            // these bundles ahead of ordinarily ordered ones when sorted ascending.
            return new Bundle
            {
                Name = option.Name,
                Description = option.Description,
                Id = new Guid( option.Id.ToString() ),
                FamilyRefs = option.GetFamilies( true ).Select( f => f.Id ).ToList(),
                Families = option.GetFamilies( true ).ToList(),
                Order = int.MinValue + option.Order
            };
        }
    }
}
