/*
 * Writes each reported value on its own console line; WriteLine reports a newline to any
 * IProgress<string>.
 */
using System;

namespace Cyletec.Mugen
{
    public static class Progress
    {
        public static readonly ConsoleProgress<string> String = new ConsoleProgress<string>();
        public static void WriteLine(this IProgress<string> progress)
        {
            // With ConsoleProgress, this prints two line breaks: the reported newline plus
            // Console.WriteLine's own.
            progress.Report(Environment.NewLine);
        }
    }


    public class ConsoleProgress<T> : IProgress<T>
    {
        #region IProgress<T> Members
        public void Report(T value)
        {
            Console.WriteLine(value);
        }
        #endregion
    }
}
