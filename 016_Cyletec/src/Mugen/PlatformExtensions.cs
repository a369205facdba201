/*
 * Matches platforms by ID or by name. The three alias names count as one name, so a lookup by any
 * of them finds a platform registered under another.
 */
using Cyletec.NDI.Common.Constants;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.Mugen
{
    public static class PlatformExtensions
    {
        private static readonly List<string> SwitchAlternateNames = new List<string>() { "nx", "switch", "cyletec switch" };

        public static bool IsNX(this IPlatform platform)
        {
            return platform.Id == Platforms.NX;
        }

        public static IPlatform GetByName(this IEnumerable<IPlatform> platforms, string platformName)
        {
            // This method will allow us to do an "OR"-esque lookup by name.
            var alternateNames = AlernativePlatformNames(platformName);

            // Returns the first platform whose name equals any candidate, ignoring case, or null
            // when none does.
            return platforms.FirstOrDefault(p => alternateNames.Any(an => p.Name.Equals(an, StringComparison.InvariantCultureIgnoreCase)));
        }

        public static IEnumerable<string> AlernativePlatformNames(string platformName)
        {
            // Aliases are matched in any casing. One alias yields all three, and any other name
            // yields a list that holds just that name.
            var nameLowerCase = platformName.ToLowerInvariant();

            if (nameLowerCase == "nx" || nameLowerCase == "switch" || nameLowerCase == "cyletec switch")
            {
                return PlatformExtensions.SwitchAlternateNames;
            }

            return new List<string>() { platformName };
        }
    }
}
