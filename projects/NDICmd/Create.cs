/*
 * Creates a new environment by driving the new-environment wizard without a UI. DoCommand saves
 * the global state and the "Wizard:NewEnv" query to temp files. It then overwrites the default
 * environment's name and root and the wizard filter's platform, SDK and toolset, and runs the
 * wizard's create command. Finally it reloads both saved copies, so after the call these settings
 * hold what they held before.
 */
using System;
using System.IO;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.NDI.App.CommandLine;
using Unity;

namespace Cyletec.DevInterface.CommandLineApp
{
    [FullParticipationWith("CommandLineParser")]
    public sealed class Create
    {
        private IGlobalAppState _appState;
        private readonly QueryHolder _queryHolder;
        private readonly IUnityContainer _services;

        public Create(IGlobalAppState globalAppState, QueryHolder queryHolder, IUnityContainer services) : base()
        {
            _appState = globalAppState;
            _queryHolder = queryHolder;
            _services = services;
        }

        /// <summary>
        /// The environment root defaults to the process's current directory.
        /// </summary>
        public CommandOutput DoCommand(string envname, string platform, string toolset, string sdk)
        {
            string workingDir = Directory.GetCurrentDirectory();
            return DoCommand(envname, platform, toolset, sdk, workingDir);
        }

        public CommandOutput DoCommand(string envname, string platform, string toolset, string sdk, string root)
        {
            // Both saves must happen before anything below is changed, because the finally block
            // restores from these files.
            string saveToGSPath = Path.GetTempFileName();
            string saveToWizardPath = Path.GetTempFileName();

            _services.Resolve<SaveGS>().DoCommand(saveToGSPath);
            _services.Resolve<QueryEditorCommands>().Save("Wizard:NewEnv", saveToWizardPath);

            _appState.DefaultEnvironment.Name = envname;
            _appState.DefaultEnvironment.RootDir = root;


            // The wizard query's filter object is edited in place, so the create command reads
            // these values from it.
            var env = (mxCompats)_queryHolder.GetQueryByName("Wizard:NewEnv").UserEditableFilter.FilterObject;

            // Each argument is split into a family and an optional version; when the version part
            // is blank or whitespace, the selected release stays a new object with no version set.
            var sdkVer = new FamilyVersionParser(sdk);
            var tSetVer = new FamilyVersionParser(toolset);
            env.Platforms.Clear();
            env.Platforms.Add(platform);
            env.SDK = sdkVer.Family;
            env.ToolSet = tSetVer.Family;
            env.SelectedSDK = new mxReleaseNameVerOnly();
            if (!string.IsNullOrWhiteSpace(sdkVer.Version))
            {
                env.SelectedSDK.Version = sdkVer.Version;
            }
            env.SelectedToolSet = new mxReleaseNameVerOnly();
            if (!string.IsNullOrWhiteSpace(tSetVer.Version))
            {
                env.SelectedToolSet.Version = tSetVer.Version;
            }

            try
            {
                var results = _services.Resolve<EnvironmentMgrCommands>().CreateFromWizard();

                return results;
            }
            finally
            {
                // This restore runs even if CreateFromWizard throws; the temp files are left
                // behind.
                _services.Resolve<LoadGS>().DoCommand(saveToGSPath).Wait();
                // LoadGS is waited on, so the global state is fully restored before the wizard
                // query is reloaded.
                _services.Resolve<QueryEditorCommands>().Load("Wizard:NewEnv", saveToWizardPath);
            }
        }
    }
}
