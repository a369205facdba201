using System;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Management.Automation;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Linq;
using System.Threading;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Utilities;
using Cyletec.Mugen.Extensions;
using Cyletec.Zarf;

namespace Cyletec.Mugen
{
    public class InstallWorker
    {
        private readonly IProgress<int> _progress;

        private readonly CancellationToken _cancellationToken;

        /// <summary>
        /// Package to install/uninstall
        /// </summary>
        private IRelease _pkg;

        /// <summary>
        /// Directory where files are located
        /// </summary>
        private string _sourcePath;

        /// <summary>
        /// Percentage complete
        /// </summary>
        private int _UninstpercentComplete;

        /// <summary>
        /// Constructor used in InstallTracker.WorkerDoWork when performing software uninstallation
        /// Fired by BackgroundWorker,_worker.DoWork += new DoWorkEventHandler(WorkerDoWork);
        /// </summary>
        /// <param name="environment">Environment to install software to</param>
        /// <param name="release">Installation package version</param>
        /// <param name="dir">InstallDirectory to be uninstalled</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <param name="progress">The progress reporter</param>
        public InstallWorker(string environment, IRelease release, string dir, System.Threading.CancellationToken cancellationToken, IProgress<int> progress) : this(cancellationToken, progress)
        {
            EnvironmentInfo = environment;
            _pkg = release;
            _dir = dir;
        }

        /// <summary>
        /// Constructor used in InstallTracker.WorkerDoWork when performing software installation
        /// Fired by BackgroundWorker,_worker.DoWork += new DoWorkEventHandler(WorkerDoWork);
        /// </summary>
        /// <param name="environment">Environment to install software to</param>
        /// <param name="release">Installation package version</param>
        /// <param name="sourcePath">Package cache directory</param>
        /// <param name="tempStoragePath">The temp storage path</param>
        /// <param name="installRoot">The root of the install path</param>
        /// <param name="cmd">Command to install package</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <param name="progress">The progress reporter</param>
        public InstallWorker(string environment, IRelease release, string sourcePath, string tempStoragePath, string installRoot, string cmd, System.Threading.CancellationToken cancellationToken, IProgress<int> progress) : this(cancellationToken, progress)
        {
            EnvironmentInfo = environment;
            _pkg = release;

            try
            {
                _sourcePath = Path.Combine(sourcePath, String.Empty);
                _tempStoragePath = Path.Combine(tempStoragePath, String.Empty);
                _installRoot = Path.Combine(installRoot, String.Empty);
            }
            catch(ArgumentException)
            {
                InstallerException e = new InstallerException("Invalid Path characters in _sourcepath, _tempStoragePath, or _installRoot!");
                Logger.Instance.Log(e, true);
                throw;
            }

            _cmd = cmd;
        }

        private string _installRoot = String.Empty;
        private string _dir = String.Empty;
        private string _tempStoragePath = String.Empty;
        private string _cmd = String.Empty;
        private int _percentageLimit = 50;
        private Object _syncDelete = new Object();
        
        /// <summary>
        /// Core constructor for InstallWorker
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="progress">The progress.</param>
        private InstallWorker(CancellationToken cancellationToken, IProgress<int> progress)
        {
            _cancellationToken = cancellationToken;
            _progress = progress;
        }

        /// <summary>
        /// Reports progress to the progress reporter, if there is one
        /// </summary>
        /// <param name="percentage"></param>
        /// <param name="a">An optional argument</param>
        public void ReportProgress(int percentage, object a = null)
        {
            _progress?.Report(percentage);
        }

        /// <summary>
        /// Conditionally indicates whether cancellation has been requested
        /// </summary>
        public bool CancellationPending
        {
            get
            {
                return _cancellationToken.IsCancellationRequested;
            }
        }

        /// <summary>
        /// The environment the software is installed to
        /// </summary>
        public string EnvironmentInfo { get; private set; }
        
