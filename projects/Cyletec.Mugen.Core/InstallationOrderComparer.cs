using System.Collections.Generic;
using System.Linq;
using Cyletec.Mugen.Extensions;

namespace Cyletec.Mugen
{
  /// <summary>
  /// Orders releases for installation; the releases passed in limit which add-ons and parents are
  /// considered.
  /// </summary>
  public class InstallationOrderComparer : IComparer<IRelease>
  {
    private readonly IEnumerable<IRelease> _releases;

    public InstallationOrderComparer(IEnumerable<IRelease> releases)
    {
      _releases = releases;
    }

    public int Compare(IRelease x, IRelease y)
    {
      // Same instance short-circuits to 0 before any dependency checks.
      if (ReferenceEquals(x, y)) return 0;

      // if x has an install dependency on y, then x should be greater (order later) than y
      if (x.HasInstallDependencyOn(y)) return 1;

      // if y has an install dependency on x, then y should be installed first
      if (y.HasInstallDependencyOn(x)) return -1;

      // Don't let this condition fire if X isn't an SDK because the 
      // other InstallationOrder comparisons will take a look at dependencies and
      // scheduling properly in that case
      if (x.Family.IsCurrentlySelectedSDK() && !y.Family.IsCurrentlySelectedSDK()) return -1;
      if (y.Family.IsCurrentlySelectedSDK() && !x.Family.IsCurrentlySelectedSDK()) return 1;

      // if x is not an SDK, and y is, then put x first to avoid any changes to the wrong SDK directory
      if (x.Family.IsSDK && !y.Family.IsSDK) return -1;
      if (!x.Family.IsSDK && y.Family.IsSDK) return 1;

      // Don't update add-ons before their parent packages.
      if (x.AddOns.Contains(y) || y.AddOns.Contains(x))
      {
        // Within a parent and add-on pair, the add-on sorts after its parent.
        if (x.IsAddOn() && !y.IsAddOn()) return 1;
        if (!x.IsAddOn() && y.IsAddOn()) return -1;
      }

      // if x has a runtime dependency on y, then x should be installed first
      if (x.HasRuntimeDependencyOn(y)) return -1;

      // if y has a runtime dependency on x, then y should be installed first
      if (y.HasRuntimeDependencyOn(x)) return 1;

      // if y is a run time dependency (and x is not), then x should be installed first
      if (!x.IsInstallationRunTimeDependency && y.IsInstallationRunTimeDependency) return -1;
      if (x.IsInstallationRunTimeDependency && !y.IsInstallationRunTimeDependency) return 1;

      // if x has an install dependency on an addon of y, then y should be installed before x
      var addOn = y.AddOns.Intersect(_releases).FirstOrDefault(a => x.HasInstallDependencyOn(a));
      if (addOn != null && x.HasInstallDependencyOn(addOn)) return 1;

      // if y has an install dependency on an addon of x, then x should be installed before y
      var addOn2 = x.AddOns.Intersect(_releases).FirstOrDefault(a => y.HasInstallDependencyOn(a));
      if (addOn2 != null && y.HasInstallDependencyOn(addOn2)) return -1;

      // A non-SDK parent in the set takes an add-on's place in the comparison; this recursion ends
      // only if no parent chain loops.
      if (y.IsAddOn())
      {
        var parent = _releases.Intersect(y.AddOnParents).FirstOrDefault();
        if (parent != null && parent.IsSDK == false)
        {
          return Compare(x, parent);
        }
      }

      if (x.IsAddOn())
      {
        var parent = _releases.Intersect(x.AddOnParents).FirstOrDefault();
        if (parent != null && parent.IsSDK == false)
        {
          return Compare(parent, y);
        }
      }

      // otherwise x and y are consumer packages with no dependencies on
      // each other, so return 0.
      return 0;
    }
  }
}
