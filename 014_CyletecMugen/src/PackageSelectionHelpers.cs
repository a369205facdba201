/*
 * Opens Windows Explorer on an environment folder (Root\Name) or on a package's install folder
 * inside it (Root\Name\InstallDirectory). Both public methods return without doing anything when a
 * needed input is null or empty. They then pass the combined path to OpenDir, which checks that
 * the folder exists and shows an error popup when it does not.
 */
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.UI.Dialogs;
using System.IO;
using System.Diagnostics;

namespace Cyletec.Mugen
{
    public static class PackageSelectionHelpers
    {
        private static void OpenDir(string dir)
        {
            try
            {
                if (Directory.Exists(dir))
                {
                    // Quoting the path makes Explorer receive it as one argument even when it
                    // contains spaces.
                    Process.Start("Explorer.exe", "\"" + dir + "\"");
                }
                else
                {
                    // This is thrown and caught at once, so a missing folder ends in the localized
                    // popup instead of reaching the caller. Other exceptions, such as any from
                    // Process.Start, are not caught here.
                    throw new DirectoryNotFoundException(dir);
                }
            }
            catch (DirectoryNotFoundException)
            {
                MessagePopup.ShowError(string.Format(Localization.InstallerDesktopView_CouldNotOpenFileLocation, dir));
            }
        }

        public static void OpenEnvironmentPath(IEnvironmentInfo environment)
        {
            if (environment == null || string.IsNullOrEmpty(environment.Root) || string.IsNullOrEmpty(environment.Name))
            {
                return;
            }

            var dir = Path.Combine(environment.Root, environment.Name);
            OpenDir(dir);
        }

        public static void OpenInstallationPath(IRelease package, IEnvironmentInfo environment)
        {
            if (package == null || environment == null)
            {
                return;
            }

            // Global packages are skipped, and no folder is opened for them.
            if (package.IsGlobal)
            {
                return;
            }

            if (string.IsNullOrEmpty(package.InstallDirectory))
            {
                return;
            }

            var dir = Path.Combine(environment.Root, environment.Name, package.InstallDirectory);
            OpenDir(dir);
        }
    }
}
