/*
 * Matches platforms by name or id. A name is first mapped to its group of alias strings, and then
 * the first platform whose name equals any alias, ignoring case, is picked. Id checks compare
 * against fixed constants.
 */
using System.Collections.Generic;
using System.Linq;
using Cyletec.NDI.Common;

namespace Cyletec.Mugen
{
  public static class PlatformExtensions
  {
    static readonly List<string> SwitchAlternateNames = new List<string> { 
        "nx",
        "switch", 
        "cyletec switch"
    };
 
    /// <summary>
    /// Only the first four entries select this list; entries from "cat" on are matched only after
    /// one of those selects it.
    /// </summary>
    static readonly List<string> WiiUAlternateNames = new List<string> { 
        "wiiu",
        "wii u",
        "cyletec wiiu",
        "cyletec wii u",
        "cat",
        "cafe",
        "catr",
        "cat r",
        "catdev",
        "cat dev"
    };

    /// <summary>
    /// Only "3ds" and "cyletec 3ds" select this list; the other entries are matched only after that
    /// lookup.
    /// </summary>
    static readonly List<string> TDSAlternateNames = new List<string> { 
        "3ds", 
        "cyletec 3ds",
        "ctr",
        "ntr",
        "ktr"
    };

    static readonly List<string> PCAlternateNames = new List<string> { 
        "pc", 
        "computer"
    };

    public static bool IsNX(this IPlatform platform)
    {
      return platform.Id == Constants.Platforms.NX;
    }

    public static bool IsZarf(this IPlatform platform)
    {
      // True for every id except the four listed, so an unknown id counts as Zarf.
      return
        platform.Id != Constants.Platforms.Cyletec3DS &&
        platform.Id != Constants.Platforms.WiiU &&
        platform.Id != Constants.Platforms.CyletecDS &&
        platform.Id != Constants.Platforms.Wii;
    }

    public static bool IsNX(string platformName)
    {
      // Uses culture-sensitive ToLower and checks the Switch list directly; a null name throws.
      return SwitchAlternateNames.Contains(platformName.ToLower());
    }

    public static IPlatform GetByName(this IEnumerable<IPlatform> platforms, string platformName)
    {
      var alternateNames = AlernativePlatformNames(platformName);
      // Returns null when nothing matches. For example, "Wii U" selects the WiiU list, so a
      // platform named "CAFE" is found.
      return platforms.FirstOrDefault(p => alternateNames.Any(an => p.Name.Equals(an, System.StringComparison.InvariantCultureIgnoreCase)));
    }

    public static IEnumerable<string> AlernativePlatformNames(string platformName)
    {
      switch(platformName.ToLowerInvariant())
      {
        case "nx":
        case "switch":
        case "cyletec switch":
          return SwitchAlternateNames;
 
        case "wiiu":
        case "wii u":
        case "cyletec wiiu":
        case "cyletec wii u":
          return WiiUAlternateNames;

        case "3ds":
        case "cyletec 3ds":
          return TDSAlternateNames;

        case "pc":
        case "computer":
          return PCAlternateNames;

        default:
          // An unknown name matches only itself, and GetByName still ignores case.
          return new List<string> { platformName };
      }
    }
  }
}
