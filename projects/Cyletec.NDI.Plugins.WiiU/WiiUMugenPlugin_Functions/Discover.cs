/*
 * Finds the default bridge name by running getbridgeconfig.exe with -default from the bridge tools
 * folder and reading its output for a "Default bridge name" line. Discover also supplies the
 * broadcast keyword and platform id that the shared discovery base uses.
 */
using System;
using System.Diagnostics;
using System.IO;
using Cyletec.NDI.Plugins.Shared;

namespace Cyletec.Mugen.WiiUMugenPlugin_Functions
{
    class Discover : BridgeDiscover<WiiUDevice>
    {
        public override string BroadcastKeyword => "MULTI_I/O_NETWORK_BOARD\0";
        public override System.Guid PlatformId => WiiUMugenPlugin.PlatformId;

        public String default_bridge()
        {
            try
            {
                String bridge = null;
                // Built with no device, no progress handler and no cancellation, only so that
                // StartProcess can be called.
                Update_Util util = new Update_Util(new UpdateConfiguration() { ProgressHandler = null, CancellationToken = System.Threading.CancellationToken.None, Device = null });
                if (!String.IsNullOrEmpty(Update_Util.mion_bridge_tools()))
                {
                    String getbridgeconfig_filename = Path.Combine(Update_Util.mion_bridge_tools(), "getbridgeconfig.exe");

                    DataReceivedEventHandler callback = (s, e) =>
                    {
                        if (e != null && e.Data != null)
                        {
                            // Splitting into at most two parts keeps any colons inside the bridge
                            // name, so "Default bridge name : BR-1" gives "BR-1".
                            String[] fields = e.Data.Split(new char[] { ':' }, 2);
                            if (fields.Length == 2 && fields[0].Trim() == "Default bridge name")
                            {
                                bridge = fields[1].Trim();
                            }
                        }
                    };

                    util.StartProcess(getbridgeconfig_filename, "-default", callback).WaitForExit();
                    // Null when no matching line was printed, and when several lines match, the
                    // last one wins.
                    return bridge;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log($"Exception running 'default_bridge()'\n{ex.ToString()}", ErrorLevel.Debug);
                // Any failure while starting the tool or reading its output is logged at debug
                // level and reported as no default bridge.
                return null;
            }
        }
    }
}
