/*
 * Lets the user pick a documentation language for a new environment and turns that pick into the
 * environment's SDK release. The static table pairs a localized display name with a key that is
 * matched, case-insensitively, against the end of a trimmed release name. GetAvailableLanguages
 * offers only languages whose SDK release matches the chosen platforms and is needed by some other
 * release in the active context, and Languages and HasNoDocumentation re-run that query on every
 * read. OnExitingNode resolves the chosen key to a release, and in documentation-only mode
 * GetNextStep then builds the whole environment from those details at once.
 */
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Wizard view model for selecting documentation language type.
    /// </summary>
    public class DocumentationLanguageViewModel : WizardControlViewModelBase
    {
        /// <summary>
        /// List containing documentation language options.
        /// It maps keys found in grid zarfs to documentation language option.
        /// </summary>
        public static readonly List<DocumentationLanguage> DocumentationLanguages = new List<DocumentationLanguage>()
        {
            new DocumentationLanguage()
            {
                // Keys are compared as suffixes, so a release named "SDK English Document " trims
                // to end with "English Document" and maps to the second entry; the three keys end
                // differently, so no name matches two entries.
                DisplayName = Localization.Labels_EnglishAndJapanese,
                SdkKey = "Documents (English and Japanese)",
            },
            new DocumentationLanguage()
            {
                DisplayName = Localization.Labels_English,
                SdkKey = "English Document",
            },
            new DocumentationLanguage()
            {
                DisplayName = Localization.Labels_Japanese,
                SdkKey = "Japanese Document",
            },
        };

        private readonly IInstallerState _installerState;
        private DocumentationLanguage _selectedLanguage;
        private readonly IEnvironmentService _environmentService;

        public DocumentationLanguageViewModel(IInstallerState installerState, IEnvironmentService environmentService)
        {
            _installerState = installerState;
            _environmentService = environmentService;
        }

        public override IMugenStateMachineNode GetNextStep()
        {
            if (AppContext.MegazarfMode == MegazarfMode.DocumentationOnly)
            {
                // In documentation only mode documentation is the entire env so create it now.
                var env = _environmentService.CreateEnvironment(_installerState.NewEnvironmentDetails);
                // The new environment is stored on the installer state, added to the active
                // context, made the engine's environment and set for export before bundles are
                // cleared and packages are selected.
                _installerState.SelectedEnvironmentInstance = env;
                _installerState.InstallerEngine.ActiveContext.AddEnvironment(env);
                _installerState.InstallerEngine.SetEnvironment(env);
                _installerState.ExportEnvironmentConfiguration.EnvironmentInformation = env;
                _installerState.CompatibleBundles = null;
                // Wait() blocks the calling thread until package selection finishes, and a failure
                // inside that task is rethrown here wrapped in an AggregateException.
                _installerState.SelectPackagesAsync(null).Wait();

                return ViewModelFactory.GetWizardNode<AdvancedSelectionViewModel>();
            }

            // In every other mode the environment is created later, after the naming step.
            return ViewModelFactory.GetWizardNode<EnvironmentNameViewModel>();
        }

        public override async Task<bool> OnExitingNode(WizardDirection direction)
        {
            if (direction == WizardDirection.Next)
            {
                // Returning false keeps the wizard on this node until a language is chosen.
                if (SelectedLanguage == null)
                {
                    await PopupManager.Show(
                        Localization.InstallerViewModel_MugenAttention,
                        Localization.Messages_PleaseSelectALanguage,
                        PopupButtons.OK,
                        PopupIcon.Warning);
                    return false;
                }

                // Set selected documentation language here.
                var selection = SelectedLanguage.SdkKey;
                // A fallback is set first: the first release that is not recorder-only and shares
                // a platform, whatever its language. First throws InvalidOperationException if
                // there is no such release.
                _installerState.NewEnvironmentDetails.Sdk = _installerState.NewEnvironmentDetails.SDKOption.GetReleases()
                        .First(r => !r.RecorderOnly && _installerState.NewEnvironmentDetails.Platforms.Intersect(r.Platforms).Any());

                // Adds product membership and the language suffix to the fallback's tests; with
                // selection "English Document", a release named "SDK English Document" passes and
                // "SDK Japanese Document" does not.
                System.Func<IRelease, bool> p = (r) => !r.RecorderOnly
                                          && InSelectedProduct(r)
                                          && _installerState.NewEnvironmentDetails.Platforms.Intersect(r.Platforms).Any()
                                          && r.Name.Trim().EndsWith(selection, System.StringComparison.InvariantCultureIgnoreCase);
                var newSelection = _installerState.NewEnvironmentDetails.SDKOption
                        .GetReleases()
                        .Where(p)
                        .FirstOrDefault();
                // When nothing matches the language, the fallback from above is kept.
                if (newSelection != null)
                {
                    _installerState.NewEnvironmentDetails.Sdk = newSelection;
                }

                if (_installerState.NewEnvironmentDetails.Sdk == null)
                {
                    await PopupManager.ShowError(string.Format(Localization.Messages_CouldNotFindASelection, SelectedLanguage.DisplayName));
                    return false;
                }
            }

            return true;
        }

        public override void OnNodeEntered(WizardDirection direction)
        {
            if (direction == WizardDirection.Next)
            {
                // Entering forward clears the choice, so CanGoNext is false until the user picks
                // again; coming back keeps the earlier choice.
                SelectedLanguage = null;
            }

            base.OnNodeEntered(direction);
        }

        private bool InSelectedProduct(IRelease release)
        {
            var environmentDetails = _installerState.NewEnvironmentDetails;
            // A null product puts no limit on releases, so every release passes.
            return environmentDetails.Product == null || environmentDetails.Product.Releases.Contains(release);
        }

        /// <summary>
        /// Retrieves the list of available DocumentationLanguage objects based on the SDKs that are needed by the non documentation releases.
        /// </summary>
        public IEnumerable<DocumentationLanguage> GetAvailableLanguages()
        {
            // Deferred query: it re-runs GetReleases and the filter on each enumeration, both in
            // the foreach and in every sdks.Contains call below.
            IEnumerable<IRelease> sdks = _installerState.NewEnvironmentDetails.SDKOption
                    .GetReleases()
                    .Where((sdk) => !sdk.RecorderOnly && _installerState.NewEnvironmentDetails.Platforms.Intersect(sdk.Platforms).Any());
            // Get equivalent docs
            foreach (var sdk in sdks)
            {
                // An SDK counts only if some active-context release that is not recorder-only,
                // belongs to the product and is not itself one of these SDKs is compatible with
                // it.
                bool hasNeededSdkForSelectedRelease = _installerState.InstallerEngine.ActiveContext.Releases.Any(
                    (r) => !r.RecorderOnly
                           && InSelectedProduct(r)
                           && !sdks.Contains(r)
                           && r.IsCompatibleWith(sdk));

                if (hasNeededSdkForSelectedRelease)
                {
                    // Two SDK releases ending with the same key each yield that same entry, so the
                    // list can hold repeats.
                    var match = DocumentationLanguages.FirstOrDefault(
                        (dl) => sdk.Name.Trim().EndsWith(dl.SdkKey, System.StringComparison.InvariantCultureIgnoreCase));

                    if (match != null)
                    {
                        yield return match;
                    }
                }
            }
        }

        public IEnumerable<DocumentationLanguage> Languages
        {
            // Nothing is cached, so each read re-queries the releases and the active context.
            get { return GetAvailableLanguages(); }
        }

        public bool HasNoDocumentation
        {
            // Any() stops after the first yielded language, so this check does not walk every SDK
            // when one matches.
            get { return !Languages.Any(); }
        }

        /// <summary>
        /// The selected language of the Documentation release.
        /// </summary>
        public DocumentationLanguage SelectedLanguage
        {
            get { return _selectedLanguage; }
            set { SetProperty(ref _selectedLanguage, value); }
        }

        public override bool CanGoNext { get { return SelectedLanguage != null; } }
        public override string Header { get { return Localization.Labels_SDKVersion; } }
        public override string Instruction { get { return Localization.Instructions_DocumentationLanguage; } }
        public override string ViewTypeName { get { return "Cyletec.Mugen.Views.DocumentationLanguageView"; } }
    }
}
