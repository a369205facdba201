/*
 * This wizard step finds a missing environment's folder on disk and ties the environment's record
 * to it. The Criteria object holds the search location and folder name, both starting from the
 * environment's recorded root and name. SearchAsync asks the environment service for candidate
 * folders under that location, keeps those whose last path segment matches the name, and
 * preselects the first. Going forward binds the selected path through the service and leads to
 * environment selection. If the service refuses the path, an error is shown and the wizard stays
 * on this step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    /// <summary>What the recovery search looks for: a folder of this name under this location.</summary>
    public class EnvironmentRecoverySearchCriteria
    {
        public string SearchLocation { get; set; }
        public string EnvironmentName { get; set; }
    }

    /// <summary>
    /// Recovery of a missing environment by searching the disk for its folder (it was moved or
    /// renamed outside the program). Going on ties the environment's record to the chosen folder.
    /// </summary>
    public class EnvironmentRecoverySearchViewModel : InstallerWizardControlViewModelBase
    {
        private readonly IEnvironmentService _environmentService;
        private readonly IEnvironmentInfo _environment;
        private IEnumerable<string> _foundPaths = Enumerable.Empty<string>();
        private string _selectedPath;
        private bool _searching;
        private ICommand _searchCommand;

        public EnvironmentRecoverySearchViewModel(IInstallerState installerState, IEnvironmentService environmentService)
            : base(installerState)
        {
            _environmentService = environmentService;
            _environment = installerState.SelectedEnvironmentInstance;
            // Both criteria values stay null when no environment instance is selected, so the user
            // must then type a location.
            Criteria = new EnvironmentRecoverySearchCriteria { SearchLocation = _environment?.Root, EnvironmentName = _environment?.Name };
        }

        public EnvironmentRecoverySearchCriteria Criteria { get; }

        public string SearchLocation
        {
            get => Criteria.SearchLocation;
            // The criteria class raises no notifications, so these wrappers write through to it
            // and notify the view themselves.
            set { Criteria.SearchLocation = value; OnPropertyChanged(); }
        }

        public string EnvironmentName
        {
            get => Criteria.EnvironmentName;
            set { Criteria.EnvironmentName = value; OnPropertyChanged(); }
        }

        /// <summary>The environment folders found by the last search.</summary>
        public IEnumerable<string> FoundPaths
        {
            get => _foundPaths;
            private set => SetProperty(ref _foundPaths, value);
        }

        public string SelectedPath
        {
            get => _selectedPath;
            set => SetProperty(ref _selectedPath, value);
        }

        public bool IsSearching
        {
            get => _searching;
            private set => SetProperty(ref _searching, value);
        }

        /// <summary>
        /// The command is built on first read, and its can-execute test is false while IsSearching
        /// is set.
        /// </summary>
        public ICommand SearchCommand => _searchCommand ?? (_searchCommand = new AsyncRelayCommand(SearchAsync, () => !IsSearching));

        /// <summary>
        /// Searches the location for the environment's folder (the service checks the folders it
        /// finds against the environment's tracking data); the name, when given, narrows the list.
        /// </summary>
        public async Task SearchAsync()
        {
            // An empty or nonexistent location is refused before the service is called.
            if (string.IsNullOrEmpty(SearchLocation) || !Directory.Exists(SearchLocation))
            {
                await PopupManager.ShowError(Localization.InstallerViewModel_InstallRootNotFound);
                return;
            }

            // The flag is set before the await and cleared in finally, so a throwing search still
            // gives back the search command and CanGoNext.
            IsSearching = true;
            try
            {
                // ToList reads the service's result once, so the filter and FirstOrDefault below
                // do not enumerate it again.
                var found = (await _environmentService.FindEnvironmentAsync(_environment, SearchLocation, CancellationToken.None)).ToList();
                // Only the last path segment is compared, ignoring case: with name "dev",
                // "D:\Envs\DEV" is kept and "D:\Envs\dev2" is dropped; an empty name keeps every
                // path.
                FoundPaths = string.IsNullOrEmpty(EnvironmentName)
                    ? found
                    : found.Where(p => string.Equals(Path.GetFileName(p), EnvironmentName, StringComparison.OrdinalIgnoreCase)).ToList();
                // This is null when nothing matched, which keeps CanGoNext false until another
                // search finds a folder.
                SelectedPath = FoundPaths.FirstOrDefault();
            }
            finally
            {
                IsSearching = false;
            }
        }

        public override string ViewTypeName => "Cyletec.Mugen.Views.EnvironmentRecoverySearchView";
        public override string Header => Localization.Labels_EnvironmentRecovery;
        public override bool CanGoNext => !IsSearching && !string.IsNullOrEmpty(SelectedPath);

        public override async Task<bool> OnExitingNode(WizardDirection direction)
        {
            if (direction == WizardDirection.Next && !ParentStateMachine.IsStartingOver)
            {
                // This runs only going forward and not while the machine is starting over; a false
                // result returns false and so keeps the wizard here.
                if (!_environmentService.AssociateEnvironment(_environment, SelectedPath))
                {
                    await PopupManager.ShowError(string.Format(Localization.InstallerViewModel_EnvironmentNotFound, _environment.Name));
                    return false;
                }
            }

            return await base.OnExitingNode(direction);
        }

        public override IMugenStateMachineNode GetNextStep()
        {
            // After the record is tied to its folder, the user goes back to choosing an
            // environment.
            return ViewModelFactory.GetWizardNode<SelectEnvironmentControlViewModel>();
        }
    }
}
