using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Cyletec.Mugen.Collections;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Base of the package-selection pages: one <see cref="InstallationFamilyViewModel"/> per
    /// family of the installer engine's context, shown through a filtered, sorted view, with the
    /// "install all" and "upgrade all" batch commands.
    /// </summary>
    public abstract class ReleaseSelectionViewModel : WizardControlViewModelBase
    {
        protected readonly IInstallerState _InstallerState;
        private NDIObservableCollection<InstallationFamilyViewModel> _installationFamilies = new NDIObservableCollection<InstallationFamilyViewModel>();
        private ICollectionView _installationReleaseView;
        private ICommand _installAllCommand;
        private ICommand _upgradeAllCommand;
        private bool _unsafePackageSelectionEnabled;

        protected ReleaseSelectionViewModel(IInstallerState installerState, IAuthenticationService authentication, IMouseService mouseService)
        {
            _InstallerState = installerState ?? throw new ArgumentNullException(nameof(installerState));
        }

        /// <summary>
        /// True while a batch command changes many selections; the version combo boxes ignore the
        /// selection changes it causes.
        /// </summary>
        public static bool BatchExecution { get; private set; }

        protected IMugenContext ActiveContext => _InstallerState.InstallerEngine.ActiveContext;

        public NDIObservableCollection<InstallationFamilyViewModel> InstallationFamilies
        {
            get => _installationFamilies;
            set
            {
                if (SetProperty(ref _installationFamilies, value))
                {
                    _installationReleaseView = null;
                    OnPropertyChanged(nameof(InstallationReleaseView));
                }
            }
        }

        /// <summary>The families shown, filtered by <see cref="FilterInstallationReleasesByEnvironmentCompatibility"/>.</summary>
        public ICollectionView InstallationReleaseView =>
            _installationReleaseView ?? (_installationReleaseView = new ListCollectionView(InstallationFamilies)
            {
                CustomSort = new FamilyInstallationViewModelComparer(),
                Filter = FilterInstallationReleasesByEnvironmentCompatibility
            });

        /// <summary>Whether unsafe (incompatible) releases may be selected.</summary>
        public virtual bool UnsafePackageSelectionEnabled
        {
            get => _unsafePackageSelectionEnabled;
            set => SetProperty(ref _unsafePackageSelectionEnabled, value);
        }

        /// <summary>Which families the view shows; all by default.</summary>
        protected virtual bool FilterInstallationReleasesByEnvironmentCompatibility(object item)
        {
            return true;
        }

        /// <summary>Builds the view again over the current families.</summary>
        protected virtual void SetupEverything()
        {
            _installationReleaseView = null;
            OnPropertyChanged(nameof(InstallationReleaseView));
        }

        /// <summary>Tells every family view model to re-read its family.</summary>
        protected virtual void RefreshInterface()
        {
            InstallationFamilies.ToList().ForEach(f => f.RefreshVM());
        }

        public override void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);
            SetupEverything();
        }

        /// <summary>
        /// Selects the best release of every shown family (and its add-ons) that is neither
        /// installed nor has an action yet, parents before add-ons.
        /// </summary>
        public ICommand InstallAllCommand => _installAllCommand ?? (_installAllCommand = new RelayCommand(InstallAll));

        /// <summary>Selects the latest release of every family that has an upgrade.</summary>
        public ICommand UpgradeAllCommand => _upgradeAllCommand ?? (_upgradeAllCommand = new RelayCommand(UpgradeAll));

        public void InstallAll()
        {
            var shown = InstallationReleaseView.Cast<InstallationFamilyViewModel>().ToList();
            var families = shown.Concat(shown.SelectMany(f => f.AllAddOns).Where(a => a != null))
                .Distinct()
                .Where(f => f.InstallationFamily.FamilyCompatible && f.Action == InstallerAction.None && f.ReleaseInstalled == null)
                .OrderBy(f => f.InstallationFamily.DependencyDepth)
                .ToList();

            var failed = new List<string>();
            RunBatch(() =>
            {
                foreach (var family in families)
                {
                    if (!family.InstallationFamily.GetBestReleasesToInstall().ToList().Any(r => family.ChangeVersionSelected(r, false, true)))
                    {
                        failed.Add(family.Name);
                    }
                }
            });

            if (failed.Any())
            {
                PopupManager.ShowError(string.Format(Localization.Errors_SelectAllPackagesFailed, string.Join(", ", failed)));
            }
        }

        public void UpgradeAll()
        {
            RunBatch(() =>
            {
                foreach (var family in InstallationFamilies.Where(f => f.IsUpgradeAvailable).OrderBy(f => f.InstallationFamily.DependencyDepth).ToList())
                {
                    family.ChangeVersionSelected(family.LatestVersion, false);
                }
            });
        }

        private void RunBatch(Action action)
        {
            BatchExecution = true;
            try
            {
                action();
            }
            finally
            {
                BatchExecution = false;
                RefreshInterface();
            }
        }

        /// <summary>Order of the families in the view: SDKs first, then the family order, then the name.</summary>
        public class FamilyInstallationViewModelComparer : IComparer, IComparer<InstallationFamilyViewModel>
        {
            public int Compare(object x, object y) => Compare(x as InstallationFamilyViewModel, y as InstallationFamilyViewModel);

            public int Compare(InstallationFamilyViewModel x, InstallationFamilyViewModel y)
            {
                if (ReferenceEquals(x, y)) return 0;
                if (x == null) return -1;
                if (y == null) return 1;
                int result = y.ExperienceRelease.CompareTo(x.ExperienceRelease);
                if (result == 0) result = x.Order.CompareTo(y.Order);
                if (result == 0) result = string.Compare(x.Name, y.Name, StringComparison.CurrentCultureIgnoreCase);
                return result;
            }
        }
    }
}
