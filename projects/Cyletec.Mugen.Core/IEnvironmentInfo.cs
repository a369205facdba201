/*
 * Describes an environment through its id, name, root folder, use date and product, plus the
 * installed, recorded, SDK and platform sets tied to it. Validity is split into overall, missing,
 * SDK and install checks. Clone takes an optional target, and InstanceHashCode sits beside
 * redeclared GetHashCode and Equals.
 */
using System;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
	public interface IEnvironmentInfo
	{
		Guid Id { get; set; }
		string Name { get; set; }
		string Root { get; set; }
		DateTime UseDate { get; set; }
		string ProductName { get; set; }
		Guid ProductId { get; set; }

		IProduct Product { get; }

		IEnumerable<Guid> InstalledPackageIds { get; }

		IEnumerable<IRelease> Sdks { get;}

		IEnumerable<Guid> SdkIds { get; }
		List<Guid> PlatformIds { get; set; }

        IEnumerable<SdkRef> SdkRefs { get; }

		IEnumerable<IRelease> InstalledReleases { get; }

		IEnumerable<IRelease> RecordedReleases { get; }

		bool IsRecorded { get; }

		IEnvironmentInfo Clone(IEnvironmentInfo target = null);

		void AddSdk(Guid familyId, Guid sdkId);

		bool IsValid { get; }

		bool IsMissing { get; }

		bool IsSDKValid { get; }

		bool IsInstallValid { get; }

		int InstanceHashCode { get; }

		int GetHashCode();

		bool Equals(object obj);
	}
}
