/*
 * Answers permission questions against the client permission flags held in the static
 * ClientSettings, treating missing settings or an empty flag set as holding no permissions.
 */
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Helper functionality to support Telemetry
    /// </summary>
    public static class Telemetry
    {
        /// <summary>
        /// Gets or sets the client settings.
        /// </summary>
        /// <remarks>
        /// Internally, this is used by the telemetry system.
        /// </remarks>
        public static ClientSettings ClientSettings { get; set; }

        public static bool IsAllPermissionsGranted()
        {
            if (ClientSettings == null || ClientSettings.CP == ClientPermissionFlags.None)
            {
                return false;
            }
            // Passes only when every flag in AllPermissions is held.
            return IsPermissionGranted(ClientSettings.CP, ClientPermissionFlags.AllPermissions);
        }

        public static bool IsPermissionGranted(ClientPermissionFlags permissionToCheck)
        {
            // RedCross counts as granted even when no settings are loaded.
            if (permissionToCheck == ClientPermissionFlags.RedCross)
            {
                return true;
            }

            if (ClientSettings == null || ClientSettings.CP == ClientPermissionFlags.None)
            {
                return false;
            }
            return IsPermissionGranted(ClientSettings.CP, permissionToCheck);
        }

        public static bool IsPermissionGranted(ClientPermissionFlags clientPermissions, ClientPermissionFlags permissionToCheck)
        {
            // Every bit in permissionToCheck must be set: holding 0101, a check of 0100 gives 0100
            // and passes, while a check of 0110 also gives 0100 and fails.
            return ((clientPermissions & permissionToCheck) == permissionToCheck);
        }
    }
}
