/*
 * Holds a group's family, release and toolset references as Guid lists and, once a manifest is
 * assigned, resolves them against that manifest's collections. The refs must be set before
 * Manifest is assigned, since the setter resolves them only at that moment. Families stays a
 * deferred query over the manifest, while Releases and Toolsets become HashSet snapshots. Clone
 * gives a new object that shares the same collection instances rather than copies of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyletec.NDI.Common;
using Newtonsoft.Json;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents a collection of software that may be installed or updated on a platform
    /// by the installer or updater
    /// </summary>
    public class PackageGroup : IPackageGroup
    {
        /// <summary>
        /// Starts empty and is not carried over by Copy, so a clone begins with its own empty
        /// dictionary.
        /// </summary>
        public IDictionary<Guid, bool> ToolsetAutoSelect
        {
            get;
            set;
        } = new Dictionary<Guid, bool>();

        public PackageGroup()
        {
            FamilyRefs = new List<Guid>();
            Families = new List<IFamily>();
            ReleaseRefs = new List<Guid>();
            ToolsetRefs = new List<Guid>();
            Releases = new HashSet<IRelease>();
            Toolsets = new List<IOption>();
            Errors = new List<string>();

            // Order starts at the largest int, so any group given an explicit order ranks before
            // one that was not.
            Order = int.MaxValue;
        }

        MugenContextBase _manifest;
        public MugenContextBase Manifest 
        {
            get
            {
                return _manifest;
            }
            set
            {
                _manifest = value;
                // Assigning null leaves the previously resolved Families, Releases and Toolsets in
                // place.
                if (Manifest != null)
                {
                    GetFamiliesFromManifest();
                    GetReleasesFromManifest();
                    GetToolsetsFromManifest();
                }
            }
        }

        #region IPackageGroup members
        public Guid Id
        {
            get; set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public IEnumerable<string> Errors
        {
            get; set;
        }

        public string Icon
        {
            get;
            set;
        }

        public DateTime? ExpirationDate
        {
            get;
            set;
        }

        public IEnumerable<Guid> FamilyRefs
        {
            get;
            set;
        }

        public IEnumerable<IFamily> Families
        {
            get;
            set;
        }

        public IEnumerable<Guid> ReleaseRefs
        {
            get;
            set;
        }

        public IEnumerable<Guid> ToolsetRefs
        {
            get;
            set;
        }

        public ISet<IRelease> Releases
        {
            get;
            private set;
        }

        public IEnumerable<IOption> Toolsets
        {
            get;
            set;
        }

        public Guid PlatformId
        {
            get;
            set;
        }

        public int Order
        {
            get;
            set;
        }

        public void GetFamiliesFromManifest()
        {
            if (FamilyRefs.Any())
            {
                // This stays a lazy Where query, so later changes to the manifest's families or to
                // FamilyRefs show up when it is enumerated.
                Families = Manifest.Families.Where(f => FamilyRefs.Contains(f.Id));
            }
        }

        public void GetReleasesFromManifest()
        {
            if (ReleaseRefs.Any())
            {
                Releases = new HashSet<IRelease>(Manifest.Releases.Where(r => ReleaseRefs.Contains(r.Id)));
            }
        }
        public void GetToolsetsFromManifest()
        {
            if (ToolsetRefs.Any())
            {
                // Options are gathered from every category of the manifest, and the HashSet drops
                // an option object met twice.
                Toolsets = new HashSet<IOption>(Manifest.Categories.SelectMany(c => c.Options).Where(o => ToolsetRefs.Contains(o.Id)));
            }
        }

        public IPackageGroup Clone()
        {
            var clone = new PackageGroup();
            clone.Copy(this);
            return clone;
        }
        #endregion

        /// <summary>
        /// Neither Manifest nor ToolsetAutoSelect is copied, so no resolution runs on the target.
        /// </summary>
        protected void Copy(PackageGroup from)
        {
            Id = from.Id;
            Name = from.Name;
            Description  = from.Description;
            Errors = from.Errors;
            Order = from.Order;
            Icon  = from.Icon;
            PlatformId = from.PlatformId;
            ExpirationDate = from.ExpirationDate;
            FamilyRefs = from.FamilyRefs;
            Families = from.Families;
            ReleaseRefs = from.ReleaseRefs;
            Releases = from.Releases;
            ToolsetRefs = from.ToolsetRefs;
            Toolsets = from.Toolsets;
        }

        public Guid ToPseudoId(int integer)
        {
            // For 42 the string is "42" padded to sixteen characters with zeros,
            // "4200000000000000". For -1 it is "-1" followed by fourteen zeros. Because the zeros
            // are appended, 1 and 10 yield the same string and so the same Guid.
            return integer.ToString().PadRight(16,' ').Replace(' ', '0').GenerateGuidFromSha1();
        }
    }
}
