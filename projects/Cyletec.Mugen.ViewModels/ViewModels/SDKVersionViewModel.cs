using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Wizard step "SDK version" of the new-environment flows: lists, per SDK family of the SDK
    /// option chosen on the previous step, the releases for the chosen platform (and product). A
    /// release that the chosen toolset does not support is shown disabled. The selected release
    /// becomes the new environment's SDK.
    /// </summary>
    public class SDKVersionViewModel : InstallerWizardControlViewModelBase
    {
        private IList<SdkFamily> _families = new List<SdkFamily>();

        public SDKVersionViewModel(IInstallerState installerState)
            : base(installerState)
        {
        }

        /// <summary>One SDK family with its selectable releases.</summary>
        public class SdkFamily
        {
            public IFamily Family { get; set; }
            public string Name => Family.Name;
            public IList<SelectableItem<IRelease>> Versions { get; set; }
        }

        public IList<SdkFamily> Families
        {
            get => _families;
            private set => SetProperty(ref _families, value);
        }

        public IRelease SelectedVersion => Families.SelectMany(f => f.Versions).SelectedItem();

        public override string ViewTypeName => "Cyletec.Mugen.Views.SDKVersionView";

        public override string Header => Localization.Labels_SDKVersion;

        public override bool CanGoNext => Families.SelectMany(f => f.Versions).Any(v => v.IsSelected && v.IsEnabled);

        /// <summary>
        /// A megazarf has no environment-name step (the export step asked for name and root), so it
        /// goes on to the bundles.
        /// </summary>
        public override IMugenStateMachineNode GetNextStep()
        {
            if (AppContext.MegazarfMode == MegazarfMode.Export)
            {
                return ViewModelFactory.GetWizardNode<BundleSelectionViewModel>();
            }

            return ViewModelFactory.GetWizardNode<EnvironmentNameViewModel>();
        }

        /// <summary>
        /// Coming forward, the lists are built again from the details of the previous step; the
        /// newest supported release of the first family is preselected.
        /// </summary>
        public override async Task<bool> OnEnteringNode(WizardDirection direction)
        {
            if (direction == WizardDirection.Next)
            {
                var details = InstallerState.NewEnvironmentDetails;
                var toolsetReleases = details.ToolsetOption?.GetReleases().Where(r => !r.RecorderOnly).ToList();

                Families = details.SDKOption == null ? new List<SdkFamily>() : details.SDKOption.GetFamilies(true)
                    .Select(f => new SdkFamily
                    {
                        Family = f,
                        Versions = f.Releases
                            .Where(r => !r.RecorderOnly && details.Platforms.Intersect(r.Platforms).Any())
                            .Where(r => details.Product == null || details.Product.Releases.Contains(r))
                            .Select(r => new SelectableItem<IRelease>(r)
                            {
                                IsEnabled = toolsetReleases == null || toolsetReleases.Any(t => t.IsCompatibleWith(r))
                            })
                            .ToList()
                    })
                    .Where(f => f.Versions.Any())
                    .ToList();

                var preselect = Families.Select(f => f.Versions.FirstOrDefault(v => v.IsEnabled && v.Item == f.Family.LatestRelease)
                                                     ?? f.Versions.FirstOrDefault(v => v.IsEnabled))
                                        .FirstOrDefault(v => v != null);
                if (preselect != null)
                {
                    preselect.IsSelected = true;
                }

                if (!Families.Any())
                {
                    await MessageDispatcher.Show(Localization.InstallerViewModel_MugenAttention,
                        Localization.InstallerViewModel_NoExperiencesInManifest, PopupButtons.OK, PopupIcon.Warning);
                    return false;
                }
            }

            return await base.OnEnteringNode(direction);
        }

        /// <summary>Going on, the selected release becomes the SDK of the new environment.</summary>
        public override Task<bool> OnExitingNode(WizardDirection direction)
        {
            if (direction == WizardDirection.Next)
            {
                InstallerState.NewEnvironmentDetails.Sdk = Families.SelectMany(f => f.Versions).FirstOrDefault(v => v.IsSelected && v.IsEnabled)?.Item;
                if (InstallerState.NewEnvironmentDetails.Sdk == null)
                {
                    return Task.FromResult(false);
                }
            }

            return base.OnExitingNode(direction);
        }
    }
}
