/*
 * Runs the EnvMgr command that builds a new environment from the 'Wizard:NewEnv' query and the
 * state's default environment. CreateFromWizard checks its inputs one by one and stops at the
 * first problem, which Fail records as a single error report in the returned CommandOutput. Once
 * every check passes, Newest picks the SDK release and, when asked for, a toolset release. A fresh
 * installer engine then creates and selects the environment, marks the chosen releases on their
 * families, checks the EULA and runs the install. Success is confirmed by looking the new
 * environment up in the recorder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.DevInterface.CommandLineApp;
using Cyletec.Mugen;
using Cyletec.Mugen.Extensions;

namespace Cyletec.NDI.App.CommandLine
{
    /// <summary>
    /// Environment manager commands ('EnvMgr').
    /// </summary>
    [FullParticipationWith("CommandLineParser")]
    [NameAlias("EnvMgr")]
    public sealed class EnvironmentMgrCommands
    {
        private readonly IApplication _app;
        private readonly QueryHolder _queryHolder;

        public EnvironmentMgrCommands(IApplication app, QueryHolder queryHolder)
        {
            _app = app;
            _queryHolder = queryHolder;
        }

        /// <summary>
        /// Creates the environment the 'Wizard:NewEnv' record describes, named and placed by the
        /// state's DefaultEnvironment (Name, RootDir), and installs its SDK release (the newest
        /// for the platforms, or the version asked for) and, unless the toolset is the standard
        /// one, the toolset release that works with it.
        /// </summary>
        public CommandOutput CreateFromWizard()
        {
            var rc = new CommandOutput("EnvMgr CreateFromWizard");
            // The query's filter object must be an mxCompats; any other type throws
            // InvalidCastException here instead of producing a report.
            var wizard = (mxCompats)_queryHolder.GetQueryByName("Wizard:NewEnv").UserEditableFilter.FilterObject;
            var target = _app.GS.DefaultEnvironment;

            // The name is checked before the root, so when both are blank only the empty-name
            // error is reported.
            if (string.IsNullOrWhiteSpace(target.Name) || string.IsNullOrWhiteSpace(target.RootDir))
            {
                return Fail(rc, string.IsNullOrWhiteSpace(target.Name) ? Localization.Cmd2_GS_BadDefaultEnv_EmptyName : Localization.Cmd2_GS_BadDefaultEnv_EmptyRoot, Localization.Cmd2_GS_BadDefaultEnv_Help);
            }
            if (wizard.Platforms == null || !wizard.Platforms.Any())
            {
                return Fail(rc, Localization.Cmd2_EnvMgr_RequirePlatform_Error, Localization.Cmd2_EnvMgr_RequirePlatform_Help);
            }
            if (string.IsNullOrWhiteSpace(wizard.SDK))
            {
                return Fail(rc, Localization.Cmd2_EnvMgr_RequireSDK_Error, Localization.Cmd2_EnvMgr_RequireSDK_Help);
            }
            if (string.IsNullOrWhiteSpace(wizard.ToolSet))
            {
                return Fail(rc, Localization.Cmd2_EnvMgr_RequireToolset_Error, Localization.Cmd2_EnvMgr_RequireToolset_Help);
            }

            var ie = _app.CreateInstallerEngine();
            var context = ie.ActiveContext;

            // With RootDir "D:\Envs" and Name "Dev", path is "D:\Envs\Dev". An existing
            // environment at "d:\envs\dev" also blocks it, because the comparison ignores case.
            string path = Path.Combine(target.RootDir, target.Name);
            if (context.Environments.Any(e => string.Equals(e.GetInstallationPath(), path, StringComparison.OrdinalIgnoreCase)))
            {
                return Fail(rc, string.Format(Localization.Cmd2_EnvMgr_AlreadyEnvironment_Error, path), Localization.Cmd2_EnvMgr_AlreadyEnvironment_Help);
            }

            // One unknown platform name fails the whole command, and the report lists every known
            // platform name as a choice.
            var platforms = wizard.Platforms.Select(p => context.Platforms.GetByName(p)).ToList();
            if (platforms.Any(p => p == null))
            {
                return Fail(rc, Localization.Cmd2_EnvMgr_BadPlatform_Error, Localization.Cmd2_EnvMgr_BadPlatform_Help, context.Platforms.Select(p => p.Name));
            }

            // RecorderOnly options can neither be matched nor shown among the offered choices.
            var sdkOptions = context.SDKOptions().Where(o => !o.RecorderOnly).ToList();
            var sdkOption = sdkOptions.FirstOrDefault(o => string.Equals(o.Name, wizard.SDK, StringComparison.OrdinalIgnoreCase));
            if (sdkOption == null)
            {
                return Fail(rc, Localization.Cmd2_EnvMgr_BadSdkOption_Error, Localization.Cmd2_EnvMgr_BadSdkOption_Help, sdkOptions.Select(o => o.Name));
            }

            // The standard toolset (the GUI's "SDK only" choice) adds nothing to the SDK.
            IOption toolsetOption = null;
            // Either spelling of the standard toolset leaves toolsetOption null, so the toolset
            // release and its install steps below are skipped.
            if (!string.Equals(wizard.ToolSet, "Standard", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(wizard.ToolSet, Option.SdkOnlyOption.Name, StringComparison.OrdinalIgnoreCase))
            {
                var toolsetOptions = context.ToolsetOptions().Where(o => !o.RecorderOnly).ToList();
                toolsetOption = toolsetOptions.FirstOrDefault(o => string.Equals(o.Name, wizard.ToolSet, StringComparison.OrdinalIgnoreCase));
                if (toolsetOption == null)
                {
                    return Fail(rc, Localization.Cmd2_EnvMgr_BadToolOption_Error, Localization.Cmd2_EnvMgr_BadToolOption_Help, toolsetOptions.Select(o => o.Name));
                }
            }

            // A candidate must be an SDK and support every requested platform: asking for two
            // platforms rules out a release that lists only one. A null SelectedSDK removes the
            // version constraint.
            var sdk = Newest(sdkOption.GetReleases().Where(r => r.IsSDK && platforms.All(p => r.Platforms.Contains(p))), wizard.SelectedSDK?.Version);
            if (sdk == null)
            {
                return Fail(rc, Localization.Cmd2_EnvMgr_NoSDKs_Error, null);
            }

            IRelease toolset = null;
            if (toolsetOption != null)
            {
                // The toolset must work with the SDK just chosen, so the SDK has to be picked
                // first.
                toolset = Newest(toolsetOption.GetReleases().Where(r => r.IsCompatibleWithAny(new[] { sdk })), wizard.SelectedToolSet?.Version);
                if (toolset == null)
                {
                    return Fail(rc, Localization.Cmd2_EnvMgr_NoCompatSDKs_Error, Localization.Cmd2_EnvMgr_NoCompatSDKs_Help);
                }
            }

            var env = ie.CreateEnvironment(target.Name, target.RootDir, new[] { sdk });
            ie.SetEnvironment(env).ThrowIfFailure();
            // Where drops the null toolset when only the SDK is being installed.
            foreach (var release in new[] { sdk, toolset }.Where(r => r != null))
            {
                release.Family.ReleaseSelected = release;
            }

            // The plan is printed before the EULA check, so it still appears when that check ends
            // the command early.
            ie.InstallationSequenceByFamily.ForEach(f => rc.PrintedResults.Add(string.Format(Localization.Cmd2_Simple_Installing, f.Name, f.ReleaseSelected.Version)));
            // When this returns false the command returns rc without installing; any report comes
            // from IsEulaAccepted itself.
            if (!_app.IsEulaAccepted(ie, rc))
            {
                return rc;
            }

            // Wait blocks until the run ends and throws an AggregateException if the task faults.
            ie.RunAsync(false).Wait();
            // Success is judged only by the recorder knowing the environment id. A release that
            // did not complete still appears in the status lines below rather than as an error.
            if (!_app.Recorder.Environments.Any(e => e.Id == env.Id))
            {
                return Fail(rc, Localization.Cmd2_EnvMgr_CantCreateEnv_Error, Localization.Cmd2_EnvMgr_CantCreateEnv_Help);
            }
            rc.PrintedResults.Add(Localization.Cmd2_EnvMgr_CreatedEnv + ": " + path);
            foreach (var rel in ie.InstallationSequence)
            {
                rc.PrintedResults.Add($"{rel.DisplayName}...{rel.Status}");
            }
            return rc;
        }

        /// <summary>
        /// The release of that version, or without one the first in manifest order (the newest).
        /// </summary>
        static IRelease Newest(IEnumerable<IRelease> releases, string version)
        {
            // Options were filtered for RecorderOnly earlier; this filters the releases inside
            // them.
            releases = releases.Where(r => !r.RecorderOnly);
            if (!string.IsNullOrWhiteSpace(version))
            {
                // An exact, case-insensitive match with no range syntax; no match yields null,
                // which callers turn into a NoSDKs or NoCompatSDKs error.
                releases = releases.Where(r => string.Equals(r.Version, version, StringComparison.OrdinalIgnoreCase));
            }
            // The lowest Order wins. The cast throws when a release does not implement the
            // Common.Models interface.
            return releases.OrderBy(r => ((Cyletec.NDI.Common.Models.IRelease)r).Order).FirstOrDefault();
        }

        static CommandOutput Fail(CommandOutput rc, string error, string help, IEnumerable<string> choices = null)
        {
            // Returning the same rc lets each check end with "return Fail(...)". Choices, when
            // given, become the report's additional lines.
            var report = help == null ? new ErrorTextAndHelp(ProblemSeverity.Error, error) : new ErrorTextAndHelp(ProblemSeverity.Error, error, help);
            report.AdditionalInfo.AddRange(choices ?? Enumerable.Empty<string>());
            rc.Reports.Add(report);
            return rc;
        }
    }
}
