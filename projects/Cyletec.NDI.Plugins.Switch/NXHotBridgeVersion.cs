/*
 * Holds a bridge version string, marked by a DevkitVersion attribute labelled Bridge.
 */
using Cyletec.Mugen;

namespace Cyletec.NDI.Plugins.NX
{
    public class NXHotBridgeVersion
    {
        // Version 属性
        [DevkitVersion("Bridge")]
        public string Version { get; set; }

        // コンストラクタ
        public NXHotBridgeVersion(string version)
        {
            Version = version;
        }

        // ToString メソッド
        public override string ToString()
        {
            // Returns the stored string as is, so a null version gives null.
            return Version;
        }
    }
}
