/*
 * Finds the CAFE SDK version for an environment root by reading the CAFE_OS_SDK_VERSION value from
 * system/include/sdk_ver.h and formatting it as major.minor.revision. PotentialVersionRequest
 * pairs a found device with environment search criteria.
 */
using System;
using System.IO;

namespace Cyletec.Mugen.WiiUMugenPlugin_Functions
{
    class PotentialVersionRequest
    {
        public DeviceFound device { get; set; }
        public EnvironmentSearchCriteria environment { get; set; }
    }

    class PotentialVersions
    {
        public static string FindSDKVersion(string root)
        {
            string sdkver = null;
            try
            {
                string cafe_root = Update_Util.Find_CAFE_ROOT(root);
                if (cafe_root == null)
                    return null;

                string cafex_path = Path.Combine(cafe_root, "system", "bin", "tool", "cafex.exe");
                string sdkver_path = Path.Combine(cafe_root, "system", "include", "sdk_ver.h");
                // The presence of cafex.exe decides whether the root counts as an SDK at all.
                // Without it the result is null, not the unknown-version text.
                if (!File.Exists(cafex_path))
                {
                    return null;
                }
                else
                {
                    // The header is split into whitespace-separated tokens, so the value is
                    // whatever token follows the macro name. If the macro is the last token or the
                    // header file is missing, the exception reaches the catch and produces the
                    // unknown-version text.
                    string[] sdkver_header = File.ReadAllText(sdkver_path).Split(new char[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    string macro = "CAFE_OS_SDK_VERSION";
                    int index = 0;
                    foreach (var entry in sdkver_header)
                    {
                        if (entry.Equals(macro))
                        {
                            sdkver = sdkver_header[index + 1];
                            break;
                        }
                        index++;
                    }

                    if (sdkver != null)
                    {
                        uint parsed_sdk;

                        if (uint.TryParse(sdkver, out parsed_sdk))
                        {
                            // For example, 21203 gives 21203/10000 = 2, 1203/100 = 12 and
                            // 21203%100 = 3, which is formatted as "2.12.03".
                            uint sdk_major = parsed_sdk / 10000;
                            uint sdk_minor = (parsed_sdk % 10000) / 100;
                            uint sdk_revision = (parsed_sdk % 100);

                            sdkver = $"{sdk_major}.{sdk_minor:D2}.{sdk_revision:D2}";
                        }
                        else
                        {
                            sdkver = Localization.WiiUPlugin_VersionUnknown;
                        }
                    }
                }
            }
            catch
            {
                sdkver = Localization.WiiUPlugin_VersionUnknown;
            }
            // Null when no CAFE root is found, when cafex.exe is absent, or when the macro does
            // not appear in the header.
            return sdkver;
        }
    }
}
