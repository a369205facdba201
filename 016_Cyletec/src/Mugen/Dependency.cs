/*
 * Lists the package ids a dependency needs. It resolves the owning family by looking up the first
 * id among the manifest's releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyletec.Mugen.Extensions;

namespace Cyletec.Mugen
{
    public class Dependency : IDependency
    {
        /// <summary>
        /// Returns null when there is no manifest, the manifest has no releases, PackageRefs is
        /// null or empty, or the first ref matches no release. Only the first ref is ever looked
        /// up.
        /// </summary>
        public IFamily PackageGroup
        {
            get
            {
                IRelease r = null;
                if (this.Manifest != null && this.Manifest.Releases.Any()
                    && this.PackageRefs != null && this.PackageRefs.Any())
                {
                    this.Manifest.Releases.TryGetById(this.PackageRefs.FirstOrDefault(), out r);
                }

                if (r == null)
                {
                    return null;
                }
                return r.Family;
            }
        }

        public IList<Guid> PackageRefs { get; set; }

        public bool RecorderOnly { get; set; }

        internal MugenContextBase Manifest { get; set; }

        public Dependency()
        {
            this.PackageRefs = new List<Guid>();
        }

        public IList<Guid> AddPackage(Guid pkgref)
        {
            PackageRefs.Add(pkgref);
            return PackageRefs;
        }

        /// <summary>
        /// The clone gets its own copy of PackageRefs but no Manifest, so its PackageGroup stays
        /// null until one is set.
        /// </summary>
        public IDependency Clone()
        {
            return new Dependency()
            {
                PackageRefs = this.PackageRefs.ToList(),
                RecorderOnly = this.RecorderOnly
            };
        }
    }
}
