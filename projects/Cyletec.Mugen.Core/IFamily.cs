/*
 * Extends the common family model to describe a package family: its releases and which one is
 * installed, selected, latest, previous or rollback, plus its add-on, option and dependency links.
 * It answers release lookups by id or version and picks best releases to install. It also reports
 * whether the installed package can be uninstalled, reinstalled, rolled back or upgraded. Reset
 * and Clone manage its state, and SdkChanged is exposed as an event.
 */
using Cyletec.NDI.Common.Models;
using System;
using System.Collections.Generic;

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

		/// <summary>
		/// Try-style lookup: the bool says whether the out release was found, beside the plain
		/// GetReleaseById below.
		/// </summary>
		bool TryGetReleaseById(Guid id, out IRelease release);

		IRelease GetReleaseById(Guid id);

		IEnumerable<IFamily> GetDependencies(IRelease release);

		IRelease RollbackRelease { get; }

		IRelease LastReleaseInstalled { get; }

		IRelease PreviousReleaseInstalled { get; }

		bool RecorderOnly { get; set; }

		IEnumerable<Guid> GetEnvironmentCompatibilityIds();

		/// <summary>
		/// cleanCompatibilities defaults to true, so a bare Reset() passes true.
		/// </summary>
		void Reset(bool cleanCompatibilities = true);

		IFamily Clone();

		int ParentCount { get; }

		int DependencyDepth { get; }

		bool IsDependent { get;}

		IRelease GetReleaseByVersion(string version);

		bool IsCurrentlySelectedSDK();

		IEnvironmentInfo CurrentEnvironment { get; }

		IRelease ReleaseSelected { get; set; }

		IList<IRelease> ReleaseVersions { get; }

		/// <summary>
		/// Returns a sequence of candidates, while GetBestReleaseToInstall returns a single
		/// release.
		/// </summary>
		IEnumerable<IRelease> GetBestReleasesToInstall();

		IRelease GetBestReleaseToInstall();

		string UnityLocale { get; set; }

		bool CanUninstallInstalledPackage();

		bool CanReinstallInstalledPackage();

		bool CanRollbackInstalledPackage();

		bool CanGetBestReleaseForInstalledPackage();
	}
}
