/*
 * Writes progress to the console only when the app is in interactive mode; otherwise both Report
 * overloads do nothing.
 */
using System;
using Cyletec.DevInterface.CommandlineParser;

namespace Cyletec.DevInterface.CommandLineApp
{
    public class CommandOutputProgress : IProgress<int>, IProgress<string>
    {
        readonly CommandOutput _commandOutput;
        readonly IGlobalAppState _gs;

        public CommandOutputProgress(CommandOutput commandOutput, IGlobalAppState gs)
        {
            _commandOutput = commandOutput;
            _gs = gs;
        }

        public void Report(string value)
        {
            if (_gs.InteractiveMode)
                Console.WriteLine(value);
        }

        public void Report(int value1)
        {
            if (_gs.InteractiveMode)
            {
                // The carriage return moves the cursor back so the next percentage overwrites this
                // one; at exactly 100 a newline keeps the final value on screen.
                Console.Write($"{value1}%\r");

                if (value1 == 100)
                    Console.WriteLine();
            }
        }
    } 
}
