using System;
using System.Runtime.CompilerServices;


namespace Cyletec.Mugen
{
	/// <summary>
	/// Interface for the logging API
	/// </summary>
	public interface ILogger
	{
		/// <summary>
		/// Specifies the ERRORLEVEL to use for Logging.
		/// </summary>
		ErrorLevel ErrLevel { get; set; }

		/// <summary>
		/// File path of the log file for all logs. 
		/// </summary>
		string LogFilePath { get; set; }

		/// <summary>
		/// Maximum Size of the Log File
		/// </summary>
		long MaxFileSize { get; set; }

		/// <summary>
		/// <para>If set to true, will not log messages that are black listed inthe App.config.</para>
		/// <para>Defaults to false.</para>
		/// </summary>
		bool BlackListedTextRemovalEnabled { get; set; }


		/// <summary>
		/// Post a message to log.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="level"></param>
		/// <param name="flush"></param>
		/// <returns>True if Message Was Logged. False, otherwise.</returns>
		bool Log(string message, ErrorLevel level, bool flush = true);


		/// <summary>
		/// Post a message to log.
		/// </summary>
		/// <param name="exception"></param>
		/// <param name="flush"></param>
		/// <returns>True if Message Was Logged. False, otherwise.</returns>
		bool Log(Exception exception, bool flush = true);


		/// <summary>
		/// Dumps the binary data as log.
		/// </summary>
		/// <param name="buffer">Byte array of data to log.</param>
		/// <param name="level">Level of log to note during dump.</param>
		void dumpbin(byte[] buffer, ErrorLevel level);


		/// <summary>
		/// Informs the logger to flush logs immediately to disk.
		/// </summary>
		/// <returns>False, if no logs were flushed.</returns>
		bool Flush();
	}
}
