/*
 * Flags for a family: the five base bits are distinct powers of two and combine with the |
 * operator. The aliases reuse those bits, so Enum.ToString may print an alias name.
 */
using System;

namespace Cyletec.NDI.Common.Models
{
    [Flags]
    public enum FamilyAttributes
    {
        None = 0,
        AddOn = 1 << 0,
        DisplayOnDownloadPage = 1 << 1,
        NDIOptionalComponent = 1 << 2,
        NDIRequiredComponent = 1 << 3,
        HasMasteringRestrictions = 1 << 4,
        // Other names the callers use for the same bits.
        Add = AddOn,
        Addon = AddOn,
        Hidden = AddOn,
        FirmwareUpdate = NDIOptionalComponent,
        Required = NDIRequiredComponent,
        SelfUpdate = NDIRequiredComponent,
        PlatformSdk = NDIRequiredComponent,
        NDIUpdate = NDIRequiredComponent,
        Masterable = HasMasteringRestrictions,
    }
}
