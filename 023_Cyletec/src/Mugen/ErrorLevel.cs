namespace Cyletec.Mugen
{
	/// <summary>
	/// Describes how serious each log should be.
	/// </summary>
	public enum ErrorLevel
	{
		/// <summary>
		/// Something bad happened.
		/// </summary>
		Error,

		/// <summary>
		/// Something worked out but maybe not.
		/// </summary>
		Warning,

		/// <summary>
		/// Everything is working as the user would expect.
		/// </summary>
		Info,

		/// <summary>
		/// Everything is working as expected but it might post more messages.
		/// </summary>
		Verbose,

		/// <summary>
		/// Similar to verbose, but only used by programmer.
		/// </summary>
		Trace,

		/// <summary>
		/// Placed last, so it sorts after Trace in numeric order. It is the only member without its
		/// own description.
		/// </summary>
		Metric
	};
}
