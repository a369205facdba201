/*
 * Installs, extracts, copies and removes a release's files on a BackgroundWorker thread, where the
 * caller attaches one of the public DoWork-style handlers and starts the worker. The constructors
 * capture the release, the source, temp and install paths, the command string and a logging
 * context. Every handler reads those fields, and backgroundWorker_RunExe also rewrites _cmd and
 * _sourcePath as it runs. Progress reaches the caller through ReportProgress, either directly or
 * through a forwarding handler given to InstallUtilities. Each handler logs a failure with the
 * context GUID and rethrows it as an InstallerException, so the worker's completion event carries
 * it.
 */
using Cyletec.NDI.Common;
using Cyletec.NDI.Installer;
using Cyletec.NDI.Localization;
using Cyletec.NDI.Utilities;
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

using Cyletec.Mugen.Extensions;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Keeps Visual Studio from opening this component class in the designer view.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class InstallWorker : BackgroundWorker
    {
        /// <summary>
        /// Base folder that relative install paths are combined onto; it stays empty when the
        /// uninstall constructor is used.
        /// </summary>
        private string _installRoot             = String.Empty;
        /// <summary>
        /// Folder removed by backgroundWorker_DoDeleteWork; only the uninstall constructor sets it.
        /// </summary>
        private string _dir                     = String.Empty;
        private string _tempStoragePath         = String.Empty;
        /// <summary>
        /// Command string for backgroundWorker_RunExe, overwritten by its token-expanded form at
        /// the start of each run.
        /// </summary>
        private string _cmd                     = String.Empty;
        private IRelease _pkg;
        /// <summary>
        /// Where package pieces are read from; backgroundWorker_RunExe points it at the extraction
        /// folder after an unzip step, so later commands and the Merge step read the extracted
        /// content.
        /// </summary>
        private string _sourcePath;
        /// <summary>
        /// Progress share handed to ExtractRelease when unzipping inside backgroundWorker_RunExe,
        /// while the extract-only handler passes 100.
        /// </summary>
        private int _percentageLimit            = 50;
        /// <summary>
        /// Only ever set to 1, as the first progress value of a delete run.
        /// </summary>
        private int _UninstpercentComplete;
        /// <summary>
        /// Lock taken around the final 100% report of a delete run.
        /// </summary>
        private Object _syncDelete              = new Object();
        /// <summary>
        /// Tag passed with each log entry; both constructors replace this default with the caller's
        /// context.
        /// </summary>
        private Guid _context                   = Guid.NewGuid();

        /// <summary>
        /// Value substituted for the current-environment token in commands.
        /// </summary>
        public string EnvironmentInfo           { get; private set; }

        // Worker thread for extraction functionality.
        public void backgroundWorker_DoExtractWork(object sender, DoWorkEventArgs args)
        {
            // Staging folder for extraction; if _tempStoragePath is rooted, Path.Combine returns
            // it unchanged and _installRoot plays no part.
            string psTempDirectory = Path.Combine(_installRoot, _tempStoragePath);
            // InstallDirectory with environment variables expanded; this variable is reused below
            // as the folder the archive is extracted into.
            string abSoureDirectory = System.Environment.ExpandEnvironmentVariables(_pkg.InstallDirectory);
            // Final location of the content; a rooted InstallDirectory replaces _installRoot here
            // as well.
            string psTempDirectoryInTargetDrive = Path.Combine(_installRoot, abSoureDirectory);
            // Forwards progress raised inside the InstallUtilities deletes to this worker's own
            // ProgressChanged event.
            ProgressChangedEventHandler cursorChangedHandler = 
                (s, e) => { base.ReportProgress(e.ProgressPercentage, e.UserState); };
            try
            {
                // A relative install directory keeps its layout under the staging folder, e.g.
                // staging\Tools; a rooted one is extracted straight into the staging folder.
                if (!Path.IsPathRooted(abSoureDirectory))
                {
                    abSoureDirectory = Path.GetFullPath(Path.Combine(psTempDirectory, abSoureDirectory));
                }
                else
                {
                    abSoureDirectory = psTempDirectory;
                }
                // Extract the release to the temp folder
                InstallUtilities.ExtractRelease(this, _pkg, 100, _sourcePath, abSoureDirectory);

                // Extraction has now completed
                // Now we move the extracted content to our target drive
                if (!this.CancellationPending)
                {
                    // First prep the temp path for extraction, meaning we move content to be overriden to the purge temp folder
                    if (Directory.Exists(psTempDirectoryInTargetDrive))
                    {
                        // An existing install is renamed aside to the target name plus an
                        // underscore and the last eight hex digits of a fresh GUID, so it can be
                        // restored if the new content fails to land.
                        string asMoveFolder = Guid.NewGuid().ToString();
                        string asMoveFolderShort = asMoveFolder.Substring(asMoveFolder.Length - 8);
                        string asGuidTempFolderName = psTempDirectoryInTargetDrive + "_" + asMoveFolderShort;
                        Directory.Move(psTempDirectoryInTargetDrive, asGuidTempFolderName);
                        try
                        {
                            // Move the folder when both are on the same drive, copy otherwise
                            if (System.IO.Directory.GetDirectoryRoot(abSoureDirectory) == System.IO.Directory.GetDirectoryRoot(psTempDirectoryInTargetDrive))
                            {
                                // Directory.Move cannot cross volumes, so the roots are compared
                                // first and a recursive copy is used when they differ.
                                Directory.Move(abSoureDirectory, psTempDirectoryInTargetDrive);
                            }
                            else
                            {
                                Utils.DirectoryCopy(abSoureDirectory, psTempDirectoryInTargetDrive, true);
                            }
                        }
                        catch
                        {
                            // Put the existing folder back in place
                            if (Directory.Exists(psTempDirectoryInTargetDrive))
                            {
                                // Partial content that reached the target is removed first,
                                // because Directory.Move needs the destination to be absent before
                                // the backup can be moved back.
                                InstallUtilities.RoboDelete(this, psTempDirectoryInTargetDrive, cursorChangedHandler, false);
                                Utils.SafeDirectoryDelete(psTempDirectoryInTargetDrive);
                            }
                            Directory.Move(asGuidTempFolderName, psTempDirectoryInTargetDrive);
                            // Rethrown so the outer handler cleans up the staging folder and wraps
                            // the error.
                            throw;
                        }
                        // The backup is deleted only after the new content is in place.
                        InstallUtilities.RoboDelete(this, asGuidTempFolderName, cursorChangedHandler, false);
                    }
                    // This is the first time we're extracting 
                    else
                    {
                        if (System.IO.Directory.GetDirectoryRoot(abSoureDirectory) == System.IO.Directory.GetDirectoryRoot(psTempDirectoryInTargetDrive))
                        {
                            // On a first install Directory.Move needs the destination's parent to
                            // exist, so it is created first; the copy branch creates folders
                            // itself.
                            DirectoryInfo psTempParentDirectory = Directory.GetParent(psTempDirectoryInTargetDrive);
                            if (psTempParentDirectory != null && !Directory.Exists(psTempParentDirectory.FullName))
                            {
                                Directory.CreateDirectory(psTempParentDirectory.FullName);
                            }
                            Directory.Move(abSoureDirectory, psTempDirectoryInTargetDrive);
                        }
                        else
                        {
                            Utils.DirectoryCopy(abSoureDirectory, psTempDirectoryInTargetDrive, true);
                        }
                    }
                }
                // Runs both on success and after cancellation. After a move the extracted folder
                // is already gone; after a copy it is still here and goes with the rest of the
                // staging folder.
                if (!String.IsNullOrEmpty(psTempDirectory) && Directory.Exists(psTempDirectory))
                {
                    InstallUtilities.RoboDelete(this, psTempDirectory, cursorChangedHandler, false);
                    Utils.SafeDirectoryDelete(psTempDirectory);
                }
            }
            catch (Exception ex)
            {
                // Cleanup here is best effort: any failure is swallowed so the original exception
                // is the one reported.
                if (!String.IsNullOrEmpty(psTempDirectory) && Directory.Exists(psTempDirectory))
                {
                    // clean up the temporary directory before we exit
                    try
                    {
                        InstallUtilities.RoboDelete(this, psTempDirectory, cursorChangedHandler, false);
                    }
                    catch { }
                }
                // The message names the package and source path, and the original exception is
                // kept as the InnerException.
                string asMessage = String.Format(Localization.Installer_LegacyException, _pkg.Name, _sourcePath);
                InstallerException newEx = new InstallerException(asMessage + Environment.NewLine, ex);
                Logger.Instance.Log(new InstallerException(asMessage + Environment.NewLine, ex), _context);
                throw newEx;
            }
        }

        /// <summary>
        /// Removes the folder given to the uninstall constructor. It reports 1%, returns at once if
        /// cancellation is already pending, deletes the tree through RoboDelete, then removes the
        /// emptied root unless cancelled. A missing folder skips straight to the final 100% report,
        /// while an early cancellation returns without it.
        /// </summary>
        public void backgroundWorker_DoDeleteWork(object sender, DoWorkEventArgs args)
        {
            ProgressChangedEventHandler cursorChangedHandler =
                (s, e) => { base.ReportProgress(e.ProgressPercentage, e.UserState); };
            try
            {
                if (Directory.Exists(_dir))
                {
                    #region Re-Calc number of folders
                    _UninstpercentComplete = 1;
                    ReportProgress(_UninstpercentComplete, Localization.Installer_Delete_Calculating_Files);
                    if (CancellationPending)
                    {
                        return;
                    }
                    #endregion
                    #region Delete additional files/folders
                    InstallUtilities.RoboDelete(this, _dir, cursorChangedHandler, true);

                    // We're okay deleting an empty folder
                    if (Directory.Exists(_dir) && !CancellationPending)
                    {
                        Utils.SafeDirectoryDelete(_dir);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // With the uninstall constructor the package may be null, so a separate
                // directory-only message resource is chosen when there is no package name.
                string asPkgName = null;
                if (_pkg != null)
                {
                    asPkgName = _pkg.Name;
                }
                string asMessage = String.Format(String.IsNullOrEmpty(asPkgName) ? Localization.Installer_LegacyDirException : Localization.Installer_LegacyException, asPkgName, _dir);
                InstallerException newEx = new InstallerException(asMessage + "\n" + ex.Message, ex);
                Logger.Instance.Log(new InstallerException(asMessage + "\n" + ex.Message, ex), _context);
                throw newEx;
            }
            lock (_syncDelete) { ReportProgress(100); }
        }

        /// <summary>
        /// Copies a whole install root. args.Argument must be a string array of exactly two
        /// non-empty entries, source then destination. A missing source does nothing and reports no
        /// further progress.
        /// </summary>
        public void backgroundWorker_DoCopyRootWork(object sender, DoWorkEventArgs args)
        {
            string[] asDirectories = (string[])args.Argument;
            try
            {
                if (asDirectories.Length != 2 || String.IsNullOrEmpty(asDirectories[0]) || String.IsNullOrEmpty(asDirectories[1]))
                {
                    // Any malformed argument surfaces as ArgumentNullException, which the catch
                    // below wraps.
                    throw new ArgumentNullException();
                }
                if (Directory.Exists(asDirectories[0]))
                {
                    ReportProgress(0);
                    // The progress denominator counts the root plus every nested folder; e.g. a
                    // root with three subfolders and none deeper gives 4.
                    int liTotalDir = 1 + Directory.GetDirectories(asDirectories[0], "*", SearchOption.AllDirectories).Length;
                    int liDir = _CopyDir(asDirectories[0], asDirectories[1], 1, liTotalDir);
                    // After a full copy done equals total, so this reports 100; a cancelled copy
                    // reports the share it reached.
                    ReportProgress(((liDir * 100) / liTotalDir));
                }
            }
            catch (Exception ex)
            {
                string asMessage = String.Format("Exception occurred while copying install root '{0}' to '{1}' directory!", asDirectories[0], asDirectories[1]);
                var loggedEx = new InstallerException(asMessage + Environment.NewLine, ex);
                Logger.Instance.Log(new InstallerException(asMessage + Environment.NewLine, ex), _context);
                throw loggedEx;
            }
        }

        /// <summary>
        /// Copies only the files listed as package pieces from src to dest, overwriting existing
        /// files and skipping pieces absent from src; the Merge step uses it when nothing was
        /// unzipped.
        /// </summary>
        private void _CopyPieces(string src, string dest)
        {
            if (!Directory.Exists(dest))
            {
                Utils.SafeDirectoryCreate(dest);
            }
            foreach (Cyletec.NDI.Common.Models.IFile file in _pkg.Pieces)
            {
                string lsSource = Path.Combine(src, file.FileName);
                string lsDest = Path.Combine(dest, file.FileName);
                if (File.Exists(lsSource))
                {
                    File.Copy(lsSource, lsDest, true);
                }
            }
        }

        /// <summary>
        /// Recursively copies src into dest and returns the running count of folders copied, for
        /// progress. Each subfolder call returns the count reached inside it, and the caller adds
        /// one for that subfolder. In the four-folder example the root starts at 1 and the leaves
        /// report 25, 50 and 75. done then becomes 2, 3 and 4, and the root reports 4*100/4 = 100.
        /// Cancellation returns the count unchanged and leaves the remaining folders uncopied.
        /// </summary>
        private int _CopyDir(string src, string dest, int done, int total)
        {
            if (CancellationPending)
            {
                return done;
            }
            DirectoryInfo dir = new DirectoryInfo(src);

            if (!dir.Exists)
            {
                // A missing source folder, including one removed mid-copy, ends the copy with an
                // exception.
                throw new DirectoryNotFoundException();
            }
            
            //Create the destination directory
            if (!Directory.Exists(dest))
            {
                Utils.SafeDirectoryCreate(dest);
            }
            
            //Copy the files to the new directory
            foreach (FileInfo file in dir.GetFiles())
            {
                if (file.Exists)
                {
                    string lsDestFile = Path.Combine(dest, file.Name);
                    try //read-only files prevent copying, but we do want to copy over them
                    {
                        FileInfo details = new FileInfo(lsDestFile);
                        if (details.Exists && (details.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            // Only the read-only bit is cleared; if clearing fails the error is
                            // ignored, and CopyTo below may throw instead.
                            File.SetAttributes(lsDestFile, details.Attributes & ~FileAttributes.ReadOnly);
                        }
                    }
                    catch { }
                    file.CopyTo(lsDestFile, true);
                }
            }

            //Copy its subdirectories
            foreach (DirectoryInfo directory in dir.GetDirectories())
            {
                string lsDestDir = Path.Combine(dest, directory.Name);
                done = 1 + _CopyDir(directory.FullName, lsDestDir, done, total);
            }
            // The Merge step passes a total of 0, which turns reporting off and avoids dividing by
            // zero.
            if (total > 0)
            {
                ReportProgress(((done * 100) / total));
            }
            return done;
        }

        /// <summary>
        /// Runs a package's command string: tokens are expanded, the string is split into
        /// "&amp;&amp;"-separated steps, and the steps run in order. A step is unzip, merge,
        /// delete-folder, or an executable with arguments. Any failing step stops the rest, and the
        /// finally block removes the unzip folder whether the run succeeded or not.
        /// </summary>
        public void backgroundWorker_RunExe(object sender, DoWorkEventArgs args)
        {
            string psTempDirectory = String.Empty;
            ProgressChangedEventHandler cursorChangedHandler = 
                (s, e) => { ReportProgress(e.ProgressPercentage, e.UserState); };
            try
            {
                // Convert any tokens to the appropriate values
                _cmd = ReplaceNDITokens(_cmd);
                // Commands are separated by "&&"; a lone '&' stays inside its command. The empty
                // parts are skipped below.
                List<string> parsedCommands = _cmd.Trim().Split(new string[] { "&&" }, StringSplitOptions.None).ToList();
                // If the command does not start with the unzip token, one is prepended when any
                // piece is a .zip present in _sourcePath, so archives are extracted before the
                // other steps.
                if (!parsedCommands[0].Trim().Equals(Utils.UnzipToken, StringComparison.InvariantCultureIgnoreCase))
                {
                    // add Unzip token if needed !!
                    foreach (Cyletec.NDI.Common.Models.IFile pckPiec in _pkg.Pieces)
                    {
                        if (Path.GetExtension(pckPiec.FileName).ToLower() == ".zip" && File.Exists(Path.Combine(_sourcePath, pckPiec.FileName)))
                        {
                            parsedCommands.Insert(0, Utils.UnzipToken);
                            break;
                        }
                    }
                }
                // process the commands !!
                bool zipped = false;
                foreach (string parsedCommand in parsedCommands)
                {
                    string command = parsedCommand.Trim();
                    if (String.IsNullOrEmpty(command))
                    {
                        continue;
                    }
                    if (command.Equals(Utils.UnzipToken, StringComparison.OrdinalIgnoreCase))
                    {
                        // Extraction goes into the temp storage path itself, or into a subfolder
                        // named after the last segment of the expanded InstallDirectory, e.g.
                        // temp\Tools for a directory ending in \Tools.
                        if (String.IsNullOrEmpty(_pkg.InstallDirectory))
                        {
                            psTempDirectory = _tempStoragePath;
                        }
                        else
                        {
                            psTempDirectory = Path.Combine(_tempStoragePath, 
                                new DirectoryInfo(Environment.ExpandEnvironmentVariables(_pkg.InstallDirectory)).Name);
                        }
                        // psTempDirectory is set before extraction starts, so the finally block
                        // also removes a partly extracted folder.
                        InstallUtilities.ExtractRelease(this, _pkg, _percentageLimit, _sourcePath, psTempDirectory);
                        _sourcePath = psTempDirectory; // source path is updaded to temporary directory
                        // Tells the Merge step to copy the whole extracted tree rather than the
                        // piece list.
                        zipped = true;
                    }
                    else if (command.Equals(Utils.MergeToken, StringComparison.OrdinalIgnoreCase))
                    {
                        // Merge writes into _installRoot combined with the expanded
                        // InstallDirectory: a recursive copy after an unzip, or the listed piece
                        // files otherwise.
                        string abMergeToDirectory = Path.Combine(_installRoot, Environment.ExpandEnvironmentVariables(_pkg.InstallDirectory));
                        // Totals of 0 disable progress reporting in _CopyDir.
                        if (zipped) { _CopyDir(_sourcePath, abMergeToDirectory, 0, 0); }
                        else { _CopyPieces(_sourcePath, abMergeToDirectory); }
                    }
                    else if (command.StartsWith(Utils.DeleteFolderToken, StringComparison.OrdinalIgnoreCase))
                    {
                        // The folder to delete is the text after the delete-folder token, with an
                        // optional closing brace and surrounding quotes removed.
                        string lsDir = command.Substring(Utils.DeleteFolderToken.Length).Trim();
                        if (lsDir.EndsWith("}", StringComparison.OrdinalIgnoreCase))
                        {
                            lsDir = lsDir.Substring(0, lsDir.Length - 1);
                        }
                        lsDir = Utils.StripQuotes(lsDir);
                        Utils.SafeDirectoryDelete(lsDir);
                    }
                    else if (!String.IsNullOrEmpty(command))
                    {
                        // The untrimmed step is split; its first non-empty piece becomes the
                        // executable, resolved against _sourcePath.
                        List<string> arguments = Utils.SplitStringBySpaces(parsedCommand);
                        string exe = String.Empty;
                        int argIndex = 0;
                        // Retrieve the executable
                        for (argIndex = 0; argIndex < arguments.Count; argIndex++)
                        {
                            if (!String.IsNullOrEmpty(arguments[argIndex]))
                            {
                                exe = Utils.ExpandPaths(_sourcePath, arguments[argIndex], false);
                                break;
                            }
                        }
                        // Process the arguments
                        string finalArguments = String.Empty;
                        // argIndex still points at the executable, so the pre-increment starts at
                        // the first argument. If no executable was found, argIndex equals Count
                        // and the loop is skipped. Arguments are expanded and rejoined with single
                        // spaces.
                        while (++argIndex < arguments.Count)
                        {
                            if (!String.IsNullOrEmpty(finalArguments))
                            {
                                finalArguments += " ";
                            }
                            finalArguments += Environment.ExpandEnvironmentVariables(Utils.ExpandPaths(_sourcePath, arguments[argIndex], false));
                        }
                        // We have an executable, set up our process variables.
                        using (Process process = new Process())
                        {
                            Logger.Instance.Log(String.Format("About to launch: \"{0}\" {1}\n\tfrom {2} folder...", exe, finalArguments, _sourcePath), _context, Level: ErrorLevel.Details);
                            // The process runs from _sourcePath, so relative paths inside the
                            // installer resolve there; ErrorDialog off keeps a failed start from
                            // showing a dialog.
                            process.StartInfo = new ProcessStartInfo(exe)
                            {
                                WorkingDirectory = _sourcePath,
                                Arguments = finalArguments,
                                ErrorDialog = false
                            };
                            process.Start();
                            // Waits in Utils.WaitProcExit slices so a cancellation request is
                            // noticed while the process runs; cancelling only stops the waiting.
                            while (!process.WaitForExit(Utils.WaitProcExit))
                            {
                                if (CancellationPending)
                                {
                                    Logger.Instance.Log("Received Cancel request for \"" + exe + "\"!", _context, Level: ErrorLevel.Failure);
                                    break;
                                }
                            }
                            if (!process.HasExited)
                            {
                                // Makes up to six Kill attempts (i = 0 to 5) with pauses growing
                                // from 0 to 5 seconds, 15 seconds in all, then logs and gives up.
                                // Exceptions from Kill, such as the process having just exited,
                                // are ignored.
                                for (int i = 0; ; i++)
                                {
                                    Logger.Instance.Log("\"" + exe + "\" has not yet exited!  Killing...", _context, Level: ErrorLevel.Failure);
                                    try
                                    {
                                        process.Kill();
                                    }
                                    catch (Win32Exception) { }
                                    catch (InvalidOperationException) { }
                                    Thread.Sleep(i * 1000);
                                    if (!process.HasExited)
                                    {
                                        if (i < 5)
                                        {
                                            continue;
                                        }
                                        Logger.Instance.Log(new InstallerException("\"" + exe + "\" still running after 5 kills!  Giving up!"), _context);
                                    }
                                    break;
                                }
                            }
                            Logger.Instance.Log(String.Format("\"{0}\" returned {1}.", exe, process.ExitCode), _context, Level: ErrorLevel.Details);
                            // Exit code 0 counts as success by default, and the first matching
                            // entry in the package's ExitCodes overrides that. For example, an
                            // entry for 3010 marked successful lets 3010 pass, and a listed 0
                            // marked as failure makes 0 fail.
                            bool leu = (process.ExitCode == 0);
                            if (_pkg.ExitCodes.Count > 0)
                            {
                                foreach (Cyletec.NDI.Common.Models.IExitCode code in _pkg.ExitCodes)
                                {
                                    if (process.ExitCode == code.Code)
                                    {
                                        leu = code.IsSuccess;
                                        break;
                                    }
                                }
                            }
                            if (leu)
                            {
                                Logger.Instance.Log("\"" + exe + "\" installed successfully!", _context, Level: ErrorLevel.Details);
                            }
                            else
                            {
                                Logger.Instance.Log("\"" + exe + "\" was not successful!", _context, Level: ErrorLevel.Failure);
                                // The throw skips all later steps and is wrapped again by the
                                // catch below.
                                throw new InstallerException(String.Format("{0} {1} : Return code : {2}", Localization.Installer_InstallerFailed, _pkg.Name, process.ExitCode));
                            }
                        }
                    }
                }
                // Reported only once every step has finished.
                ReportProgress(100);
            }
            catch (Exception ex)
            {
                string asMessage = String.Format("Exception occurred while proccessing '{0}' package, using '{1}' command in '{2}' directory!", _pkg.Name, _cmd, _sourcePath);
                var loggedEx = new InstallerException(asMessage + Environment.NewLine, ex);
                Logger.Instance.Log(new InstallerException(asMessage + Environment.NewLine, ex), _context);
                throw loggedEx;
            }
            finally
            {
                // Runs only if an unzip step set psTempDirectory. A RoboDelete failure is logged
                // because a leftover folder can disturb later packages, and SafeDirectoryDelete
                // still runs afterwards.
                if (!String.IsNullOrEmpty(psTempDirectory) && Directory.Exists(psTempDirectory))
                {
                    // clean up the temporary directory before we exit
                    try
                    {
                        InstallUtilities.RoboDelete(this, psTempDirectory, cursorChangedHandler, false);
                    }
                    catch
                    {
                        Logger.Instance.Log(new InstallerException("Could not remove " + psTempDirectory + "; is it in use by another process?"), _context);
                        Logger.Instance.Log("Other packages in this session will probably fail!", _context, Level: ErrorLevel.Failure);
                    }
                    Utils.SafeDirectoryDelete(psTempDirectory);
                }
            }
        }

        /// <summary>
        /// Flattens an extraction whose only content is one folder by copying that folder's content
        /// up into tempLocation and deleting the folder; any other layout is left alone.
        /// </summary>
        private void MoveToRootSingleExtractedZipDirectory(string tempLocation)
        {
            if (Directory.GetDirectories(tempLocation).Length == 1 &&
                                      Directory.GetFiles(tempLocation).Length == 0)
            {
                string childDirectory = Directory.GetDirectories(tempLocation)[0];
                Utils.DirectoryCopy(childDirectory, tempLocation, true, true);
                Utils.SafeDirectoryDelete(childDirectory);
            }
        }

        /// <summary>
        /// Replaces innermost {...} tokens and repeats until a pass changes nothing, so a
        /// substituted value that itself holds a token is expanded too. The first space-separated
        /// word of each match is compared case-insensitively with the Utils token constants.
        /// Unknown tokens come back unchanged, which lets the loop end.
        /// </summary>
        private string ReplaceNDITokens(string str)
        {
            string ret = str;
            while (true)
            {
                ret = Regex.Replace(str, @"{[^{}]+}",
                  new MatchEvaluator(
                    delegate(Match match)
                    {
                        string matchStr = match.Value;
                        string[] arr = match.Value.Split(new char[] { ' ' }, 2);
                        if (arr[0].Equals(Utils.InstallDirToken, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The install-dir token becomes the full install location, while the
                            // release-install-dir token below yields the raw, unexpanded
                            // InstallDirectory.
                            matchStr = Path.Combine(_installRoot, Environment.ExpandEnvironmentVariables(_pkg.InstallDirectory));
                        }
                        else if (arr[0].Equals(Utils.CacheDirToken, StringComparison.InvariantCultureIgnoreCase))
                        {
                            matchStr = _sourcePath;
                        }
                        else if (arr[0].Equals(Utils.ReleaseVersionToken, StringComparison.InvariantCultureIgnoreCase))
                        {
                            matchStr = _pkg.GetVersionWithoutRegion();
                        }
                        else if (arr[0].Equals(Utils.ReleaseInstallDirToken, StringComparison.InvariantCultureIgnoreCase))
                        {
                            matchStr = _pkg.InstallDirectory;
                        }
                        else if (arr[0].Equals(Utils.CurrentEnvToken, StringComparison.InvariantCultureIgnoreCase))
                        {
                            matchStr = EnvironmentInfo;
                        }
                        else if (arr[0].Equals(Utils.RegistryUninstallToken, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Takes the rest of the match after its first space, minus the closing
                            // brace, as the argument; if the lookup returns null the token text is
                            // kept.
                            matchStr = InstallUtilities.RegistryUninstall(arr[1].TrimEnd(new char[] { '}' }));
                            if (matchStr == null)
                            {
                                matchStr = match.Value; // return the unprocessed token lacking an appropriate value
                            }
                        }
                        return matchStr;
                    }));
                if (ret == str)
                {
                    break;
                }
                str = ret;
            }
            return ret;
        }

        // Constructors (cancel) and (uninstall)
        public InstallWorker(string environment, IRelease release, string dir, Guid context)
        {
            // The source, temp and install paths stay empty or null, so this instance suits
            // backgroundWorker_DoDeleteWork but not the extract or run handlers.
            this.EnvironmentInfo = environment;
            _pkg = release;
            _dir = dir;
            _context = context;
        }

        // Constructor (work)
        public InstallWorker(string environment, IRelease release, string sourcePath, string tempStoragePath, string installRoot, string cmd, Guid context)
        {
            this.EnvironmentInfo = environment;
            _pkg = release;
            _context = context;
            try
            {
                // Combining with an empty string leaves each path as given. Argument errors from
                // Path.Combine, including a null path, arrive as ArgumentException, which is
                // logged and rethrown.
                _sourcePath = Path.Combine(sourcePath, String.Empty);
                _tempStoragePath = Path.Combine(tempStoragePath, String.Empty);
                _installRoot = Path.Combine(installRoot, String.Empty);
            }
            catch (ArgumentException)
            {
                Logger.Instance.Log(new InstallerException("Invalid Path characters in _sourcepath, _tempStoragePath, or _installRoot!"), _context);
                throw;
            }
            _cmd = cmd;
        }
    }
}
