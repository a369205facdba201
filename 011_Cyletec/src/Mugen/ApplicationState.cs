/*
 * Holds process-wide installer state: the server-to-configuration map, the chosen authentication
 * server, language, user name and settings access. Settings and MegazarfMode forward to static
 * properties, so every instance shares them. IsInternal and IsUnsafe are computed on first read
 * and cached in static nullable fields for the life of the process. The static constructor creates
 * the app data directory before any instance exists. ConfigurationService turns one
 * appSettings-style section of a mapped config file into a dictionary. GlobalSettings must be
 * assigned before IsUnsafe, UnsafePackageSelectionEnabled or NetworkProxyEnabled are used, since
 * they call it directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Infralution.Localization.Wpf;
using Cyletec.NDI.Infrastructure;
using Cyletec.NDI.Infrastructure.IoC;
using Cyletec.NDI.Localization;
using Cyletec.NDI.UI;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;

namespace Cyletec.Mugen {
	public class ApplicationState : IApplicationState {
		/// <summary>
		/// IsInternal decrypts this payload with a key taken from the RSA modulus below and the IV
		/// in the next constant. The UTF-8 result is the component name passed to the component
		/// manager.
		/// </summary>
		private const string NDI_IM = "b52eyOCF1MfSfk/sgOKaMcy5Y5d+5VZ9kDzE3jj5qZaU6gY8GsQ7Pr4+vkXbHqis";
		private const string NDI_IMIV = "gEjYE0gwAMduT1Tctbi94g==";  // iv for symmetric key/encryption

		/// <summary>
		/// Null means not yet computed. Because these fields are static, one cached value serves
		/// all instances.
		/// </summary>
		private static bool? _isInternal;
		private static bool? _isUnsafe;
		private object globalLock = new object();

		private List<string> _supportedLanguages = new List<string>() { "en", "ja" };
		private string _authUserName = string.Empty;
		private string authenticationServer = string.Empty;
		private string manifestLanguage = string.Empty;
		private string _selectedLanguage;

		static ApplicationState() {
			// App data is used for file caching and errors, so make sure it's available
			Utils.EnsureAppDataDirectory();
		}

		public ApplicationState() {
			LocationBaseUriMapping = new Dictionary<string, ServerConfiguration>();
			CommandLineParameters = new List<string>();
			ApplicationReturnCode = 0;
			IndexOfLoginTab = -1;
		}

		public int IndexOfLoginTab { get; set; }

		public string AppConfigPath { get; set; }

		public int ApplicationReturnCode { get; set; }

		public List<string> CommandLineParameters { get; set; }

		public Dictionary<string, ServerConfiguration> LocationBaseUriMapping { get; set; }

		public static bool IsInternal {
			get {
				// The first read resolves INDIComponentManager from ServiceLocator, so the locator
				// must be set up before then. Later reads only return the cached value.
				if (_isInternal == null) {
					var componentManager = ServiceLocator.Get<INDIComponentManager>();
					RSACryptoServiceProvider rSAProvider = new RSACryptoServiceProvider();
					rSAProvider.FromXmlString("<RSAKeyValue><Modulus>zHsgV4bgB2Zr240Dp2AqJujuollsXCVVeNSIcfL/k8VX+OjtfDISRVR8aA3l5iimt1CE9OakDtZ0yzj1Znv6m7vgrVX17VufgAFm5YSbjH9dnnJlqSeYx12/A7LuBDr/TtPjakdPPpGVvoLwrZ034vLiRXfIMauUJtm7pzvbcAU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>"); // we do not need private key exponents - we just want the modulus
					// Only public parameters are exported. The first 16 bytes of the modulus form
					// a 128-bit symmetric key.
					var k1 = rSAProvider.ExportParameters(false).Modulus.Take(16).ToArray();

					byte[] k2 = Convert.FromBase64String(NDI_IM);
					byte[] k3 = Convert.FromBase64String(NDI_IMIV);
					string s1 = new UTF8Encoding().GetString(EncryptionUtils.SymmetricDecrypt(k2, k1, k3));

					_isInternal = componentManager.IsComponentActive(s1);
					// This sits inside the cache branch, so the logger flag is set once: removal
					// is off for internal, on otherwise.
					Logger.Instance.BlackListedTextRemovalEnabled = _isInternal.Value ? false : true;
				}

				return _isInternal.Value;
			}
		}

		public static bool IsShuttingDown { get; set; }

		public string TargetAuthenticationServer {
			get { return authenticationServer; }
			set {
				// Only keys already in LocationBaseUriMapping are accepted, and anything else is
				// silently ignored. For example, with only "A" mapped, assigning "B" keeps the
				// previous value. A null value makes ContainsKey throw ArgumentNullException.
				if (LocationBaseUriMapping.ContainsKey(value)) {
					authenticationServer = value;
				}
			}
		}

		public AuthenticationMode TargetAuthenticationMode {
			get {
				var authMode = AuthenticationMode.Unknown;
				// A null or empty map, or a server not in it, yields AuthenticationMode.Unknown
				// rather than throwing.
				if (LocationBaseUriMapping != null && LocationBaseUriMapping.Count > 0 &&
					LocationBaseUriMapping.ContainsKey(authenticationServer)) {
					authMode = LocationBaseUriMapping[authenticationServer].AuthenticationMode;
				}
				return authMode;
			}
		}

		public Uri TargetAuthenticationUri {
			get {
				// Uses the same guard as TargetAuthenticationMode, returning null instead of
				// throwing when there is no matching entry.
				Uri uri = null;
				if (LocationBaseUriMapping != null && LocationBaseUriMapping.Count > 0 &&
					LocationBaseUriMapping.ContainsKey(authenticationServer)) {
					uri = LocationBaseUriMapping[authenticationServer].Uri;
				}
				return uri;
			}
		}

		public List<string> SupportedLanguages {
			get { return _supportedLanguages; }
		}

		public static MugenSettings GlobalSettings { get; set; }

		/// <summary>
		/// Backed by a static property, so assigning through one instance changes the value seen by
		/// every instance.
		/// </summary>
		public MugenSettings Settings {
			get { return GlobalSettings; }
			set { GlobalSettings = value; }
		}

		public static MegazarfMode GlobalMegazarfMode { get; set; }
		public MegazarfMode MegazarfMode {
			get { return GlobalMegazarfMode; }
			set { GlobalMegazarfMode = value; }
		}

		public bool UnsafePackageSelectionEnabled {
			get { return IsUnsafe; }
			set { IsUnsafe=value; }
		}

		public static bool IsUnsafe {
			get {
				if (_isUnsafe == null) {
					// Reads the persisted value once. Changes made to the setting other than
					// through this setter are not seen afterwards.
					_isUnsafe = GlobalSettings.GetSettingValue<bool>("UnsafePackageSelectionEnabled", false);
				}
				return _isUnsafe.Value;
			}
			set {
				// The setting is persisted as "True" or "False" via bool.ToString before the cache
				// is updated.
				GlobalSettings.AddOrUpdateSetting("UnsafePackageSelectionEnabled", value.ToString());
				_isUnsafe = value;
			}
		}

		public bool AutoAcceptLicenseTerms { get; set; }

		public bool NetworkProxyEnabled {
			get { return GlobalSettings.GetSettingValue<bool>("NetworkProxyEnabled", false); }
			set { GlobalSettings.AddOrUpdateSetting("NetworkProxyEnabled", value.ToString()); }
		}

		public string SelectedLanguage {
			get { return _selectedLanguage; }
			set {
				_selectedLanguage = value;
				// Also pushes the tag to Utils.IetfCurrentLanguageTag, so the two stay in step
				// only when set through this property.
				Utils.IetfCurrentLanguageTag = value;
			}
		}

		public string ManifestLanguage {
			get {
				// for NDI, the selected language and manifest language will be the same
				return this.SelectedLanguage;
			}
		}

		public CultureInfo ManifestLocale {
			// Underscores become hyphens so CultureInfo accepts tags such as "en_US" as "en-US". A
			// null SelectedLanguage throws here.
			get { return new CultureInfo(ManifestLanguage.Replace('_', '-')); }
		}

		public string AuthenticationUserName {
			get { return _authUserName; }
			set { _authUserName = value; }
		}

		public bool SelectLatestSdk { get; set; }

		/// <summary>
		/// True only when the variable is exactly "FALSE" (case-sensitive). If it is unset, the app
		/// counts as GUI mode.
		/// </summary>
		public bool IsCommandLine => Environment.GetEnvironmentVariable("NDIGUIMODE") == "FALSE";

		public event EventHandler UICultureChanged {
			// Handlers attach to CultureManager's static event and are not stored here; they stay
			// subscribed until removed.
			add { CultureManager.UICultureChanged += value; }
			remove { CultureManager.UICultureChanged -= value; }
		}
	}

	public class ConfigurationService : IConfigurationService {
		public ConfigurationService(string globalAppConfigFile) {
			// make sure file exists before assigning parameter
			if (!File.Exists(globalAppConfigFile)) {
				throw new ArgumentException("globalAppConfigFile");
			}

			GlobalAppConfigFile = globalAppConfigFile;
		}

		public string GlobalAppConfigFile { get; private set; }

		public System.Collections.Generic.Dictionary<string, string> GetConfigurationSection(string sectionName) {
			var settingsDictionary = new System.Collections.Generic.Dictionary<string, string>();
			// The file is opened again on every call, so edits to it are picked up without any
			// caching.
			var configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = GlobalAppConfigFile }, System.Configuration.ConfigurationUserLevel.None);
			if (configuration != null) {
				// The `as` cast turns a missing section, or one that is not an AppSettingsSection,
				// into an empty dictionary.
				var configurationSection = configuration.GetSection(sectionName) as System.Configuration.AppSettingsSection;
				if (configurationSection != null) {
					foreach (string key in configurationSection.Settings.AllKeys) {
						string value = configurationSection.Settings[key].Value;
						// Entries with a null or empty key or value are dropped.
						if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value)) {
							settingsDictionary[key] = value;
						}
					}
				}
			}
			return settingsDictionary;
		}
	}
}
