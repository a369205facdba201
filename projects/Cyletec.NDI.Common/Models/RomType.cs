namespace Cyletec.NDI.Common.Models
{
    /// <summary>
    /// Manifest.Masterable.RomType carries these as ints.
    /// </summary>
    public enum RomType
    {
        Any = 0,
        GameCardTitles = 1,
        DualDistributionTitles = 2,
        DownloadOnlyTitles = 3,
        AddOnContent = 4,
        Patches = 5,
        // Other names the callers use for the same values.
        None = 0,
        Gamecard = 1,
        Download = 2,
        DownloadOnly = 3,
        Addon = 4,
        Patch = 5
    }
}
