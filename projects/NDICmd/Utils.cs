/*
 * Reads a masked password from the console and picks the data context a command reads: the app's
 * recorder, or the active context of an installer engine built from the app.
 */
using System;
using System.Text;
using Cyletec.Mugen;
using static Cyletec.Mugen.Localization;

namespace Cyletec.DevInterface.CommandLineApp
{
    internal enum xDataSource { RecorderOnly, PossiblyMergedManifest }
    internal enum OutputFormat { PlainText, Json, FormattedJson }
    internal delegate void OnEngineAsyncEventFired(EngineAsyncEvent mr_eventer);

    internal static class Utils
    {
        #region Input Helpers
        internal static string PromptForPassword(string prompt)
        {
            try
            {
                var co = Console.Out;
                co.Write("Password: ");
                var sb = new StringBuilder();
                var key = Console.ReadKey(true);
                // ReadKey(true) hides typed keys, and only Enter ends input.
                while (key.Key != ConsoleKey.Enter)
                {
                    // Backspace or Delete drops the last character and erases one asterisk, but
                    // only when there is one to drop.
                    if (sb.Length > 0)
                    {
                        if ((key.Key == ConsoleKey.Delete || key.Key == ConsoleKey.Backspace))
                        {
                            co.Write("\b \b");
                            sb.Remove(sb.Length - 1, 1);
                        }
                    }
                    char c = key.KeyChar;
                    // Keeps printable ASCII only; Backspace's character code is below space, so it
                    // is never appended.
                    if (c >= ' ' && c < 127)
                    {
                        sb.Append(c);
                        co.Write('*');
                    }
                    key = Console.ReadKey(true);
                }
                Console.WriteLine();
                return sb.ToString();
            }
            catch (Exception ex)
            {
                // Console failures, such as ReadKey on redirected input, are rethrown with a
                // localized message.
                throw new ApplicationException(Cmdline_ConsoleReadKeyFail, ex);
            }
        }
        #endregion
        internal static Cyletec.Mugen.IMugenContext GetDataContext(this IApplication app, xDataSource src)
        {
            switch (src)
            {
                case xDataSource.RecorderOnly:
                    return app.Recorder;
                case xDataSource.PossiblyMergedManifest:
                    return app.CreateInstallerEngine().ActiveContext;
                default:
                    // Any other enum value, such as a cast integer, throws.
                    throw new ApplicationException();
            }
        }
    }
}
