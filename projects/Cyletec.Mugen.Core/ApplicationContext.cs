/*
 * Holds application-wide state shared through IApplicationContext: the injected container, event
 * aggregator, settings store and component manager, plus command-line parameters, the server
 * mapping and the return code. Several properties are thin wrappers over the settings store, so
 * their reads and writes go straight to Settings by key and nothing is cached here. IsInternal is
 * computed lazily on first read: it decrypts a stored component identifier and asks the component
 * manager whether that component is active, then keeps the answer for the life of the instance.
 * Settings-backed properties use Settings without a null check, so the constructor must be given a
 * settings store.
 */
using Infralution.Localization.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Cyletec.NDI.Common;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.Utilities;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using Unity;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents the overall application state.
    /// </summary>
    public class ApplicationContext : IApplicationContext
    {
        public bool IsShuttingDown { get; set; } = false;
        /// <summary>
        /// Order matters because SelectedLanguage falls back to the first entry, so "en" is the
        /// default when no language setting is stored.
        /// </summary>
        private readonly List<string> _supportedLanguages = new List<string>
        {
            "en",
            "ja"
        };

        /// <summary>
        /// Base64 ciphertext used only by IsInternal; the decrypted text is held only in a local
        /// variable there.
        /// </summary>
        private const string NDI_IM =
            "b52eyOCF1MfSfk/sgOKaMcy5Y5d+5VZ9kDzE3jj5qZaU6gY8GsQ7Pr4+vkXbHqis";

        /// <summary>
        /// Base64 initialization vector used with NDI_IM in IsInternal.
        /// </summary>
        private const string NDI_IMIV = "gEjYE0gwAMduT1Tctbi94g==";

        private string authenticationServer = string.Empty;

        private string manifestLanguage = string.Empty;

        /// <summary>
        /// Null means not yet computed; IsInternal fills it on first read and never resets it.
        /// </summary>
        private bool? _isInternal = null;
        private readonly INDIComponentManager _componentManager;
        /// <summary>
        /// Null until first read or set; IsUnsafe treats null as false.
        /// </summary>
        private bool? _isUnsafe;

        /// <summary>
        /// Gets the error return code.
        /// </summary>
        public int ApplicationReturnCode { get; set; }

        /// <summary>
        /// Gets or sets the command line parameters.
        /// </summary>
        public List<string> CommandLineParameters { get; set; }

        public Dictionary<string, ServerConfiguration> LocationBaseUriMapping { get; set; }

        public bool IsInternal
        {
            get
            {
                // Computed once, so later reads return the cached value even if the component's
                // state changes afterwards.
                if (_isInternal == null)
                {
                    // Only the public modulus of this key is used, as key material for the
                    // symmetric decryption below.
                    var pubKey = new RSACryptoServiceProvider();
                    pubKey.FromXmlString(
                        "<RSAKeyValue><Modulus>zHsgV4bgB2Zr240Dp2AqJujuollsXCVVeNSIcfL/k8VX+OjtfDISRVR8aA3l5iimt1CE9OakDtZ0yzj1Znv6m7vgrVX17VufgAFm5YSbjH9dnnJlqSeYx12/A7LuBDr/TtPjakdPPpGVvoLwrZ034vLiRXfIMauUJtm7pzvbcAU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
                    // The first 16 bytes of the modulus become the symmetric key, paired with
                    // NDI_IMIV as the IV.
                    byte[] byPubKey = pubKey.ExportParameters(false).Modulus.Take(16).ToArray();

                    byte[] byNDI_IM = Convert.FromBase64String(NDI_IM);
                    byte[] byNDI_IMVI = Convert.FromBase64String(NDI_IMIV);
                    byte[] result_c = EncryptionUtils.SymmetricDecrypt(byNDI_IM, byPubKey, byNDI_IMVI);
                    // The decrypted bytes are read as UTF-8 to get the identifier passed to the
                    // component manager.
                    string strDecTxt = new UTF8Encoding().GetString(result_c);

                    _isInternal = _componentManager.IsComponentActive(strDecTxt);
                    // Side effect on first read only: internal mode turns off the logger's
                    // blacklisted-text removal, and non-internal mode turns it on.
                    Logger.Instance.BlackListedTextRemovalEnabled = !_isInternal.Value;
                }

                return _isInternal.Value;
            }
        }

        public List<string> SupportedLanguages
        {
            get { return _supportedLanguages; }
        }

        public IMugenSettings Settings { get; private set; }

        public MegazarfMode MegazarfMode { get; set; }

        public bool IsUnsafe
        {
            get
            {
                // An unset value is read as false and stored, so later reads skip this branch.
                if (!_isUnsafe.HasValue)
                {
                    _isUnsafe = false;
                }
                return _isUnsafe.Value;
            }
            set
            {
                _isUnsafe = value;
            }
        }

        public bool AutoAcceptLicenseTerms { get; set; }

        public bool NetworkProxyEnabled
        {
            get
            {
                // Stored as value.ToString(), so "True" or "False". Read back as a bool, with
                // false when the setting is missing.
                return Settings.GetSettingValue("NetworkProxyEnabled", false);
            }
            set
            {
                Settings.AddOrUpdateSetting("NetworkProxyEnabled", value.ToString());
            }
        }

        public string SelectedLanguage 
        {
            get
            {
                // Falls back to SupportedLanguages[0] ("en") when UserInterfaceLanguage is not
                // stored. The setter stores any string without checking it against
                // SupportedLanguages.
                return Settings.GetSettingValue("UserInterfaceLanguage", SupportedLanguages[0]);
            }
            set
            {
                Settings.AddOrUpdateSetting("UserInterfaceLanguage", value);
            }
        }

        /// <summary>
        /// Gets or sets whether to select the latest SDK.
        /// </summary>
        /// <remarks>
        /// This is set from the connected server's capabilities upon connection.
        /// </remarks>
        public bool SelectLatestSdk { get; set; }

        public bool IsCommandLine
        {
            get
            {
                // Command-line mode only when NDIGUIMODE is exactly "FALSE". The string comparison
                // is case-sensitive, so an unset variable, "false" or any other value counts as
                // GUI mode.
                return Environment.GetEnvironmentVariable("NDIGUIMODE") == "FALSE";
            }
        }

        public event EventHandler UICultureChanged
        {
            // Subscriptions go to the static CultureManager event, so handlers stay attached
            // beyond this instance unless removed.
            add { CultureManager.UICultureChanged += value; }
            remove { CultureManager.UICultureChanged -= value; }
        }

        public IUnityContainer Services { get; }

        public IEventAggregator Events { get; }

        public ApplicationContext(INDIComponentManager componentManager, IMugenSettings settings,
            IUnityContainer services, IEventAggregator eventAggregator)
        {
            Services = services;
            Events = eventAggregator;
            _componentManager = componentManager;
            LocationBaseUriMapping = new Dictionary<string, ServerConfiguration>();
            CommandLineParameters = new List<string>();
            ApplicationReturnCode = 0;
            Settings = settings;
            // Runs during construction, so the app data directory is ensured before any caller
            // gets the context.
            Utils.EnsureAppDataDirectory();
        }
    }
}
