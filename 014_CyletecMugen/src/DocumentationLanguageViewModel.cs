/*
 * A wizard step that chooses the documentation language for a new environment's SDK. The languages
 * on offer are computed on demand. SDK releases matching the environment's platforms are kept when
 * the active context holds another compatible release, then mapped by name suffix onto one of
 * three fixed entries. Leaving forward sets the environment's Sdk: it defaults to the first
 * platform-matching non-recorder release, then is replaced by a release whose name ends with the
 * chosen language key. GetNextStep then branches on the application mode. DocManMode builds and
 * activates a new environment and moves to advanced selection, and any other mode goes to naming
 * the environment.
 */
using Cyletec.Mugen.Events;
using Cyletec.NDI.Common;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.PluginInterfaces;
using AppUtilities = Cyletec.NDI.App.Utilities;
using Cyletec.NDI.Common.Extensions;
using Cyletec.NDI.InstallerModel;
using Cyletec.NDI.Model;
using Cyletec.Mugen.Extensions;

namespace Cyletec.Mugen
{
    public class DocumentationLanguage
    {
        public string DisplayName { get; set; }
        public string SdkKey { get; set; }
    }

    public class DocumentationLanguageViewModel : WizardControlViewModelBase
    {
        /// <summary>
        /// SdkKey is compared case-insensitively against the end of a trimmed release name, both
        /// here in GetAvailableLanguages and in OnExitingNode.
        /// </summary>
        public static readonly List<DocumentationLanguage> DocumentationLanguages = new List<DocumentationLanguage>
        {
            new DocumentationLanguage() { DisplayName = Localization.Labels_EnglishAndJapanese, SdkKey = "Documents (English and Japanese)" },
            new DocumentationLanguage() { DisplayName = Localization.Labels_English, SdkKey = "English Document" },
            new DocumentationLanguage() { DisplayName = Localization.Labels_Japanese, SdkKey = "Japanese Document" }
        };
 
        private readonly InstallerState _installerState;
        private DocumentationLanguage _selectedLanguage;
        
        public DocumentationLanguageViewModel(InstallerState installerState, IUIApplicationState state) : base(state)
        {
            _installerState = installerState;
        }

        public override IMugenStateMachineNode GetNextStep()
        {
            if (_appState.MegazarfMode == MegazarfMode.DocManMode)
            {
                // The order matters: collections are initialised before the environment is
                // created, and the clone is added to the context before it becomes the engine's
                // current environment and the export target.
                _installerState.InitializeAllCollections();

                var clone = _installerState.CreateEnvironment();

                _installerState.InstallerEngine.ActiveContext.AddEnvironment(clone);

                _installerState.InstallerEngine.SetEnvironment(clone);

                _installerState.ExportEnvironmentConfiguration.EnvironmentInformation = clone;

                // Compatible bundles are cleared before package selection runs against the new
                // environment.
                _installerState.CompatibleBundles = null;

                // Selection runs with a token that can never be cancelled, and Wait blocks this
                // call until it finishes; a failure comes back wrapped in an AggregateException.
                _installerState.SelectPackagesAsync(null, new CancellationToken()).Wait();

                // This moves into the new-environment flow at its AdvancedSelectionViewModel step
                // instead of building a new node.
                return WizardFlows.NewEnvironmentFlow.GetStep<AdvancedSelectionViewModel>();
            }
            else
            {
                // A new naming step is built on every call, and it shares the same installer and
                // application state.
                return new EnvironmentNameViewModel(_installerState, _appState);
            }
        }

