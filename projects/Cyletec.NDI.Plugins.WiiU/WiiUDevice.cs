using Cyletec.Mugen.WiiUMugenPlugin_Functions;
using Cyletec.NDI.Plugins.Shared;
using System;
using System.Net;

namespace Cyletec.Mugen
{
    public class WiiUDevice : BridgeDevice
    {
        [DevkitIdentifier   (   "Type",
                                Width      = Double.NaN         // Auto
                            )
        ]
        public override String Type
        {
            get
            {
                return Localization.WiiUPlugin_DeviceType;  // "Wii U"
            }
        }

        // Sample Packet:
        // [Header]     ERROR           ?   ?   ?   ?   WIIU            ?       ?  ?   ?    ?
        // 0x         00 00 03 74 c0fc30180001800445525230324a3130 3100 0000 0000  0000  0000
        public override Boolean TryParseDeviceInformation(IPAddress endPoint, Byte[] byteArray)
        {
            try
            {
                // The length of the name comes from byte 7 of the reply, and the name starts at
                // offset 16; a reply shorter than 16 plus that length throws and is reported as a
                // parse failure.
                String name = System.Text.Encoding.ASCII.GetString(byteArray, 16, byteArray[7]);
                // An empty name leaves the previous Name in place rather than blanking it.
                if (!String.IsNullOrEmpty(name))
                {
                    this.Name = name;
                }

                this.ipaddr = endPoint;

                // Firmware Version:
                // For this firmware, the minor version (3rd number) is the 2nd lowest *byte*
                //                    and the version build number (4th number) is the lowest *byte*
                //                    Ex: 3.0.34 => 3.0.0.34
                Byte[] bytes = new Byte[4];
                // Bytes 12..14 of the reply fill slots 1..3, so slot 0 is always zero; fwver[2] is
                // the minor version and fwver[3] the build, so bytes 03 00 22 give 0.3.0.34.
                Array.Copy(byteArray, 12, bytes, 1, 3);

                this.fwver = Array.ConvertAll(bytes, i => (Int32)i);

                // 0x110 is 272 bytes, enough to cover the SDK version at 0x104..0x106 and the
                // boot-mode byte at 0x109.
                if (byteArray.Length >= 0x110)  // Check for optional bytes in the packet... older Mion might not give this data
                {
                    // Only the minor and build slots are compared, so the SDK and boot-mode fields
                    // are read only when the bridge firmware is strictly newer than
                    // MION_ENHANCED_FW on those two numbers.
                    if (this.fwver[2] > BridgeConstants.MION_ENHANCED_FW[2] || (this.fwver[2] == BridgeConstants.MION_ENHANCED_FW[2] && this.fwver[3] > BridgeConstants.MION_ENHANCED_FW[3]))
                    {
                        // SDK Version, if present, means that we're talking to a non-NAND booted Wii U
                        // PCFS, due to being the primary boot medium, returns an SDK version even when booting normally
                        // But a Wii U that is NAND booted does not ever return an SDK version, even if you're debugging
                        Byte[] sdk_ver = new Byte[3];
                        Array.Copy(byteArray, 0x104, sdk_ver, 0, 3);

                        // An all-zero SDK version means none was reported, so sdkver keeps
                        // whatever value it had before.
                        if (sdk_ver[0] != 0 || sdk_ver[1] != 0 || sdk_ver[2] != 0)
                        {
                            this.sdkver = Array.ConvertAll(sdk_ver, i => (Int32)i);
                        }

                        // NAND is the default; only a value of 2 at offset 0x109 switches the
                        // reported boot mode to PCFS.
                        this.bootmode_s = "NAND";

                        if (byteArray[0x109] == 2)
                        {
                            this.bootmode_s = "PCFS";
                        }
                    }
                }

                return true;
            } catch(Exception e)
            {
                Logger.Instance.Log(new HardwareException("Failure parsing Wii U device information bytes from Hostbridge.", e), false);
                return false;
            }
        }
    }

    #region Version Classes
    public class MionVersion    // NDI Devkit Version of Hostbridge
    {
        [DevkitVersion( "Bridge" ) ]
        public String Version { get; set; }

        #region Constructor
        public MionVersion(String ver)
        {
            Version = ver;

            return;
        }
        #endregion

        /// <summary>
        /// The output of this method is also used in the "Input Used" field in the Installation Dialog, and must be localized
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            return Version;
        }
    }

    public class CafeVersion    // Wii U Application Version 
    {
        [DevkitVersion( "SDK" ) ]
        public String Version { get; set; }

        #region Constructor
        public CafeVersion(String ver)
        {
            Version = ver;

            return;
        }
        #endregion

        /// <summary>
        /// The output of this method is also used in the "Input Used" field in the Installation Dialog, and must be localized
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            return Version;
        }
    }

    public class WiiUMenuVersion
    {
        [DevkitVersion("Menu Changer")]
        public String wumad { get; set; }

        public String root { get; set; }

        #region Constructor
        public WiiUMenuVersion(String root, String wumad)
        {
            this.wumad = wumad;
            this.root = root;
            return;
        }
        #endregion

        /// <summary>
        /// This output is also used in the "Input Used" field in the Installation Dialog, and must be localized 
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            // Only the file name without its folder or extension is shown, so two images with the
            // same file name in different folders look identical here.
            return System.IO.Path.GetFileNameWithoutExtension(wumad);
        }
    }

    public class WiiUVersion    // NDI Devkit Version of Wii U that includes all possible information
    {
        [DevkitVersion( "Bridge" )]
        public MionVersion      mionver { get; set; }

        [DevkitVersion( "SDK"    )]
        public CafeVersion      cafever { get; set; }
    }

    #region Potential Version Lists
    public class WiiUPotentialVersions
    {
        /// <summary>
        /// The second argument is true only for the bridge list, unlike the SDK and menu changer
        /// lists.
        /// </summary>
        [PotentialVersions( "Bridge",       true  ) ]
        public System.Collections.Generic.IList<MionVersion> MionVersions { get; set; }

        [PotentialVersions( "SDK",          false ) ]
        public System.Collections.Generic.IList<CafeVersion> CafeVersions { get; set; }

        [PotentialVersions( "Menu Changer", false ) ]
        public System.Collections.Generic.IList<WiiUMenuVersion> WiiUMenuVersions { get; set; }
    }
    #endregion
    #endregion
}
