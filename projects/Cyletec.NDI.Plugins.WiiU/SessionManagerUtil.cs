/*
 * Reads session variables for an update configuration by running SessionManagerUtil.exe from the
 * folder named by the MION_BRIDGE_TOOLS environment variable and parsing what it prints. Values
 * are cached in the configuration's SessionVariables under a static lock. A request whose keys are
 * all cached skips the process. GetSessionValue and GetLaunchControlPort are single-key wrappers
 * over GetSessionValues.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.NDI.Use.SDKAccess;
using System.Net.Sockets;
using System.Windows.Threading;
using Cyletec.Common.Extensions;
using Cyletec.Mugen.Properties;
using Cyletec.NDI.Infrastructure;
using Cyletec.NDI.Modules.Hardware;
using Cyletec.NDI.Module.Environment;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Services.Interfaces;
using Cyletec.Mugen.WiiUMugenPlugin_Functions;
using Cyletec.NDI.Diagnostics;
using Cyletec.NDI.UI.vms;

#endregion

namespace Cyletec.Mugen
{
    public class SessionManagerUtil
    {
        #region Fields and Properties

        private const string SessionManagerUtilExeFile = "SessionManagerUtil.exe";

        /// <summary>
        /// Only these names may be requested. The constants are compile-time values, so using them
        /// before their declarations is valid.
        /// </summary>
        public static readonly string[] AllKeys =
        {
            NameKey, IniFileKey, DebugOutputKey,
            "DEBUG_CONTROL", "HIO_OUT", "CHARPCFS", LaunchControlKey, "BLOCKPCFS",
            "NET_MANAGE", "HIO_BASE", "PCFS_SATA", "ATAPI_EMUL"
        };

        /// <summary>
        /// One lock is shared by all configurations and guards the cache check and the merge. The
        /// process runs outside it, so two callers that both miss the cache can both run the tool,
        /// and the later merge overwrites keys they share.
        /// </summary>
        private static readonly object _variableLock = new object();

        public const string NameKey = "NAME";
        public const string IniFileKey = "INIFILE";
        public const string DebugOutputKey = "DEBUG_OUT";
        public const string LaunchControlKey = "LAUNCH_CTRL";


        #endregion

        #region Public Static Methods

        public static IDictionary<string, string> GetSessionValues(UpdateConfiguration config, params string[] keys)
        {
            Argument.ValidateNotNull(() => config);

            // No keys means all of AllKeys; any key outside that set throws
            // ArgumentOutOfRangeException before the tool runs.
            if (keys == null || keys.Length == 0)
            {
                keys = AllKeys;
            }

            if (keys.Except(AllKeys).Any())
            {
                throw new ArgumentOutOfRangeException("keys");
            }

            lock (_variableLock)
            {
                // if we already have the session variables tucked in the config 
                //  and we have all that we need, skip the call to check again, this lets us 
                //  avoid having to call the program over and over
                if (ConfigAlreadyHasSessionVariables(config, keys))
                {
                    // Returns the whole cached dictionary, which may hold more keys than were
                    // asked for.
                    return config.SessionVariables;
                }
            }

            var sessionVariables = new Dictionary<string, string>();

            var processFileName = Path.Combine(Environment.ExpandEnvironmentVariables("%MION_BRIDGE_TOOLS%"), SessionManagerUtilExeFile);
            // Each key is followed by a space: NAME and LAUNCH_CTRL give the arguments "-p NAME
            // LAUNCH_CTRL ".
            var processArguments = keys.Aggregate(string.Empty, (args, key) => args += (key + " "));
            var proc = new MugenUpdateProcess(
                processFileName,
                string.Format("-p {0}", processArguments),
                (s, e) =>
                {
                    // Runs once per output line; a line with null data is skipped. Each later line
                    // overwrites the values set by earlier lines for the same positions.
                    if (e is null || e.Data is null)
                    {
                        return;
                    }

                    // Output values are matched to keys by position: the first space-separated
                    // word goes to keys[0], and so on. A value containing a space shifts every
                    // later key; any words past the last key stay in the last key's value, and
                    // trailing spaces are dropped.
                    var parts = e.Data.TrimEnd(' ').Split(new[] { ' ' }, keys.Length);
                    for(int i = 0; i<parts.Length; i++)
                    {
                        sessionVariables[keys[i]] = parts[i];
                    }

                },
                null,
                config,
                null,
                true);

            // Blocks until the tool exits, before the parsed values are merged.
            proc.WaitForExit();

            lock (_variableLock)
            {
                // The cache is created on first use and the parsed values are merged into it, but
                // only the freshly parsed keys are returned.
                if (config.SessionVariables == null)
                {
                    config.SessionVariables = new Dictionary<string, string>();
                }
                foreach (var sessionVariable in sessionVariables)
                {
                    config.SessionVariables[sessionVariable.Key] = sessionVariable.Value;
                }
            }

            return sessionVariables;
        }

        private static bool ConfigAlreadyHasSessionVariables(UpdateConfiguration config, string[] keys)
        {
            if (config.SessionVariables == null)
            {
                return false;
            }
            // True when every requested key is present; Except ignores repeated keys in the
            // request.
            return !keys.Except(config.SessionVariables.Keys).Any();
        }

        public static string GetSessionValue(UpdateConfiguration config, string key)
        {
            var results = GetSessionValues(config, key);
            // On a fresh run where the tool printed no value for the key, this indexer throws
            // KeyNotFoundException.
            return results[key];
        }

        public static int GetLaunchControlPort(UpdateConfiguration config)
        {
            var hioPortValue = GetSessionValue(config, LaunchControlKey);
            // int.Parse throws if the value is not a whole number.
            return int.Parse(hioPortValue);
        }

        #endregion
    }
}