        /// <summary>
        /// Handles file operations for DoExtractWork.
        /// </summary>
        public void DoExtractWork()
        {
            // When _tempStoragePath is rooted, Path.Combine returns it unchanged and ignores the
            // install root.
            string fullTempPath = Path.Combine(_installRoot, _tempStoragePath);
            string releaseInstallDirectoryEnvVars = Environment.ExpandEnvironmentVariables(_pkg.InstallDirectory);
            string releaseInstallDirectory = Path.Combine(_installRoot, releaseInstallDirectoryEnvVars);

            try
            {
                // A relative install directory is extracted under its own name inside the temp
                // path; a rooted one is extracted straight into the temp path.
                if (!Path.IsPathRooted(releaseInstallDirectoryEnvVars))
                {
                    releaseInstallDirectoryEnvVars = Path.GetFullPath( Path.Combine(fullTempPath, releaseInstallDirectoryEnvVars));
                }
                else
                {
                    releaseInstallDirectoryEnvVars = fullTempPath;
                }

                // Extraction is given a default token, so it cannot be cancelled; cancellation is
                // only checked once it has finished.
                InstallUtilities.ExtractRelease(_pkg, 100, _sourcePath, releaseInstallDirectoryEnvVars, true, default(CancellationToken), _progress);

                //Did someone send a Cancel signal during Extraction, abort
                if (this.CancellationPending == false)
                {
                    //check if the output folder already exists
                    if (FileSystemUtils.DirectoryExists(releaseInstallDirectory))
                    {
                        //create a random temp folder to hold the existing files
                        string tempFolder = Guid.NewGuid().ToString();
                        // The old copy is renamed beside the target with the last 8 characters of
                        // a GUID, for example "App_1a2b3c4d", so the new files can take the
                        // original name.
                        string downlevel = releaseInstallDirectory + "_" + tempFolder.Substring(tempFolder.Length - 8);

                        //move the existing directory to the temp folder
                        Directory.Move(releaseInstallDirectory, downlevel);

                        try
                        {
                            //create the output folder by moving the extracted data (try to move or copy (if on different drives))
                            if (Directory.GetDirectoryRoot(releaseInstallDirectoryEnvVars) == Directory.GetDirectoryRoot(releaseInstallDirectory))
                            {
                                Directory.Move(releaseInstallDirectoryEnvVars, releaseInstallDirectory);
                            }
                            else
                            {
                                FileSystemUtils.DirectoryCopy(releaseInstallDirectoryEnvVars, releaseInstallDirectory, true, false);
                            }
                        }
                        catch
                        {
                            //put the existing directory back in place
                            if (FileSystemUtils.DirectoryExists(releaseInstallDirectory))
                            {
                                InstallUtilities.RoboDelete(CancellationToken.None, releaseInstallDirectory, null);
                                FileSystemUtils.SafeDirectoryDelete(releaseInstallDirectory);
                            }
                            Directory.Move(downlevel, releaseInstallDirectory);
                            throw;
                        }

                        //delete the temp folder
                        InstallUtilities.RoboDelete(_cancellationToken, downlevel, null);
                    }
                    else
                    {
                        //test if we have to create the parent dirs first
                        if (Directory.GetDirectoryRoot(releaseInstallDirectoryEnvVars) == Directory.GetDirectoryRoot(releaseInstallDirectory))
                        {
                            DirectoryInfo parentInstallDirectory = Directory.GetParent(releaseInstallDirectory);
                            // Directory.Move fails if the parent of the target is missing, so the
                            // parent is created first; the copy path does this itself.
                            if (parentInstallDirectory != null && !(FileSystemUtils.DirectoryExists(parentInstallDirectory.FullName)))
                            {
                                Directory.CreateDirectory(parentInstallDirectory.FullName);
                            }
                            Directory.Move(releaseInstallDirectoryEnvVars, releaseInstallDirectory);
                        }
                        else
                        {
                            FileSystemUtils.DirectoryCopy(releaseInstallDirectoryEnvVars, releaseInstallDirectory, true, false);
                        }
                    }
                }

                //Clean up working directory
                if (!String.IsNullOrEmpty(fullTempPath) && FileSystemUtils.DirectoryExists(fullTempPath))
                {
                    InstallUtilities.RoboDelete(_cancellationToken, fullTempPath, null);
                    FileSystemUtils.SafeDirectoryDelete(fullTempPath);
                }
            }
            catch (Exception e)
            {
                //Clean up working directory
                try
                {
                    if (!String.IsNullOrEmpty(fullTempPath) && FileSystemUtils.DirectoryExists(fullTempPath))
                    {
                        InstallUtilities.RoboDelete(_cancellationToken, fullTempPath, null);
                    }
                }
                catch
                {
                    //We won't worry about any failures here, as we need to report the original exception
                }

                // Cancellation passes through without being wrapped; every other error is logged
                // and rethrown as an InstallerException with the package name and source path.
                if (e is OperationCanceledException)
                    throw e;

                String strMessage =
                    string.Format(Localization.Installer_LegacyException, 
                        this._pkg.Name, this._sourcePath);
                InstallerException ex = new InstallerException(strMessage + Environment.NewLine, e);
                Logger.Instance.Log(new InstallerException(strMessage + Environment.NewLine, e), true);
                throw ex;
            }
        }

