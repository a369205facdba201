using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Cyletec.Mugen
{
    public class Dependency : IDependency, ICompatibility
    {
        /// <summary>
        /// Resolves the family from the first package reference only, and gives null when the
        /// manifest, its releases or the references are missing or the id is unknown.
        /// </summary>
        [ JsonIgnore ]
        public IFamily PackageGroup =>
            Manifest != null && Manifest.Releases.Any() && PackageRefs != null && PackageRefs.Any() &&
            Manifest.Releases.TryGetById( PackageRefs.FirstOrDefault(), out IRelease release )
                ? release?.Family
                : null;

        public IList<Guid> PackageRefs { get; set; }

        public bool RecorderOnly { get; set; }

        internal MugenContextBase Manifest { get; set; }

        public Dependency()
        {
            PackageRefs = new List<Guid>();
        }

        public void AddPackage( Guid pkgref )
        {
            PackageRefs.Add( pkgref );
        }

        public IDependency Clone()
        {
            // Only the package references and RecorderOnly are copied; Manifest goes back to its
            // default, so PackageGroup stays null until a manifest is set.
            return new Dependency { PackageRefs = PackageRefs.ToList(), RecorderOnly = RecorderOnly };
        }
    }
}
