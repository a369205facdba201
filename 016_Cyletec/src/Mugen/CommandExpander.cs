/*
 * Expands placeholder tokens in install command strings into concrete paths and values. ExpandAll
 * handles each command in three steps: release and environment tokens first, then Windows %VAR%
 * expansion, then, when extracted folder locations are given, the package folder and temp
 * directory macros. The single-command overload wraps the list overload. The overload without
 * locations passes null, so the folder step is skipped.
 */
using Cyletec.NDI.Common.Models;
using Cyletec.Zarf.v1;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Cyletec.Mugen
{
    public static class CommandExpander
    {
        //---------------------------------------------------------------
        // Zarf COMMANDS
        //---------------------------------------------------------------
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

        //---------------------------------------------------------------
        // Zarf MACROS
        //---------------------------------------------------------------
        public const string ZARF_MACRO_DEPLOY_BIN = "{fulldir-deploy-bin}";
        public const string ZARF_MACRO_DEPLOY_LOGIC = "{fulldir-deploy-logic}";
        public const string ZARF_MACRO_TEMP = "{fulldir-temp}";
        public const string ZARF_MACRO_ENV_ROOT = "{fulldir-local-env}";
        public const string ZARF_MACRO_PKG_NAME = "{release-name}";
        public const string ZARF_MACRO_PKG_VER = "{release-version}";
        public const string ZARF_MACRO_PKG_INSTALLDIR = "{release-installdir}";
        public const string ZARF_MACRO_PKG_GROUP_NAME = "{family-name}";
        public const string ZARF_MACRO_NDI_GUIMODE = "{ndi-gui-mode}";

        /// <summary>
        /// Holds eight of the nine macro constants; the GUI mode macro is not in the list.
        /// </summary>
        public static readonly List<string> MACROS = new List<string>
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

        //-------------------------------------------------------------------

        public static string ExpandExtractedFolders(IDictionary<ZarfContentFolderId, string> locations, string tempDir, string command)
        {
            // With no locations the command comes back unchanged. A missing Manifests or Binaries
            // entry makes its macro expand to an empty string.
            if (locations == null || locations.Count == 0)
            {
                return command;
            }

            string pathToLogic = string.Empty;
            if (locations.ContainsKey(ZarfContentFolderId.Manifests))
            {
                pathToLogic = locations[ZarfContentFolderId.Manifests];
            }

            string pathToBin = string.Empty;
            if (locations.ContainsKey(ZarfContentFolderId.Binaries))
            {
                pathToBin = locations[ZarfContentFolderId.Binaries];
            }

            // A trailing backslash is added when no separator ends the path, so
            // '{fulldir-temp}setup.log' with temp dir C:\tmp becomes C:\tmp\setup.log rather than
            // C:\tmpsetup.log.
            if (!tempDir.EndsWith("/") && !tempDir.EndsWith("\\"))
            {
                tempDir = tempDir + "\\";
            }

            // An empty folder path stays empty, so its macro does not expand to a bare backslash.
            if (!string.IsNullOrEmpty(pathToLogic) && !pathToLogic.EndsWith("/") && !pathToLogic.EndsWith("\\"))
            {
                pathToLogic = pathToLogic + "\\";
            }

            if (!string.IsNullOrEmpty(pathToBin) && !pathToBin.EndsWith("/") && !pathToBin.EndsWith("\\"))
            {
                pathToBin = pathToBin + "\\";
            }

            command = Utils.TokenReplacement(command, ZARF_MACRO_DEPLOY_BIN, pathToBin);
            command = Utils.TokenReplacement(command, ZARF_MACRO_TEMP, tempDir);
            command = Utils.TokenReplacement(command, ZARF_MACRO_DEPLOY_LOGIC, pathToLogic);

            return command;
        }

        public static string ExpandMugenTokensAndWindowsEnvironment(string fullEnvName, IRelease release, string command)
        {
            // Environment expansion runs on the text after token expansion, so a release value
            // that holds %VAR% is expanded too.
            return ExpandWindowsEnvironmentVariables(ExpandMugenTokens(fullEnvName, release, command));
        }

        public static string ExpandMugenTokens(string fullEnvName, IRelease release, string command)
        {
            // A null release throws even when the command is empty.
            if (release == null)
            {
                throw new ArgumentNullException("release");
            }

            // A null or empty command comes back as an empty string, never null.
            if (string.IsNullOrEmpty(command))
            {
                return string.Empty;
            }

            // The GUI mode token takes the NDIGUIMODE environment variable. The install directory
            // token takes the folder that holds the running assembly.
            command = Utils.TokenReplacement(command, ZARF_MACRO_NDI_GUIMODE, System.Environment.GetEnvironmentVariable("NDIGUIMODE"));
            command = Utils.TokenReplacement(command, Mugen.Utils.NDIInstallDirToken, new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName);
            command = Utils.TokenReplacement(command, Mugen.Utils.NDIUpdateDirToken, Mugen.Utils.NDIApplicationUpdateFolder);
            command = Utils.TokenReplacement(command, Mugen.Utils.NDITempDirToken, Mugen.Utils.NDIApplicationTempFolder);

            command = Utils.TokenReplacement(command, ZARF_MACRO_PKG_NAME, release.Name);
            command = Utils.TokenReplacement(command, ZARF_MACRO_PKG_VER, release.Version);
            // Without a family, the family-name macro stays in the text.
            if (release.Family != null)
            {
                command = Utils.TokenReplacement(command, ZARF_MACRO_PKG_GROUP_NAME, release.Family.Name);
            }
            command = Utils.TokenReplacement(command, ZARF_MACRO_ENV_ROOT, fullEnvName);

            // The install directory is resolved only when the command uses its macro.
            if (command.IndexOf(ZARF_MACRO_PKG_INSTALLDIR) > -1)
            {
                string installDir = ExpandWindowsEnvironmentVariables(release.InstallDirectory);

                // A relative install directory is placed under the environment root: tools\x with
                // root C:\Envs\A becomes C:\Envs\A\tools\x. A rooted path, or one that starts with
                // the install-directory token, is inserted as it stands.
                if (!System.IO.Path.IsPathRooted(installDir) && !installDir.StartsWith(Mugen.Utils.NDIInstallDirToken))
                {
                    command = Utils.TokenReplacement(command, ZARF_MACRO_PKG_INSTALLDIR, System.IO.Path.Combine(fullEnvName, installDir));
                }
                else
                {
                    command = Utils.TokenReplacement(command, ZARF_MACRO_PKG_INSTALLDIR, installDir);
                }
            }

            return command;
        }

        public static string ExpandWindowsEnvironmentVariables(string command)
        {
            if (string.IsNullOrEmpty(command))
            {
                return string.Empty;
            }

            return Environment.ExpandEnvironmentVariables(command);
        }

        public static string ExpandAll(IDictionary<ZarfContentFolderId, string> locations, string fullEnvName, string tempDir, IRelease package, string command)
        {
            string commandOut = string.Empty;

            // Wraps the command in a one-item list and returns the first expansion, or an empty
            // string if none comes back.
            List<string> expandedCommands = ExpandAll(locations, fullEnvName, tempDir, package, new List<string> { command });
            if (expandedCommands != null && expandedCommands.Count > 0)
            {
                commandOut = expandedCommands[0];
            }

            return commandOut;
        }

        public static List<string> ExpandAll(IDictionary<ZarfContentFolderId, string> locations, string fullEnvName, string tempDir, IRelease package, IList<string> commands)
        {
            List<string> expandedCommands = new List<string>();
            foreach (var cmd in commands)
            {
                var expandedCommand = cmd;
                // Expansion runs twice because a replacement value can itself contain a token. For
                // example, an install directory that starts with the install-directory token is
                // inserted raw on the first pass and resolved on the second.
                expandedCommand = ExpandMugenTokens(fullEnvName, package, expandedCommand);
                expandedCommand = ExpandMugenTokens(fullEnvName, package, expandedCommand);
                expandedCommand = ExpandWindowsEnvironmentVariables(expandedCommand);

                // Null or empty locations skip the folder macros, and this is how the overload
                // without locations leaves them alone.
                if (locations != null && locations.Any())
                {
                    expandedCommand = ExpandExtractedFolders(locations, tempDir, expandedCommand);
                }

                expandedCommands.Add(expandedCommand);
            }

            return expandedCommands;
        }

        public static List<string> ExpandAll(string fullEnvName, IRelease package, IList<string> commands)
        {
            return ExpandAll(null, fullEnvName, null, package, commands);
        }
    }
}
