/*
 * Maps the u and -unsafe command-line switches onto the shared application context by copying the
 * switch's flag into IsUnsafe when ProcessSwitch runs.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;

namespace Cyletec.DevInterface.CommandLineApp
{
	/// <summary>
	/// Switch for unsafe NDI operations
	/// </summary>
	[FullParticipationWith("CommandLineParser")]
	[NameAlias("u"), NameAlias("-unsafe")]
	[SwitchHelp("Allow the installation of incompatible packages in an development environment.", "Ignored")]
	public sealed class UnsafeSwitch
	{
		private readonly IApplicationContext _appContext;

		public UnsafeSwitch(IApplicationContext appContext)
		{
			_appContext = appContext;
		}

		public void ProcessSwitch(bool enable)
		{
			// Assigns rather than combines, so the last call sets the flag, and false clears it.
			_appContext.IsUnsafe = enable;
		}
	}
}
