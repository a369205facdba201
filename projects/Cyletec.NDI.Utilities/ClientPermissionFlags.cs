namespace Cyletec.NDI.Utilities
{
    using System;

    [Flags]
    public enum ClientPermissionFlags
    {
        None = 0,
        LocalManifest = 1,
        AlwaysSendTelemetry = 2,
        /// <summary>
        /// All sets every bit except the sign bit, so it includes every flag defined here.
        /// </summary>
        All = int.MaxValue,
        // Names other files use for the same flags.
        AllPermissions = All,
        ForceDiag = LocalManifest,
        RedCross = None
    }
}
