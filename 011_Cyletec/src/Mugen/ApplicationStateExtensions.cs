/*
 * Reads the unsafe-package flag from settings on every call, unlike ApplicationState.IsUnsafe,
 * which caches its first read.
 */
using System.Net.Http;
using Microsoft.Win32;
using Cyletec.Mugen;
using Cyletec.NDI.Infrastructure;
using Cyletec.NDI.Localization;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;

namespace Cyletec.Mugen {
	public static class ApplicationStateExtensions {
		public static bool SafetiesAreOff(this IApplicationState applicationState) {
			return applicationState.Settings.GetSettingValue<bool>("UnsafePackageSelectionEnabled", false);
		}
	}
}
