using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Cyletec.Mugen;
using Cyletec.NDI.App.Utilities;
using Cyletec.NDI.Utilities;
using Infralution.Localization.Wpf;

namespace Cyletec.Mugen
{
  /// <summary>  Class to hold the runtime state of the application. </summary>
  public class ApplicationState : IApplicationState
  {
    private const string NDI_IM = "b52eyOCF1MfSfk/sgOKaMcy5Y5d+5VZ9kDzE3jj5qZaU6gY8GsQ7Pr4+vkXbHqis";
    private const string NDI_IMIV = "gEjYE0gwAMduT1Tctbi94g==";
    /// <summary>  Are we internal to NDI </summary>
    private static bool? _isInternal;

    /// <summary>  Is Mugen set to unsafe mode? </summary>
    private static bool? _isUnsafe;

    /// <summary>  Any object to lock on. Used for multi-threading. </summary>
    private object globalLock = new object();

    /// <summary>  What languages are natively supported. </summary>
    private List<string> _supportedLanguages = new List<string> { "en", "ja" };

    /// <summary> Tracks the username of external authentication user. </summary>
    private string _authUserName = string.Empty;

    /// <summary>  Currently selected language. </summary>
    private string _selectedLanguage;

    /// <summary> The target authentication server moniker. </summary>
    private string authenticationServer = string.Empty;
    
    /// <summary>  Currently selected manifest language. </summary>
    private string manifestLanguage = string.Empty;

    /// <summary>
    /// Initializes static members of the <see cref="ApplicationState"/> class.
    /// </summary>
    static ApplicationState()
    {
      // Runs once, before first use of the type, so the app data directory exists before any state
      // is read or written.
      Utils.EnsureAppDataDirectory();
    }

    /// <summary>
    /// Another module can set this flag to tell MUGEN that we're shutting down.
    /// MUGEN can then check this flag to determine what state to save its state in.
    /// </summary>
    public static bool IsShuttingDown { get; set; }

    public ApplicationState()
    {
      LocationBaseUriMapping = new Dictionary<string, ServerConfiguration>();
      CommandLineParameters = new List<string>();
      ApplicationReturnCode = 0;
      // Set the login tab to an invalid index by default. 
      IndexOfLoginTab = -1;
    }

    public string Cyletec3PTServerDomainEndText { get; set; }
    public string Cyletec3PTServerPathStartText { get; set; }
    public string Cyletec3PTServerPathHomeText { get; set; }
    public int IndexOfLoginTab { get; set; }
    
    /// <summary>  Public location (path) to local file system App Config on disk. </summary>
    /// <remarks>Relative or full path.</remarks>
    public string AppConfigPath { get; set; }

    /// <summary>  Mugen's final return code to the host OS/Launcher. </summary>
    public int ApplicationReturnCode { get; set; }

    /// <summary>
    /// Collection to track command line parameters passed to the applicaiton.
    /// </summary>
    public List<string> CommandLineParameters { get; set; }

    /// <summary> Authentication server configuration. </summary>
    public Dictionary<string, ServerConfiguration> LocationBaseUriMapping { get; set; }

    /// <summary>
    /// Computed once and cached for the process. It decrypts a component name from the constants
    /// above, using the first 16 bytes of the embedded RSA modulus as the key, then asks the
    /// component manager whether that component is active.
    /// </summary>
    public static bool IsInternal
    {
      get
      {
        if (!_isInternal.HasValue)
        {
          var componentManager = ServiceLocator.Get<INDIComponentManager>();

          var rsa = new RSACryptoServiceProvider();

          rsa.FromXmlString(
              "<RSAKeyValue><Modulus>zHsgV4bgB2Zr240Dp2AqJujuollsXCVVeNSIcfL/k8VX+OjtfDISRVR8aA3l5iimt1CE9OakDtZ0yzj1Znv6m7vgrVX17VufgAFm5YSbjH9dnnJlqSeYx12/A7LuBDr/TtPjakdPPpGVvoLwrZ034vLiRXfIMauUJtm7pzvbcAU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");

          // Only the public modulus is used here, as raw key bytes; no RSA operation is performed.
          byte[] Key = rsa.ExportParameters(false).Modulus.Take(16).ToArray();

          byte[] im = (Convert.FromBase64String(NDI_IM));
          byte[] iv = (Convert.FromBase64String(NDI_IMIV));


          var byteArray = EncryptionUtils.SymmetricDecrypt(im, Key, iv);

          var decoder = new UTF8Encoding();
          var decodedString = decoder.GetString(byteArray);

          _isInternal = componentManager.IsComponentActive(decodedString);

          // Don't neuter text if we are internal
          Logger.Instance.BlackListedTextRemovalEnabled = !_isInternal.Value;
        }

        return _isInternal.Value;
      }
    }

    public string TargetAuthenticationServer
    {
      get { return authenticationServer; }
      set
      {
        // Values that are not keys of LocationBaseUriMapping are silently ignored, so the server
        // stays as it was. A null value makes ContainsKey throw.
        if (LocationBaseUriMapping.ContainsKey(value))
        {
          authenticationServer = value;
        }
      }
    }

