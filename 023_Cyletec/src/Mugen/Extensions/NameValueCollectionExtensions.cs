using System;
using System.Collections.Specialized;


namespace Cyletec.Mugen.Extensions
{
	/// <summary>
	/// NameValueCollection Extensions Helper Methods
	/// </summary>
	public static class NameValueCollectionExtensions
	{
		/// <summary>
		/// As{T} returns a NameValuePairing or will provide a default.
		/// was GetValue{T}.
		/// </summary>
		/// <typeparam name="T">The Type of the Value to Return.</typeparam>
		/// <param name="collection">The NameValueCollection to Extend.</param>
		/// <param name="key">Key of the Value.</param>
		/// <param name="defaultValue">Default Value.</param>
		/// <returns></returns>
		public static T As<T>(this NameValueCollection collection, string key, T defaultValue = default(T)) where T : struct
		{
			// A missing key and an empty value both yield defaultValue, so a blank setting never
			// reaches the conversion below.
			if (string.IsNullOrEmpty(collection[key])) return defaultValue;

			// Convert.ChangeType uses the current culture, so "1.5" may fail where a comma is the
			// decimal mark. Unparsable text throws FormatException rather than falling back to the
			// default.
			return (T)Convert.ChangeType(collection[key], typeof(T));
		}


		/// <summary>
		/// As{T} returns a NameValuePairing or will provide a default.
		/// was GetValue{T}.
		/// </summary>
		/// <typeparam name="T">The Type of the Value to Return.</typeparam>
		/// <param name="collection">The NameValueCollection to Extend.</param>
		/// <param name="key">Key of the Value.</param>
		/// <param name="defaultValue">Default Value.</param>
		/// <returns></returns>
		[Obsolete("Use As<T> instead.")]
		public static T GetValue<T>(this NameValueCollection collection, string key, T defaultValue = default(T)) where T : struct
		{
			return collection.As<T>(key, defaultValue);
		}
	}
}