        public override async Task<bool> OnExitingNode(WizardDirection direction)
        {
            if (direction == WizardDirection.Forward)
            {
                // Even though CanGoNext already needs a selection, the check is repeated here;
                // after the notice, false refuses the forward exit.
                if (SelectedLanguage == null)
                {
                    await MessagePopup.Show(Localization.InstallerViewModel_MugenAttention,
                                            Localization.Messages_PleaseSelectALanguage,
                                            PopupButtons.Close,
                                            PopupIcon.Notice);
                    return false;
                }

                var selection = SelectedLanguage.SdkKey;

                // This default ignores product and language; First throws
                // InvalidOperationException when no non-recorder release shares a platform with
                // the environment.
                _installerState.NewEnvironmentDetails.Sdk =
                    _installerState.NewEnvironmentDetails.SDKOption.GetReleases()
                        .First(r => !r.RecorderOnly &&
                                    r.Platforms.Intersect(_installerState.NewEnvironmentDetails.Platforms).Any());

                // The preferred match also needs product membership and the name suffix. For
                // example, with the key English Document, a release named "SDK English Document "
                // passes once trimmed.
                var sdk = _installerState.NewEnvironmentDetails.SDKOption.GetReleases()
                    .Where(r => !r.RecorderOnly && 
                                InSelectedProduct(r) &&
                                r.Platforms.Intersect(_installerState.NewEnvironmentDetails.Platforms).Any())
                    .FirstOrDefault(r => r.Name.Trim().EndsWith(selection, StringComparison.InvariantCultureIgnoreCase));

                // The default stays in place when no release matches the language.
                if (sdk != null)
                {
                    _installerState.NewEnvironmentDetails.Sdk = sdk;
                }

                if (_installerState.NewEnvironmentDetails.Sdk == null)
                {
                    await MessagePopup.ShowError(string.Format(Localization.Messages_CouldNotFindASelection, SelectedLanguage.DisplayName));
                    return false;
                }
            }

            return true;
        }

        public override void OnNodeEntered(WizardDirection direction)
        {
            if (direction == WizardDirection.Forward)
            {
                // A forward entry clears any earlier choice so the user must pick again; a
                // backward entry keeps it.
                SelectedLanguage = null;
            }

            base.OnNodeEntered(direction);
        }

        private bool InSelectedProduct(IRelease release)
        {
            var details = _installerState.NewEnvironmentDetails;
            // A null Product means no product filter, so every release passes.
            return details.Product == null || details.Product.Releases.Contains(release);
        }
        
        public IEnumerable<DocumentationLanguage> GetAvailableLanguages()
        {
            // sdks is a deferred query: each foreach and each Contains call below enumerates it
            // again.
            IEnumerable<IRelease> sdks = _installerState.NewEnvironmentDetails.SDKOption.GetReleases()
                .Where(sdk => !sdk.RecorderOnly &&
                              sdk.Platforms.Intersect(
                                  _installerState.NewEnvironmentDetails.Platforms).Any());
            foreach (var sdk in sdks)
            {
                // An SDK counts only when the context holds some other non-recorder release in the
                // selected product that is not itself one of these SDKs and is compatible with it.
                if (_installerState.InstallerEngine.ActiveContext.Releases.Any(r => !r.RecorderOnly && 
                                                                                     InSelectedProduct(r) &&
                                                                                     !sdks.Contains(r) && 
                                                                                     r.IsCompatibleWith(sdk)))
                {
                    // SDKs whose names end with none of the three keys are dropped without a
                    // message.
                    var option = DocumentationLanguages.FirstOrDefault(dl => sdk.Name.Trim().EndsWith(dl.SdkKey, StringComparison.InvariantCultureIgnoreCase));

                    if (option != null)
                    {
                        yield return option;
                    }
                }
            }
        }

        #region -  Properties -

        /// <summary>
        /// Each read reruns GetAvailableLanguages, and so does HasNoDocumentation, so the list
        /// follows the current installer state.
        /// </summary>
        public IEnumerable<DocumentationLanguage> Languages
        {
            get { return GetAvailableLanguages(); }
        }

        public bool HasNoDocumentation
        {
            get { return !Languages.Any(); }
        }

        public DocumentationLanguage SelectedLanguage
        {
            get { return _selectedLanguage; }
            set { SetProperty(ref _selectedLanguage, value); }
        }
        #endregion

        #region -  Overrides -

        public override bool CanGoNext
        {
            get { return SelectedLanguage != null; }
        }

        public override string Header
        {
            get { return Localization.Labels_SDKVersion; }
        }

        public override string Instruction
        {
            get { return Localization.Instructions_DocumentationLanguage; }
        }

        public override string ViewTypeName
        {
            get { return "Cyletec.Mugen.Views.DocumentationLanguageView"; }
        }
        #endregion
    }
}