    /// <summary>  Authentication mode of the target authentication server. </summary>
    public AuthenticationMode TargetAuthenticationMode
    {
      get
      {
        // Enum to hold the type of authentication server Mugen is communicating with.
        var authResult = AuthenticationMode.Unknown;

        // With no mapping or an unknown server, this reports AuthenticationMode.Unknown.
        if ((LocationBaseUriMapping != null)
          && (LocationBaseUriMapping.Count > 0)
          && LocationBaseUriMapping.ContainsKey(authenticationServer))
        {
          authResult = LocationBaseUriMapping[authenticationServer].AuthenticationMode;
        }

        return authResult;
      }
    }

    /// <summary>  Target Sancho authentication server. </summary>
    public Uri TargetAuthenticationUri
    {
      get
      {
        Uri uri = null;

        // Returns null when the server is not mapped.
        if ((LocationBaseUriMapping != null)
          && (LocationBaseUriMapping.Count > 0)
          && LocationBaseUriMapping.ContainsKey(authenticationServer))
        {
          uri = LocationBaseUriMapping[authenticationServer].Uri;
        }

        return uri;
      }
    }

    /// <summary>
    /// Gets a list of all natively supported languages.
    /// </summary>
    public List<string> SupportedLanguages
    {
      get
      {
        return _supportedLanguages;
      }
    }

    /// <summary>
    /// Static, so every ApplicationState instance shares one settings object. It must be set before
    /// IsUnsafe or NetworkProxyEnabled is read.
    /// </summary>
    public static MugenSettings GlobalSettings { get; set; }

    public MugenSettings Settings
    {
      get
      {
        return GlobalSettings;
      }
      set
      {
        GlobalSettings = value;
      }
    }

    /// <summary>
    /// Shared across instances the same way as GlobalSettings.
    /// </summary>
    public static MegazarfMode GlobalMegazarfMode { get; set; }

    public MegazarfMode MegazarfMode
    {
      get
      {
        return GlobalMegazarfMode;
      }
      set
      {
        GlobalMegazarfMode = value;
      }
    }

    public bool UnsafePackageSelectionEnabled
    {
      get
      {
        return IsUnsafe;
      }
      set
      {
        IsUnsafe = value;
      }
    }

    /// <summary>
    /// Gets a value indicating whether we are 'unsafe'. Unsafe mode shows pre-release or 'debug' packages.
    /// </summary>
    public static bool IsUnsafe
    {
      get
      {
        if (!_isUnsafe.HasValue)
        {
          // Read from settings only on first access, defaulting to false. Later changes made
          // straight to the setting are not seen until the setter runs.
          _isUnsafe = GlobalSettings.GetSettingValue("UnsafePackageSelectionEnabled", false);
        }

        return _isUnsafe.Value;
      }

      set
      {
        // Stored as the string "True" or "False". The cache is updated after the write.
        GlobalSettings.AddOrUpdateSetting("UnsafePackageSelectionEnabled", value.ToString());

        _isUnsafe = value;
      }
    }

    public bool AutoAcceptLicenseTerms { get; set; }

    public bool NetworkProxyEnabled
    {
      get
      {
        // Not cached: each read goes to settings.
        return GlobalSettings.GetSettingValue("NetworkProxyEnabled", false);
      }

      set
      {
        GlobalSettings.AddOrUpdateSetting("NetworkProxyEnabled", value.ToString());
      }
    }

    /// <summary>
    /// Gets the currently selected language for Mugen.
    /// </summary>
    public string SelectedLanguage
    {
      get
      {
        return _selectedLanguage;
      }
      set
      {
        _selectedLanguage = value;
      }
    }

    /// <summary>
    /// Gets the currently selected language for manifast packages.
    /// </summary>
    /// <remarks>Should only be used for manifest packages (game demos). If using Mugen downloads use SelectedLanguage.</remarks>
    public string ManifestLanguage
    {
      get
      {
        // Manifest language always follows SelectedLanguage. The manifestLanguage field is not
        // used.
        return this.SelectedLanguage;
      }
    }

    /// <summary>
    /// Gets the currently selected manifest language as a CultureInfo object.
    /// </summary>
    public CultureInfo ManifestLocale
    {
      get
      {
        // Underscores become hyphens, so "ja_JP" gives the culture "ja-JP". A null
        // SelectedLanguage throws here.
        return new CultureInfo(this.ManifestLanguage.Replace('_', '-'));
      }
    }

    /// <summary> Gets or sets the username of external authentication user. </summary>
    public string AuthenticationUserName
    {
      get
      {
        return _authUserName;
      }

      set
      {
        _authUserName = value;
      }
    }

    /// <summary> 
    /// For external authentication apps. 
    /// If true, use the latest SDK version if there are multiple profiles using different SDK versions.
    /// If false, use the older SDK version. 
    /// </summary>
    public bool SelectLatestSdk { get; set; }

    /// <summary>
    /// Handlers are attached straight to the static CultureManager event, so they outlive this
    /// instance until they are removed.
    /// </summary>
    public event EventHandler UICultureChanged
    {
      add
      {
        CultureManager.UICultureChanged += value;
      }

      remove
      {
        CultureManager.UICultureChanged -= value;
      }
    }
  }
}
