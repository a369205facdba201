using System;

namespace Cyletec.Mugen
{
	/// <summary>
	/// Attribute used to identify typeInfo which should be ignored when persisting data to Telemetry.
	/// </summary>
	public class TelemetryIgnoreAttribute : Attribute
	{
		/// <summary>
		/// Marker only. It carries no data.
		/// </summary>
		public TelemetryIgnoreAttribute() { }
	}
}
