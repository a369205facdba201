/*
 * Launches an item by building a Command from its arguments, specifier and item type. It then runs
 * that command with ZarfCommandProcessor against the environment's installation path, all inside a
 * thread-pool task.
 */
using System;
using System.Threading.Tasks;
using Cyletec.Mugen;
using Cyletec.Zarf.v1;

namespace Cyletec.NDI.Core.AddIns.Dashboard
{
    /// <summary>
    /// This class launches a dashboard Item with no processing.
    /// </summary>
    public class DefaultDashboardLauncher : IDashboardLauncher
    {
        public Task LaunchAsync(DashboardItem item, IEnvironmentInfo environment)
        {
            return Task.Run(() =>
            {
                // Enum.Parse is case-sensitive here, so ItemType must match a HandlerKind name
                // exactly. An unknown value faults the returned task.
                var command = new Command
                {
                    CmdArgs = item.Args,
                    CmdSpecifier = item.CmdSpecifier,
                    Handler = (Command.HandlerKind)Enum.Parse(typeof(Command.HandlerKind), item.ItemType)
                };
                var commandProcessor = new ZarfCommandProcessor(environment.GetInstallationPath(), item.Release, command);
                // None of the processor's result properties are read here. The task completes as
                // soon as Execute returns.
                commandProcessor.Execute();
            });
        }
    }
}
