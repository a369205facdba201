/*
 * Declares the library's exception hierarchy: MugenException derives from Exception and each
 * area-specific type derives from it, so one catch of MugenException covers them all. Logger wraps
 * error-level messages in MugenException before sending them as exception telemetry.
 */
using System;

namespace Cyletec.Mugen
{
	public class MugenException : Exception
	{

		/// <summary>
		/// Both constructors call _break_during_init, whose body is empty, so construction adds
		/// nothing beyond the base Exception.
		/// </summary>
		public MugenException (string info) : base (info)
		{
			_break_during_init();
		}

		public MugenException (string info, Exception inner_exception) : base (info, inner_exception)
		{
			_break_during_init();
		}

		void _break_during_init ()
		{
		}

	}

	/// <summary>
	/// Each subclass only forwards its message and optional inner exception; they differ by type
	/// alone, letting callers catch one area's failures separately.
	/// </summary>
	public class InstallationEngineException : MugenException
	{
		public InstallationEngineException (string info) : base (info) { }
		public InstallationEngineException (string info, Exception inner_exception) : base (info, inner_exception) { }
	}

	public class InstallerException : MugenException
	{
		public InstallerException (string info) : base (info) { }
		public InstallerException (string info, Exception inner_exception) : base (info, inner_exception) { }
	}

	public class AuthenticationException : MugenException
	{
		public AuthenticationException (string info) : base (info) { }
		public AuthenticationException (string info, Exception inner_exception) : base (info, inner_exception) { }
	}

	public class FileRecoveryException : MugenException
	{
		public FileRecoveryException (string info) : base (info) { }
		public FileRecoveryException (string info, Exception inner_exception) : base (info, inner_exception) { }
	}

	public class HardwareException : MugenException
	{
		public HardwareException (string info) : base (info) { }
		public HardwareException (string info, Exception inner_exception) : base (info, inner_exception) { }
	}

	public class RecorderException : MugenException
	{
		public RecorderException (string info) : base (info) { }
		public RecorderException (string info, Exception inner_exception) : base (info, inner_exception) { }
	}

	public class DownloaderException : MugenException
	{
		public DownloaderException (string info) : base (info) { }
		public DownloaderException (string info, Exception inner_exception) : base (info, inner_exception) { }
	}


}
