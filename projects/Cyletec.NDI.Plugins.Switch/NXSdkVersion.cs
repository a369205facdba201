/*
 * Holds an SDK version string, marked by a DevkitVersion attribute labelled SDK.
 */
using Cyletec.Mugen;

namespace Cyletec.NDI.Plugins.NX
{
    public class NXSdkVersion
    {
        // Version 属性
        [DevkitVersion("SDK")]
        public string Version { get; set; }
        
        // コンストラクタ
        public NXSdkVersion(string ver)
        {
            Version = ver;
        }

        // ToString メソッド
        public override string ToString()
        {
            // Returns the stored string unchanged, including null.
            return Version;
        }
    }
}
