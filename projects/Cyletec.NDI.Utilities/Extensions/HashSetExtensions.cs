/*
 * Adds each item to the set; items already present are skipped by HashSet.Add.
 */
using System.Collections.Generic;

namespace Cyletec.NDI.Utilities.Extensions {
  public static class HashSetExtensions {
    public static void AddRange<T>(this HashSet<T> hashSet, IEnumerable<T> items) {
      foreach (var item in items) {
        hashSet.Add(item);
      }
    }
  }
}
