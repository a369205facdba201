/*
 * Runs one install command for a release, choosing the work by the command's handler kind:
 * built-in file operations, a cmd.exe invocation, an external executable, PowerShell scripts, or
 * registration of a dashboard group and item. A caller builds it from an environment (a name or a
 * tracking manager), the release and the command, may set Locations, TempLocation and
 * RollbackData, then calls Execute and afterwards reads Executed, Succeeded, ExitCode and the
 * captured output text. Every handler first evaluates the command's predicate; a false predicate
 * skips the work but still reports success. Paths and arguments are expanded against Locations,
 * the environment name, TempLocation and the package before use. Cancel only raises a flag and
 * cancels a token, and the running handler polls both about every 500 ms and records when the
 * cancellation really took effect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Cyletec.NDI.App.Utilities;
using Cyletec.NDI.Common;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Core.AddIns.Dashboard;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.ZarfLib;

using Cyletec.Zarf;
using Cyletec.Zarf.v1;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Holds the result of a single Execute call in Executed, Succeeded and ExitCode, so one
    /// instance serves one command.
    /// </summary>
    public class ZarfCommandProcessor : ICommandProcessor
    {
        #region Private Fields
        /// <summary>
        /// Name of the configuration section read lazily by ModifyLastWriteFileProperty.
        /// </summary>
        private const string ZarfInstallationSectionSettingsName = "zarfInstallationSettings";
        /// <summary>
        /// Key inside that section; its value must parse as a bool, otherwise last-write times are
        /// left alone.
        /// </summary>
        private const string ModifyFileLastWritePropertyDuringInstallation = "modifyFileLastWritePropertyDuringInstallation";

        /// <summary>
        /// Set by Cancel. The process and PowerShell paths clear it again once cancellation has
        /// taken effect, moving the state to cancelled.
        /// </summary>
        private bool cancelRequested;
        /// <summary>
        /// True only after a cancellation really stopped work: a killed process or a completed
        /// PowerShell stop. CheckResult turns it into a failure.
        /// </summary>
        private bool cancelled;
        /// <summary>
        /// Replaced with a fresh source before each unzip and rollback, so Cancel reaches the
        /// operation that is currently running.
        /// </summary>
        private CancellationTokenSource tokenSrc = new CancellationTokenSource();
        /// <summary>
        /// Serializes Execute calls. Cancel uses cancelLock instead, so it can run while Execute
        /// holds this lock.
        /// </summary>
        private object syncLock = new object();
        /// <summary>
        /// Collects error lines from child processes, PowerShell error records and rollback failure
        /// lists; exposed through ErrorOutputText.
        /// </summary>
        private StringBuilder errorOutSB = new StringBuilder();
        /// <summary>
        /// Collects standard output lines from child processes and PowerShell output objects;
        /// exposed through StandardOutputText.
        /// </summary>
        private StringBuilder stdOutSB = new StringBuilder();
        private object cancelLock = new object();
        /// <summary>
        /// Backing store for Locations; the setter checks that every directory exists before
        /// storing the map.
        /// </summary>
        private IDictionary<ZarfContentFolderId, string> locations;
        /// <summary>
        /// These three services are resolved once per instance at construction. Null services make
        /// IsCommandPredicateTrue treat every predicate as true.
        /// </summary>
        private IConfigurationService ConfigurationService
        {
            get;
        } = ServiceLocator.Get<IConfigurationService>();

        private INDIComponentManager ComponentManager
        {
            get;
        } = ServiceLocator.Get<INDIComponentManager>();

        private IRecorderService RecorderService
        {
            get;
        } = ServiceLocator.Get<IRecorderService>();
        #endregion Private Fields

        #region Construction
        /// <summary>
        /// Blocks parameterless construction from outside, so one of the validating constructors
        /// below is always used.
        /// </summary>
        private ZarfCommandProcessor()
        {
        }


        /// <summary>
        /// Builds a processor that has no tracking manager. The rollback commands then throw, and
        /// recordIfOn predicates evaluate to true.
        /// </summary>
        public ZarfCommandProcessor(string environment, IRelease package, Command command)
        {
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            // For an NDI component the environment name is the package install directory with the
            // NDI install token replaced by the entry assembly location; for any other package it
            // is the given environment string.
            if (package.Family != null && package.Family.IsNDIComponent())
            {
                FullEnvironmentName = Utils.TokenReplacement(package.InstallDirectory, Utils.NDIInstallDirToken, Utils.NDIEntryAssemblyLocation);
            }
            else
            {
                FullEnvironmentName = environment;
            }

            TrackingManager = null;
            Command = command;
            Package = package;
            Executed = false;
            Succeeded = false;
            Cancelled = false;
            dashboardService = ServiceLocator.Get<IDashboardService>();
        }

        /// <summary>
        /// Builds a processor tied to a tracking manager, which the rollback commands and the
        /// recordIfOn predicates need.
        /// </summary>
        public ZarfCommandProcessor(IEnvironmentTrackingManager trackingManager, IRelease package, Command command)
        {
            if (trackingManager == null)
            {
                throw new ArgumentNullException(nameof(trackingManager));
            }
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (package.Family != null && package.Family.IsNDIComponent())
            {
                FullEnvironmentName = Utils.TokenReplacement(package.InstallDirectory, Utils.NDIInstallDirToken, Utils.NDIEntryAssemblyLocation);
            }
            else
            {
                // Non-NDI packages take the environment name from the tracking manager rather than
                // from a string.
                FullEnvironmentName = trackingManager.FullEnvironmentName;
            }

            TrackingManager = trackingManager;
            Command = command;
            Package = package;
            Executed = false;
            Succeeded = false;
            Cancelled = false;
            dashboardService = ServiceLocator.Get<IDashboardService>();
        }
        #endregion Constuction

        #region ZarfCommandProcessor Properties
        /// <summary>
        /// Reads the setting into the static zarfAppSettings the first time it is needed, so every
        /// instance shares one copy. A missing section, a missing key or an unparsable value all
        /// yield false, because TryParse writes false on failure. For example "True" gives true and
        /// "yes" gives false.
        /// </summary>
        private bool ModifyLastWriteFileProperty
        {
            get
            {
                bool setLastWriteFilePropertyDuringInstallation = false;
                if (zarfAppSettings == null && ConfigurationService != null)
                {
                    zarfAppSettings = ConfigurationService.GetConfigurationSection(ZarfInstallationSectionSettingsName);
                }

                if (zarfAppSettings != null && zarfAppSettings.Any() && zarfAppSettings.ContainsKey(ModifyFileLastWritePropertyDuringInstallation))
                {
                    bool.TryParse(zarfAppSettings[ModifyFileLastWritePropertyDuringInstallation], out setLastWriteFilePropertyDuringInstallation);
                }

                return setLastWriteFilePropertyDuringInstallation;
            }
        }
        /// <summary>
        /// Rollback record consumed by uninstallCopiedFiles, which requires it, and by
        /// noRecoveryUninstallCopiedFiles, which passes it on as it is.
        /// </summary>
        public Zarf1NdiRollback RollbackData
        {
            get; set;
        }

        public IEnvironmentTrackingManager TrackingManager
        {
            get; private set;
        }

        /// <summary>
        /// Maps content folder ids to existing directories. It is used for argument expansion and,
        /// through ContentRoot, as the default working directory of child processes.
        /// </summary>
        public IDictionary<ZarfContentFolderId, string> Locations
        {
            get => locations;
            set
            {
                // Null is accepted and clears the map. RunProc then falls back to the process's
                // own default working directory.
                if(value == null)
                {
                    locations = null;
                    return;
                }

                // Every value must be a non-empty path to an existing directory. A single bad
                // entry throws and leaves the previous map in place.
                foreach (string location in value.Values)
                {
                    if (string.IsNullOrEmpty(location) || !Directory.Exists(location))
                    {
                        throw new ArgumentException(nameof(Locations));
                    }
                }
                locations = value;
            }
        }

        public string FullEnvironmentName
        {
            get; private set;
        }

        public IRelease Package
        {
            get; private set;
        }

        public bool Executed
        {
            get; private set;
        }

        /// <summary>
        /// Scratch folder that cleanTempDir recreates, unzip extracts into, and argument expansion
        /// can refer to.
        /// </summary>
        public string TempLocation
        {
            get; set;
        }

        public bool Succeeded
        {
            get; private set;
        }

        public Command Command
        {
            get; private set;
        }

        public bool Cancelled
        {
            get => cancelled;
            private set => cancelled = value;
        }
        #endregion

        #region ICommandProcessor

        #region Methods
        /// <summary>
        /// Checks the flags once without the lock and again inside it, so repeated or concurrent
        /// calls cancel the token only once. The call does not wait for the running work to stop.
        /// </summary>
        public void Cancel()
        {
            if (cancelRequested || cancelled)
            {
                return;
            }
            lock (cancelLock)
            {
                if (cancelRequested || cancelled)
                {
                    return;
                }

                cancelRequested = true;

                if (tokenSrc != null && !tokenSrc.IsCancellationRequested)
                {
                    tokenSrc.Cancel();
                }
            }
        }

        /// <summary>
        /// Runs the command with the handler that matches its kind.
        /// </summary>
        public void Execute()
        {
            // Refuses to start after a cancellation has been requested or completed, since both
            // flags stay set for the life of the instance unless the process or PowerShell path
            // clears cancelRequested.
            lock (syncLock)
            {
                if (cancelRequested || cancelled)
                {
                    throw new InvalidOperationException("cancelled");
                }

                // A handler kind that is not listed does nothing and leaves Executed and Succeeded
                // false.
                switch (Command.Handler)
                {
                    case Command.HandlerKind.internalCommand:
                        ExecuteInternalCommand();
                        break;

                    case Command.HandlerKind.externalCmd:
                        ExecuteExternalCmd();
                        break;

                    case Command.HandlerKind.externalExe:
                        ExecuteExternalExe();
                        break;

                    case Command.HandlerKind.powershell:
                        ExecutePowerShell();
                        break;

                    // All five dashboard kinds only register a dashboard entry here; the command
                    // itself is not run.
                    case Command.HandlerKind.dashboardRegistration:
                    case Command.HandlerKind.dashboardRegistrationInternalCommand:
                    case Command.HandlerKind.dashboardRegistrationExternalCmd:
                    case Command.HandlerKind.dashboardRegistrationPowershell:
                    case Command.HandlerKind.dashboardRegistrationExternalExe:
                        ExecuteDashboardRegistration();
                        break;
                }
            }
        }

        public string StandardOutputText
        {
            get => stdOutSB.ToString();
        }

        /// <summary>
        /// Set from the child process exit code by CleanProcess, or to -1 when failIfEntityExists
        /// finds an entity; otherwise it keeps its default of zero.
        /// </summary>
        public int ExitCode { get; private set; }

        public string ErrorOutputText
        {
            get => errorOutSB.ToString();
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised once per output line of a child process and once per PowerShell output object, on
        /// the thread that receives the data.
        /// </summary>
        public event InstallUtilities.MessageReportDelegate StandardOutput;

        public event InstallUtilities.MessageReportDelegate ErrorOutput;

        /// <summary>
        /// Passed through to unzip and to the tracking manager rollback calls for progress
        /// reporting.
        /// </summary>
        public event InstallUtilities.PercentageReportDelegate PercentageCompleted;
        #endregion Events

        #endregion ICommandProccessor

        #region Private methods

        /// <summary>
        /// Registers the command as a dashboard item under a group for this release instead of
        /// running it. The predicate is checked before Executed is set, so a skipped registration
        /// reports Executed false and Succeeded true.
        /// </summary>
        private void ExecuteDashboardRegistration()
        {
            if (!IsCommandPredicateTrue())
            {
                Executed = false;
                Succeeded = true;
                return; //return early
            }

            string dir = TempLocation;

            Succeeded = false;
            Executed = true;

            string tgroup = null;
            string gicon = null;
            string gen = null;
            string gja = null;
            string ten = null;
            string tja = null;


            tgroup = Command.DashboardDetails.GroupName;
            gicon = Command.DashboardDetails.Icon;

            // English and Japanese labels are optional. A missing culture key leaves the matching
            // text null in the group or item.
            if (Command.DashboardDetails.GroupDisplayName.ContainsKey("en"))
            {
                gen = Command.DashboardDetails.GroupDisplayName["en"];
            }

            if (Command.DashboardDetails.GroupDisplayName.ContainsKey("ja"))
            {
                gja = Command.DashboardDetails.GroupDisplayName["ja"];
            }

            if (Command.DashboardDetails.DisplayText.ContainsKey("en"))
            {
                ten = Command.DashboardDetails.DisplayText["en"];
            }

            if (Command.DashboardDetails.DisplayText.ContainsKey("ja"))
            {
                tja = Command.DashboardDetails.DisplayText["ja"];
            }

            string cpath = Command.CmdSpecifier;
            IList<string> args = Command.CmdArgs;
            string itype = string.Empty;

            // Strips the registration prefix so that the stored item type names the handler that
            // would run it. For example dashboardRegistrationPowershell is stored as "powershell",
            // while dashboardRegistration and dashboardRegistrationInternalCommand keep their own
            // names.
            switch (Command.Handler)
            {
                case Command.HandlerKind.dashboardRegistrationExternalCmd:
                    {
                        itype = Command.HandlerKind.externalCmd.ToString();
                    }
                    break;
                case Command.HandlerKind.dashboardRegistrationExternalExe:
                    {
                        itype = Command.HandlerKind.externalExe.ToString();
                    }
                    break;

                case Command.HandlerKind.dashboardRegistrationPowershell:
                    {
                        itype = Command.HandlerKind.powershell.ToString();
                    }
                    break;
                default:
                    {
                        itype = Command.Handler.ToString();
                    }
                    break;
            }

            DashboardGroup dashgroup = new DashboardGroup()
            {
                DisplayTextEn = gen,
                DisplayTextJa = gja,
                Icon = gicon,
                Name = tgroup
            };
            // The group is added first; the item below refers to it only by GroupName.
            dashboardService.AddGroupToRelease(dashgroup, Package);

            DashboardItem dashitem = new DashboardItem()
            {
                GroupName = tgroup,
                ItemType = itype,
                CmdSpecifier = cpath,
                Args = args,
                DisplayTextEn = ten,
                DisplayTextJa = tja,
                Release = Package,
                Id = Guid.NewGuid()
            };
            dashboardService.AddItemToRelease(dashitem, Package);

            // Succeeded is reached only when both service calls return without throwing.
            Succeeded = true;
        }

        /// <summary>
        /// Decides whether the command should run. A predicate that is alwaysTrue, has no
        /// arguments, or cannot be evaluated because a service or the tracking manager is missing
        /// counts as true. The False variants invert the lookup. For example, recordIfOnFalse with
        /// the GUID of an installed release gives a lookup of true, so the method returns false and
        /// the command is skipped.
        /// </summary>
        private bool IsCommandPredicateTrue()
        {
            bool result = true;
            bool inValidArgs = false;

            if (Command.Predicate == Command.PredicateKind.alwaysTrue ||
                Command.PredicateArgs == null ||
                Command.PredicateArgs.Count == 0 ||
                ComponentManager == null || RecorderService == null)
            {
                return true;
            }

            switch (Command.Predicate)
            {
                case Command.PredicateKind.recordIfNdiComponentInTrue:
                case Command.PredicateKind.recordIfNdiComponentInFalse:
                    // Only the first argument is used: the name of the NDI component whose active
                    // state is tested.
                    result = ComponentManager.IsComponentActive(Command.PredicateArgs[0]);
                    break;
                case Command.PredicateKind.recordIfOnTrue:
                case Command.PredicateKind.recordIfOnFalse:
                    if (TrackingManager == null)
                    {
                        return true;
                    }
                    else
                    {
                        // One argument must be a release GUID. Two arguments are passed as a
                        // string pair to the recorder service. Any other count, or an unparsable
                        // GUID, throws after the switch.
                        if (Command.PredicateArgs.Count == 1)
                        {
                            Guid releaseId;
                            if (Guid.TryParse(Command.PredicateArgs[0], out releaseId))
                            {
                                // NDI components are checked against the global NDI install
                                // record; other packages are checked within the tracking manager's
                                // environment.
                                if (Package.Family.IsNDIComponent())
                                {
                                    result = RecorderService.IsNDIComponentInstalled(releaseId);
                                }
                                else
                                {
                                    result = RecorderService.IsInstalled(releaseId, TrackingManager.EnvironmentInfo);
                                }
                            }
                            else
                            {
                                inValidArgs = true;
                            }
                        }
                        else if (Command.PredicateArgs.Count == 2)
                        {
                            if (Package.Family.IsNDIComponent())
                            {
                                result = RecorderService.IsNDIComponentInstalled(Command.PredicateArgs[0], Command.PredicateArgs[1]);
                            }
                            else
                            {
                                result = RecorderService.IsInstalled(Command.PredicateArgs[0], Command.PredicateArgs[1], TrackingManager.EnvironmentInfo);
                            }

                        }
                        else
                        {
                            inValidArgs = true;
                        }
                    }
                    break;
            }

            if (inValidArgs)
            {
                // The message names the first piece of the package, so Package.Pieces must contain
                // at least one entry for this error to be built.
                throw new InstallerException($"{string.Format(Localization.Installer_InvalidZarf, Package.Pieces[0].FileName)}");
            }
            if (Command.Predicate == Command.PredicateKind.recordIfNdiComponentInFalse || Command.Predicate == Command.PredicateKind.recordIfOnFalse)
            {
                return !result;
            }
            return result;
        }

        /// <summary>
        /// Runs one of the built-in operations named by CmdSpecifier. Succeeded starts false and
        /// each case sets it, so an unknown name, or a case that returns early, reports Executed
        /// true and Succeeded false. When the predicate is false, Executed is reset to false and
        /// Succeeded is set to true.
        /// </summary>
        private void ExecuteInternalCommand()
        {
            string dir = TempLocation;
            bool isSuccessful = false;

            Succeeded = false;
            Executed = true;

            if (!IsCommandPredicateTrue())
            {
                Executed = false;
                Succeeded = true;
                return; //return early
            }


            switch (Command.CmdSpecifier)
            {
                // Deletes and recreates TempLocation. The directory is only recreated after a
                // successful delete, so a TempLocation that is empty or does not exist yet leaves
                // Succeeded false.
                case "cleanTempDir":
                    if (!string.IsNullOrEmpty(dir))
                    {
                        if (Directory.Exists(dir))
                        {
                            isSuccessful = Utils.SafeDirectoryDelete(dir);
                        }
                        if (isSuccessful)
                        {
                            isSuccessful = Utils.SafeDirectoryCreate(dir);
                        }
                    }
                    if (!isSuccessful)
                    {
                        return; //return early
                    }
                    else
                    {
                        Succeeded = true;
                    }
                    break;

                case "deleteDir":
                    // Each argument is expanded to a path and may be quoted. Success requires
                    // every existing directory to be deleted, and an empty argument list succeeds.
                    List<string> fullPathDeleteDir = CommandExpander.ExpandAll(Locations, FullEnvironmentName, TempLocation, Package, Command.CmdArgs);
                    bool deleteDirSuccess = true;

                    foreach (var rawFullPath in fullPathDeleteDir)
                    {
                        string strippedFullPath = Utils.StripQuotes(rawFullPath);
                        isSuccessful = true;
                        if (Directory.Exists(strippedFullPath))
                        {
                            isSuccessful = Utils.SafeDirectoryDelete(strippedFullPath);
                        }
                        // A path that does not exist counts as success.
                        deleteDirSuccess &= isSuccessful;
                    }

                    Succeeded = deleteDirSuccess;
                    break;

                case "deleteFile":
                    // Same scheme as deleteDir but for files. Empty paths and missing files count
                    // as success, and one failed delete fails the whole command.
                    List<string> fullPathDeleteFile = CommandExpander.ExpandAll(Locations, FullEnvironmentName, TempLocation, Package, Command.CmdArgs);
                    bool deleteFileSuccess = true;

                    foreach (var rawFullPath in fullPathDeleteFile)
                    {
                        string strippedFullPath = Utils.StripQuotes(rawFullPath);
                        isSuccessful = true;
                        if (!string.IsNullOrEmpty(strippedFullPath))
                        {
                            if (File.Exists(strippedFullPath))
                            {
                                isSuccessful = Utils.SafeFileDelete(strippedFullPath, 1);
                            }
                        }
                        deleteFileSuccess &= isSuccessful;
                    }

                    Succeeded = deleteFileSuccess;
                    break;

                case "failIfEntityExists":
                    // Succeeds only when none of the expanded paths exists as a file or directory.
                    // ExitCode -1 tells callers that an entity was found.
                    List<string> fullPathEntExistCheck = CommandExpander.ExpandAll(Locations, FullEnvironmentName, TempLocation, Package, Command.CmdArgs);
                    bool failIfExistChecks = true;

                    foreach (var rawFullPath in fullPathEntExistCheck)
                    {
                        string strippedFullPath = Utils.StripQuotes(rawFullPath);
                        failIfExistChecks &= !Utils.SafeHDDEntityExistCheck(strippedFullPath);
                    }

                    Succeeded = failIfExistChecks;
                    if (Succeeded == false)
                    {
                        ExitCode = -1;
                        return; //return early
                    }
                    break;

                case "replacementCopy":
                case "mergeCopy":
                    // Exactly two arguments, source then destination, are required. Any other
                    // count returns with Succeeded false.
                    if (Command.CmdArgs == null || Command.CmdArgs.Count != 2)
                    {
                        return; //return early
                    }

                    // replacementCopy overwrites existing targets; mergeCopy keeps them.
                    bool forceOverwriteOn = false;
                    if (Command.CmdSpecifier == "replacementCopy")
                    {
                        forceOverwriteOn = true;
                    }
                    List<string> fullPaths = CommandExpander.ExpandAll(Locations, FullEnvironmentName, TempLocation, Package, Command.CmdArgs);
                    fullPaths[0] = Utils.StripQuotes(fullPaths[0]);
                    fullPaths[1] = Utils.StripQuotes(fullPaths[1]);

                    // A source file goes into the destination folder unless the destination
                    // already ends with the same file name, compared case-insensitively. For
                    // example, source C:\t\a.dll with destination C:\app copies to C:\app\a.dll,
                    // while destination C:\app\A.DLL is used as it is.
                    if (File.Exists(fullPaths[0]))
                    {
                        string fileName = Path.GetFileName(fullPaths[0]);
                        string dirName = Path.GetFileName(fullPaths[1]);
                        string copyTo = fullPaths[1];

                        if (!dirName.Equals(fileName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            copyTo = Path.Combine(fullPaths[1], fileName);
                        }

                        Succeeded = Utils.SafeFileCopy(fullPaths[0], copyTo, forceOverwriteOn);
                        // For mergeCopy a failed copy still succeeds when the target file already
                        // exists, because keeping the existing file is the intended result.
                        if (Succeeded == false && !forceOverwriteOn)
                        {
                            Succeeded = File.Exists(copyTo);
                        }
                    }
                    else if (Directory.Exists(fullPaths[0]))
                    {
                        // A source directory is copied with Utils.DirectoryCopy. An IOException
                        // with this particular HResult is rethrown to the caller; any other
                        // exception is swallowed and leaves Succeeded false. A source that is
                        // neither a file nor a directory also leaves Succeeded false.
                        try
                        {
                            Utils.DirectoryCopy(fullPaths[0], fullPaths[1], true, forceOverwriteOn);
                            Succeeded = true;
                        }
                        catch (IOException exp) when (exp.HResult == -2147024784)
                        {
                            throw;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    break;

                // Restores files from RollbackData through the tracking manager, and needs both.
                // Failed files are listed in ErrorOutputText under a header, one per line, and any
                // failure leaves Succeeded false.
                case "uninstallCopiedFiles":
                    Succeeded = false;
                    errorOutSB.Clear();
                    if (TrackingManager != null && RollbackData != null)
                    {
                        IList<string> failed = new List<string>();
                        // A fresh token source lets Cancel stop this rollback even if an earlier
                        // operation used the previous token.
                        tokenSrc = new CancellationTokenSource();

                        TrackingManager.TryRollbackFiles(RollbackData, Package, true, out failed, tokenSrc.Token, false, PercentageCompleted);

                        if (failed == null || failed.Count == 0)
                        {
                            Succeeded = true;
                        }
                        else
                        {
                            errorOutSB.Append(Localization.Installer_RollbackFailedFiles);
                            foreach (var failedFile in failed)
                            {
                                errorOutSB.Append(Environment.NewLine).Append(failedFile);
                            }
                        }
                    }
                    else
                    {
                        throw new InstallerException(Localization.Installer_CantUninstallWithoutRollbackOrTracking);
                    }

                    break;

                // Deletes the tracked files without restoring earlier versions. Only the tracking
                // manager is required; RollbackData is passed as it is, even when null. Failures
                // are reported the same way as for uninstallCopiedFiles.
                case "noRecoveryUninstallCopiedFiles":
                    Succeeded = false;
                    errorOutSB.Clear();
                    if (TrackingManager != null)
                    {
                        IList<string> failed = new List<string>();
                        tokenSrc = new CancellationTokenSource();

                        TrackingManager.TryDeleteFiles(RollbackData, Package, out failed, tokenSrc.Token, false , PercentageCompleted);

                        if (failed == null || failed.Count == 0)
                        {
                            Succeeded = true;
                        }
                        else
                        {
                            errorOutSB.Append(Localization.Installer_RollbackFailedFiles);
                            foreach (var failedFile in failed)
                            {
                                errorOutSB.Append(Environment.NewLine).Append(failedFile);
                            }
                        }
                    }
                    else
                    {
                        throw new InstallerException(Localization.Installer_CantUninstallWithoutRollbackOrTracking);
                    }

                    break;

                // Looks up an uninstall command through InstallUtilities.RegistryUninstall using
                // the first expanded argument, then runs it with the remaining non-empty arguments
                // appended. Succeeded is set only by RunProc through CheckResult, so a failed
                // lookup leaves it false.
                case "uninstallViaRegistryKey":
                    List<string> argList = CommandExpander.ExpandAll(Locations, FullEnvironmentName, TempLocation, Package, Command.CmdArgs);
                    if (argList == null || argList.Count == 0)
                    {
                        break;
                    }

                    string regString = InstallUtilities.RegistryUninstall(argList[0]);
                    if (!string.IsNullOrEmpty(regString))
                    {
                        string exePath = string.Empty;
                        string args = string.Empty;

                        Utils.SplitExecutableFromArgumentsInCommand(regString, out exePath, out args);
                        if (string.IsNullOrEmpty(exePath))
                        {
                            break;
                        }

                        // Extra arguments are appended with a single space each. For example,
                        // argList ["X", "", "/S"] appends " /S" to the arguments split off the
                        // looked-up command.
                        for (int i = 1; i < argList.Count; i++)
                        {
                            if (string.IsNullOrEmpty(argList[i]))
                            {
                                continue;
                            }
                            args = args + " " + argList[i];
                        }

                        RunProc(exePath, args, null, null);
                    }
                    break;

                case "unzip":
                    List<string> pathToZip = CommandExpander.ExpandAll(Locations, FullEnvironmentName, TempLocation, Package, Command.CmdArgs);
                    // Starts true, so an empty list, or paths where no file exists, still succeed;
                    // each existing zip can only turn it false.
                    Succeeded = true; //in case of emptypaths
                    foreach (var rawZipPath in pathToZip)
                    {
                        string strippedZipPath = Utils.StripQuotes(rawZipPath);
                        if (File.Exists(strippedZipPath))
                        {
                            try
                            {
                                tokenSrc = new CancellationTokenSource();
                                // Extracts into TempLocation. The returned task is started here,
                                // and the loop below waits for it in 500 ms steps, cancelling the
                                // token when Cancel has been requested.
                                Task task = InstallUtilities.UnzipFile(strippedZipPath, dir, 100, new decimal(100), PercentageCompleted, tokenSrc.Token, false);
                                task.Start();
                                // Once the token is cancelled, Wait throws
                                // OperationCanceledException. The general catch below logs it,
                                // marks failure and leaves the loop over the zip files.
                                while (!task.Wait(500, tokenSrc.Token))
                                {
                                    if (cancelRequested)
                                    {
                                        if (!tokenSrc.IsCancellationRequested)
                                        {
                                            tokenSrc.Cancel();
                                        }
                                    }
                                }

                                if (tokenSrc.IsCancellationRequested || !task.IsCompleted || task.IsFaulted)
                                {
                                    Succeeded = false;
                                }

                                // When the configuration asks for it, the last-write time of
                                // everything in TempLocation is set to the current time after each
                                // archive.
                                if(ModifyLastWriteFileProperty)
                                {
                                    Utils.SetAllLastWriteFileProperties(TempLocation, DateTime.Now);
                                }
                            }
                            catch (IOException exp) when (exp.HResult == -2147024784)
                            {
                                throw;
                            }
                            catch (Exception e)
                            {
                                Logger.Instance.Log(e, true);
                                Succeeded = false;
                                break;
                            }
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Runs the command through the system command interpreter with /c. CmdSpecifier is
        /// expanded and placed first as the script or command, followed by the expanded arguments.
        /// Missing arguments throw before the predicate is even evaluated.
        /// </summary>
        private void ExecuteExternalCmd()
        {
            if (Command.CmdArgs == null || Command.CmdArgs.Count == 0)
            {
                throw new ArgumentNullException("Command.CmdArgs");
            }

            if (!IsCommandPredicateTrue())
            {
                Executed = false;
                Succeeded = true;
                return; //early return
            }

            // Uses COMSPEC only when it names cmd.exe and falls back to plain cmd.exe otherwise,
            // so the /c syntax built below always fits the interpreter.
            string cmdDotEXE = CommandExpander.ExpandWindowsEnvironmentVariables("%COMSPEC%");
            if (string.IsNullOrEmpty(cmdDotEXE) || !cmdDotEXE.ToLowerInvariant().Contains("cmd.exe"))
            {
                cmdDotEXE = "cmd.exe";
            }
            string workingDirectory = CommandExpander.ExpandAll(locations, FullEnvironmentName, TempLocation, Package, Command.CmdSpecifier);
            List<string> args = CommandExpander.ExpandAll(Locations, FullEnvironmentName, TempLocation, Package, Command.CmdArgs);

            string stringArgs = string.Empty;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < args.Count; i++)
            {
                if (!string.IsNullOrEmpty(args[i]))
                {
                    string strippedArg = null;
                    // Arguments that contain a space after their first character are wrapped in
                    // quotes. For example, "b c" becomes "\"b c\"", while " x" and "abc" pass
                    // unchanged. Empty arguments are dropped.
                    if(args[i].IndexOf(' ')>0)
                    {
                        strippedArg = "\"" + args[i] + "\"";
                    }
                    else
                    {
                        strippedArg = args[i];
                    }
                    sb.Append(" ").Append(strippedArg);
                }
            }

            // For example, a CmdSpecifier that expands to C:\My Tools\run.bat with arguments a and
            // "b c" yields "/c " followed by the quotified path, a space, and then " a \"b c\"".
            if (!string.IsNullOrEmpty(workingDirectory))
            {
                workingDirectory = Utils.QuotifyPath(workingDirectory);
                stringArgs = workingDirectory +" "+ sb.ToString();
            }
            else
            {
                stringArgs = sb.ToString() ;
            }

            // The /c prefix is added only if the built string does not already start with it,
            // compared case-insensitively.
            if (!stringArgs.StartsWith("/c ", StringComparison.InvariantCultureIgnoreCase))
            {
                stringArgs = "/c " + stringArgs;
            }

            RunProc(cmdDotEXE, stringArgs, null, null);
        }

        /// <summary>
        /// Runs the expanded CmdSpecifier directly as an executable, with arguments quoted by the
        /// same rule as ExecuteExternalCmd. Empty arguments are kept here and add a single space
        /// each.
        /// </summary>
        private void ExecuteExternalExe()
        {
            if (!IsCommandPredicateTrue())
            {
                Executed = false;
                Succeeded = true;
                return; //early return
            }

            string exePath = CommandExpander.ExpandAll(Locations, FullEnvironmentName, TempLocation, Package, Command.CmdSpecifier);
            List<string> args = CommandExpander.ExpandAll(Locations, FullEnvironmentName, TempLocation, Package, Command.CmdArgs);

            StringBuilder sBuilder = new StringBuilder();
            foreach (var arg in args)
            {
                if (arg.IndexOf(' ') > 0)
                {
                    sBuilder.Append(" \"").Append(arg).Append("\"");
                }
                else
                {
                    sBuilder.Append(" ").Append(arg);
                }
            }

            RunProc(exePath, sBuilder.ToString(), null, null);
        }

        /// <summary>
        /// Runs the expanded arguments as PowerShell scripts inside this process. Output objects
        /// and error records are copied to the text buffers and events as they arrive, and the
        /// invocation is polled every 500 ms so that a Cancel request can stop it.
        /// </summary>
        private void ExecutePowerShell()
        {
            if (!IsCommandPredicateTrue())
            {
                Executed = false;
                Succeeded = true;
                return; //early return
            }

            using (PowerShell psInstance = PowerShell.Create())
            {
                List<string> args = CommandExpander.ExpandAll(Locations, FullEnvironmentName, TempLocation, Package, Command.CmdArgs);
                // With no arguments nothing runs, and Executed and Succeeded keep their previous
                // values.
                if (args == null || args.Count == 0)
                {
                    return;
                }

                string command = string.Empty;
                foreach (var arg in args)
                {
                    // An argument naming an existing .ps1 file contributes that file's contents;
                    // any other argument is used as script text. Each piece is added to the end of
                    // the same pipeline.
                    if (arg.ToLowerInvariant().Contains(".ps1") && File.Exists(arg))
                    {
                        // A PowerShell file 
                        command = File.ReadAllText(arg);
                    }
                    else
                    {
                        // A PowerShell script
                        command = arg;
                    }
                    psInstance.AddScript(command);
                }


                PSDataCollection<PSObject> outputCollection = new PSDataCollection<PSObject>();
                // This handler reads the error stream: it copies each new error record's details
                // message to ErrorOutputText and raises ErrorOutput.
                EventHandler<DataAddedEventArgs> stdOutAdded = delegate (object sender, DataAddedEventArgs e)
                {
                    if (e == null)
                    {
                        return;
                    }
                    ErrorRecord outputErrorRecord = (ErrorRecord)psInstance.Streams.Error[e.Index];
                    if (outputErrorRecord != null && outputErrorRecord.ErrorDetails != null)
                    {
                        string errorMessage = outputErrorRecord.ErrorDetails.Message;
                        errorOutSB.AppendLine(errorMessage);
                        if (ErrorOutput != null)
                        {
                            ErrorOutput(errorMessage);
                        }
                    }
                };

                // This handler reads the output collection: it copies each new object's text to
                // StandardOutputText and raises StandardOutput.
                EventHandler<DataAddedEventArgs> errorOutAdded = delegate (object sender, DataAddedEventArgs e)
                {
                    if (e == null)
                    {
                        return;
                    }
                    PSObject outputObj = outputCollection[e.Index];
                    if (outputObj != null && outputObj.BaseObject != null)
                    {
                        string message = outputObj.BaseObject.ToString();
                        stdOutSB.AppendLine(message);
                        if (StandardOutput != null)
                        {
                            StandardOutput(message);
                        }
                    }
                    return;
                };

                outputCollection.DataAdded += errorOutAdded;
                psInstance.Streams.Error.DataAdded += stdOutAdded;

                Executed = true;

                try
                {
                    DisableConsoleStandardOutputStream();

                    IAsyncResult asynResult = psInstance.BeginInvoke<PSObject, PSObject>(null, outputCollection);

                    // BeginStop is issued only once per request. Its callback sets cancelled,
                    // which ends the loop even if the invocation has not reported completion.
                    bool processingCancellation = false;
                    // Cancel request sent, while only stop invocation once
                    while (!asynResult.IsCompleted && !cancelled)
                    {
                        Thread.Sleep(500);
                        if (cancelRequested && !processingCancellation)
                        {
                            processingCancellation = true;
                            AsyncCallback stopCallBack = new AsyncCallback((ar) =>
                            {
                                cancelRequested = false;
                                cancelled = true;
                                processingCancellation = false;
                                return;
                            });
                            psInstance.BeginStop(stopCallBack, null);
                        }
                    }
                    // A terminating error is thrown by EndInvoke, and errors written to the error
                    // stream set HadErrors; both leave Succeeded false, as does a cancellation.
                    if (!cancelled)
                    {
                        try
                        {
                            psInstance.EndInvoke(asynResult);
                            // HadErrors is true when any record reached the error stream, so a
                            // script that writes a non-terminating error fails the command.
                            Succeeded = !psInstance.HadErrors;
                        }
                        catch (RuntimeException e)
                        {
                            errorOutSB.AppendLine(e.Message);
                            if (ErrorOutput != null)
                            {
                                ErrorOutput(e.Message);
                            }
                            Succeeded = false;
                        }
                    }
                }
                finally
                {
                    // Console output is restored and both handlers are detached even when
                    // EndInvoke or the stop throws.
                    EnableConsoleStardardOutputStream();
                    outputCollection.DataAdded -= errorOutAdded;
                    psInstance.Streams.Error.DataAdded -= stdOutAdded;
                }
            }
        }

        /// <summary>
        /// Builds a hidden process with both output streams redirected to the data handlers.
        /// UseShellExecute must be false for the redirection and the environment variable overrides
        /// to work. A null starting directory leaves the working directory to the process default.
        /// </summary>
        private Process CreateProcess(string exe, string args, IDictionary<string, string> windowsEnvironmentVariables, string startingDirectory)
        {
            Process p = new Process();
            ProcessStartInfo pInfo = new ProcessStartInfo(exe);
            pInfo.WorkingDirectory = startingDirectory;
            pInfo.Arguments = args;
            pInfo.ErrorDialog = false;
            pInfo.UseShellExecute = false;
            pInfo.RedirectStandardOutput = true;
            pInfo.RedirectStandardError = true;
            pInfo.CreateNoWindow = true;
            p.OutputDataReceived += new DataReceivedEventHandler(proc_OutputDataReceived);
            p.ErrorDataReceived += new DataReceivedEventHandler(proc_ErrorDataReceived);

            if (windowsEnvironmentVariables != null && windowsEnvironmentVariables.Count > 0)
            {
                foreach (var pair in windowsEnvironmentVariables)
                {
                    pInfo.EnvironmentVariables[pair.Key] = pair.Value;
                }
            }

            p.StartInfo = pInfo;
            return p;
        }

        /// <summary>
        /// Reads the exit code before Close, because Close releases the process information that
        /// ExitCode needs. The handlers are removed with new delegate instances, which compare
        /// equal to the ones added because they wrap the same method on the same object.
        /// </summary>
        private void CleanProcess(Process process)
        {
            if (process == null)
            {
                return;
            }
            ExitCode = process.ExitCode;
            process.OutputDataReceived -= new DataReceivedEventHandler(proc_OutputDataReceived);
            process.ErrorDataReceived -= new DataReceivedEventHandler(proc_ErrorDataReceived);
            process.Close();
            process = null;
        }

        /// <summary>
        /// Discards anything written through Console in this process while a child process or
        /// script runs.
        /// </summary>
        private void DisableConsoleStandardOutputStream()
        {
            Console.SetOut(new StreamWriter(Stream.Null));
        }

        /// <summary>
        /// Restores Console output with a new writer over the standard output stream; AutoFlush
        /// makes each write appear immediately.
        /// </summary>
        private void EnableConsoleStardardOutputStream()
        {
            StreamWriter output = new StreamWriter(Console.OpenStandardOutput());
            output.AutoFlush = true;
            Console.SetOut(output);
        }

        /// <summary>
        /// Marks the cancellation as done before killing the process, so CheckResult reports
        /// failure. Exceptions thrown when the process has already exited or cannot be stopped are
        /// ignored.
        /// </summary>
        private void KillProcess(Process process)
        {
            try
            {
                cancelRequested = false;
                cancelled = true;
                process.CancelOutputRead();
                process.CancelErrorRead();
                if (!process.HasExited)
                {
                    process.Kill();
                }
            }
            catch (Win32Exception)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Polls every 500 ms so a Cancel request can kill the process. The final WaitForExit
        /// without a timeout waits until the asynchronous output handlers have received all
        /// redirected output.
        /// </summary>
        private void WaitForProcExit(Process process)
        {
            while (!process.WaitForExit(500))
            {
                if (cancelRequested)
                {
                    KillProcess(process);
                }
            }
            process.WaitForExit();
        }

        /// <summary>
        /// Runs the process to completion and then sets Succeeded through CheckResult. Executed is
        /// set before Start, so a process that fails to start reports Executed true, Succeeded
        /// false, and throws to the caller.
        /// </summary>
        private void RunProc(string program, string args, IDictionary<string, string> windowsEnvironmentVariables, string startingDirectory = null)
        {
            if (string.IsNullOrEmpty(startingDirectory) && Locations != null)
            {
                // Without an explicit directory the child starts in the ContentRoot location, so
                // Locations must contain that key whenever it is set.
                startingDirectory = Locations[ZarfContentFolderId.ContentRoot];
            }

            try
            {
                Process proc = CreateProcess(program, args, windowsEnvironmentVariables, startingDirectory);
                Executed = true;
                DisableConsoleStandardOutputStream();
                proc.Start();
                proc.BeginErrorReadLine();
                proc.BeginOutputReadLine();
                WaitForProcExit(proc);
                CleanProcess(proc);

                CheckResult();
            }
            finally
            {
                EnableConsoleStardardOutputStream();
            }
        }

        /// <summary>
        /// A completed cancellation always fails. With no success codes listed, any exit code
        /// succeeds; otherwise the exit code must be in the list. For example, codes {0, 2} accept
        /// an exit code of 2 and reject 5.
        /// </summary>
        private void CheckResult()
        {
            if (cancelled)
            {
                Succeeded = false;
                return;
            }
            if (Command.SuccessReturnCodes == null || Command.SuccessReturnCodes.Count == 0)
            {
                Succeeded = true;
                return;
            }
            if (Command.SuccessReturnCodes.Contains(ExitCode))
            {
                Succeeded = true;
                return;
            }
            else
            {
                Succeeded = false;
                return;
            }
        }

        /// <summary>
        /// The last event after the stream closes carries null Data, which adds an empty line to
        /// ErrorOutputText and is passed on to subscribers as null.
        /// </summary>
        private void proc_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            errorOutSB.AppendLine(e.Data);
            if (ErrorOutput != null)
            {
                ErrorOutput(e.Data);
            }
        }

        /// <summary>
        /// Handles standard output the same way as proc_ErrorDataReceived handles errors, including
        /// the final event with null Data.
        /// </summary>
        private void proc_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            stdOutSB.AppendLine(e.Data);
            if (StandardOutput != null)
            {
                StandardOutput(e.Data);
            }
        }

        #endregion Private methods


        /// <summary>
        /// Static, so the configuration section is read once and then shared by every processor in
        /// the process.
        /// </summary>
        private static Dictionary<string, string> zarfAppSettings;

        private readonly IDashboardService dashboardService;
    }
}
