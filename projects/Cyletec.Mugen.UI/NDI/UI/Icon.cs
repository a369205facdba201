using System.Collections.Generic;
using System.Linq;

namespace Cyletec.NDI.UI
{
    /// <summary>
    /// Helper Utility to wrap around <see cref="FontAwesome.WPF.FontAwesomeIcon"/>
    /// </summary>
    public static class Icon
    {
        /// <summary>
        /// Returns a sorted list of the names of all icons included in the enum.
        /// </summary>
        public static IEnumerable<string> Names { get; } =
            System.Enum.GetNames(typeof(FontAwesome.WPF.FontAwesomeIcon))
            .OrderBy(i => i)
            .ToList();
        
    }
}
