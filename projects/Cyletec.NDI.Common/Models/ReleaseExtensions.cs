/*
 * Collects the transitive installer and runtime dependencies of a release, depth first, into a
 * dictionary keyed by Guid.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace Cyletec.NDI.Common.Models
{
    public static class ReleaseExtensions
    {
        public static IEnumerable<IRelease> GetAllDependenciesRecursive(this IRelease release)
        {
            var dependencies = new Dictionary<System.Guid, IRelease>();
            release.GetAllDependenciesRecursive(dependencies);
            return dependencies.Values;
        }

        /// <summary>
        /// Each dependency is stored before the recursion, so a cycle stops at its second visit.
        /// The starting release is not stored first, so for A to B to A the result holds both B and
        /// A.
        /// </summary>
        public static void GetAllDependenciesRecursive(this IRelease release, IDictionary<System.Guid, IRelease> dependencies)
        {
            foreach (IRelease dependency in release.GetDependencies().Union(release.GetRuntimeDependencies()))
            {
                if (!dependencies.ContainsKey(dependency.Guid))
                {
                    dependencies[dependency.Guid] = dependency;
                    dependency.GetAllDependenciesRecursive(dependencies);
                }
            }
        }
    }
}
