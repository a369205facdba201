/*
 * Extends the common family model with what a family of releases exposes. That covers its releases
 * and lookups by id or version; its installed, selected, previous, last and rollback releases; its
 * add-on families and their parent; and its options, dependencies and current environment.
 * TryGetReleaseById follows the try-pattern with an out parameter, while GetReleaseById returns
 * the release directly. Reset takes a flag that defaults to true for clearing compatibilities.
 * SdkChanged is a parameterless event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    public interface IFamily : Cyletec.NDI.Common.Models.IFamily
    {

        Guid Id { get; }
 
        string Description { get; }
        InstallerAction Action { get; set; }

        bool FamilyCompatible { get; }
        IEnumerable<IRelease> Releases { get; }
        bool IsSDK { get; }

        string Name { get; }

        string VersionInstalled { get; }

        IRelease ReleaseInstalled { get; }

        string InstalledPath { get; }
        string Size { get; }

        string MoreInfoUrl { get; }

        IList<IRelease> CompatibleReleases { get; }

        bool IsUnsafe { get; }

        event Action SdkChanged;

        ISet<Guid> ReleaseRefs { get; }
        ISet<Guid> OptionRefs { get; }

        IEnumerable<IFamily> AddOns { get; }
        IEnumerable<IFamily> AllAddOnFamilies { get; }
        IFamily AddOnParent { get; }

        IEnumerable<IRelease> AvailableAddOns { get; }

        IEnumerable<IOption> Options { get; }

        IRelease LatestRelease { get; }

        bool TryGetReleaseById(Guid id, out IRelease release);

        IRelease GetReleaseById(Guid id);

        IEnumerable<IFamily> GetDependencies(IRelease release);

        IRelease RollbackRelease { get; }
        IRelease LastReleaseInstalled { get; }
        IRelease PreviousReleaseInstalled { get; }

        bool RecorderOnly { get; set; }

        IEnumerable<Guid> GetEnvironmentCompatibilityIds();

        void Reset(bool cleanCompatibilities = true);

        IFamily Clone();
 
        int ParentCount { get; }
        int DependencyDepth { get; }

        bool IsDependent { get; }

        IRelease GetReleaseByVersion(string version);
        bool IsCurrentlySelectedSDK();
        IEnvironmentInfo CurrentEnvironment { get; }

        IRelease ReleaseSelected { get; set; }

        IList<IRelease> ReleaseVersions { get; }
        /// <summary>
        /// Best-release selection comes in two forms: a sequence of candidates here and a single
        /// release below.
        /// </summary>
        IEnumerable<IRelease> GetBestReleasesToInstall();

        IRelease GetBestReleaseToInstall();

        string UnityLocale { get; set; }
    }
}