        /// <summary>
        /// Handles file operations for DoDeleteWork
        /// </summary>
        public void DoDeleteWork()
        {
            try
            {
                if (FileSystemUtils.DirectoryExists(_dir))
                {
                    _UninstpercentComplete = 1;
                    ReportProgress(_UninstpercentComplete, Localization.Installer_Delete_Calculating_Files);

                    // A cancel at this point leaves the folder untouched and reports no final
                    // 100%.
                    if (CancellationPending) { return; }

                    InstallUtilities.RoboDelete(_cancellationToken, _dir, null);

                    // A folder removed only in part by a cancelled delete is left in place.
                    if (!CancellationPending && FileSystemUtils.DirectoryExists(_dir))
                    {
                        FileSystemUtils.SafeDirectoryDelete(_dir);
                    }
                }
            }
            catch (Exception e)
            {
                String packageName = null;
                if (this._pkg != null)
                    packageName = this._pkg.Name;

                String strMessage = String.Format(
                    String.IsNullOrEmpty(packageName) ? Localization.Installer_LegacyDirException : Localization.Installer_LegacyException, packageName, this._dir);
                InstallerException ex = new InstallerException(strMessage + "\n" + e.Message, e);
                Logger.Instance.Log(new InstallerException(strMessage + "\n" + e.Message, e), true);
                throw ex;
            }

            //Signal that we are done using the UI progress bar
            lock(_syncDelete)
            {
                ReportProgress(100);
            }
        }

        /// <summary>
        /// Copies (not moves) each IPiece of the given _pkg from src to dest directories.
        /// </summary>
        /// <param name="src">The source.</param>
        /// <param name="dest">The dest.</param>
        private void _CopyPieces(string src, string dest)
        {
            if (!FileSystemUtils.DirectoryExists(dest))
            {
                FileSystemUtils.SafeDirectoryCreate(dest);
            }

            // Pieces that are missing from src are skipped without error; files already in dest
            // are overwritten.
            foreach (IFile piece in _pkg.Pieces)
            {
                string sourcePieceName = Path.Combine(src, piece.FileName);
                string destPieceName = Path.Combine(dest, piece.FileName);

                if (File.Exists(sourcePieceName))
                {
                    File.Copy(sourcePieceName, destPieceName, true);
                }
            }
        }

        #region Directory/File Helper Functions

