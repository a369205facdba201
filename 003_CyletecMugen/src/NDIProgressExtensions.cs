/*
 * Provides IProgress<string> helpers: an extension that reports a line break, and a shared
 * reporter that writes each reported value to the console.
 */
using System;

namespace Cyletec.Mugen
{
    public static class Progress
    {

        public static void WriteLine(this IProgress<String> progress)
        {
            // With Progress.String this prints two line breaks, because Console.WriteLine appends
            // its own after the reported value.
            progress.Report(Environment.NewLine);
        }

        public static readonly ConsoleProgress<String> String = new ConsoleProgress<String>();
    }

    public class ConsoleProgress<T> : IProgress<T>
    {
        public void Report(T value)
        {
            Console.WriteLine(value);
        }
    }
}
