using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    /// <summary>
    /// File helpers of the installers and command processors: extracting a release's pieces from
    /// the cache, unzipping, deleting folder trees and reading uninstall commands from the registry.
    /// </summary>
    public static class InstallUtilities
    {
        public delegate void MessageReportDelegate(string message);

        public delegate void PercentageReportDelegate(int percentage);

        private const int Retries = 5;

        /// <summary>
        /// Deletes a folder tree: every file (read-only cleared), then the folders, deepest first.
        /// A file or folder still in use is retried a few times before the error is thrown. A
        /// cancel stops the delete and leaves the rest in place.
        /// </summary>
        public static void RoboDelete(CancellationToken cancellationToken, string directory, PercentageReportDelegate percentageCompleted)
        {
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                return;
            }

            var files = Directory.GetFiles(directory, "*", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                if (cancellationToken.IsCancellationRequested) return;
                var file = files[i];
                Retry(() =>
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                });
                percentageCompleted?.Invoke(100 * (i + 1) / files.Length);
            }

            var folders = Directory.GetDirectories(directory, "*", SearchOption.AllDirectories).OrderByDescending(d => d.Length).Concat(new[] { directory });
            foreach (var folder in folders)
            {
                if (cancellationToken.IsCancellationRequested) return;
                Retry(() => Directory.Delete(folder, false));
            }
            percentageCompleted?.Invoke(100);
        }

        /// <summary>
        /// Puts the release's pieces from the cache folder into the destination: zip pieces are
        /// extracted, other pieces copied. Progress runs up to percentLimit.
        /// </summary>
        public static void ExtractRelease(IRelease release, int percentLimit, string sourcePath, string destination, bool overwrite, CancellationToken cancellationToken, IProgress<int> progress)
        {
            Directory.CreateDirectory(destination);
            var pieces = release.Pieces.ToList();
            for (int i = 0; i < pieces.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var file = Path.Combine(sourcePath, pieces[i].FileName);
                int done = percentLimit * i / pieces.Count;
                if (string.Equals(Path.GetExtension(file), ".zip", StringComparison.OrdinalIgnoreCase))
                {
                    using (var archive = ZipFile.OpenRead(file))
                    {
                        archive.ExtractToDirectory(destination, overwrite, cancellationToken, p => progress?.Report(done + p * percentLimit / 100 / pieces.Count));
                    }
                }
                else
                {
                    File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), overwrite);
                }
            }
            progress?.Report(percentLimit);
        }

        /// <summary>
        /// Returns an unstarted task that extracts the zip file into the destination. Progress is
        /// the share percentWeight of the whole, at most percentLimit.
        /// </summary>
        public static Task UnzipFileAsync(string zipFile, string destination, int percentLimit, decimal percentWeight, CancellationToken cancellationToken, bool overwrite, IProgress<int> progress)
        {
            return new Task(() =>
            {
                using (var archive = ZipFile.OpenRead(zipFile))
                {
                    archive.ExtractToDirectory(destination, overwrite, cancellationToken, p => progress?.Report(Math.Min(percentLimit, (int)(p * percentWeight / 100))));
                }
            });
        }

        /// <summary>
        /// The uninstall command line of the installed program whose uninstall key (or its
        /// DisplayName value) is the given name, machine-wide or for the user; null when there is
        /// none, or off Windows.
        /// </summary>
        public static string RegistryUninstall(string displayName)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || string.IsNullOrEmpty(displayName))
            {
                return null;
            }

            foreach (var hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
            {
                foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
                {
                    using (var root = RegistryKey.OpenBaseKey(hive, view))
                    using (var uninstall = root.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
                    {
                        if (uninstall == null) continue;
                        foreach (var name in uninstall.GetSubKeyNames())
                        {
                            using (var key = uninstall.OpenSubKey(name))
                            {
                                if (key != null && (string.Equals(name, displayName, StringComparison.OrdinalIgnoreCase)
                                    || string.Equals(key.GetValue("DisplayName") as string, displayName, StringComparison.OrdinalIgnoreCase)))
                                {
                                    return key.GetValue("UninstallString") as string;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        private static void Retry(Action action)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (Exception e) when ((e is IOException || e is UnauthorizedAccessException) && attempt < Retries)
                {
                    Thread.Sleep(100 * attempt);
                }
            }
        }
    }
}
