using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cyletec.NDI.Utilities.Resources;

namespace Cyletec.Mugen
{
    public class FileSystemUtils
    {
        /// <summary>
        /// The HResult which happens when File.Copy() overruns the target drive/volume
        /// </summary>
        public const int OUT_OF_DISK_HRESULT = unchecked((int)0x80070070);

        /// <summary>
        /// Determines whether a specified filename is valid.
        /// </summary>
        /// <param name="filename">Filename to be validated.</param>
        /// <returns>true if the filename is valid and false otherwise.</returns>
        public static bool IsFilenameValid(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename)) // \ / : * ? " < > |
            {
                return false;
            }

            // Only these nine characters are rejected. A null, empty or whitespace-only name is
            // refused by the check above.
            if (filename.IndexOfAny("<>:\"/\\|?*".ToCharArray()) != -1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns per-file increments into percentages for an IProgress. The total must be the
        /// number of files that will actually be copied.
        /// </summary>
        private class FileProgress
        {
            private IProgress<int> _reporter;
            private ulong _totalFileCount;
            private ulong _reportedFileCount;
            private ulong _lastPercentage;

            public FileProgress(ulong totalFileCount, IProgress<int> reporter)
            {
                _totalFileCount = totalFileCount;
                _reporter = reporter;
                _reportedFileCount = 0UL;
                _lastPercentage = 0UL;
            }

            public void Increment()
            {
                _reportedFileCount++;
                // Integer percent, truncated: 3 of 7 files gives 300 / 7 = 42.
                ulong percentage = 100UL * _reportedFileCount / _totalFileCount;
                // A report goes out only when the percentage has risen by at least 2 points since
                // the last one. With 200 files the first report is 2%, after the fourth file.
                if (percentage - _lastPercentage > 1UL)
                {
                    _lastPercentage = percentage;
                    _reporter?.Report((int)percentage);
                }
            }
        }
        #region File Helpers
        /// <summary>
        /// Check to see if a file exists
        /// A safer Exists
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool FileExists(string filename)
        {
            try
            {
                return File.Exists(Utils.StripLongPaths(filename, true));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// A safer file create
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool SafeFileCreate(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            // Only a missing file is created; an existing file gives false and is left as it is.
            if (File.Exists(fileName))
            {
                return false;
            }

            try
            {
                // The empty using closes the handle at once, so the file is not left open.
                using (File.Create(fileName))
                {
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// A safe delete of a file
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="retries"></param>
        /// <returns></returns>
        public static bool SafeFileDelete(
            string fileName,
            int retries = 1)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            // False covers both a missing file and a delete that kept failing.
            if (!File.Exists(fileName))
            {
                return false;
            }

            bool result = false;

            // Runs up to retries + 1 attempts. With the default 1, a failed delete is retried once
            // after 500 ms, and the loop ends when retries reaches -1.
            while (retries >= 0)
            {
                try
                {
                    // Attributes are reset first because File.Delete refuses read-only files. A
                    // failure here is ignored.
                    File.SetAttributes(fileName, FileAttributes.Normal);
                }
                catch (Exception)
                {
                    //intentionally left blank
                }

                try
                {
                    File.Delete(fileName);
                    result = true;
                }
                catch (Exception)
                {
                    if (retries >= 0)
                    {
                        retries--;

                        Thread.Sleep(500);
                    }

                    continue;
                }

                break;
            }

            return result;
        }


        /// <summary>
        /// Safe file move, retry and ignore some exceptions
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="retries"></param>
        /// <returns></returns>
        public static bool SafeFileMove(
            string source,
            string destination,
            int retries = 3)
        {
            bool isSuccessful = false;

            // At most retries attempts, with a one-second pause after every failure, including the
            // last. A retries value of 0 or less makes no attempt. Exception types not caught
            // below reach the caller.
            while (retries > 0
                && !isSuccessful)
            {
                try
                {
                    // File.Move refuses an existing destination, so it is cleared first. This
                    // result is not checked; a failure shows up through Move.
                    FileSystemUtils.SafeFileDelete(destination);

                    File.Move(source, destination);

                    isSuccessful = true;
                }
                catch (IOException ex)
                {
                    // A full disk won't clear by waiting, so the loop stops at once.
                    if (ex.HResult == OUT_OF_DISK_HRESULT)
                    {
                        break;
                    }
                }
                catch (ArgumentException)
                {
                    //intentionally empty
                }
                catch (SecurityException)
                {
                    //intentionally empty
                }
                catch (UnauthorizedAccessException)
                {
                    //intentionally empty
                }

                if (!isSuccessful)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }

                retries--;
            }

            return isSuccessful;
        }

        /// <summary>
        /// Shallow copy for file, supports premissions change under current user
        /// </summary>
        /// <param name="sourceFullFilePath">sourceFullFilePath</param>
        /// <param name="destinationFullFilePath">destinationFullFilePath, can be directory or file path</param>
        /// <param name="overwrite">overwrite</param>
        /// <returns></returns>
        public static bool SafeFileCopy(
            string sourceFullFilePath,
            string destinationFullFilePath,
            bool overwrite = false)
        {
            bool isSuccessful = false;

            if (string.IsNullOrEmpty(sourceFullFilePath)
                || string.IsNullOrEmpty(destinationFullFilePath))
            {
                return isSuccessful;
            }

            if (!File.Exists(sourceFullFilePath)) // source file does not exist
            {
                return isSuccessful;
            }
            else if (File.Exists(destinationFullFilePath)  // destination file exists
                && !overwrite)  // do not allow overwrite
            {
                return isSuccessful;
            }

            try
            {
                //destination directory must exist
                SafeDirectoryCreate(Path.GetDirectoryName(destinationFullFilePath));

                // File.Copy creates no folders, hence the create above. Any exception from either
                // call is logged and gives false.
                File.Copy(sourceFullFilePath, destinationFullFilePath, overwrite);

                isSuccessful = true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(ex, true);
            }

            return isSuccessful;
        }

        /// <summary>
        /// Try readingthe text file from file system.
        /// </summary>
        /// <param name="fileName">Full file path.</param>
        /// <param name="content">Content.</param>
        /// <param name="retries">Num of retries</param>
        /// <returns></returns>
        public static bool TryReadTextFile(
            string fileName,
            out string content,
            int retries = 3)
        {
            bool isSuccessful = false;
            content = string.Empty;

            // With the default 3, this makes up to three reads one second apart. A retries value
            // of 0 or less returns false. On failure, content stays empty.
            while (retries > 0
                && !isSuccessful)
            {
                try
                {
                    // ReadAllText honours a byte order mark in the file over the UTF-8 passed
                    // here.
                    content = File.ReadAllText(fileName, Encoding.UTF8);
                    isSuccessful = true;
                }
                catch (IOException)
                {
                    //intentionally empty
                }
                catch (ArgumentException)
                {
                    //intentionally empty
                }
                catch (SecurityException)
                {
                    //intentionally empty
                }
                catch (UnauthorizedAccessException)
                {
                    //intentionally empty
                }

                if (!isSuccessful)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }

                retries--;
            }

            return isSuccessful;
        }

        /// <summary>
        /// Try savingthe text file.
        /// </summary>
        /// <param name="fileName">Full file path.</param>
        /// <param name="content">Contetne.</param>
        /// <param name="retries">Num of retries</param>
        /// <returns></returns>
        public static bool TrySaveTextFile(
            string fileName,
            string content,
            int retries = 1)
        {
            bool isSuccessful = false;

            // The default of 1 means a single attempt. The 500 ms pause still follows a failed
            // last attempt.
            while (retries > 0 && !isSuccessful)
            {
                try
                {
                    // Replaces an existing file. Encoding.UTF8 writes a byte order mark at the
                    // start.
                    File.WriteAllText(fileName, content, Encoding.UTF8);
                    isSuccessful = true;
                }
                catch (IOException ex)
                {
                    if (ex.HResult == OUT_OF_DISK_HRESULT)
                    {
                        break;
                    }
                }
                catch (ArgumentException)
                {
                    //intentionally empty
                }
                catch (SecurityException)
                {
                    //intentionally empty
                }
                catch (UnauthorizedAccessException)
                {
                    //intentionally empty
                }

                if (!isSuccessful)
                {
                    Thread.Sleep(500);
                }

                retries--;
            }

            return isSuccessful;
        }

        /// <summary>
        /// Gets the total free disk space available on the drive, in bytes.
        /// </summary>
        public static long GetVolumeSpace(string path)
        {
            // GetPathRoot yields a drive root such as "C:\" or a UNC share root. DriveInfo throws
            // for a UNC root and for the empty root of a relative path.
            System.IO.DriveInfo volumeInfo = new System.IO.DriveInfo(Path.GetPathRoot(path));
            if (volumeInfo == null)
            {
                return 0;
            }

            // AvailableFreeSpace honours the current user's disk quota, so it can be lower than
            // the drive's total free space.
            return volumeInfo.AvailableFreeSpace;
        }

        /// <summary>
        /// Sets the last modified time of the file to the specified Date Time.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="dateTime">The date time.</param>
        public static void SetLastWriteFileProperty(
            string file,
            DateTime dateTime)
        {
            // Best effort: a missing file or any error leaves the time unchanged, with no signal
            // to the caller.
            try
            {
                if (!File.Exists(file))
                {
                    return;
                }

                File.SetLastWriteTime(file, dateTime);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the last modified time of the files to the specified Date Time.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <param name="dateTime">The date time.</param>
        public static void SetLastWriteFileProperty(
            IEnumerable<string> files,
            DateTime dateTime)
        {
            // When files is a lazy query, Any() and the foreach each start their own walk of the
            // directory.
            if (files == null || !files.Any())
            {
                return;
            }

            foreach (string file in files)
            {
                SetLastWriteFileProperty(file, dateTime);
            }
        }

        /// <summary>
        /// Sets all the last modified time of the file in the path to the specified Date Time.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="dateTime">The date time.</param>
        public static void SetAllLastWriteFileProperties(
            string path,
            DateTime dateTime)
        {
            IEnumerable<string> files = null;
            // Passes true for ignoreNDIFiles, so .ndi files keep their old write time.
            if (TryGetFilesInDirectory(path, true, out files))
            {
                SetLastWriteFileProperty(files, dateTime);
            }
        }
        #endregion

        #region Shared Mode

        /// <summary>
        /// Trys the write text file in shared mode.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="content">The content.</param>
        /// <param name="encoding">The encoding.</param>
        /// <returns></returns>
        public static bool TryWriteTextFileInSharedMode(
            string filename,
            string content,
            Encoding encoding)
        {
            bool isSuccessful = false;

            try
            {
                // FileMode.Create creates or truncates. FileShare.Read lets other processes read
                // the file while it is written, but not write to it.
                using (var stream = new FileStream(filename,
                                                   FileMode.Create,
                                                   FileAccess.Write,
                                                   FileShare.Read))
                {
                    // The writer puts the encoding's preamble, if it has one, at the start of the
                    // new file.
                    using (var writer = new StreamWriter(stream, encoding))
                    {
                        writer.Write(content);
                    }
                }
                isSuccessful = true;
            }
            catch (IOException ex)
            {
                // Only IOException is caught here. UnauthorizedAccessException and other types
                // reach the caller.
                Logger.Instance.Log(ex, true);
            }

            return isSuccessful;
        }

        /// <summary>
        /// Safes the text file copy in shared mode.
        /// </summary>
        /// <param name="sourceFullFilePath">The source full file path.</param>
        /// <param name="destinationFullFilePath">The destination full file path.</param>
        /// <param name="encoding">The encoding.</param>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        public static bool SafeTextFileCopyInSharedMode(
            string sourceFullFilePath,
            string destinationFullFilePath,
            Encoding encoding,
            bool overwrite = false)
        {
            bool isSuccessful = false;

            if (string.IsNullOrEmpty(sourceFullFilePath)
                || string.IsNullOrEmpty(destinationFullFilePath))
            {
                return isSuccessful;
            }

            if (!File.Exists(sourceFullFilePath)) // source file does not exist
            {
                return isSuccessful;
            }
            else if (File.Exists(destinationFullFilePath)  // destination file exists
                && !overwrite)  // do not allow overwrite
            {
                return isSuccessful;
            }

            try
            {
                //destination directory must exist
                SafeDirectoryCreate(Path.GetDirectoryName(destinationFullFilePath));

                string content = string.Empty;

                // The text is decoded and re-encoded with the same encoding rather than copied
                // byte for byte. The whole file is held in memory.
                if (FileSystemUtils.TryReadTextFileInSharedMode(sourceFullFilePath,
                                                                encoding,
                                                                out content))
                {
                    isSuccessful = FileSystemUtils.TryWriteTextFileInSharedMode(destinationFullFilePath,
                                                                                content,
                                                                                encoding);
                }
            }
            catch (IOException ex)
            {
                Logger.Instance.Log(ex, true);
            }

            return isSuccessful;
        }

        /// <summary>
        /// Trys the read text file in shared mode.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="encoding">The encoding.</param>
        /// <param name="content">The content.</param>
        /// <returns></returns>
        public static bool TryReadTextFileInSharedMode(
            string filename,
            Encoding encoding,
            out string content)
        {
            bool isSuccessful = false;
            content = string.Empty;

            // A missing file gives false without logging.
            if (File.Exists(filename))
            {
                try
                {
                    // FileShare.ReadWrite allows reading a file that another process still has
                    // open for writing.
                    using (var stream = new FileStream(filename,
                                                       FileMode.Open,
                                                       FileAccess.Read,
                                                       FileShare.ReadWrite))
                    {
                        // This StreamReader constructor detects a byte order mark, which overrides
                        // the encoding passed in.
                        using (var reader = new StreamReader(stream, encoding))
                        {
                            content = reader.ReadToEnd();
                        }
                    }
                    isSuccessful = true;
                }
                catch (IOException ex)
                {
                    Logger.Instance.Log(ex, true);
                }
            }

            return isSuccessful;
        }

        /// <summary>
        /// Try readingthe text file from file system.
        /// </summary>
        /// <param name="fileName">Full file path.</param>
        /// <param name="content">Content.</param>
        /// <param name="retries">Num of retries</param>
        /// <returns></returns>
        public static bool TryReadTextFileInSharedMode(
            string fileName,
            out string content,
            int retries = 3)
        {
            bool isSuccessful = false;
            content = string.Empty;

            // Up to retries attempts, one second apart, as in TryReadTextFile.
            while (retries > 0
                && !isSuccessful)
            {
                try
                {
                    byte[] bytes = null;

                    // Unlike the overload above, FileShare.Read makes the open fail while another
                    // process has the file open for writing. The retries cover that case.
                    using (FileStream fs = File.Open(fileName,
                                                     FileMode.Open,
                                                     FileAccess.Read,
                                                     FileShare.Read))
                    {
                        bytes = new byte[fs.Length];
                        fs.Read(bytes, 0, (int)fs.Length);
                        fs.Close();
                    }

                    // An empty file counts as a failure. It is retried, and the method returns
                    // false after the last pause.
                    if (bytes != null && bytes.Length > 0)
                    {
                        // The bytes are always decoded as UTF-8, whatever the file holds.
                        content = Encoding.UTF8.GetString(bytes);

                        isSuccessful = true;
                    }
                }
                catch (IOException)
                {
                    //intentionally empty
                }
                catch (ArgumentException)
                {
                    //intentionally empty
                }
                catch (SecurityException)
                {
                    //intentionally empty
                }
                catch (UnauthorizedAccessException)
                {
                    //intentionally empty
                }

                if (!isSuccessful)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }

                retries--;
            }

            return isSuccessful;
        }

        #endregion
        #region Directory Helpers
        /// <summary>
        /// Determine if the directory is exists
        /// A safer Exists
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public static bool DirectoryExists(string directory)
        {
            try
            {
                return Directory.Exists(Utils.StripLongPaths(directory, true));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Validate full environment path for save
        /// Use this function instead of DirectoryExists to validate path (IsDirectoryValid)
        /// Valid directory - IsDirectoryValid -> true
        /// Allow non-existent directory path - IsDirectoryValid -> true
        /// Allow non-existent networkpic path - IsDirectoryValid -> true
        /// Allow non-existent drive - IsDirectoryValid-> false
        /// No access - IsDirectoryValid -> false
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="testCreateIfNotExist"></param>
        /// <returns></returns>
        public static bool IsDirectoryValid(string directory, bool testCreateIfNotExist = false)
        {
            return Utils.IsEnvironmentPathValid(directory, string.Empty, testCreateIfNotExist);
        }

        /// <summary>
        /// Determines if directory (path) is read-only.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static bool IsDirectoryReadOnly(string path)
        {
            try
            {
                // GetFullPath resolves a relative path against the current directory.
                path = Path.GetFullPath(path);

                // A missing directory counts as not read-only.
                if (!FileSystemUtils.DirectoryExists(path))
                {
                    return false;
                }

                // try to create a temp file that is deleted on close
                using (File.Create(Path.Combine(path, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                {
                }

                // A random file was created and deleted on close, which shows the directory
                // accepts new files.
                return false;
            }
            catch (ArgumentException)
            {
                //intentionally empty
            }
            catch (IOException)
            {
                //intentionally empty
            }
            catch (UnauthorizedAccessException)
            {
                //intentionally empty
            }

            // Any caught failure, including a bad path or a full disk, is read as read-only. Other
            // exception types reach the caller.
            return true;
        }

        /// <summary>
        /// Determines whether [is directory on same volume] [the specified source].
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="destination">The destination.</param>
        /// <returns></returns>
        public static bool IsDirectoryOnSameVolume(
            string source,
            string destination)
        {
            // The roots are compared ordinally and case-sensitively, so "C:\a" and "c:\b" give
            // false. A relative path has an empty root, so two relative paths compare equal.
            return Path.GetPathRoot(source).Equals(Path.GetPathRoot(destination));
        }

        /// <summary>
        /// Gets the bytes size of a folder.
        /// </summary>
        /// <param name="directory">folder path.</param>
        /// <returns></returns>
        public static ulong GetDirectorySize(string directory)
        {
            // Null, empty or missing paths give 0 rather than an error.
            if (string.IsNullOrEmpty(directory) || !FileSystemUtils.DirectoryExists(directory))
            {
                return 0;
            }

            DirectoryInfo directoryInfo = null;

            try
            {
                directoryInfo = new DirectoryInfo(directory);
            }
            catch
            {
                return 0;
            }

            return GetDirectorySize(directoryInfo);
        }

        /// <summary>
        /// Gets the bytes size of a folder.
        /// </summary>
        /// <param name="directory">folder path.</param>
        /// <returns></returns>
        public static ulong GetDirectorySize(DirectoryInfo directory)
        {
            // Sums the lengths of files at every depth. Folders themselves add nothing.
            ulong directorySize = 0;
            if (directory != null)
            {
                IEnumerable<FileInfo> fileInfos = null;

                try
                {
                    fileInfos = directory.EnumerateFiles("*", SearchOption.AllDirectories);
                }
                catch
                {
                    return 0;
                }

                // The enumerator is driven by hand so that an exception from a single MoveNext can
                // be caught without losing the total gathered so far.
                IEnumerator<FileInfo> fileInfosEnumerator = fileInfos.GetEnumerator();
                bool moveNextFlag = true;

                while (moveNextFlag)
                {
                    try
                    {
                        moveNextFlag = fileInfosEnumerator.MoveNext();

                        if (moveNextFlag)
                        {
                            try
                            {
                                FileInfo fileInfo = fileInfosEnumerator.Current;
                                directorySize += (ulong)fileInfo.Length;
                            }
                            catch (System.IO.FileNotFoundException fileNotFoundException)
                            {
                                //File could have been deleted while enumerating through, caused by sync software
                                /* There are scenarios that we will get *.tmp files in Sharepoint, can't solve it */
                            }
                            catch (System.IO.DirectoryNotFoundException directoryNotFoundException)
                            {
                                //Directory could have been deleted while enumerating through, caused by sync software
                            }
                        }
                    }
                    catch (UnauthorizedAccessException unauthorizedAccessException)
                    {
                        // if not authorized to read it - get to next one instead of failing whole process
                        //https://stackoverflow.com/questions/12018945/c-sharp-system-private-appsec-psauthorizationstrictmodeexception
                        //https://stackoverflow.com/questions/35002942/how-to-make-directory-getdirectories-resistant-to-unauthorizedaccessexceptions
                        moveNextFlag = true;
                    }
                }
            }

            return directorySize;
        }

        /// <summary>
        /// Gets the bytes size of a folder.
        /// </summary>
        /// <param name="directory">folder path.</param>
        /// <param name="token">cancellation service</param>
        /// <returns></returns>
        public static Task<ulong> GetDirectorySizeAsync(
            string directory,
            CancellationToken token = default)
        {
            // Unlike the synchronous overload, a missing directory is not checked up front. A
            // failure to start the enumeration gives 0.
            if (string.IsNullOrEmpty(directory))
            {
                return Task.FromResult((ulong)0);
            }

            DirectoryInfo dir = null;

            try
            {
                dir = new DirectoryInfo(directory);
            }
            catch
            {
                return Task.FromResult((ulong)0);
            }

            // Because the token is passed to Task.Run, a token cancelled before the work starts
            // gives a cancelled task, not 0.
            return Task.Run(() =>
            {
                ulong directorySize = 0;
                if (directory != null)
                {
                    if (token.IsCancellationRequested)
                    {
                        return directorySize;
                    }

                    IEnumerable<FileInfo> fileInfos = null;

                    try
                    {
                        fileInfos = dir.EnumerateFiles("*", SearchOption.AllDirectories);
                    }
                    catch
                    {
                        return 0UL;
                    }

                    IEnumerator<FileInfo> fileInfosEnumerator = fileInfos.GetEnumerator();
                    bool moveNextFlag = true;

                    while (moveNextFlag)
                    {
                        // Cancellation during the walk gives 0, not the partial sum.
                        if (token.IsCancellationRequested)
                        {
                            return 0UL;
                        }

                        try
                        {
                            moveNextFlag = fileInfosEnumerator.MoveNext();

                            if (moveNextFlag)
                            {
                                try
                                {
                                    FileInfo fileInfo = fileInfosEnumerator.Current;
                                    directorySize += (ulong)fileInfo.Length;
                                }
                                catch (System.IO.FileNotFoundException fileNotFoundException)
                                {
                                    //File could have been deleted while enumerating through, caused by sync software
                                    /* There are scenarios that we will get *.tmp files in Sharepoint, can't solve it */
                                }
                                catch (System.IO.DirectoryNotFoundException directoryNotFoundException)
                                {
                                    //Directory could have been deleted while enumerating through, caused by sync software
                                }
                            }
                        }
                        catch (UnauthorizedAccessException unauthorizedAccessException)
                        {
                            // if not authorized to read it - get to next one instead of failing whole process
                            //https://stackoverflow.com/questions/12018945/c-sharp-system-private-appsec-psauthorizationstrictmodeexception
                            //https://stackoverflow.com/questions/35002942/how-to-make-directory-getdirectories-resistant-to-unauthorizedaccessexceptions
                            moveNextFlag = true;
                        }
                    }
                }

                return directorySize;
            }, token);
        }

        /// <summary>
        /// Gets the directories.
        /// </summary>
        /// <param name="directory">The root folder.</param>
        /// <returns></returns>
        public static string[] GetDirectories(string directory)
        {
            try
            {
                return Directory.GetDirectories(directory);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the directories.
        /// </summary>
        /// <param name="directory">The root folder.</param>
        /// <param name="searchPattern">The search pattern.</param>
        /// <param name="searchOption">The search option.</param>
        /// <returns></returns>
        public static string[] GetDirectories(
            string directory,
            string searchPattern,
            SearchOption searchOption)
        {
            try
            {
                return Directory.GetDirectories(directory, searchPattern, searchOption);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Finds all child directories under root.
        /// </summary>
        /// <param name="root">The root folder path.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static string[] FindDirectories(
            string root,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Returns root first, then each subtree depth first. A missing root gives an empty
            // array.
            List<string> directories = new List<string>();

            // The token is checked only on entry to each call. After cancellation, each remaining
            // subdirectory returns empty, so the result holds what was found so far.
            if (cancellationToken.IsCancellationRequested)
            {
                return directories.ToArray();
            }

            try
            {
                if (FileSystemUtils.DirectoryExists(root))
                {
                    directories.Add(root);
                }
                else
                {
                    return directories.ToArray();
                }

                DirectoryInfo dirInfo = new DirectoryInfo(root);
                foreach (DirectoryInfo childDir in dirInfo.GetDirectories())
                {
                    string[] subDirs = FindDirectories(childDir.FullName, cancellationToken);
                    if (subDirs.Length > 0)
                    {
                        directories.AddRange(subDirs);
                    }
                }

                return directories.ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Return the number of files contained recursively in the specified directory
        /// </summary>
        /// <param name="directory">The directory</param>
        public static ulong GetDirectoryFileCount(string directory)
        {
            // No error handling: a missing or unreadable directory at any depth throws. The count
            // matches what SafeDirectoryCopyRecursive copies, because both list files with
            // GetFiles per directory.
            DirectoryInfo d = new DirectoryInfo(directory);
            ulong count = 0UL;
            foreach (FileInfo f in d.GetFiles())
            {
                ++count;
            }

            foreach (DirectoryInfo d2 in d.GetDirectories())
            {
                count += GetDirectoryFileCount(d2.FullName);
            }

            return count;
        }

        /// <summary>
        /// Best effort attempt to create a directory path.
        /// If we are unable to create a directory path,
        /// return false, otherwise return true.
        /// </summary>
        /// <param name="path">Directory path.</param>
        /// <returns></returns>
        public static bool SafeDirectoryCreate(string path)
        {
            bool isSuccessful = false;

            if (!FileSystemUtils.DirectoryExists(path))
            {
                try
                {
                    // Relative paths are refused and give false, instead of being created under
                    // the current directory.
                    if (Path.IsPathRooted(path)
                        || path.StartsWith(@"\\"))
                    {
                        Directory.CreateDirectory(path);

                        // Success is decided by checking again that the directory exists.
                        if (FileSystemUtils.DirectoryExists(path))
                        {
                            isSuccessful = true;
                        }
                    }
                }
                catch (Exception)
                {
                    //Intentionally Empty
                }
            }
            else
            {
                // An existing directory counts as success.
                isSuccessful = true;
            }

            return isSuccessful;
        }

        /// <summary>
        /// Best effort attempt to safely delete a directory path.
        /// </summary>
        /// <param name="path">Directory path.</param>
        /// <returns>False if deletion fails, true otherwise.</returns>
        public static bool SafeDirectoryDelete(string path)
        {
            // Checked for null or empty string and already deleted
            if (!string.IsNullOrEmpty(path)
                && FileSystemUtils.DirectoryExists(path))
            {
                // Attempt to get a list of all directories below.
                DirectoryInfo directory = null;

                try
                {
                    // Resets attributes on the root folder itself. If this throws, directory stays
                    // null and the method gives false.
                    directory = new DirectoryInfo(path) { Attributes = FileAttributes.Normal };
                }
                catch (Exception)
                {
                    //Intentionally Empty
                }

                // Check to see if we have permissions to access the directory path.
                if (directory == null)
                {
                    return false;
                }

                // Find all files and folders below and remove read-only attribute.
                foreach (FileSystemInfo fileSystemInfo in directory.GetFileSystemInfos("*", SearchOption.AllDirectories))
                {
                    // Directory.Delete refuses read-only entries, hence this reset. An entry whose
                    // attributes can't be changed is skipped.
                    try
                    {
                        fileSystemInfo.Attributes = FileAttributes.Normal;
                    }
                    catch (Exception)
                    {
                        //Intentionally Empty
                    }
                }

                // Recursively delete all directories.
                bool recursive = true;
                // Two passes: a recursive delete, then a plain one that succeeds only if the
                // folder has become empty in the meantime. A folder already gone counts as
                // deleted.
                for (uint count = 0; count < 2; count++)
                {
                    try
                    {
                        try
                        {
                            directory.Delete(recursive);
                        }
                        catch (System.IO.DirectoryNotFoundException)
                        {
                            //it's ok since it's what we want: delete
                        }

                        // Success!
                        return true;
                    }
                    catch (Exception ex)
                    {
                    }

                    // If we did not remove all files and folders below, retry without recursion
                    recursive = false;
                }
            }
            // Check and return false if path exists.
            if (FileSystemUtils.DirectoryExists(path))
            {
                // Every path that did not return earlier ends here, and the answer is whether the
                // folder still exists.
                return false;
            }

            // Cannot delete an already checked for non-existent directory or a null/empty path.
            return true;
        }

        /// <summary>
        /// Deletes the directory if directory specified does not have a file or,
        /// when NDI files are ignored, has only NDI files.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="ignoreNDIFiles">If set to True, NDI files will be ignored during the check in this method</param>
        /// <returns></returns>
        public static bool SafeDirectoryDeleteIfEmpty(
            string path,
            bool ignoreNDIFiles)
        {
            bool isSuccessful = false;
            bool directoryBlank = false;

            // Find out if the directory contains a file
            // If not, continue. Safely handle null and empty string paths.
            if (FileSystemUtils.TryIsDirectoryEmpty(path,
                                                    ignoreNDIFiles,
                                                    out directoryBlank))
            {
                // "Empty" means no files at any depth; empty subfolders don't count. With
                // ignoreNDIFiles set, .ndi files don't count either, and they are deleted along
                // with the folder.
                if (directoryBlank)
                {
                    isSuccessful = FileSystemUtils.SafeDirectoryDelete(path);
                }
            }

            // A missing folder or a failed check gives false.
            return isSuccessful;
        }


        /// <summary>
        /// Recursively delete an entire directory, including all sub-directories
        /// </summary>
        /// <param name="path">The path directory to be deleted.</param>
        /// <returns></returns>
        public static bool SafeDirectoryPurge(string path)
        {
            // A null path counts as done.
            if (path == null)
                return true;

            // Children are handled depth first. The first child that fails stops the walk, and
            // later siblings are left untouched.
            foreach (string directory in Directory.GetDirectories(path))
            {
                // Bail if we cant purge a child directory
                if (!SafeDirectoryPurge(directory))
                {
                    return false;
                }
            }

            // Do this at the end to ensure that all sub-directories are deleted before the folder itself
            return Directory.GetFileSystemEntries(path).Any() || SafeDirectoryDelete(path);
        }

        /// <summary>
        /// Move a directory from one location to another
        /// </summary>
        /// <param name="source">Source directory.</param>
        /// <param name="destination">Destination directory.</param>
        /// <param name="cancellationToken">Cancellation Token</param>
        /// <param name="progress">Optional progress reporter. If specified, the destination must exist in advance to increase performance.</param>
        /// <returns>False if move fails, true otherwise.</returns>
        public static bool SafeDirectoryMove(
            string source,
            string destination,
            CancellationToken cancellationToken = default(CancellationToken),
            IProgress<int> progress = null)
        {
            // Cancellation is checked once here, and the copy path checks it again for every
            // directory. On the cross-volume path, the source is deleted only after the copy
            // returns true.
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            // Ignore empty, already moved, and non-existent directories.
            if (source.Equals(destination) || !FileSystemUtils.DirectoryExists(source) || FileSystemUtils.DirectoryExists(destination))
            {
                return false;
            }

            // Check to see if the source and destination are on the same volume.
            // If they are on the same drive, directory move is as simple as using IO.Directory.Move.
            if (FileSystemUtils.IsDirectoryOnSameVolume(source, destination))
            {
                try
                {
                    // On one volume this is a rename. Its exceptions propagate.
                    Directory.Move(source, destination);
                    return true;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            // If the two specified directory paths exist on different volumes, directory and file paths
            // must be copied recursively and original path removed recursively once finished.
            return SafeDirectoryCopy(source, destination, cancellationToken, progress)
                && SafeDirectoryDelete(source);
        }

        /// <summary>
        /// Recursively copies all the files and folders from on directory to another. Will continue trying to copy files even in the event of
        /// individual file failures.
        /// </summary>
        /// <param name="source">Source directory.</param>
        /// <param name="destination">Destination directory.</param>
        /// <param name="cancellationToken">Cancellation Token</param>
        /// <param name="progress">Optional progress reporter. If specified, the destination must exist in advance to increase performance.</param>
        /// <returns>False if copy fails, true otherwise.</returns>
        public static bool SafeDirectoryCopy(
            string source,
            string destination,
            CancellationToken cancellationToken = default(CancellationToken),
            IProgress<int> progress = null)
        {
            /* Overloaded the Directory Copy that will copy all the files in a subcolder, 
             * including empty directores within that subfolder
             * proper permissions must be assigned to both shares for this to pass completely and not throw an exception
             */
            FileProgress fileProgress = null;
            // The extra walk to count source files happens only when progress is wanted. That walk
            // throws if any subdirectory can't be listed.
            if (progress != null)
            {
                fileProgress = new FileProgress(FileSystemUtils.GetDirectoryFileCount(source), progress);
            }
            return SafeDirectoryCopyRecursive(source, destination, cancellationToken, fileProgress);
        }

        /// <summary>
        /// Copies one directory level, then recurses. Each level requires its destination to be
        /// absent and creates it itself. A failure or cancellation at any depth makes every
        /// enclosing level delete its own destination and return false, so the partial copy is
        /// removed up to the top.
        /// </summary>
        private static bool SafeDirectoryCopyRecursive(
            string source,
            string destination,
            CancellationToken cancellationToken = default(CancellationToken),
            FileProgress fileProgress = null)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            // Ignore empty, already copied, and non-existent directories.
            if (source.Equals(destination) || !FileSystemUtils.DirectoryExists(source) || FileSystemUtils.DirectoryExists(destination))
            {
                return false;
            }

            // Copy all files and directories recursively.
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(source);

                // Create the destination directory.
                if (!SafeDirectoryCreate(destination))
                {
                    return false;
                }

                // Copy all files in a directory.
                foreach (FileInfo fileInfo in dirInfo.GetFiles())
                {
                    string tempPath = Path.Combine(destination, fileInfo.Name);
                    // Overwrite is off. The destination directory was created by this call.
                    fileInfo.CopyTo(tempPath, false);
                    // Counted after each copied file, in the same order GetDirectoryFileCount
                    // walked.
                    fileProgress?.Increment();
                }

                // Copy all directories in a directory.
                foreach (DirectoryInfo dirInfoInner in dirInfo.GetDirectories())
                {
                    string tempPath = Path.Combine(destination, dirInfoInner.Name);
                    if (!SafeDirectoryCopyRecursive(dirInfoInner.FullName, tempPath, cancellationToken, fileProgress))
                    {
                        // Delete partially created destion directory
                        SafeDirectoryDelete(destination);
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Delete partially created destion directory
                SafeDirectoryDelete(destination);
                // The exception is rethrown only after the partial destination has been removed.
                throw ex;
            }
        }

        /// <summary>
        /// Copies all the files and folders from on directory to another. Raises exception if there are any issues with the copy operation.
        /// </summary>
        /// <param name="sourceDirName">Source directory.</param>
        /// <param name="destDirName">Destination directory.</param>
        /// <param name="copySubDirs">Whether to copy directories recursively.</param>
        /// <param name="overwriteIfExists">Allow overwrite if destination directory exists</param>
        /// <returns>True if all files or folders were copied successfully. False otherwise.</returns>
        /// <remarks>
        /// CAUTION!!! DirectoryInfo.CopyTo is broken in .Net and does not do anything recursively. Use this method
        /// instead to get that functionality. This methods raises exceptions so that it can be caught by
        /// caller.
        /// </remarks>
        public static bool SafeDirectoryCopy(
            string sourceDirName,
            string destDirName,
            bool copySubDirs,
            bool overwriteIfExists = false)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(Messages.Installer_SourceDirNotFound + sourceDirName);
            }

            if (!FileSystemUtils.DirectoryExists(destDirName))
            {
                // A destination that can't be created, such as a relative path, gives false.
                if (!SafeDirectoryCreate(destDirName))
                {
                    return false;
                }
            }

            // A file copy that fails for any reason raises its exception to the caller.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string tempPath = System.IO.Path.Combine(destDirName, file.Name);
                try
                {
                    file.CopyTo(tempPath, overwriteIfExists);
                }
                catch (IOException ex)
                {
                    if (ex.HResult == OUT_OF_DISK_HRESULT)
                    {
                        // A full disk aborts the whole copy. The bare throw keeps the original
                        // stack trace.
                        throw;
                    }
                    throw;
                }
            }

            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string tempPath = System.IO.Path.Combine(destDirName, subdir.Name);
                    SafeDirectoryCopy(subdir.FullName, tempPath, copySubDirs, overwriteIfExists);
                }
            }

            return true;
        }

        /// <summary>
        /// Copies all the files and folders from on directory to another. Raises exception if there are any issues with the copy operation.
        /// </summary>
        /// <param name="sourceDirName">Source directory.</param>
        /// <param name="destDirName">Destination directory.</param>
        /// <param name="copySubDirs">Whether to copy directories recursively.</param>
        /// <remarks>
        /// CAUTION!!! DirectoryInfo.CopyTo is broken in .Net and does not do anything recursively. Use this method
        /// instead to get that functionality. This methods raises exceptions so that it can be caught by
        /// caller.
        /// </remarks>
        public static void DirectoryCopy(
            string sourceDirName,
            string destDirName,
            bool copySubDirs,
            bool overwriteIfExists = false)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(Messages.Installer_SourceDirNotFound + sourceDirName);
            }

            // Creates the destination directly, so a relative path resolves against the current
            // directory and errors propagate.
            if (!System.IO.Directory.Exists(destDirName))
            {
                System.IO.Directory.CreateDirectory(destDirName);
            }

            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string tempPath = System.IO.Path.Combine(destDirName, file.Name);
                try
                {
                    // Any file failure stops the copy, but without overwrite a file already in
                    // place is kept (a merge copy).
                    file.CopyTo(tempPath, overwriteIfExists);
                }
                catch (IOException ex)
                {
                    if (ex.HResult == OUT_OF_DISK_HRESULT)
                    {
                        throw;
                    }
                    if (overwriteIfExists || !FileExists(tempPath))
                    {
                        throw;
                    }
                }
            }
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string tempPath = System.IO.Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, tempPath, copySubDirs, overwriteIfExists);
                }
            }
        }

        /// <summary>
        /// Returns whether the check could run. The answer is in directoryCheckResult, which stays
        /// false on failure.
        /// </summary>
        public static bool TryIsDirectoryEmpty(
            string path,
            bool ignoreNDIFiles,
            out bool directoryCheckResult)
        {
            directoryCheckResult = false;

            try
            {
                //control directory path exists
                if (!FileSystemUtils.DirectoryExists(path))
                {
                    return false;
                }

                IEnumerable<string> files = null;
                //control if there are files in directory
                if (TryGetFilesInDirectory(path,
                                           ignoreNDIFiles,
                                           out files))
                {
                    // The file list is lazy, so listing errors surface here and are caught below.
                    // Any() stops at the first file found.
                    directoryCheckResult = !files.Any();

                    return true;
                }
            }
            catch (ArgumentException)
            {
                // does not exist.
            }
            catch (IOException)
            {
                // does not exist.
            }
            catch (SecurityException)
            {
                // does not exist.
            }
            catch (UnauthorizedAccessException)
            {
                // does not exist.
            }

            return false;
        }

        /// <summary>
        /// Returns a lazy query. Errors from walking the tree appear only when the caller
        /// enumerates it, not inside this method.
        /// </summary>
        public static bool TryGetFilesInDirectory(
            string path,
            bool ignoreNDIFiles,
            out IEnumerable<string> files)
        {
            files = new List<string>();

            try
            {
                //control directory path exists
                if (!FileSystemUtils.DirectoryExists(path))
                {
                    return false;
                }

                // "*.*" matches every file, including names without an extension. File.Exists
                // drops the directories, and the .ndi test ignores case.
                if (!ignoreNDIFiles)
                {
                    //control if there are files in directory
                    files = Directory.EnumerateFileSystemEntries(path,
                                                              "*.*",
                                                              SearchOption.AllDirectories).Where(f => System.IO.File.Exists(f));

                }
                else
                {
                    //control if there are files in directory
                    files = Directory.EnumerateFileSystemEntries(path,
                                                              "*.*",
                                                              SearchOption.AllDirectories).Where(f => System.IO.File.Exists(f) && !f.ToLowerInvariant().EndsWith(".ndi"));
                }

                return true;
            }
            catch (ArgumentException)
            {
                // does not exist.
            }
            catch (IOException)
            {
                // does not exist.
            }
            catch (SecurityException)
            {
                // does not exist.
            }
            catch (UnauthorizedAccessException)
            {
                // does not exist.
            }

            return false;
        }
        #endregion
    }
}
