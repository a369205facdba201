/*
 * Base context that holds the lookup tables for releases, families, platforms, regions,
 * categories, bundles, products and environments, each in a MugenSet keyed by Guid. The internal
 * add methods insert an item under a shared lock and point the item's Context or Manifest back at
 * this context. Adding a release or family clears _initialized, so an overriding Initialize can
 * tell the sets have changed. Releases and families go through Add, which throws on a duplicate
 * id, while platforms, categories, bundles, products and regions use indexer assignment, which
 * replaces any entry with the same id. The public properties expose the sets through IMugenSet,
 * whose mutators are internal.
 */
namespace Cyletec.Mugen
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Cyletec.NDI.Common.Models;
    using Cyletec.NDI.Utilities;

    /// <summary>
    /// Provides a base implementation of <see cref="Cyletec.Mugen.IMugenContext"/>.
    /// </summary>
    public abstract class MugenContextBase : IMugenContext
    {
        protected Dictionary<Guid, IRelease> _releasesById;
        protected Dictionary<Guid, IFamily> _familiesById;
        /// <summary>
        /// Volatile, so a read made without the lock still sees the latest value written by
        /// AddRelease or AddFamily.
        /// </summary>
        protected volatile bool _initialized;
        private List<Guid> errorsReported = new List<Guid>();

        internal readonly MugenSet<IRelease> _releases = new MugenSet<IRelease>();
        internal readonly MugenSet<IFamily> _families = new MugenSet<IFamily>();
        internal readonly MugenSet<IPlatform> _platforms = new MugenSet<IPlatform>();
        internal readonly MugenSet<Cyletec.NDI.Common.Models.IRegion> _regions = new MugenSet<Cyletec.NDI.Common.Models.IRegion>();
        internal readonly MugenSet<ICategory> _categories = new MugenSet<ICategory>();
        internal readonly MugenSet<IBundle> _bundles = new MugenSet<IBundle>();
        /// <summary>
        /// Not readonly because RemoveProducts swaps in a new set; the same applies to
        /// _environments.
        /// </summary>
        internal MugenSet<IProduct> _products = new MugenSet<IProduct>();
        internal MugenSet<IEnvironmentInfo, Guid> _environments = new MugenSet<IEnvironmentInfo, Guid>();
        private object _syncLock = new object();

        #region Construction

        protected MugenContextBase()
        {

        }

        #endregion

        #region Package exists

        /// <summary>
        /// Linear search of the given list by Id. It does not consult this context's sets.
        /// </summary>
        protected bool PackageExists(Guid packageId, IList<IRelease> packages)
        {
            return packages.Any(p => p.Id == packageId);
        }

        #endregion

        #region Configuration methods (add/remove)

        /// <summary>
        /// A null release is ignored. A duplicate id throws from Add before the flag changes. The
        /// release must be a concrete Release, because its Context is set through that type.
        /// </summary>
        internal void AddRelease(IRelease release)
        {
            if (release != null)
            {
                lock (_syncLock)
                {
                    this._releases.Add(release.Id, release);
                    this._initialized = false;
                    ((Release)release).Context = this;
                }
            }
        }

        /// <summary>
        /// Removing an id that is not present does nothing.
        /// </summary>
        protected void RemoveRelease(IRelease release)
        {
            lock (_syncLock)
            {
                this._releases.Remove(release.Id);
            }
        }

        /// <summary>
        /// Same rules as AddRelease: null is ignored, a duplicate id throws, and the family must be
        /// a concrete Family.
        /// </summary>
        internal void AddFamily(IFamily family)
        {
            if (family != null)
            {
                lock (_syncLock)
                {
                    this._families.Add(family.Id, family);
                    ((Family) family).Context = this;
                    this._initialized = false;
                }
                    }
        }

        protected void RemoveFamily(IFamily family)
        {
            lock (_syncLock)
            {
                this._families.Remove(family.Id);
            }
        }

        /// <summary>
        /// Rejects null and Guid.Empty ids. An existing platform with the same id is replaced.
        /// </summary>
        internal void AddPlatform(IPlatform platform)
        {
            Argument.ValidateNotNull(() => platform);
            if (platform.Id == Guid.Empty)
            {
                throw new ArgumentException(Localization.Manifest_IdCannotBeEmpty, nameof(platform));
            }

            lock (_syncLock)
            {
                ((Platform)platform).Manifest = this;

                _platforms[platform.Id] = platform;
            }
        }

        /// <summary>
        /// Unlike AddPlatform, there is no empty-id check; an item with the same id is overwritten.
        /// </summary>
        internal void AddCategory(ICategory category)
        {
            Argument.ValidateNotNull(() => category);

            lock (_syncLock)
            {
                ((Category)category).Manifest = this;

                _categories[category.Id] = category;
            }
        }

        internal void AddBundle(IBundle bundle)
        {
            Argument.ValidateNotNull(() => bundle);

            lock (_syncLock)
            {
                ((Bundle)bundle).Manifest = this;

                _bundles[bundle.Id] = bundle;
            }
        }

        internal void AddProduct(IProduct product)
        {
            Argument.ValidateNotNull(() => product);

            lock (_syncLock)
            {
                ((Product)product).Manifest = this;

                _products[product.Id] = product;
            }
        }

        /// <summary>
        /// Replaces the set instead of clearing it. Anyone already holding the old set from
        /// Products keeps its items.
        /// </summary>
        internal void RemoveProducts()
        {
            _products = new MugenSet<IProduct>();
        }

        /// <summary>
        /// Takes the concrete Region, so Manifest is set without a cast.
        /// </summary>
        internal void AddRegion(Region region)
        {
            Argument.ValidateNotNull(() => region);

            lock (_syncLock)
            {
                region.Manifest = this;

                _regions[region.Id] = region;
            }
        }

        #endregion

        #region IMugenContext Methods

        public virtual void Initialize()
        {
        }

        /// <summary>
        /// For an id already present, only UseDate is copied onto the stored entry; the passed
        /// object is not stored, though its Context is still set below. It must be a concrete
        /// EnvironmentInfo.
        /// </summary>
        public virtual void AddEnvironment(IEnvironmentInfo environment)
        {
            var key = environment.Id;
            if (this.Environments.ContainsKey(key))
            {
                Environments[key].UseDate = environment.UseDate;
            }
            else
            {
                this._environments.Add(key, environment);
            }

            ((EnvironmentInfo)environment).Context = this;
        }

        /// <summary>
        /// Returns true whether or not the key was present.
        /// </summary>
        public virtual bool RemoveEnvironment(Guid key)
        {
            if (Environments.ContainsKey(key))
            {
                _environments.Remove(key);
            }

            return true;
        }

        public IMugenSet<IEnvironmentInfo, Guid> Environments
        {
            get
            {
                return _environments;
            }
        }

        public IMugenSet<IPlatform> Platforms
        {
            get
            {
                return (IMugenSet<IPlatform>)_platforms;
            }
        }

        public IMugenSet<Cyletec.NDI.Common.Models.IRegion> Regions
        {
            get
            {
                return _regions;
            }
        }

        public IMugenSet<IRelease> Releases
        {
            get
            {
                return _releases;
            }
        }

        public IMugenSet<IFamily> Families
        {
            get
            {
                return _families;
            }
        }

        public IMugenSet<ICategory> Categories
        {
            get
            {
                return _categories;
            }
        }

        public IMugenSet<IBundle> Bundles
        {
            get
            {
                return _bundles;
            }
        }

        public IMugenSet<IProduct> Products
        {
            get
            {
                return _products;
            }
        }
        #endregion
    }
}
