namespace Cyletec.Mugen
{
    /// <summary>
    /// The stored numeric values identify the mode, so the existing numbers must not be reassigned.
    /// </summary>
    public enum AuthenticationMode
    {
        /// <summary>Placeholder to Detect Client haven't supplies it's Authentication Design.</summary>
        Unknown = 0,                 
        /// <summary>This Option Allows Offline Login, Used when Server info is unknown, server aren't connected or when user is not allowed to Network Operations.</summary>
        Offline = 1,
        /// <summary>
        /// These values are used with the explicit numbers shown and must keep them.
        /// </summary>
        ReferenceServerV1 = 2,
        OfficialPortalV1 = 3,
        /// <summary>Flag to Check If Client Supports OAuth.</summary>
        OAuthEx = 4,
        /// <summary> Foward Data Implementation Unit </summary>
        DeathRay1 = 5,
        // Names other files use for the same modes.
        Internal = ReferenceServerV1,
        OAuth = OfficialPortalV1,
        DeathRay = DeathRay1,
        Certified = Offline
    }
}
