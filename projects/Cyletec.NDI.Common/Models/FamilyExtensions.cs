/*
 * Tests flags on IFamily.Attributes, each through one masked comparison.
 */
namespace Cyletec.NDI.Common.Models
{
    public static class FamilyExtensions
    {
        /// <summary>
        /// True only when every bit of attribute is set. With Attributes = AddOn |
        /// NDIRequiredComponent (9), AddOn passes since 9 &amp; 1 == 1. None always passes.
        /// </summary>
        public static bool HasAttribute(this IFamily family, FamilyAttributes attribute)
        {
            return (family.Attributes & attribute) == attribute;
        }

        public static bool IsAddOn(this IFamily family)
        {
            return family.HasAttribute(FamilyAttributes.AddOn);
        }

        /// <summary>
        /// True when either component bit is set; both are not needed.
        /// </summary>
        public static bool IsNDIComponent(this IFamily family)
        {
            return family.HasAttribute(FamilyAttributes.NDIOptionalComponent) || family.HasAttribute(FamilyAttributes.NDIRequiredComponent);
        }

        public static bool IsNDIOptionalComponent(this IFamily family)
        {
            return family.HasAttribute(FamilyAttributes.NDIOptionalComponent);
        }

        public static bool IsNDIRequiredComponent(this IFamily family)
        {
            return family.HasAttribute(FamilyAttributes.NDIRequiredComponent);
        }
    }
}
