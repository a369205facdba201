using System;


namespace Cyletec.Mugen
{
	/// <summary>
	/// <para>ClientPermissionFlags Flags Enum.</para>
	/// </summary>
	[Flags]
	public enum ClientPermissionFlags
	{
		/// <summary>
		/// No Permissions Set.
		/// </summary>
		None = 0,

		/// <summary>
		/// Indicates that client may read a local manifest file if it exists.
		/// </summary>
		LocalManifest = 1 << 0,

		/// <summary>
		/// Indicates that client should always send telemetry, overriding any existing registry value.
		/// </summary>
		AlwaysSendTelemetry = 1 << 1,

		/// <summary>
		/// All Permmision Flags Set.
		/// </summary>
		All = 0x7FFFFFFF
	}
}
