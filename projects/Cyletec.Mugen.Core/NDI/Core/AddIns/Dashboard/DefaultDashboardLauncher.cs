/*
 * Runs a dashboard item as a Zarf command on a thread-pool task, executed by a command processor
 * for the environment's installation path.
 */
using Cyletec.Mugen;
using Cyletec.Zarf.v1;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.NDI.Core.AddIns.Dashboard
{
	public class DefaultDashboardLauncher : IDashboardLauncher
	{
		private readonly ICommandProcessorFactory _commandProcessorFactory;

		public DefaultDashboardLauncher(ICommandProcessorFactory commandProcessorFactory)
		{
			_commandProcessorFactory = commandProcessorFactory;
		}

		public Task LaunchAsync(DashboardItem item, IEnvironmentInfo environment)
		{
			return Task.Run(() =>
			{
				// ItemType must match a HandlerKind name with exact case, or Enum.Parse throws and
				// the returned task faults.
				var command = new Command
				{
					CmdArgs = item.Args,
					CmdSpecifier = item.CmdSpecifier,
					Handler = (Command.HandlerKind)(System.Enum.Parse(typeof(Command.HandlerKind), item.ItemType)),
				};

				var commandProcessor = _commandProcessorFactory.GetZarfCommandProcessor(environment.GetInstallationPath(), item.Release, command, CancellationToken.None);
				commandProcessor.Execute();
			});
		}
	}
}
