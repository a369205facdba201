/*
 * Runs one install-package command, chosen by its handler kind, in one of four ways: as a built-in
 * file operation, as a cmd.exe or direct process launch, as a PowerShell script, or as a dashboard
 * registration. A caller binds the environment, package, command and cancellation token through
 * one of the Initialize overloads, may set Locations, TempLocation and RollbackData, and then
 * calls Execute, which dispatches under a lock. Each path first evaluates the command's predicate,
 * and a false predicate leaves the command not executed but successful. Paths and arguments are
 * expanded by CommandExpander from Locations, FullEnvironmentName, TempLocation and Package.
 * Child-process and PowerShell output builds up in two string builders and is also forwarded
 * through events, while Executed, Succeeded and ExitCode report the outcome.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;
using System.Management.Automation;
using System.Threading;
using System.Security.Permissions;
using System.Text;
using Ionic.Zlib;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.UI;
using Unity;
using Cyletec.Zarf.v1;
using RollbackZarf = Cyletec.Zarf.v1.Zarf1NdiRollback;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Core.AddIns.Dashboard;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Holds per-command state between Initialize and Execute, so one instance handles one command
    /// at a time; calling Initialize again rebinds it for the next command.
    /// </summary>
    public class ZarfCommandProcessor : ICommandProcessor
    {
        #region Instance Variables
        /// <summary>
        /// Stored by Initialize and checked when Execute starts, inside the process and PowerShell
        /// polling loops, during unzip, and again in CheckResult.
        /// </summary>
        private CancellationToken _cancellationToken;
        /// <summary>
        /// Backing field for Locations; null is allowed and makes RunProc fall back to the
        /// process's default working directory.
        /// </summary>
        private IDictionary<ZarfContentFolderId, string> locations;
        /// <summary>
        /// Collects error lines from child processes, PowerShell and rollback failures; only the
        /// two uninstall specifiers clear it, so text otherwise accumulates across executions on
        /// the same instance.
        /// </summary>
        private StringBuilder errorOutSB = new StringBuilder();
        /// <summary>
        /// Collects standard output lines from child processes and PowerShell; nothing in this
        /// class clears it, so later executions append to earlier text.
        /// </summary>
        private StringBuilder stdOutSB = new StringBuilder();
        #endregion

        #region Instance Properties

        /// <summary>
        /// Passed to the tracking manager by the uninstall specifiers; "uninstallCopiedFiles"
        /// refuses to run while it is null, but "noRecoveryUninstallCopiedFiles" passes it through
        /// even when null.
        /// </summary>
        public Zarf1NdiRollback RollbackData { get; set; }

        /// <summary>
        /// Set only by the tracking-manager overload of Initialize; while null, the IsInstalled
        /// predicates evaluate to true and both uninstall specifiers throw InstallerException.
        /// </summary>
        public IEnvironmentTrackingManager TrackingManager { get; private set; }

        /// <summary>
        /// Maps each content folder id to a directory; RunProc uses the Content entry as the
        /// default working directory.
        /// </summary>
        public IDictionary<ZarfContentFolderId, string> Locations
        {
            get
            {
                return locations;
            }
            set
            {
                // A null value is accepted without validation and clears the mapping.
                if (value == null)
                {
                    locations = null;
                }
                else
                {
                    // Every path must be non-empty and exist on disk; the first bad one throws
                    // before the assignment below, so the previous mapping stays in place, and an
                    // empty dictionary passes.
                    foreach (var p in value.Values)
                    {
                        if (string.IsNullOrEmpty(p) || !FileSystemUtils.DirectoryExists(p))
                        {
                            throw new ArgumentException("Locations");
                        }
                    }
                    locations = value;
                }
            }
        }

        /// <summary>
        /// For packages of an NDI component family this is the package install directory with the
        /// install-dir token replaced by the entry assembly location; otherwise it is the given or
        /// tracked environment name.
        /// </summary>
        public string FullEnvironmentName { get; private set; }

        public IRelease Package { get; private set; }

        /// <summary>
        /// True once a handler has actually started its work; a false predicate resets it to false
        /// even though Succeeded is true.
        /// </summary>
        public bool Executed { get; private set; }

        /// <summary>
        /// Scratch folder: the target of "cleanTempDir", the destination of "unzip", and an input
        /// to every CommandExpander call.
        /// </summary>
        public string TempLocation { get; set; }

        /// <summary>
        /// Reset to false by Initialize and set by each handler; a false predicate counts as
        /// success.
        /// </summary>
        public bool Succeeded { get; private set; }

        public Command Command { get; private set; }

        /// <summary>
        /// Serializes Execute calls on the same instance so that two commands cannot interleave the
        /// shared state and output buffers.
        /// </summary>
        private object syncLock = new object();

        /// <summary>
        /// Reflects only the token; it does not tell whether the command was stopped part-way or
        /// never started.
        /// </summary>
        public bool Cancelled
        {
            get
            {
                return _cancellationToken.IsCancellationRequested;
            }
        }

        private readonly IDashboardService _dashboardService;
        /// <summary>
        /// When either this or RecorderService is null, IsCommandPredicateTrue treats every
        /// predicate as satisfied.
        /// </summary>
        private INDIComponentManager ComponentManager { get; }
        private IRecorderService RecorderService { get; }

        /// <summary>
        /// Returns a snapshot of everything appended so far, including output from earlier
        /// executions on this instance.
        /// </summary>
        public string StandardOutputText
        {
            get
            {
                return stdOutSB.ToString();
            }
        }

        /// <summary>
        /// Set from the child process in CleanProcess, or to -1 when "failIfEntityExists" finds an
        /// entity; other paths leave the previous value in place.
        /// </summary>
        public int ExitCode { get; private set; }

        public string ErrorOutputText
        {
            get
            {
                return errorOutSB.ToString();
            }
        }

        #endregion

        #region Instance Events

        /// <summary>
        /// Raised once per captured output line; for child processes it fires from the Process
        /// asynchronous read callbacks, so handlers can run on threads other than the one calling
        /// Execute.
        /// </summary>
        public event InstallUtilities.MessageReportDelegate StandardOutput;
        /// <summary>
        /// Raised for each error line, PowerShell error record with details, or PowerShell runtime
        /// exception message.
        /// </summary>
        public event InstallUtilities.MessageReportDelegate ErrorOutput;
        /// <summary>
        /// Never raised by this class; it is only handed to the tracking manager's rollback and
        /// delete calls so progress can be reported from there.
        /// </summary>
        public event InstallUtilities.PercentageReportDelegate PercentageCompleted;

        #endregion

        #region Instance Methods

        /// <summary>
        /// Only stores the dependencies; the dashboard service is used only for the
        /// RegisterInDashboardAs handlers, and the other two are used only for predicate checks.
        /// </summary>
        public ZarfCommandProcessor(INDIComponentManager componentManager, IRecorderService recorderService, IDashboardService dashboardService)
        {
            this.ComponentManager = componentManager;
            this.RecorderService = recorderService;
            this._dashboardService = dashboardService;
        }

        /// <summary>
        /// Binds a plain environment name; environment and command must be non-null, and so must
        /// package because its Family is read. Output buffers and ExitCode are not reset here.
        /// </summary>
        public void Initialize(string environment, IRelease package, Command command, CancellationToken cancellationToken)
        {
            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            if (package.Family != null && package.Family.IsNDIComponent())
            {
                this.FullEnvironmentName = Utils.TokenReplacement(package.InstallDirectory, Utils.NDIInstallDirToken, Utils.NDIEntryAssemblyLocation);
            }
            else
            {
                this.FullEnvironmentName = environment;
            }
            // Clearing the tracking manager makes the IsInstalled predicates short-circuit to true
            // and makes the uninstall specifiers throw.
            this.TrackingManager = null;
            this.Command = command;
            this.Package = package;
            this.Executed = false;
            this.Succeeded = false;
            this._cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Binds a tracking manager; command and package must be non-null, and trackingManager must
        /// be non-null whenever the package family is not an NDI component, because its
        /// FullEnvironmentName is read then.
        /// </summary>
        public void Initialize(IEnvironmentTrackingManager trackingManager, IRelease package, Command command, CancellationToken cancellationToken)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            if (package.Family != null && package.Family.IsNDIComponent())
            {
                this.FullEnvironmentName = Utils.TokenReplacement(package.InstallDirectory, Utils.NDIInstallDirToken, Utils.NDIEntryAssemblyLocation);
            }
            else
            {
                this.FullEnvironmentName = trackingManager.FullEnvironmentName;
            }
            this.TrackingManager = trackingManager;
            this.Command = command;
            this.Package = package;
            this.Executed = false;
            this.Succeeded = false;
            this._cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Throws OperationCanceledException if the token is already cancelled, before any state
        /// changes; a handler kind not listed returns with Executed and Succeeded as Initialize
        /// left them.
        /// </summary>
        public void Execute()
        {
            lock (syncLock)
            {
                _cancellationToken.ThrowIfCancellationRequested();
                // Every RegisterInDashboardAs variant goes to registration instead of running
                // anything; the type it names is only recorded on the dashboard item.
                switch (Command.Handler)
                {
                    default:
                        return;

                    case Command.HandlerKind.InternalCommand:
                        {
                            ExecuteInternalCommand();
                            return;
                        }

                    case Command.HandlerKind.ExternalCmd:
                        {
                            ExecuteExternalCmd();
                            return;
                        }

                    case Command.HandlerKind.ExternalExe:
                        {
                            ExecuteExternalExe();
                            return;
                        }
                    case Command.HandlerKind.PowerShell:
                        {
                            ExecutePowerShell();
                            return;
                        }
                    case Command.HandlerKind.RegisterInDashboardAs_InternalCommand:
                    case Command.HandlerKind.RegisterInDashboardAs_ExternalCmd:
                    case Command.HandlerKind.RegisterInDashboardAs_ExternalExe:
                    case Command.HandlerKind.RegisterInDashboardAs_PowerShell:
                    case Command.HandlerKind.RegisterInDashboardAs_DoNotSpecifyTheType:
                        {
                            ExecuteDashboardRegistration();
                            return;
                        }
                }
            }
        }

        /// <summary>
        /// Registers the command's group and item with the dashboard service for this package
        /// instead of executing it, provided the predicate holds.
        /// </summary>
        private void ExecuteDashboardRegistration()
        {
            if (!IsCommandPredicateTrue())
            {
                Executed = false;
                Succeeded = true;
                return;
            }

            string location = TempLocation;

            // Executed is set before the service calls, so an exception from the service leaves
            // Executed true and Succeeded false.
            Succeeded = false;
            Executed = true;

            string groupName = null;
            string icon = null;
            string groupDisplayNameEn = null;
            string groupDisplayNameJa = null;
            string itemDisplayTextEn = null;
            string itemDisplayTextJa = null;

            groupName = Command.DashboardDetails.GroupName;
            icon = Command.DashboardDetails.Icon;

            // Only the "en" and "ja" keys are read; other languages are ignored, and a missing key
            // leaves the matching text null.
            if (Command.DashboardDetails.GroupDisplayName.ContainsKey("en"))
            {
                groupDisplayNameEn = Command.DashboardDetails.GroupDisplayName["en"];
            }

            if (Command.DashboardDetails.GroupDisplayName.ContainsKey("ja"))
            {
                groupDisplayNameJa = Command.DashboardDetails.GroupDisplayName["ja"];
            }

            if (Command.DashboardDetails.DisplayText.ContainsKey("en"))
            {
                itemDisplayTextEn = Command.DashboardDetails.DisplayText["en"];
            }

            if (Command.DashboardDetails.DisplayText.ContainsKey("ja"))
            {
                itemDisplayTextJa = Command.DashboardDetails.DisplayText["ja"];
            }

            string cmdSpecifier = Command.CmdSpecifier;
            IList<string> cmdArgs = Command.CmdArgs;

            string itemType = string.Empty;

            // Maps the registration kind to the type it stands for, so
            // RegisterInDashboardAs_PowerShell is recorded as "PowerShell"; the InternalCommand
            // and DoNotSpecifyTheType variants fall to default and keep their full names, such as
            // "RegisterInDashboardAs_InternalCommand".
            switch (Command.Handler)
            {
                case Command.HandlerKind.RegisterInDashboardAs_ExternalCmd:
                    itemType = Command.HandlerKind.ExternalCmd.ToString();
                    break;
                case Command.HandlerKind.RegisterInDashboardAs_ExternalExe:
                    itemType = Command.HandlerKind.ExternalExe.ToString();
                    break;
                case Command.HandlerKind.RegisterInDashboardAs_PowerShell:
                    itemType = Command.HandlerKind.PowerShell.ToString();
                    break;
                default:
                    {
                        itemType = Command.Handler.ToString();
                        break;
                    }
            }
            IDashboardService folderService = _dashboardService;

            // The group is added before the item, and the item refers to it only through its Name.
            folderService.AddGroupToRelease(new DashboardGroup() { DisplayTextEn = groupDisplayNameEn, DisplayTextJa = groupDisplayNameJa,Icon = icon,Name = groupName},Package);
            // Each run creates a new Guid, so executing the same registration twice adds two
            // distinct items.
            folderService.AddItemToRelease(
                new DashboardItem() { GroupName = groupName
                                    , ItemType = itemType
                                    , CmdSpecifier = cmdSpecifier
                                    , Args = cmdArgs
                                    , DisplayTextEn = itemDisplayTextEn
                                    , DisplayTextJa = itemDisplayTextJa
                                    , Release = Package
                                    , Id = Guid.NewGuid() }, Package);

            Succeeded = true;
        }

        /// <summary>
        /// Decides whether the command should run: with no predicate kind, no arguments, or a
        /// missing service, it returns true; otherwise it asks the component manager or recorder
        /// service and inverts the answer for the "Not" kinds.
        /// </summary>
        private bool IsCommandPredicateTrue()
        {
            bool result = true;
            bool preconditionFailure = false;
            // is there a predicate to check to see if we should execute the  action?
            if (Command.Predicate == Command.PredicateKind.None ||
                Command.PredicateArgs == null ||
                Command.PredicateArgs.Count == 0 ||
                ComponentManager == null ||
                RecorderService == null)
            {
                return true;
            }

            // Predicate kinds other than these four leave result true and are not inverted, so
            // such commands always run.
            switch (Command.Predicate)
            {
                case Command.PredicateKind.NDIComponentIsInstalled:
                case Command.PredicateKind.NDIComponentIsNotInstalled:
                    {
                        // Only the first predicate argument is used; any extra arguments are
                        // ignored.
                        result = ComponentManager.IsComponentActive(Command.PredicateArgs[0]);
                        break;
                    }

                case Command.PredicateKind.IsInstalled:
                case Command.PredicateKind.IsNotInstalled:
                    {
                        // Returning here bypasses the inversion below, so IsNotInstalled with no
                        // tracking manager also yields true and the command runs.
                        if (TrackingManager == null)
                        {
                            return true;
                        }

                        // One argument must parse as a Guid, and two arguments are passed to the
                        // recorder as a pair; an unparsable Guid, or three or more arguments, sets
                        // the failure flag.
                        if (Command.PredicateArgs.Count == 1)
                        {
                            Guid parsedGuid;
                            if (Guid.TryParse(Command.PredicateArgs[0], out parsedGuid))
                            {
                                // NDI component families are checked against the NDI component
                                // records; everything else is checked within the tracked
                                // environment.
                                if (Package.Family.IsNDIComponent())
                                {
                                    result = RecorderService.IsNDIComponentInstalled(parsedGuid);
                                }
                                else
                                {
                                    result = RecorderService.IsInstalled(parsedGuid, TrackingManager.EnvironmentInfo);
                                }
                            }
                            else
                            {
                                preconditionFailure = true;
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
                            preconditionFailure = true;
                        }

                        break;
                    }
            }

            if (preconditionFailure)
            {
                // The error names the first package piece's file name, so Package.Pieces must have
                // at least one entry when this throws.
                throw new InstallerException(string.Format(Localization.Installer_InvalidZarf, Package.Pieces[0].FileName));
            }

            // the ones that use predicate args that refer to installed versions of a component "are" and "are not" must be inverted appropriately
            if (Command.Predicate == Command.PredicateKind.IsNotInstalled ||
                Command.Predicate == Command.PredicateKind.NDIComponentIsNotInstalled)
            {
                // For example, an IsNotInstalled predicate whose component is installed makes
                // result true, so this returns false and the caller skips the command with
                // Succeeded true.
                return !result;
            }

            return result;
        }

        /// <summary>
        /// Runs a built-in operation chosen by CmdSpecifier; an unrecognized specifier leaves
        /// Executed true and Succeeded false.
        /// </summary>
        private void ExecuteInternalCommand()
        {
            string preloadLocation = TempLocation;
            bool tmp = false;
            Succeeded = false;
            // Executed is set before the predicate check, and the false-predicate branch below
            // resets it.
            Executed = true;

            if (!IsCommandPredicateTrue())
            {
                Executed = false;
                Succeeded = true;
                return;
            }

            switch (Command.CmdSpecifier)
            {
                // Empties the temp folder by deleting and recreating it; tmp only becomes true
                // through an actual delete, so an empty TempLocation or a folder that does not
                // exist yet results in failure.
                case "cleanTempDir":
                    {
                        if (!string.IsNullOrEmpty(preloadLocation))
                        {
                            if (FileSystemUtils.DirectoryExists(preloadLocation))
                            {
                                tmp = FileSystemUtils.SafeDirectoryDelete(preloadLocation);
                            }

                            if (tmp)
                            {
                                tmp = FileSystemUtils.SafeDirectoryCreate(preloadLocation);
                            }
                        }
                        if (tmp)
                        {
                            Succeeded = true;
                        }
                        break;
                    }
                case "deleteDir":
                    {
                        // Each expanded argument is a directory to remove; an empty list succeeds,
                        // and a single failed delete makes the whole command fail without stopping
                        // the others.
                        List<string> dirList = CommandExpander.ExpandAll(this.Locations, this.FullEnvironmentName, TempLocation, Package, Command.CmdArgs);

                        bool all_tmp = true;
                        foreach (string folder in dirList)
                        {
                            string dir = Utils.StripQuotes(Utils.SanitizeLongPath(folder));
                            // Entries that do not exist are not deleted and count as success.
                            tmp = true;
                            if (FileSystemUtils.DirectoryExists(dir))
                            {
                                tmp = FileSystemUtils.SafeDirectoryDelete(dir);
                            }
                            all_tmp &= tmp;
                        }
                        Succeeded = all_tmp;

                        break;
                    }
                case "deleteFile":
                    {
                        List<string> delFileList = CommandExpander.ExpandAll(this.Locations, this.FullEnvironmentName, this.TempLocation, this.Package, Command.CmdArgs);

                        bool allTmp = true;
                        foreach (string file in delFileList)
                        {
                            string fileToDel = Utils.StripQuotes(Utils.SanitizeLongPath(file));
                            tmp = true;
                            // Empty or missing paths are skipped and count as success, as with
                            // deleteDir.
                            if (!string.IsNullOrEmpty(fileToDel) && FileSystemUtils.FileExists(fileToDel))
                            {
                                tmp = FileSystemUtils.SafeFileDelete(fileToDel, 1);
                            }
                            allTmp &= tmp;
                        }
                        Succeeded = allTmp;
                        break;
                    }
                // Succeeds only if none of the expanded paths exists as a file or folder; on
                // failure ExitCode becomes -1, while success leaves ExitCode unchanged.
                case "failIfEntityExists":
                    {
                        List<string> fileFolderList = CommandExpander.ExpandAll(this.Locations, this.FullEnvironmentName, TempLocation, Package, Command.CmdArgs);

                        bool allTmp = true;
                        foreach (var item in fileFolderList)
                        {
                            string fileFolder = Utils.StripQuotes(Utils.SanitizeLongPath(item));
                            allTmp &= !Utils.SafeHDDEntityExistCheck(fileFolder);
                        }
                        Succeeded = allTmp;
                        if (!Succeeded)
                        {
                            this.ExitCode = -1;
                        }

                        break;
                    }
                case "mergeCopy":
                // Both specifiers share one path; they differ only in whether an existing target
                // may be overwritten.
                case "replacementCopy":
                    {
                        // Exactly two arguments, source then target, are required; otherwise this
                        // returns with Succeeded still false from above.
                        if (Command.CmdArgs == null || Command.CmdArgs.Count != 2)
                        {
                            return;
                        }

                        bool bReplace = false;
                        if (Command.CmdSpecifier == "replacementCopy")
                        {
                            bReplace = true;
                        }

                        List<string> copyFileList = CommandExpander.ExpandAll(this.Locations, this.FullEnvironmentName, TempLocation, Package, Command.CmdArgs);
                        copyFileList[0] = Utils.StripQuotes(Utils.SanitizeLongPath(copyFileList[0]));
                        copyFileList[1] = Utils.StripQuotes(Utils.SanitizeLongPath(copyFileList[1]));

                        // "FileCopy" (source filename and target filename may be different)
                        if (FileSystemUtils.FileExists(copyFileList[0]))
                        {
                            string sourceFileName = Path.GetFileName(copyFileList[0]);
                            string targetFileName = Path.GetFileName(copyFileList[1]);

                            string targetFileFullName = copyFileList[1];

                            // The target is treated as a full file path when its last segment
                            // matches the source file name (case-insensitive), and otherwise as a
                            // folder; for example, source "C:\a\x.dll" with target "D:\out" copies
                            // to "D:\out\x.dll", while target "D:\out\X.DLL" is used as is.
                            if (!targetFileName.Equals(sourceFileName, System.StringComparison.CurrentCultureIgnoreCase))
                            {
                                targetFileFullName = Path.Combine(copyFileList[1], sourceFileName);
                            }

                            // The third argument allows overwriting only for "replacementCopy".
                            Succeeded = FileSystemUtils.SafeFileCopy(copyFileList[0], targetFileFullName, bReplace);

                            // In merge mode, a copy that did not happen (for example because the
                            // target already exists) still counts as success as long as the target
                            // file exists.
                            if(!Succeeded && !bReplace)
                            {
                                Succeeded = FileSystemUtils.FileExists(targetFileFullName);
                            }
                        }
                        else if (FileSystemUtils.DirectoryExists(copyFileList[0]))
                        {
                            try
                            {
                                // Other exceptions leave Succeeded false without logging, and a
                                // source that is neither an existing file nor a directory also
                                // ends with Succeeded false.
                                FileSystemUtils.DirectoryCopy(copyFileList[0], copyFileList[1], true, bReplace);
                                Succeeded = true;
                            }
                            catch (IOException ex)
                            {
                                // only a full disk is passed on to the caller
                                if (ex.HResult == -2147024784)
                                {
                                    throw;
                                }
                            }
                            catch (Exception)
                            {
                                // ignore all non-IO error (currently this includes ArgumentNullException, ArgumentException, ArgumentOutOfRangeException,
                                // NotSupportedException, and SerializationException
                            }
                        }

                        break;
                    }
                case "uninstallCopiedFiles":
                    {
                        // Needs both a tracking manager and rollback data; each reported error is
                        // appended on its own line after a localized header, and Succeeded stays
                        // false.
                        Succeeded = false;
                        errorOutSB.Clear();

                        if (this.TrackingManager != null && this.RollbackData != null)
                        {
                            IList<string> errors = new List<string>();
                            // The list created above is replaced by the out parameter; a null or
                            // empty result means every file was rolled back.
                            TrackingManager.TryRollbackFiles(this.RollbackData, this.Package, true, out errors, _cancellationToken, false, PercentageCompleted);

                            if (errors == null || errors.Count == 0)
                            {
                                Succeeded = true;
                                break;
                            }

                            // there were failures.
                            errorOutSB.Append(Localization.Installer_RollbackFailedFiles);

                            foreach (var e in errors)
                            {
                                errorOutSB.Append(Environment.NewLine).Append(e);
                            }
                        }
                        else
                        {
                            throw new InstallerException(Localization.Installer_CantUninstallWithoutRollbackOrTracking);
                        }

                        break;
                    }
                case "noRecoveryUninstallCopiedFiles":
                    {
                        // Same error handling as the rollback case, but only the tracking manager
                        // is required; RollbackData is passed even if null.
                        Succeeded = false;
                        errorOutSB.Clear();

                        if (this.TrackingManager != null)
                        {
                            IList<string> errors = new List<string>();
                            TrackingManager.TryDeleteFiles(this.RollbackData, this.Package, out errors, _cancellationToken, false, PercentageCompleted);

                            if (errors == null || errors.Count == 0)
                            {
                                Succeeded = true;
                                break;
                            }

                            // there were failures.
                            errorOutSB.Append(Localization.Installer_RollbackFailedFiles);

                            foreach (var e in errors)
                            {
                                errorOutSB.Append(Environment.NewLine).Append(e);
                            }
                        }
                        else
                        {
                            throw new InstallerException(Localization.Installer_CantUninstallWithoutRollbackOrTracking);
                        }

                        break;
                    }

                case "uninstallViaRegistryKey":
                    {
                        // The first expanded argument is given to RegistryUninstall to get an
                        // uninstall command line; the remaining non-empty arguments are added to
                        // that command's own arguments.
                        List<string> regQueryList = CommandExpander.ExpandAll(this.Locations, this.FullEnvironmentName, this.TempLocation, this.Package, Command.CmdArgs);

                        if (regQueryList == null || regQueryList.Count == 0)
                        {
                            break;
                        }

                        string cmdLine = InstallUtilities.RegistryUninstall(regQueryList[0]);

                        if (string.IsNullOrEmpty(cmdLine))
                        {
                            // failed to retrieve the product for some reason
                            break;
                        }

                        string executable = string.Empty;
                        string perhapsOldArgs = string.Empty;

                        // For example, if the split yields the arguments "/x" and an extra
                        // argument is "/quiet", the loop below passes "/x /quiet" to RunProc.
                        Utils.SplitExecutableFromArgumentsInCommand(cmdLine, out executable, out perhapsOldArgs);

                        // there must be an actual executable that was split
                        if (!string.IsNullOrEmpty(executable))
                        {
                            for (int i = 1; i < regQueryList.Count; i++)
                            {
                                if (!string.IsNullOrEmpty(regQueryList[i]))
                                {
                                    perhapsOldArgs = perhapsOldArgs + " " + regQueryList[i];
                                }
                            }

                            // Succeeded is only set through RunProc's CheckResult, so every early
                            // break in this case leaves it false.
                            RunProc(executable, perhapsOldArgs, null);
                        }


                        break;
                    }
                case "unzip":
                    {
                        // Extracts every expanded archive into TempLocation; processing stops at
                        // the first archive that throws, but a task that faults without throwing
                        // only marks failure and continues.
                        List<string> zipList = CommandExpander.ExpandAll(this.Locations, this.FullEnvironmentName, TempLocation, Package, Command.CmdArgs);

                        bool allTmp = true;

                        foreach (string zipFile in zipList)
                        {
                            string actualName = Utils.StripQuotes(Utils.SanitizeLongPath(zipFile));
                            try
                            {
                                // The task is returned unstarted and must be started explicitly.
                                var task = InstallUtilities.UnzipFileAsync(actualName, TempLocation, 100, 100m, _cancellationToken, false, null);

                                task.Start();

                                // Wait with a token throws OperationCanceledException once
                                // cancellation is requested; it is not an AggregateException or
                                // IOException, so the general handler below logs it and ends the
                                // loop with failure.
                                while (!task.Wait(500, _cancellationToken))
                                {
                                    _cancellationToken.ThrowIfCancellationRequested();
                                }

                                if (!task.IsCompleted || task.IsFaulted)
                                {
                                    allTmp = false;
                                }

                                // Last-write times of everything under TempLocation are reset to
                                // now after each archive.
                                FileSystemUtils.SetAllLastWriteFileProperties(TempLocation, DateTime.Now);
                            }
                            catch (AggregateException ae)
                            {
                                // Only the specific IOException HResult is unwrapped and rethrown;
                                // any other inner exception is logged and ends the loop.
                                var ex = ae.InnerException as IOException;
                                if (ex != null && ex.HResult == -2147024784)
                                {
                                    // rethrow without logging - it has been logged in mugen-core already.
                                    throw ae.InnerException;
                                }
                                else
                                {
                                    Logger.Instance.Log(ae, true);
                                    allTmp = false;
                                    break;
                                }
                            }
                            catch (IOException ex)
                            {
                                // this catch block is added simply to prevent mugen from "logging" full disk warning, which freuently
                                // occurs during downloads
                                if (ex.HResult == -2147024784)
                                {
                                    // rethrow without logging - it has been logged in mugen-core already.
                                    throw;
                                }
                                Logger.Instance.Log(ex, true);
                                allTmp = false;
                                break;
                            }
                            catch (Exception ex)
                            {
                                // Anything else, including cancellation raised inside the try, is
                                // logged and stops the remaining archives.
                                Logger.Instance.Log(ex, true);
                                allTmp = false;
                                break;
                            }
                        }

                        Succeeded = allTmp;

                        break;
                    }
            }
        }

        /// <summary>
        /// Runs the command through the command interpreter with "/c", adding "/s" and an outer
        /// pair of quotes unless the first argument starts with "start".
        /// </summary>
        private void ExecuteExternalCmd()
        {
            // The argument check comes before the predicate, so a command without arguments throws
            // even when its predicate would have skipped it.
            if (Command.CmdArgs == null || Command.CmdArgs.Count == 0)
            {
                throw new ArgumentNullException("Command.CmdArgs");
            }
            if (!IsCommandPredicateTrue())
            {
                Executed = false;
                Succeeded = true;
                return;
            }

            // always evaluate this since we must examine the args (silently bail if we need to, but to determine that we need to - evaluate!)
            string comspeckLocation = CommandExpander.ExpandWindowsEnvironmentVariables("%COMSPEC%");

            // even if "cmd.exe" is placed in the environment variable, if for some reason it doesn't have "cmd.exe", we cannot continue 
            if (string.IsNullOrEmpty(comspeckLocation) || !comspeckLocation.ToLowerInvariant().Contains("cmd.exe"))
            {
                // Falls back to the bare name, which the operating system then resolves through
                // the search path.
                comspeckLocation = "cmd.exe";
            }

            //  always replace "##ENV" tokens
            string externalCmdSpecifierLocation = CommandExpander.ExpandAll(locations, this.FullEnvironmentName, TempLocation, Package, Command.CmdSpecifier);
            
            // this is really always  environment variables and "##VAR_[0-9]_##" tokens
            List<string> extCmdArgs = CommandExpander.ExpandAll(Locations, this.FullEnvironmentName, TempLocation, Package, Command.CmdArgs);

            // is the first arg a start? (we can't actually use this.ExternalCmdSpecifierLocation since it could be empty - yet the command could start with start)
            bool bFirstCharAreStart = (extCmdArgs.Count > 0) && extCmdArgs[0].StartsWith("start", StringComparison.OrdinalIgnoreCase);

            // Each non-empty argument is added with a leading space, and arguments with a space
            // after their first character are quoted; for example, C:\My Files becomes "C:\My
            // Files", while an argument beginning with a space is not quoted.
            StringBuilder sb = new StringBuilder();
            string commandLine = string.Empty;
            // put the command specifier together (CreateProcess won't be split or build anything, so we have to do the work)
            for (int i = 0; i < extCmdArgs.Count; i++)
            {
                if (!string.IsNullOrEmpty(extCmdArgs[i]))
                {
                    string quoteArg = null;
                    if (extCmdArgs[i].IndexOf(' ') > 0)
                    {
                        quoteArg = "\"" + extCmdArgs[i] + "\"";
                    }
                    else
                    {
                        quoteArg = extCmdArgs[i];
                    }
                    sb.Append(" ").Append(quoteArg);
                }
            }

            // no ending slash, but we need to put back the command specifier (referency.exe, some_dir_stuff, file_you_want_to_copy, some_place_else_useMugenLang)
            if (!string.IsNullOrEmpty(externalCmdSpecifierLocation))
            {
                // Because the builder already starts with a space, the specifier and the first
                // argument end up separated by two spaces.
                externalCmdSpecifierLocation = Utils.QuotifyPath(externalCmdSpecifierLocation);
                commandLine = externalCmdSpecifierLocation + " " + sb.ToString();
            }
            else
            {
                commandLine = sb.ToString();
            }

            // append slash and switch if we need to since "/c" and "/s" include proper "start" processing
            if (!commandLine.StartsWith("/c ", StringComparison.InvariantCultureIgnoreCase))
            {
                // The "/c " prefix is added unless the line already begins with it.
                commandLine = "/c " + commandLine;
            }
            
            // Trace with an empty specifier and the arguments dir and C:\My Files: the line
            // becomes /c  dir "C:\My Files", inserting a quote at index 3 and appending one gives
            // /c " dir "C:\My Files"", and the /s prefix completes it.
            if (!bFirstCharAreStart)
            {
                // quote off the whole command (except for the "/c" part so we can use a program like robocopy with a long path)
                commandLine = commandLine.Insert(3, "\"");
                commandLine += "\"";

                //we need the /s switch to run commands with embedded quotes, which "/c" + "\"" will provide
                commandLine = "/s " + commandLine;
            }

            // if a long path is passed in, strip it from any arguments that refer to an executable
            commandLine = Utils.StripLongPaths(commandLine, false);

            // The interpreter is launched with the assembled line as its arguments, and
            // CheckResult judges the interpreter's exit code.
            RunProc(comspeckLocation, commandLine, null);
        }

        /// <summary>
        /// Launches the expanded CmdSpecifier directly with the expanded arguments; unlike the cmd
        /// path there is no argument-count check, and no quoting of the whole line.
        /// </summary>
        private void ExecuteExternalExe()
        {
            if (!IsCommandPredicateTrue())
            {
                Executed = false;
                Succeeded = true;
                return;
            }

            //  always replace "##ENV" tokens
            string externalCmdSpecifierLocation = CommandExpander.ExpandAll(this.Locations, this.FullEnvironmentName, TempLocation, Package, Command.CmdSpecifier);

            // this is really always  environment variables and "##VAR_[0-9]_##" tokens
            List<string> extCmdArgs = CommandExpander.ExpandAll(this.Locations, this.FullEnvironmentName, TempLocation, Package, Command.CmdArgs);

            // Empty arguments are not skipped here, so each still adds a space.
            StringBuilder sb = new StringBuilder();
            // put the command specifier together (CreateProcess won't be split or build anything, so we have to do the work)
            foreach (string externalCmdArg in extCmdArgs)
            {
                // Same quoting rule as the cmd path: only arguments with a space after their first
                // character are quoted.
                if (externalCmdArg.IndexOf(' ') > 0)
                {
                    sb.Append(" \"").Append(externalCmdArg).Append("\"");
                }
                else
                {
                    sb.Append(" ").Append(externalCmdArg);
                }
            }

            // Long-path prefixes are stripped from the argument string here, and RunProc strips
            // them again from all of its inputs.
            string cmdLine = Utils.StripLongPaths(sb.ToString(), false);
            RunProc(externalCmdSpecifierLocation, cmdLine, null);
        }

        /// <summary>
        /// Runs the expanded arguments as PowerShell script text in process, relaying output and
        /// error records as they arrive, and polls for cancellation.
        /// </summary>
        private void ExecutePowerShell()
        {
            if (!IsCommandPredicateTrue())
            {
                Executed = false;
                Succeeded = true;
                return;
            }

            using (PowerShell psInstance = PowerShell.Create())
            {

                //  always replace "##ENV" tokens (this may lead to an error below if .ps1 file doesn't exist - but we need thigns repalced for expansion to work)
                //  this is really always  environment variables and "##VAR_[0-9]_##" tokens
                List<string> commandList = CommandExpander.ExpandAll(this.Locations, this.FullEnvironmentName, TempLocation, Package, Command.CmdArgs);

                // With nothing to run, this returns with Executed and Succeeded both still false
                // from Initialize.
                if (commandList == null || commandList.Count == 0)
                {
                    // nothing to process
                    return;
                }

                string commandToAdd = string.Empty;
                foreach (string command in commandList)
                {
                    // An argument naming an existing .ps1 file is replaced by the file's text;
                    // anything else is used as script text itself, including a .ps1 path that does
                    // not exist.
                    if (command.ToLowerInvariant().Contains(".ps1")
                        && FileSystemUtils.FileExists(command))
                    {
                        commandToAdd = File.ReadAllText(command);
                    }
                    else
                    {
                        commandToAdd = command;
                    }

                    psInstance.AddScript(commandToAdd);
                }

                // prepare a new collection to store output stream objects
                PSDataCollection<PSObject> outputCollection = new PSDataCollection<PSObject>();

                // Reads the record at the index that was just added; only records with
                // ErrorDetails reach the buffer and event, but the others still set HadErrors.
                EventHandler<DataAddedEventArgs> psErrorStreamHandler = (sender, e) =>
                {
                    if (e == null)
                    {
                        return;
                    }

                    ErrorRecord newRecord = (ErrorRecord)psInstance.Streams.Error[e.Index];
                    if (newRecord != null && newRecord.ErrorDetails != null)
                    {
                        string msg = newRecord.ErrorDetails.Message;
                        this.errorOutSB.AppendLine(msg);
                        if (ErrorOutput != null)
                        {
                            ErrorOutput(msg);
                        }
                    }
                };

                // Converts each new pipeline result with ToString on its base object; null entries
                // are skipped.
                EventHandler<DataAddedEventArgs> psOutputStreamHandler = (sender, e) =>
                {
                    if (e == null)
                    {
                        return;
                    }

                    PSObject entry = outputCollection[e.Index];
                    if (entry != null && entry.BaseObject != null)
                    {
                        string msg = entry.BaseObject.ToString();
                        this.stdOutSB.AppendLine(msg);

                        if (StandardOutput != null)
                        {
                            StandardOutput(msg);
                        }
                    }
                };

                outputCollection.DataAdded += psOutputStreamHandler;
                psInstance.Streams.Error.DataAdded += psErrorStreamHandler;

                // Executed is set before invocation, so a cancellation or exception after this
                // point still reports the command as executed.
                this.Executed = true;

                try
                {
                    // Console writers are redirected to null streams for the duration, and the
                    // finally block restores them.
                    DisableConsoleStandardOutputStream();

                    // Starts the pipeline asynchronously with no input, streaming results into
                    // outputCollection so the handler above fires on each one.
                    IAsyncResult asyncResult = psInstance.BeginInvoke<PSObject, PSObject>(null, outputCollection);

                    bool processingCancellation = false;
                    // The loop also ends as soon as cancellation is requested; a request that
                    // arrives during the sleep triggers one BeginStop first, and the flag keeps it
                    // from being issued twice.
                    while (!asyncResult.IsCompleted && !_cancellationToken.IsCancellationRequested)
                    {
                        Thread.Sleep(500);

                        if (_cancellationToken.IsCancellationRequested && processingCancellation == false)
                        {
                            processingCancellation = true;

                            AsyncCallback stoppingComplete = (ar) =>
                            {
                                processingCancellation = false;
                            };

                            psInstance.BeginStop(stoppingComplete, null);
                        }
                    }

                    // Cancellation ends the method here with OperationCanceledException; EndInvoke
                    // is never reached, and Succeeded stays false.
                    this._cancellationToken.ThrowIfCancellationRequested();

                    // a terminating error is thrown by EndInvoke, and errors written to the error stream set HadErrors
                    try
                    {
                        psInstance.EndInvoke(asyncResult);
                        // Errors written to the stream without a terminating exception still
                        // produce failure through HadErrors.
                        this.Succeeded = !psInstance.HadErrors;
                    }
                    catch (RuntimeException ex)
                    {
                        this.errorOutSB.AppendLine(ex.Message);
                        if (ErrorOutput != null)
                        {
                            ErrorOutput(ex.Message);
                        }
                        this.Succeeded = false;
                    }
                }
                finally
                {
                    // The handlers are removed in the finally so they do not outlive the output
                    // collection.
                    EnableConsoleStardardOutputStream();
                    
                    // make sure to clean these up before returning since the signature doesn't pass this in
                    outputCollection.DataAdded -= psOutputStreamHandler;
                    psInstance.Streams.Error.DataAdded -= psErrorStreamHandler;

                }

            }
        }

        /// <summary>
        /// Builds, but does not start, a hidden, non-shell process with both streams redirected, so
        /// that asynchronous line reads can feed the buffers; the given variables override entries
        /// inherited from the current environment.
        /// </summary>
        private Process CreateProcess(string exe, string args, IDictionary<string, string> windowsEnvironmentVariables, string startingDirectory)
        {
            Process p = new Process();
            ProcessStartInfo psi = new ProcessStartInfo(exe);
            psi.WorkingDirectory = startingDirectory;
            psi.Arguments = args;
            psi.ErrorDialog = false;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.CreateNoWindow = true;

            // The handlers are attached before start, so no early output line is missed once
            // reading begins.
            p.OutputDataReceived += new DataReceivedEventHandler(proc_OutputDataReceived);
            p.ErrorDataReceived += new DataReceivedEventHandler(proc_ErrorDataReceived);
            if (windowsEnvironmentVariables != null && windowsEnvironmentVariables.Count > 0)
            {
                foreach (var windowsEnvironmentVariable in windowsEnvironmentVariables)
                {
                    psi.EnvironmentVariables[windowsEnvironmentVariable.Key] = windowsEnvironmentVariable.Value;
                }
            }
            p.StartInfo = psi;
            return p;
        }

        /// <summary>
        /// ExitCode must be read before Close, because a closed Process no longer exposes it.
        /// </summary>
        private void CleanProcess(Process process)
        {
            if (process == null)
            {
                return;
            }
            this.ExitCode = process.ExitCode;
            // Removing a new delegate over the same instance method matches the one added in
            // CreateProcess, so the subscription is actually detached.
            process.OutputDataReceived -= new DataReceivedEventHandler(proc_OutputDataReceived);
            process.ErrorDataReceived -= new DataReceivedEventHandler(proc_ErrorDataReceived);
            process.Close();
            process = null;
        }

        /// <summary>
        /// Replaces Console.Out and Console.Error with writers over Stream.Null, which silences
        /// anything written to the console while the command runs.
        /// </summary>
        private void DisableConsoleStandardOutputStream()
        {
            Console.SetOut(new StreamWriter(Stream.Null));
            Console.SetError(new StreamWriter(Stream.Null));
        }

        /// <summary>
        /// Reopens the real standard streams with AutoFlush, so console output after the command
        /// appears immediately; called from finally blocks so it runs even on exceptions.
        /// </summary>
        private void EnableConsoleStardardOutputStream()
        {            
            var standardOutput = new StreamWriter(Console.OpenStandardOutput(), Console.OutputEncoding)
            {
                AutoFlush = true
            };            
            Console.SetOut(standardOutput);

            var standardError = new StreamWriter(Console.OpenStandardError(), Console.OutputEncoding)
            {
                AutoFlush = true
            };
            Console.SetError(standardError);
        }

        /// <summary>
        /// Stops the asynchronous reads, then kills the process if it is still running; exceptions
        /// from racing with a process that is exiting are swallowed.
        /// </summary>
        private void KillProcess(Process process)
        {
            try
            {
                process.CancelOutputRead();
                process.CancelErrorRead();
                if (!process.HasExited)
                {
                    process.Kill();
                }
            }
            catch (Win32Exception)
            {
                // not us.
            }
            catch (InvalidOperationException)
            {
                // probably not us.
            }
        }

        /// <summary>
        /// Polls every 0.5 s and kills the process on cancellation, but keeps waiting until the
        /// process has really exited.
        /// </summary>
        private void WaitForProcExit(Process process)
        {
            while (!process.WaitForExit(500))       // 0.5 seconds
            {
                if (_cancellationToken.IsCancellationRequested)
                {
                    KillProcess(process);
                }
            }

            // this final process.WaitForExit() guarantees that all output has been drained
            // The timeout variant above does not.
            process.WaitForExit();
        }

        /// <summary>
        /// Starts the process, waits for it, records its exit code and decides success; when
        /// Locations is set, it must contain a Content entry to serve as the default working
        /// directory.
        /// </summary>
        private void RunProc(string program, string args, IDictionary<string, string> windowsEnvironmentVariables, string startingDirectory = null)
        {
            if (string.IsNullOrEmpty(startingDirectory) && Locations != null)
            {
                startingDirectory = Locations[ZarfContentFolderId.Content];
            }

            try
            {
                // since external cmd comspec needs to strips long paths, we do the strip here.
                // this shouldn't adversely affect other commands since
                // we can still apply the stripping to the whole arg list.
                Process p = CreateProcess(Utils.StripLongPaths(program, false), Utils.StripLongPaths(args, false), windowsEnvironmentVariables, Utils.StripLongPaths(startingDirectory, false));
                // Executed is set before Start, so a failing start leaves it true while Succeeded
                // keeps its earlier value and the console is still restored by the finally block.
                Executed = true;
                DisableConsoleStandardOutputStream();
                p.Start();
                p.BeginErrorReadLine();
                p.BeginOutputReadLine();
                WaitForProcExit(p);
                CleanProcess(p);
                // Runs after CleanProcess so that ExitCode holds this process's code.
                CheckResult();
            }
            finally
            {
                EnableConsoleStardardOutputStream();
            }
        }

        /// <summary>
        /// Cancellation always means failure; otherwise an empty or null success list means
        /// success, and a non-empty list must contain the exit code, so with codes {0, 3010}, exit
        /// 3010 succeeds and exit 1 fails.
        /// </summary>
        private void CheckResult()
        {
            if (_cancellationToken.IsCancellationRequested)
            {
                Succeeded = false;
            }
            else if (Command.SuccessReturnCodes == null || Command.SuccessReturnCodes.Count == 0)
            {
                // if nobody has set a return code, the check does not apply.
                Succeeded = true;
                return;
            }
            else if (Command.SuccessReturnCodes.Contains(this.ExitCode))
            {
                Succeeded = true;
                return;
            }
            Succeeded = false;
        }

        /// <summary>
        /// Appends each redirected stderr line to the error buffer and relays it to ErrorOutput
        /// subscribers.
        /// </summary>
        void proc_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // if this is not set, the string object data will just be empty - not null
            errorOutSB.AppendLine(e.Data);

            if (ErrorOutput != null)
            {
                ErrorOutput(e.Data);
            }
        }



        /// <summary>
        /// Appends each redirected stdout line to the output buffer and relays it to StandardOutput
        /// subscribers.
        /// </summary>
        void proc_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e == null) { return; }

            // if this is not set, the string object data will just be empty - not null
            stdOutSB.AppendLine(e.Data);
            if (StandardOutput != null)
            {
                StandardOutput(e.Data);
            }

        }
        #endregion
    }
}
