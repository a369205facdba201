/*
 * Implements two command-line operations on a development kit: listing the firmware versions each
 * discovery environment offers, and applying chosen versions per aspect. Both commands resolve the
 * kit through the shared app state and start one discovery task per environment on the hardware
 * engine. They wait for those tasks up to the configured number of seconds and use only tasks that
 * ran to completion. ListUpdates reports its findings as indented JSON plus an object result.
 * Update validates name/version pairs, picks one environment by name, runs an update for each
 * match and lists any aspects that matched nothing.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using Cyletec.NDI.Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Cyletec.DevInterface.CommandLineApp
{
    [FullParticipationWith("CommandLineParser")]
    [NameAlias("Kit")]
    public sealed class DevkitCommands
    {
        /// <summary>
        /// Supplies the devkit lookup, the discovery timeout in seconds, the interactive flag and
        /// the default devkit identifier used by both commands.
        /// </summary>
        private readonly IGlobalAppState _globalAppState;
        /// <summary>
        /// Its HardwareEngine runs both discovery and device updates, and the same instance is
        /// handed to the devkit lookup.
        /// </summary>
        private readonly HardwareMonitor _hardwareMonitor;

        public DevkitCommands(IGlobalAppState globalAppState, HardwareMonitor hardwareMonitor)
        {
            _globalAppState = globalAppState;
            _hardwareMonitor = hardwareMonitor;
        }

        /// <summary>
        /// This command line function returns the names of the different potential firmware versions available for the developement kit
        /// </summary>
        public CommandOutput ListUpdates()
        {
            var commandOutput = new CommandOutput("Devkit.ListUpdates");
            // On null the command returns its output from here, with nothing further added by this
            // method.
            var devkit = _globalAppState.GetDevkitFromGS(commandOutput, _hardwareMonitor);
            if (devkit == null)
            {
                return commandOutput;
            }

            var hardwareMonitor = _hardwareMonitor;
            var hardwareEngine = hardwareMonitor.HardwareEngine;
            var hardwareState = hardwareMonitor.HardwareState;

            var deviceVersions = hardwareEngine.DiscoverPotentialVersionsAsync(devkit, PluginMode.CmdLineEnabled);
            try
            {
                // WaitAll returns false after the timeout even while tasks still run, and throws
                // AggregateException when any task faulted or was cancelled; in both cases the
                // loop below judges each task only by its own status.
                Task.WaitAll(deviceVersions.ToArray(), new TimeSpan(0, 0, _globalAppState.SecondsBeforeTimeout));
            }
            catch (AggregateException)
            {
                // Environments whose discovery did not complete are skipped below.
            }

            var jsonList = new List<object>();
            // Counts environments whose discovery completed, not versions, so an environment that
            // completed with no groups still takes the JSON branch with an empty aspects list.
            var versionsFound = 0;
            foreach (var deviceVersion in deviceVersions)
            {
                if (deviceVersion.Status != TaskStatus.RanToCompletion)
                {
                    continue;
                }
                versionsFound++;

                var env = deviceVersion.Result.environment;
                var path = env.Root;

                var versions = HardwarePluginResultReflectionHelper.ReflectPotentialVersions(deviceVersion.Result);
                foreach (var possibleHardware in versions)
                {
                    // One entry per version group, tagged with the environment name and root so
                    // the same group offered by two environments stays distinguishable.
                    var wrapper = new { environment = env.Name, path = path, key = possibleHardware.GroupName, list = possibleHardware.ComboBoxVersionList };
                    jsonList.Add(wrapper);
                }
            }

            if (versionsFound == 0)
            {
                commandOutput.PrintedResults.Add(Localization.Cmd2_Devkit_NoUpdatesFound);
            }
            else
            {
                // The identifier comes from the app state's default devkit rather than from the
                // devkit variable resolved above.
                var results = new { ndasHardId = _globalAppState.DefaultDevkit.Identifier, aspects = jsonList };
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(results, Newtonsoft.Json.Formatting.Indented, CommandOutput.JsonSettings);
                commandOutput.PrintedResults.Add(json);
                commandOutput.ObjectResult = results;
            }
            return commandOutput;
        }

        /// <summary>
        /// This command line function will update the version for the given aspect for the given kit
        /// </summary>
        public CommandOutput Update(string envname, params string[] aspect_pairs)
        {
            var commandOutput = new CommandOutput("Devkit.Update");
            ((IDictionary<string, object>)commandOutput.ParametersUsed).Add("envname", envname);

            // A null array maps to -1 so it fails the same check as too few arguments. Four values
            // such as fpga 1.2 mcu 3.4 pass, while three give 3 & 1 == 1 and are rejected.
            var paramCount = aspect_pairs == null ? -1 : aspect_pairs.Length;
            if (paramCount < 2 || ((paramCount) & 1) == 1)
            {
                var error = Localization.Cmd2_Devkit_PairMissing_Error;
                var help = Localization.Cmd2_Devkit_PairMissing_Help;
                var report = new ErrorTextAndHelp(ProblemSeverity.Error, error, help);
                commandOutput.Reports.Add(report);
                return commandOutput;
            }

            // StringDictionary stores keys in lowercase, so the lowercased group names below match
            // whatever case was typed; its Add throws on a key repeated in any case.
            var versions = new StringDictionary();
            for (var i = 0; i < paramCount; i += 2)
            {
                ((IDictionary<string, object>)commandOutput.ParametersUsed).Add(aspect_pairs[i].ToLowerInvariant(), aspect_pairs[i + 1]);
                if (string.IsNullOrWhiteSpace(aspect_pairs[i]))
                {
                    // The reported index is the zero-based position in aspect_pairs, so an empty
                    // key in the second pair reports 2.
                    var error = string.Format(Localization.Cmd2_Devkit_Aspect_Error, i);
                    var help = Localization.Cmd2_Devkit_Aspect_EmptyKey_Help;
                    var report = new ErrorTextAndHelp(ProblemSeverity.Error, error, help);
                    commandOutput.Reports.Add(report);
                    return commandOutput;
                }
                if (string.IsNullOrWhiteSpace(aspect_pairs[i + 1]))
                {
                    var error = string.Format(Localization.Cmd2_Devkit_Aspect_Error, i + 1);
                    var help = Localization.Cmd2_Devkit_Aspect_EmptyValue_Help;
                    var report = new ErrorTextAndHelp(ProblemSeverity.Error, error, help);
                    commandOutput.Reports.Add(report);
                    return commandOutput;
                }
                versions.Add(aspect_pairs[i], aspect_pairs[i + 1]);
            }

            // The environment name is checked only after all pairs pass, so pair errors are
            // reported first.
            if (string.IsNullOrWhiteSpace(envname))
            {
                var report = new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Devkit_EnvEmpty_Error, Localization.Cmd2_Devkit_EnvEmpty_Help);
                commandOutput.Reports.Add(report);
                return commandOutput;
            }

            var devkit = _globalAppState.GetDevkitFromGS(commandOutput, _hardwareMonitor);
            if (devkit == null)
            {
                return commandOutput;
            }

            var hardwareMonitor = _hardwareMonitor;
            var hardwareEngine = hardwareMonitor.HardwareEngine;
            var hardwareState = hardwareMonitor.HardwareState;

            var deviceVersions = hardwareEngine.DiscoverPotentialVersionsAsync(devkit, PluginMode.CmdLineEnabled);
            commandOutput.PrintedResults.Add(Localization.Cmd2_Devkit_Update_Searching);
            var taskResult = false;
            try
            {
                // This result is later overwritten by each update's outcome and is not used before
                // then.
                taskResult = Task.WaitAll(deviceVersions.ToArray(), new TimeSpan(0, 0, _globalAppState.SecondsBeforeTimeout));
            }
            catch (AggregateException)
            {
                // Environments whose discovery did not complete are skipped below.
            }

            IList<PossibleHardwareConfiguration> hardwareVersions = null;
            foreach (var deviceVersion in deviceVersions)
            {
                if (deviceVersion.Status != TaskStatus.RanToCompletion)
                {
                    continue;
                }

                // Names compare case-insensitively and the first completed environment that
                // matches wins; only its groups are considered for updates.
                if (string.Compare(envname, deviceVersion.Result.environment.Name, ignoreCase:true) == 0)
                {
                    hardwareVersions = HardwarePluginResultReflectionHelper.ReflectPotentialVersions(deviceVersion.Result);
                    break;
                }
            }

            if (hardwareVersions == null || hardwareVersions.Count == 0)
            {
                var report = new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Devkit_CantFindUpdates_Error, Localization.Cmd2_Devkit_CantFindUpdates_Help);
                commandOutput.Reports.Add(report);
                return commandOutput;
            }

            // Per-aspect progress goes to standard output only in interactive mode; otherwise it
            // is discarded and PrintedResults holds just the searching, applying and complete
            // lines.
            var console = _globalAppState.InteractiveMode ? Console.Out : TextWriter.Null;
            commandOutput.PrintedResults.Add(Localization.Cmd2_Devkit_Update_Applying);
            object updatedPluginPotentialVersionObject = null;
            EnvironmentSearchCriteria updatedSourceEnvironment = null;
            foreach (var possibleHardware in hardwareVersions)
            {
                var groupName = possibleHardware.GroupName.ToLowerInvariant();
                // A later group with the same lowercased name is skipped once an earlier one
                // matched, because the matched key has been removed.
                if (!versions.ContainsKey(groupName) || possibleHardware.Versions == null || possibleHardware.Versions.Count == 0)
                {
                    continue;
                }

                foreach (var version in possibleHardware.Versions)
                {
                    if (!version.VersionString.Equals(versions[groupName], StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    // Removing the key marks the aspect done; the indexer then returns null for
                    // it, so no later version in this group matches, and keys left at the end are
                    // aspects that matched nothing.
                    versions.Remove(groupName);
                    console.WriteLine(Localization.Cmd2_Devkit_Aspect_Update, possibleHardware.GroupName, version.VersionString);
                    updatedPluginPotentialVersionObject = version.PluginPotentialVersionObject;
                    updatedSourceEnvironment = new EnvironmentSearchCriteria { Name = version.SourceEnvironmentName, Root = version.SourceEnvironmentRoot };

                    var devicePotentialVersion = new DevicePotentialVersion(devkit, updatedPluginPotentialVersionObject, updatedSourceEnvironment);
                    // Each matched aspect gets its own update built from that version's plugin
                    // object and source environment, so several aspects mean several updates run
                    // one after another.
                    var deviceOperation = hardwareEngine.UpdateDeviceAsync(devkit, devicePotentialVersion, optimizeForSerializedUpdates: false, mode: PluginMode.CmdLineEnabled);
                    // A fixed 35-minute limit per update, independent of SecondsBeforeTimeout.
                    var waitTime = new TimeSpan(0, 35, 00);
                    console.WriteLine(Localization.Cmd2_Devkit_Update_PleaseWait, waitTime.ToString());
                    try
                    {
                        // Wait returns false on timeout, and a faulted update's AggregateException
                        // is mapped to false; the outcome reaches only the console writer, not
                        // commandOutput.
                        taskResult = deviceOperation.Wait(waitTime);
                    }
                    catch (AggregateException)
                    {
                        taskResult = false;
                    }
                    console.WriteLine(taskResult ? Localization.Cmd2_Devkit_Success : Localization.Cmd2_Devkit_Failed);
                }
            }
            // Added whatever the individual updates returned.
            commandOutput.PrintedResults.Add(Localization.Cmd2_Devkit_Update_Complete);

            // Leftover keys are requested aspects that name no group in the chosen environment or
            // whose version matched none offered. They are listed in lowercase, followed by every
            // group name the environment offers.
            if (versions.Keys.Count > 0)
            {
                commandOutput.PrintedResults.Add(string.Empty);
                var badAspectMsg = string.Format(Localization.Cmd2_Devkit_Bad_Aspect);
                commandOutput.PrintedResults.Add(badAspectMsg);
                foreach (string badAspect in versions.Keys)
                {
                    commandOutput.PrintedResults.Add(string.Format("   {0}", badAspect));
                }
                commandOutput.PrintedResults.Add(string.Empty);
                commandOutput.PrintedResults.Add(string.Empty);
                commandOutput.PrintedResults.Add(Localization.Cmd2_Devkit_Aspect_Label);
                foreach (var potential in hardwareVersions)
                {
                    commandOutput.PrintedResults.Add(string.Format("   {0}", potential.GroupName));
                }
            }

            return commandOutput;
        }
    }
}
