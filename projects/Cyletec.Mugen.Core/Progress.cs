/*
 * Reports progress values by writing each one to the console on its own line; the WriteLine
 * extension reports a newline, which prints an empty line.
 */
using System;

namespace Cyletec.Mugen
{
    public static class Progress
    {
        public static readonly ConsoleProgress<string> String = new ConsoleProgress<string>();

        public static void WriteLine(this IProgress<string> progress)
        {
            progress.Report(Environment.NewLine);
        }
    }

    public class ConsoleProgress<T> : IProgress<T>
    {
        public void Report(T value)
        {
            Console.WriteLine(value);
        }
    }
}
