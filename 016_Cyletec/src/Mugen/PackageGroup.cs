using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Internal representation of a package group.
    /// </summary>
    public class PackageGroup : IPackageGroup
    {
        /// <summary>
        /// Constructor for PackageGroup.
        /// </summary>
        public PackageGroup()
        {
            FamilyRefs = new List<Guid>();
            Families = new List<IFamily>();
            ReleaseRefs = new List<Guid>();
            Releases = new HashSet<IRelease>();
            Errors = new List<string>();
            // Groups with no explicit order get the largest value, so an ascending sort puts them
            // last.
            Order = Int32.MaxValue;
        }

        /// <summary>
        /// Gets or sets the ID of the package group.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the manifest name of the package group.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the manifest description of the package group.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the manifest errors of the package group.
        /// </summary>
        public IEnumerable<string> Errors { get; set; }

        /// <summary>
        /// Gets or sets the icon of the package group.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// Gets or sets the expiration date of the package group.
        /// </summary>
        public DateTime? ExpirationDate { get; set; }

        /// <summary>
        /// Gets or sets the IDs of the families of the package group.
        /// </summary>
        public IEnumerable<Guid> FamilyRefs { get; set; }

        /// <summary>
        /// Gets or sets the families of the package group.
        /// </summary>
        public IEnumerable<IFamily> Families { get; set; }

        /// <summary>
        /// Gets or sets the IDs of the releases of the package group.
        /// </summary>
        public IEnumerable<Guid> ReleaseRefs { get; set; }

        /// <summary>
        /// Gets the releases of the package group.
        /// </summary>
        public ISet<IRelease> Releases { get; private set; }

        /// <summary>
        /// Gets or sets the associated platform ID of the package group.
        /// </summary>
        public Guid PlatformId { get; set; }

        /// <summary>
        /// Gets the Mugen context base.
        /// </summary>
        private MugenContextBase _manifest;
        public MugenContextBase Manifest
        {
            get
            {
                return _manifest;
            }

            set
            {
                _manifest = value;

                // Assigning a manifest resolves Families and Releases from the ref lists at once,
                // so FamilyRefs and ReleaseRefs must be filled before Manifest is set.
                if (Manifest != null)
                {
                    GetFamiliesFromManifest();
                    GetReleasesFromManifest();
                }
            }
        }

        /// <summary>
        /// Gets or sets the order for PackageGroup.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Gets the Families within the Package group from the manifest file
        /// </summary>
        public void GetFamiliesFromManifest()
        {
            if (FamilyRefs.Any())
            {
                // The result is a lazy query over the manifest, so it reflects later changes to
                // Manifest.Families or FamilyRefs each time it is enumerated. With no refs, the
                // previous Families value is kept.
                Families = Manifest.Families.Where(f => FamilyRefs.Contains(f.Id));
            }
        }

        /// <summary>
        /// Gets the Releases within the Package group from the manifest file
        /// </summary>
        public void GetReleasesFromManifest()
        {
            if (ReleaseRefs.Any())
            {
                // Unlike Families, this is materialised into a set at once. With no refs, the
                // previous Releases value is kept.
                Releases = new HashSet<IRelease>(Manifest.Releases.Where(r => ReleaseRefs.Contains(r.Id)));
            }
        }

        /// <summary>
        /// Clones and returns a new PackageGroup.
        /// </summary>
        public IPackageGroup Clone()
        {
            PackageGroup group = new PackageGroup();
            group.Copy(this);
            return group;
        }

        /// <summary>
        /// Copies the values of one PackageGroup to this one.
        /// </summary>
        protected void Copy(PackageGroup from)
        {
            Id = from.Id;
            Name = from.Name;
            Description = from.Description;
            // Collections are assigned by reference, so the clone and the source share the same
            // lists and release set.
            Errors = from.Errors;
            Order = from.Order;
            Icon = from.Icon;
            PlatformId = from.PlatformId;
            ExpirationDate = from.ExpirationDate;
            FamilyRefs = from.FamilyRefs;
            Families = from.Families;
            ReleaseRefs = from.ReleaseRefs;
            Releases = from.Releases;
        }

        /// <summary>
        /// Converts the integer to a GUID.
        /// </summary>
        public Guid ToPseudoId(int integer)
        {
            // The number is padded on the right with zeros to 16 characters: -1 becomes
            // "-100000000000000". The same integer therefore always hashes to the same GUID.
            string strIdd = Convert.ToString(integer).PadRight(16).Replace(' ', '0');
            Guid intID = Utils.GenerateGuidFromSha1(strIdd);

            return intID;
        }
    }
}
