using System;
using System.Collections.Generic;
using System.Globalization;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen {
	/// <summary>
	/// Shared installer state: chosen server, language, settings and command-line options.
	/// </summary>
	public interface IApplicationState {
		MegazarfMode MegazarfMode { get; set; }

		bool NetworkProxyEnabled { get; set; }

		bool UnsafePackageSelectionEnabled { get; set; }

		/// <summary>
		/// -1 when no login tab is chosen.
		/// </summary>
		int IndexOfLoginTab { get; }

		string AppConfigPath { get; }

		AuthenticationMode TargetAuthenticationMode { get; }

		List<string> SupportedLanguages { get; }

		string SelectedLanguage { get; set; }

		string ManifestLanguage { get; }

		CultureInfo ManifestLocale { get; }

		/// <summary>
		/// Only names that are keys of LocationBaseUriMapping are accepted.
		/// </summary>
		string TargetAuthenticationServer { get; set; }

		MugenSettings Settings { get; }

		/// <summary>
		/// What the app should return when finished
		/// </summary>
		/// <value>The application return code.</value>
		int ApplicationReturnCode { get; set; }

		string AuthenticationUserName { get; set; }

		/// <summary>
		/// The list of command line parameters sent to startup.
		/// </summary>
		List<String> CommandLineParameters { get; set; }

		Dictionary<string, ServerConfiguration> LocationBaseUriMapping { get; }

		bool SelectLatestSdk { get; set; }
		bool AutoAcceptLicenseTerms { get; set; }
		/// <summary>
		/// True when NDIGUIMODE is set to "FALSE".
		/// </summary>
		bool IsCommandLine { get; }
	}
}
