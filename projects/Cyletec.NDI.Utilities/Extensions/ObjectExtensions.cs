/*
 * Tests whether a value equals any of the listed arguments.
 */
namespace Cyletec.NDI.Utilities.Extensions
{
    using System.Linq;

    public static class ObjectExtensions
    {
        public static bool In<T>(this T obj, params T[] list) => list.Contains(obj);
    }
}
