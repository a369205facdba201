using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using Unity;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// The start of NDICmd (Program.Main): builds the application (GlobalAppState), runs the
    /// parser's four steps, prints the results and returns the exit code: 0 done, 1 a command
    /// reported an error, 2 the command line is wrong, 3 an exception ended the run.
    /// </summary>
    public class EntryPoint
    {
        /// <summary>
        /// Disposed when the run ends.
        /// </summary>
        public static readonly List<IDisposable> ThingsToDisposeAtTheEnd = new List<IDisposable>();

        public async Task<int> Run(string[] args)
        {
            // Command-line mode: no silent sign-in, no manifest polling, no GUI component updates.
            Environment.SetEnvironmentVariable("NDIGUIMODE", "FALSE");
            try
            {
                if (args == null || args.Length == 0)
                {
                    Output.Print(new[] { new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Main_NoArgs_Error, Localization.Cmd2_Main_NoArgs_Help) });
                    return 2;
                }

                IApplication app = new GlobalAppState();
                var parser = app.Services.Resolve<Parser>();

                var tokens = parser.Step1_ParseInputIntoSwitchesAndCommands(args);
                if (!tokens.IsOkay)
                {
                    Output.Print(tokens.Problems);
                    return 2;
                }
                var actions = parser.Step2_Map1stOrderResultsToActions(tokens);
                if (!actions.IsOkay)
                {
                    Output.Print(actions.Problems);
                    return 2;
                }
                parser.Step3_RunFinalizedSwitches(actions);
                var results = await parser.Step4_RunFinalizedCommandsAsync(actions);

                Output.Print(results);
                return results.HasErrors() ? 1 : 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(Localization.Cmd2_Main_ExceptionBegin);
                Console.Error.WriteLine(ex.GetBaseException().GetMessage());
                Console.Error.WriteLine(Localization.Cmd2_Main_ExceptionEnd);
                return 3;
            }
            finally
            {
                ThingsToDisposeAtTheEnd.ForEach(d => d.Dispose());
                ThingsToDisposeAtTheEnd.Clear();
            }
        }
    }
}
