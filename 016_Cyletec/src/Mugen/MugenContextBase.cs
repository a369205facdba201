/*
 * MugenContextBase owns the keyed sets that make up a manifest's model, one set per item kind, and
 * exposes them as read-only properties. Items enter only through the Add methods. These run under
 * one shared lock and set each item's Context or Manifest back-reference to this object. Adding a
 * release or family clears _initialized, which tells a subclass that Initialize must run again.
 * Environments are merged by id rather than replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;

namespace Cyletec.Mugen
{
  public abstract class MugenContextBase : IMugenContext
  {
    /// <summary>
    /// The readonly sets keep the same instance for the object's lifetime; _products and
    /// _environments are not readonly, and RemoveProducts swaps _products for a new set.
    /// </summary>
    internal readonly MugenSet<IRelease> _releases = new MugenSet<IRelease>();
    internal readonly MugenSet<IFamily> _families = new MugenSet<IFamily>();
    internal readonly MugenSet<IPlatform> _platforms = new MugenSet<IPlatform>();
    internal readonly MugenSet<IRegion> _regions = new MugenSet<IRegion>();
    internal readonly MugenSet<ICategory> _categories = new MugenSet<ICategory>();
    internal readonly MugenSet<IBundle> _bundles = new MugenSet<IBundle>();
    internal MugenSet<IProduct> _products = new MugenSet<IProduct>();
    internal MugenSet<IEnvironmentInfo, Guid> _environments = new MugenSet<IEnvironmentInfo, Guid>();
    private List<Guid> errorsReported = new List<Guid>();
    protected Dictionary<Guid, IRelease> _releasesById;
    protected Dictionary<Guid, IFamily> _familiesById;
    protected volatile bool _initialized;
    private object _syncLock = new object();
    /// <summary>
    /// A linear search by id over the given list, not over this context's own sets.
    /// </summary>
    protected bool PackageExists(Guid packageId, IList<IRelease> packages)
    {
      return packages.Any(p => p.Id == packageId);
    }

    internal void AddRelease(IRelease release)
    {
      if (release != null)
      {
        lock (_syncLock)
        {
          // Releases and families use Add, while the other kinds assign by key, so a later item
          // with the same id replaces an earlier one.
          _releases.Add(release.Id, release);
          _initialized = false;
          ((Release)release).Context = this;
        }
      }
    }

    protected void RemoveRelease(IRelease release)
    {
      lock (_syncLock)
      {
        _releases.Remove(release.Id);
      }
    }

    internal void AddFamily(IFamily family)
    {
      if (family != null)
      {
        lock (_syncLock)
        {
          _families.Add(family.Id, family);
          ((Family)family).Context = this;
          _initialized = false;
        }
      }
    }

    protected void RemoveFamily(IFamily family)
    {
      lock (_syncLock)
      {
        _families.Remove(family.Id);
      }
    }

    internal void AddPlatform(IPlatform platform)
    {
      Argument.ValidateNotNull(() => platform);

      // Platforms with an empty GUID id are rejected before the lock is taken, so nothing is
      // changed.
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

    internal void RemoveProducts()
    {
      // Replaces the set without taking the lock; callers that already hold the old set keep its
      // old contents.
      this._products = new MugenSet<IProduct>();
    }

    internal void AddRegion(Region region)
    {
      Argument.ValidateNotNull(() => region);

      lock (_syncLock)
      {
        region.Manifest = this;
        _regions[region.Id] = region;
      }
    }

    public virtual void Initialize()
    {
    }

    public virtual void AddEnvironment(IEnvironmentInfo environment)
    {
      // If the id is already known, only UseDate is copied onto the stored environment, and the
      // argument is not stored. Its Context is still set to this object.
      Guid expKey = environment.Id;

      if (Environments.ContainsKey(expKey))
      {
        Environments[expKey].UseDate = environment.UseDate;
      }
      else
      {
        _environments.Add(expKey, environment);
      }

      ((EnvironmentInfo)environment).Context = this;
    }

    /// <summary>
    /// Removes an environment
    /// </summary>
    /// <param name="key">Environment ID</param>
    /// <returns>True if the environment is removed</returns>
    public virtual bool RemoveEnvironment(Guid key)
    {
      if (Environments.ContainsKey(key))
      {
        _environments.Remove(key);
      }

      // Returns true whether or not the key was present.
      return true;
    }

    public IMugenSet<IEnvironmentInfo, Guid> Environments
    {
      get { return _environments; }
    }

    public IMugenSet<IPlatform> Platforms
    {
      get { return _platforms; }
    }

    public IMugenSet<IRegion> Regions
    {
      get { return _regions; }
    }

    public IMugenSet<IRelease> Releases
    {
      get { return _releases; }
    }

    public IMugenSet<IFamily> Families
    {
      get { return _families; }
    }

    public IMugenSet<ICategory> Categories
    {
      get { return _categories; }
    }

    public IMugenSet<IBundle> Bundles
    {
      get { return _bundles; }
    }

    public IMugenSet<IProduct> Products
    {
      get { return _products; }
    }
  }
}
