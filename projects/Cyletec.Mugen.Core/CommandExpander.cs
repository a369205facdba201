namespace Cyletec.Mugen
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Expands all Environment Variables and Mugen Tokens found in specified file path
    /// </summary>
    public static class CommandExpander
    {
        /*
         * Long Term JSON Command constants
         */
        public const string ZARF_CMD_CLEAN_TEMP = "cleanTempDir";
        public const string ZARF_CMD_DELETE_FILE = "deleteFile";
        public const string ZARF_CMD_DELETE_DIR = "deleteDir";
        public const string ZARF_CMD_FAIL_IF_EXIST = "failIfEntityExists";
        public const string ZARF_CMD_MERGE_COPY = "mergeCopy";
        public const string ZARF_CMD_REPLACEMENT_COPY = "replacementCopy";
        public const string ZARF_CMD_UNINSTALL_FILES = "uninstallCopiedFiles";
        public const string ZARF_CMD_NO_RECOVERY_UNINSTALL_FILES = "noRecoveryUninstallCopiedFiles";
        public const string ZARF_CMD_UNINSTALL_REGISTRY = "uninstallViaRegistryKey";
        public const string ZARF_CMD_UNZIP = "unzip";
        public const string ZARF_MACRO_DEPLOY_BIN = "{fulldir-deploy-bin}";
        public const string ZARF_MACRO_DEPLOY_LOGIC = "{fulldir-deploy-logic}";
        public const string ZARF_MACRO_TEMP = "{fulldir-temp}";
        public const string ZARF_MACRO_ENV_ROOT = "{fulldir-local-env}";
        public const string ZARF_MACRO_PKG_NAME = "{release-name}";
        public const string ZARF_MACRO_PKG_VER = "{release-version}";
        public const string ZARF_MACRO_PKG_INSTALLDIR = "{release-installdir}";

        public const string ZARF_MACRO_PKG_GROUP_NAME = "{family-name}";
        public const string ZARF_MACRO_NDI_GUIMODE    = "{ndi-gui-mode}";

        public static readonly List<string> MACROS = new List<string>()
        {
            ZARF_MACRO_DEPLOY_BIN,
            ZARF_MACRO_DEPLOY_LOGIC,
            ZARF_MACRO_TEMP,
            ZARF_MACRO_ENV_ROOT,
            ZARF_MACRO_PKG_NAME,
            ZARF_MACRO_PKG_VER,
            ZARF_MACRO_PKG_INSTALLDIR,
            ZARF_MACRO_PKG_GROUP_NAME
        };

        /// <summary>
        /// Expands the extracted folders.
        /// </summary>
        /// <param name="locations">The locations.</param>
        /// <param name="tempDir">The temporary dir.</param>
        /// <param name="command">The command.</param>
        /// <returns></returns>
        public static string ExpandExtractedFolders(IDictionary<Zarf.v1.ZarfContentFolderId, string> locations, string tempDir, string command)
        {
            // With no extracted folders there is nothing to substitute, so the command is returned
            // untouched, including any folder macros still in it.
            if (locations == null || locations.Count == 0)
            {
                return command;
            }

            // Missing Logic or Bin entries stay empty, so their macros are replaced with an empty
            // string rather than left in place.
            string fulldirLogic = string.Empty;
            string fulldirTemp = string.Empty;

            if (locations.ContainsKey(Zarf.v1.ZarfContentFolderId.Logic))
            {
                fulldirLogic = locations[Zarf.v1.ZarfContentFolderId.Logic];
            }

            if (locations.ContainsKey(Zarf.v1.ZarfContentFolderId.Bin))
            {
                fulldirTemp = locations[Zarf.v1.ZarfContentFolderId.Bin];
            }

            // tempDir must not be null here; it is dereferenced without a check, unlike the two
            // folder paths below.
            if (!tempDir.EndsWith("/") && !tempDir.EndsWith("\\"))
            {
                tempDir = tempDir + "\\";
            }

            // Each folder gets a trailing separator so a command written as
            // "{fulldir-deploy-logic}run.exe" still forms a valid path, e.g. "C:\x\logic" becomes
            // "C:\x\logic\".
            if (!string.IsNullOrEmpty(fulldirLogic) && !fulldirLogic.EndsWith("/") && !fulldirLogic.EndsWith("\\"))
            {
                fulldirLogic = fulldirLogic + "\\";
            }

            if (!string.IsNullOrEmpty(fulldirTemp) && !fulldirTemp.EndsWith("/") && !fulldirTemp.EndsWith("\\"))
            {
                fulldirTemp = fulldirTemp + "\\";
            }

            // The Bin location feeds the deploy-bin macro; the separate tempDir argument is what
            // feeds the temp macro.
            command = command.TokenReplacement(CommandExpander.ZARF_MACRO_DEPLOY_BIN, fulldirTemp);
            command = command.TokenReplacement(CommandExpander.ZARF_MACRO_TEMP, tempDir);
            command = command.TokenReplacement(CommandExpander.ZARF_MACRO_DEPLOY_LOGIC, fulldirLogic);

            // Replace all long file name path chars so command starts up.  We do not want
            // executables to be prohibited to be started because of the default MAX_PATH issue
            // but want to restrict the behavior in other cases.
            command = Utils.SanitizeLongPaths(command);
            return command;
        }


        /// <summary>
        /// Expands the mugen tokens and windows environment.
        /// </summary>
        /// <param name="fullEnvName">Full path of the Mugen Environment to expand all tokens to contain a rooted location</param>
        /// <param name="release">The release.</param>
        /// <param name="command">The command.</param>
        /// <returns></returns>
        public static string ExpandMugenTokensAndWindowsEnvironment(string fullEnvName, IRelease release, string command)
        {
            return ExpandWindowsEnvironmentVariables(ExpandMugenTokens(fullEnvName, release, command));
        }

        /// <summary>
        /// Expands the mugen tokens.
        /// </summary>
        /// <param name="fullEnvName">Full path of the Mugen Environment to expand all tokens to contain a rooted location</param>
        /// <param name="release">The release.</param>
        /// <param name="command">The command.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">release</exception>
        public static string ExpandMugenTokens(string fullEnvName, IRelease release, string command)
        {
            if (release == null)
            {
                throw new ArgumentNullException(nameof(release));
            }

            if (string.IsNullOrEmpty(command))
            {
                return string.Empty;
            }

            // An unset NDIGUIMODE variable yields null, so this token's replacement depends on how
            // TokenReplacement treats a null value.
            command = command.TokenReplacement(ZARF_MACRO_NDI_GUIMODE, Environment.GetEnvironmentVariable("NDIGUIMODE"));
            // The install-dir token resolves to the folder of the executing assembly, not of the
            // environment.
            command = command.TokenReplacement(Utils.NDIInstallDirToken, new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName);
            command = command.TokenReplacement(Utils.NDIUpdateDirToken, Utils.NDIApplicationUpdateFolder);
            command = command.TokenReplacement(Utils.NDITempDirToken, Utils.NDIApplicationTempFolderLongPath);
            command = command.TokenReplacement(ZARF_MACRO_PKG_NAME, release.Name);
            command = command.TokenReplacement(ZARF_MACRO_PKG_VER, release.Version);

            // Without a family the family-name token is left in the command unexpanded.
            if (release.Family != null)
            {
                command = command.TokenReplacement(ZARF_MACRO_PKG_GROUP_NAME, release.Family.Name);
            }

            // The environment root is substituted before the install directory so a relative
            // install directory can be combined with it below.
            command = command.TokenReplacement(ZARF_MACRO_ENV_ROOT, fullEnvName);

            // The install directory is only expanded when its token is present, avoiding
            // environment expansion of an unused value.
            if (command.IndexOf(ZARF_MACRO_PKG_INSTALLDIR) > -1)
            {
                // expand the install directory (for relative path directories)
                string installDir = ExpandWindowsEnvironmentVariables(release.InstallDirectory);

                // Relative install directories are rooted under the environment, e.g. "tools\x"
                // with env "C:\env" gives "C:\env\tools\x"; rooted paths and ones starting with
                // the install-dir token are used as is.
                if (!Path.IsPathRooted(installDir) && !installDir.StartsWith(Utils.NDIInstallDirToken))
                {
                    command = command.TokenReplacement(ZARF_MACRO_PKG_INSTALLDIR, Path.Combine(fullEnvName, installDir));
                }
                else
                {
                    command = command.TokenReplacement(ZARF_MACRO_PKG_INSTALLDIR, installDir);
                }
            }

            // Replace all long file name path chars so command starts up.  We do not want
            // executables to be prohibited to be started because of the default MAX_PATH issue
            // but want to restrict the behavior in other cases.
            command = Utils.SanitizeLongPaths(command);
            return command;
        }

        /// <summary>
        /// Expands the windows environment variables.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns></returns>
        public static string ExpandWindowsEnvironmentVariables(string command)
        {
            //Integrity check
            if (string.IsNullOrEmpty(command))
            {
                // Null and empty both become an empty string, so callers never receive null from
                // this method.
                return string.Empty;
            }

            return Environment.ExpandEnvironmentVariables(command);
        }

        /// <summary>
        /// Expands all Mugen Tokens, Mugen Extracted Tokens and Windows Environment Variables. This must be callled after Zarf is extracted
        /// as it requires access to the local paths to Mugen Environment as well as these paths from an extracted Zarf.
        /// </summary>
        /// <remarks>
        /// {fulldir-deploy-bin} - Replaced with full path to the Extracted Zarfs "bin" folder.
        /// {fulldir-deploy-logic} - Replaced with full path to the the Extracted Zarfs "logic" folder.
        /// {fulldir-temp} - Replaced with full path to the temporay folder where the Zarf was extracted to.
        /// {fulldir-local-env} - Replaced with full path of the Mugen Environment.
        /// {release-name} - Replaced with Release Name.
        /// {release-version} - Replaced with Release Version
        /// {release-installdir} - Replaced with the release install directory.
        /// {family-name} - Replaced with family name, if family object is attached to release.
        /// </remarks>
        /// <param name="locations">The locations.</param>
        /// <param name="fullEnvName">Full path of the Mugen Environment to expand all tokens to contain a rooted location</param>
        /// <param name="tempDir">The temporary dir.</param>
        /// <param name="package">The package.</param>
        /// <param name="command">The command.</param>
        /// <returns></returns>
        public static string ExpandAll(IDictionary<Zarf.v1.ZarfContentFolderId, string> locations, string fullEnvName, string tempDir, IRelease package, string command)
        {
            // Returns an empty string rather than null if the list overload yields nothing.
            string value = string.Empty;

            var values = ExpandAll(locations, fullEnvName, tempDir, package, new List<string>() { command });

            if (values != null && values.Count > 0)
            {
                value = values[0];
            }

            return value;
        }

        /// <summary>
        /// Expands all Mugen Tokens, Mugen Extracted Tokens and Windows Environment Variables. This must be callled after Zarf is extracted
        /// as it requires access to the local paths to Mugen Environment as well as these paths from an extracted Zarf.
        /// </summary>
        /// <remarks>
        /// {fulldir-deploy-bin} - Replaced with full path to the Extracted Zarfs "bin" folder.
        /// {fulldir-deploy-logic} - Replaced with full path to the the Extracted Zarfs "logic" folder.
        /// {fulldir-temp} - Replaced with full path to the temporay folder where the Zarf was extracted to.
        /// {fulldir-local-env} - Replaced with full path of the Mugen Environment.
        /// {release-name} - Replaced with Release Name.
        /// {release-version} - Replaced with Release Version
        /// {release-installdir} - Replaced with the release install directory.
        /// {family-name} - Replaced with family name, if family object is attached to release.
        /// </remarks>
        /// <param name="locations">The locations.</param>
        /// <param name="fullEnvName">Full path of the Mugen Environment to expand all tokens to contain a rooted location</param>
        /// <param name="tempDir">The temporary dir.</param>
        /// <param name="package">The package.</param>
        /// <param name="commands">The commands.</param>
        /// <returns></returns>
        public static List<string> ExpandAll(IDictionary<Zarf.v1.ZarfContentFolderId, string> locations, string fullEnvName, string tempDir, IRelease package, IList<string> commands)
        {
            var expandedCommands = new List<string>();
            string temp;

            foreach (string cmd in commands)
            {
                temp = cmd;

                // first expand release level tokens pass (will expose family-name token if possible)
                temp = ExpandMugenTokens(fullEnvName, package, temp);

                // next expand release level tokens pass (link out any family names)
                temp = ExpandMugenTokens(fullEnvName, package, temp);

                // windows environment vars
                temp = ExpandWindowsEnvironmentVariables(temp);

                // expand folder paths (only if something is found)
                if (locations != null && locations.Any())
                {
                    temp = ExpandExtractedFolders(locations, tempDir, temp);
                }

                // Output keeps the same order and count as the input commands.
                expandedCommands.Add(temp);
            }

            return expandedCommands;
        }

        /// <summary>
        /// Expands all release tokens, mugen tokens, and Windows environment variables.
        /// </summary>
        /// <remarks>
        /// {fulldir-local-env} - Replaced with full path of the Mugen Environment.
        /// {release-name} - Replaced with Release Name.
        /// {release-version} - Replaced with Release Version
        /// {release-installdir} - Replaced with the release install directory.
        /// </remarks>
        /// <param name="fullEnvName">Full path of the Mugen Environment to expand all tokens to contain a rooted location</param>
        /// <param name="package">The package.</param>
        /// <param name="commands">The commands.</param>
        /// <returns></returns>
        public static List<string> ExpandAll(string fullEnvName, IRelease package, IList<string> commands)
        {
            // Passing null locations skips folder-macro expansion entirely, so tempDir is never
            // touched.
            return ExpandAll(null, fullEnvName, null, package, commands);
        }
    }
}
