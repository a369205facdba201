/*
 * Starts installing one package release from a dashboard item. After authentication, it puts the
 * chosen environment and a new installer engine into the shared installer state, finds the family
 * and release named by the item's two arguments, selects that release, and moves the state machine
 * to the install-releases view. Each failed check throws a DashboardException with a localized
 * message. The state is written before the arguments are checked, so a rejected item still leaves
 * the new engine in place.
 */
using Cyletec.NDI.Core.AddIns.Dashboard;
using System.Linq;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    public class InstallReleaseDashboardLauncher : IDashboardLauncher
    {
        private readonly IMugenStateMachine _stateMachine;
        private readonly IInstallerState _installerState;
        private readonly IViewModelFactory _viewModelFactory;
        private readonly IAuthenticationService _authentication;
        private readonly ISessionManager _sessionManager;

        public InstallReleaseDashboardLauncher(
            IMugenStateMachine stateMachine,
            IInstallerState installerState,
            IViewModelFactory viewModelFactory,
            IAuthenticationService authentication,
            ISessionManager sessionManager)
        {
            _stateMachine = stateMachine;
            _installerState = installerState;
            _viewModelFactory = viewModelFactory;
            _authentication = authentication;
            _sessionManager = sessionManager;
        }

        public async Task LaunchAsync(DashboardItem item, IEnvironmentInfo environment)
        {
            var authenticated = await _authentication.EnsureAsync(false, false);
            // Nothing in the installer state is changed unless authentication succeeds.
            if (!authenticated) { throw new DashboardException(Localization.Errors_YouMustBeAuthenticatedToInstallAPackage); }

            _installerState.SelectedEnvironmentInstance = environment;
            _installerState.InstallerEngine = _sessionManager.Current.CreateInstallerEngine(null);
            // The engine gets its environment before its ActiveContext is read below.
            _installerState.InstallerEngine.SetEnvironment(environment);

            // Args must be exactly [familyName, version], for example ["Tools", "2.1"]; null, one
            // or three entries are rejected.
            if (item.Args == null || item.Args.Count != 2) { throw new DashboardException(Localization.Errors_ItemCommandParametersIncorrect); }

            var familyName = item.Args[0];
            var version = item.Args[1];

            // Names must match exactly, and the first matching family is used.
            var family = _installerState.InstallerEngine.ActiveContext.Families.FirstOrDefault(f => f.Name == familyName);
            if (family == null) { throw new DashboardException(string.Format(Localization.Errors_CouldNotFindFamily, familyName)); }

            var release = family.Releases.FirstOrDefault(r => r.Version == version);
            if (release == null) { throw new DashboardException(string.Format(Localization.Errors_CouldNotFindRelease, familyName, version)); }

            family.ReleaseSelected = release;
            // Action is read after the release is selected, so it reflects that release; None
            // counts as already installed.
            if (family.Action == InstallerAction.None)
            {
                throw new DashboardException(string.Format(Localization.Errors_PackageAlreadyInstalled, familyName, version));
            }

            // The result of TryGoToAsync is not checked.
            await _stateMachine.TryGoToAsync(_viewModelFactory.GetViewModel<InstallReleasesControlViewModel>());
        }
    }
}