        /// <summary>
        /// Copies a directory recursively and reports progress.
        /// </summary>
        /// <param name="src">The source.</param>
        /// <param name="dest">The dest.</param>
        /// <param name="done">The amount of files to increment</param>
        /// <param name="total">The total.</param>
        /// <returns>number of done</returns>
        private int _CopyDir(string src, string dest, int done, int total)
        {
            if (CancellationPending) { return done; }

            DirectoryInfo di = new DirectoryInfo(src);
            if (!di.Exists)
                throw new DirectoryNotFoundException();

            if (!FileSystemUtils.DirectoryExists(dest))
            {
                FileSystemUtils.SafeDirectoryCreate(dest);
            }

            // A read-only file at the destination has that flag cleared first so the overwriting
            // copy cannot fail on it; errors while clearing it are ignored.
            foreach (FileInfo fi in di.GetFiles())
            {
                if (fi.Exists)
                {
                    string destPath = Path.Combine(dest, fi.Name);
                    try
                    {
                        FileInfo destFi = new FileInfo(destPath);
                        if (destFi.Exists && (destFi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            File.SetAttributes(destPath, destFi.Attributes & ~FileAttributes.ReadOnly);
                        }
                    }
                    catch { }
                    fi.CopyTo(destPath, true);
                }
            }

            foreach (DirectoryInfo d in di.GetDirectories())
            {
                string tempPath = Path.Combine(dest, d.Name);
                // Each subdirectory adds one to done after its own subtree has been counted, so
                // done ends as the number of directories below src.
                done = 1 + this._CopyDir(d.FullName, tempPath, done, total); //make sure we count exactly
            }

            // Progress is done/total as a percentage; 3 of 12 directories reports 25.
            if (total > 0)
                this.ReportProgress((done * 100) / total);

            return done;
        }

        #endregion
        /// <summary>
        /// Executes a command-line execuctable.
        /// </summary>
        public void RunExe()
        {
            //Install release
            string tempStorage = String.Empty;

            try
            {
                _cmd = ReplaceNDITokens(_cmd);

                // Commands are separated by "&&"; empty pieces are skipped in the loop below, and
                // a single '&' inside a command is kept.
                List<string> commands = _cmd.Trim().Split(new string[] { "&&" }, StringSplitOptions.None).ToList();
                // If the first command is not already the unzip token and any piece is a .zip
                // present in the source path, unzip is put first so that later commands run
                // against extracted files.
                if (!commands[0].Trim().Equals(Utils.UnzipToken, StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (IFile f in _pkg.Pieces)
                    {
                        if (Path.GetExtension(f.FileName).ToLower() == ".zip" && File.Exists(Path.Combine(_sourcePath, f.FileName)))
                        {
                            commands.Insert(0, Utils.UnzipToken);
                            break;
                        }
                    }
                }

                bool _unzip = false;

                //iterate over all commands by delimiter
                foreach (string command in commands)
                {
                    string trimmedCommand = command.Trim();
                    if (String.IsNullOrEmpty(trimmedCommand))
                        continue;

                    if (trimmedCommand.Equals(Utils.UnzipToken, StringComparison.OrdinalIgnoreCase))
                    {
                        if (String.IsNullOrEmpty(_pkg.InstallDirectory))
                        {
                            tempStorage = _tempStoragePath;
                        }
                        else
                        {
                            tempStorage = Path.Combine(_tempStoragePath, new DirectoryInfo(Environment.ExpandEnvironmentVariables(_pkg.InstallDirectory)).Name);
                        }
                        
                        InstallUtilities.ExtractRelease(_pkg, _percentageLimit, _sourcePath, tempStorage, true, _cancellationToken, _progress);

                        //Fix up directory mapping for movement.
                        _sourcePath = tempStorage;

                        _unzip = true;
                    }
                    else if (trimmedCommand.Equals(Utils.MergeToken, StringComparison.OrdinalIgnoreCase))
                    {
                        string install_path = Path.Combine(_installRoot, Environment.ExpandEnvironmentVariables(_pkg.InstallDirectory));

                        // After an unzip the whole extracted tree is copied; without one only the
                        // listed pieces are copied from the cache.
                        if (_unzip)
                        {
                            // A total of 0 suppresses the percentage report inside _CopyDir,
                            // because it guards the division.
                            _CopyDir(_sourcePath, install_path, 0, 0);
                        }
                        else
                        {
                            _CopyPieces(_sourcePath, install_path);
                        }
                    }
                    else if (trimmedCommand.StartsWith(Utils.DeleteFolderToken, StringComparison.OrdinalIgnoreCase))
                    {
                        // The remainder after the token may end with a closing brace, which is
                        // dropped before quotes are stripped.
                        string folder = trimmedCommand.Substring(Utils.DeleteFolderToken.Length).Trim();
                        if (folder.EndsWith("}", StringComparison.OrdinalIgnoreCase))
                            folder = folder.Substring(0, folder.Length - 1);

                        folder = Utils.StripQuotes(folder);
                        FileSystemUtils.SafeDirectoryDelete(folder);
                    }
                    else if (!String.IsNullOrEmpty(trimmedCommand))
                    {
                        //break up command line to 2 parts separated by spaces
                        //assume executable is delimited by quotes
                        List<string> args = Utils.SplitStringBySpaces(command);
                        string cmdBin = string.Empty;

                        //find the first command
                        int i;
                        for (i = 0; i < args.Count; ++i)
                        {
                            if (!String.IsNullOrEmpty(args[i]))
                            {
                                //in config, this is in cmd, the executable name
                                cmdBin = Utils.ExpandPaths(_sourcePath, args[i], false);
                                break;
                            }
                        }

                        //keep the rest
                        string cmdArgs = String.Empty;
                        // i still points at the executable, so pre-increment starts at the first
                        // argument; if no executable was found, i equals args.Count and no
                        // arguments are collected.
                        while (++i < args.Count)
                        {
                            if (!String.IsNullOrEmpty(cmdArgs))
                                cmdArgs += " ";

                            //in config, this is in cmdArgs, the command line parameters passed to above executable
                            cmdArgs += Environment.ExpandEnvironmentVariables(Utils.ExpandPaths(_sourcePath, args[i], false));
                        }

                        //Run process
                        using (Process proc = new Process())
                        {
                            proc.StartInfo = new ProcessStartInfo(cmdBin)
                            {
                                WorkingDirectory = Utils.StripLongPaths(_sourcePath, true),
                                Arguments = Utils.StripLongPaths(cmdArgs, false),
                                ErrorDialog = false,
                                UseShellExecute = false,
                                WindowStyle = ProcessWindowStyle.Hidden,
                                CreateNoWindow = true
                            };

                            Logger.Instance.Log(String.Format("About to launch: \"{0}\" {1}\n\tfrom {2} folder...", cmdBin, proc.StartInfo.Arguments, proc.StartInfo.WorkingDirectory), ErrorLevel.Status);
                            proc.Start();

                            #region Wait For Process To Complete, Keep Checking Cancel
                            //While still working, loop waiting until CancellationPending is true or process has finished
                            while (!proc.WaitForExit(Utils.WaitProcExit))
                            {
                                //Check to see if the user hit the cancel button
                                if (CancellationPending)
                                {
                                    Logger.Instance.Log("Received Cancel request for \"" + cmdBin + "\"!");
                                    break;
                                }
                            }
                            #endregion

                            #region Kill Process If It Still Lives
                            if (!proc.HasExited)
                            {
                                //either we got an exit safeguard or a cancel signal, kill the process, or it will hold the working directory forever                    
                                int trialCount = 0;
                                do
                                {
                                    Logger.Instance.Log("\"" + cmdBin + "\" has not yet exited!  Killing...");

                                    //Kill the process
                                    try
                                    {
                                        proc.Kill();
                                    }
                                    catch (System.ComponentModel.Win32Exception)
                                    {
                                        //Process has terminated already
                                        //It is possible that it terminated after the first if statement, but before Kill
                                    }
                                    catch(InvalidOperationException)
                                    {
                                        //It is possible that it terminated after the first if statement, but before Kill
                                    }

                                    //linear back-off
                                    Thread.Sleep(trialCount++ * 1000);
                                    if (proc.HasExited)
                                        break;
                                    else if (trialCount <= 5)
                                        continue;

                                    //we tried 5 times, log and give up
                                    Logger.Instance.Log(new InstallerException("\"" + cmdBin + "\" still running after 5 kills!  Giving up!"), true);
                                    break;

                                } while (!proc.HasExited); //skip looping if we got the kill before the test
                            }
                            #endregion


                            // ExitCode throws InvalidOperationException if the process has not
                            // exited; that is wrapped by the outer catch.
                            Logger.Instance.Log(String.Format("\"{0}\" returned {1}.", cmdBin, proc.ExitCode), ErrorLevel.Status);

                            //Check to see if package manifest has other exit codes associated with the package
                            bool bSuccess = (proc.ExitCode == 0);
                            if (_pkg.ExitCodes.Count > 0)
                            {
                                foreach (IExitCode pec in _pkg.ExitCodes)
                                {
                                    if (proc.ExitCode == pec.Code)
                                    {
                                        bSuccess = pec.IsSuccess;
                                        break;
                                    }
                                }
                            }

                            if (bSuccess)
                            {
                                Logger.Instance.Log("\"" + cmdBin + "\" installed successfully!", ErrorLevel.Status);
                            }
                            else
                            {
                                Logger.Instance.Log("\"" + cmdBin + "\" was not successful!");
                                throw new InstallerException(
                                    string.Format("{0} {1} : Return code : {2}",
                                    Localization.Installer_InstallerFailed, this._pkg.Name, proc.ExitCode));
                            }
                        }
                    }
                } //ends for loop

                ReportProgress(100);
                return;
            }
            catch (Exception e)
            {
                // Cancellation is rethrown without being wrapped, so callers can tell it apart
                // from a failure.
                if (e is OperationCanceledException)
                    throw e;

                String strMessage =
                    string.Format("Exception occurred while processing '{0}' package, using '{1}' command in '{2}' directory!", this._pkg.Name, this._cmd, this._sourcePath);

                InstallerException ex = new InstallerException(strMessage + Environment.NewLine, e);
                Logger.Instance.Log(new InstallerException(strMessage + Environment.NewLine, e), true);
                throw ex;
            }
            finally
            {
                //Clean up working directory
                if (!String.IsNullOrEmpty(tempStorage) && FileSystemUtils.DirectoryExists(tempStorage))
                {
                    try
                    {
                        InstallUtilities.RoboDelete(CancellationToken.None, tempStorage, null);
                    }
                    catch
                    {
                        Logger.Instance.Log(new InstallerException("Could not remove " + tempStorage + "; is it in use by another process?"), true);
                        Logger.Instance.Log("Other packages in this session will probably fail!");
                    }

                    FileSystemUtils.SafeDirectoryDelete(tempStorage);
                }
            }
        }

        /// <summary>
        /// If package explodes to a single folder, move to extraction directory and remove empty folder.
        /// 
        /// Note: In some cases, this will catch when it's not intended, 
        /// thus moving to tempLocation from its inner folder. Just have
        /// to be careful/truthful about your installer.
        /// </summary>
        /// <param name="tempLocation"></param>
        private void MoveToRootSingleExtractedZipDirectory(string tempLocation)
        {
            // A folder holding exactly one subdirectory and no files is treated as a wrapped
            // archive and flattened one level.
            if (Directory.GetDirectories(tempLocation).Length == 1 && Directory.GetFiles(tempLocation).Length == 0)
            {
                string tempdir = Directory.GetDirectories(tempLocation)[0];
                FileSystemUtils.SafeDirectoryCopy(tempdir, tempLocation, true, true);
                FileSystemUtils.SafeDirectoryDelete(tempdir);
            }
        }

        private string ReplaceNDITokens(string str)
        {
            string tmp = str;

            // Replacement is repeated until the text stops changing, so a token whose value holds
            // another token is expanded too; a value that always yields new tokens would never
            // end.
            while(true)
            {
                tmp = Regex.Replace(str, @"{[^{}]+}", delegate(Match match)
                {
                    string strMatch = match.Value;

                    // Only the first word inside the braces is compared with the tokens; the rest
                    // is an argument, used only by the registry uninstall token.
                    string[] strToks = match.Value.Split(new Char[] { ' ' }, 2);
                    if (strToks[0].Equals(Utils.InstallDirToken, StringComparison.InvariantCultureIgnoreCase))
                    {
                        strMatch = Path.Combine(_installRoot, Environment.ExpandEnvironmentVariables(_pkg.InstallDirectory));
                    }
                    else if (strToks[0].Equals(Utils.CacheDirToken, StringComparison.InvariantCultureIgnoreCase))
                    {
                        strMatch = _sourcePath;
                    }
                    else if (strToks[0].Equals(Utils.ReleaseVersionToken, StringComparison.InvariantCultureIgnoreCase))
                    {
                        strMatch = _pkg.GetVersionWithoutRegion();
                    }
                    else if (strToks[0].Equals(Utils.ReleaseInstallDirToken, StringComparison.InvariantCultureIgnoreCase))
                    {
                        strMatch = _pkg.InstallDirectory;
                    }
                    else if (strToks[0].Equals(Utils.CurrentEnvToken, StringComparison.InvariantCultureIgnoreCase))
                    {
                        strMatch = EnvironmentInfo;
                    }
                    else if (strToks[0].Equals(Utils.RegistryUninstallToken, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // strToks[1] is the text after the first space, with the closing brace
                        // trimmed; a token with no argument throws IndexOutOfRangeException here.
                        strMatch = InstallUtilities.RegistryUninstall(strToks[1].TrimEnd(new char[] { '}' }));

                        // If the lookup finds nothing, the original token text is kept, so the
                        // outer loop stops changing it.
                        if (strMatch == null)
                            strMatch = match.Value;
                    }

                    return strMatch;
                });

                if (tmp == str)
                    return tmp;

                str = tmp;
            }
        }

        void lr(object s, ProgressChangedEventArgs e)
        {
            ReportProgress(e.ProgressPercentage, e.UserState);
        }

        void ls(object s, ProgressChangedEventArgs e)
        {
            ReportProgress(e.ProgressPercentage, e.UserState);
        }
    }
}
