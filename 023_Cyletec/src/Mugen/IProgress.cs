using System;


namespace Cyletec.Mugen
{
	/// <summary>
	/// Interface to System.IProgress that supports 2 result parameters.
	/// </summary>
	/// <typeparam name="T1"></typeparam>
	/// <typeparam name="T2"></typeparam>
	public interface IProgress<T1, T2> : IProgress<T2>
	{
		/// <summary>
		/// Reports a progress update from 2 values.
		/// </summary>
		/// <param name="value1"></param>
		/// <param name="value2"></param>
		void Report(T1 value1, T2 value2);
	}
}
