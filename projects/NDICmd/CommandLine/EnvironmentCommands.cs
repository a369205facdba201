using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.DevInterface.CommandLineApp;
using Cyletec.Mugen;

namespace Cyletec.NDI.App.CommandLine
{
    /// <summary>
    /// Environment work shared by commands (Delete). Ported from the older IEInstallMonitor onto
    /// the services of the container.
    /// </summary>
    public sealed class EnvironmentCommands
    {
        private readonly IApplication _app;
        private readonly IEnvironmentService _environmentService;

        public EnvironmentCommands(IApplication app, IEnvironmentService environmentService)
        {
            _app = app;
            _environmentService = environmentService;
        }

        /// <summary>
        /// Deletes the environment (recorder entry, tracked files, then its folder). When that
        /// is the last environment and the state says RemoveGlobalsAfterLastEnv, the global
        /// releases (not NDI components) are uninstalled first, while the environment's tracking
        /// that their install wrote is still there; a release that fails is reported as an error.
        /// </summary>
        public void DeleteEnvironment(CommandOutput rc, IEnvironmentInfo env, bool data_is_from_recorder)
        {
            IInstallerEngine engine = _app.CreateInstallerEngine();
            if (data_is_from_recorder)
            {
                var _env = env;
                env = engine.ActiveContext.Environments.Where(ex => ex.Name == _env.Name).FirstOrDefault();
            }

            engine.SetEnvironment(env).ThrowIfFailure();

            var path = env.GetInstallationPath();

            if (_app.GS.RemoveGlobalsAfterLastEnv && _app.Recorder.Environments.All(e => e.Id == env.Id))
            {
                var globals = engine.ActiveContext.Releases.Where(r => r.IsGlobal && r.InstallationRecorded && r.Family != null && !Cyletec.NDI.Common.Models.FamilyExtensions.IsNDIComponent(r.Family)).ToList();
                if (globals.Any())
                {
                    globals.ForEach(p => p.Family.Action = InstallerAction.Uninstall);
                    engine.InstallationSequenceByFamily.ForEach(f => rc.PrintedResults.Add(string.Format(Localization.Cmd2_Simple_Uninstalling, f.Name)));
                    engine.RunAsync(false).Wait();
                    foreach (var rel in engine.InstallationSequence.Where(r => r.Status != ReleaseInstallationStatus.Completed))
                    {
                        rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, $"{rel.DisplayName}...{rel.Status}"));
                    }
                }
            }

            rc.PrintedResults.Add(string.Format("Deleting [{0}]", path));

            _environmentService.DeleteEnvironmentAsync(env, CancellationToken.None, null).Wait();

            if (FileSystemUtils.DirectoryExists(path))
            {
                FileSystemUtils.SafeDirectoryDelete(path);

                if (FileSystemUtils.DirectoryExists(path))
                {
                    rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.InstallerViewModel_DeleteEnvironmentFailed));
                    if (FileSystemUtils.TryGetFilesInDirectory(path, false, out IEnumerable<string> files))
                    {
                        rc.PrintedResults.AddRange(files);
                    }
                    return;
                }
            }
        }
    }
}
