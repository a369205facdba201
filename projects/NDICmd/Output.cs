using System;
using System.Collections.Generic;
using Cyletec.DevInterface.CommandlineParser;
using Newtonsoft.Json;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// How NDICmd shows results: the printed lines (or, when a command printed none, its output
    /// record as JSON) on standard output, the reports (severity, text, help, additional lines) on
    /// standard error.
    /// </summary>
    public static class Output
    {
        /// <summary>
        /// JSON written for people is indented.
        /// </summary>
        public static readonly Formatting JsonIndentSetting = Formatting.Indented;

        public static void Print(IEnumerable<CommandOutput> results)
        {
            foreach (var result in results)
            {
                result.PrintedResults.ForEach(Console.Out.WriteLine);
                if (result.PrintedResults.Count == 0 && string.IsNullOrEmpty(result.StdOut) && result.Reports.Count == 0)
                {
                    // A command that printed nothing shows its output record: command, parameters, result.
                    Console.Out.WriteLine(JsonConvert.SerializeObject(result, JsonIndentSetting, CommandOutput.JsonSettings));
                }
                if (!string.IsNullOrEmpty(result.StdOut))
                {
                    Console.Out.WriteLine(result.StdOut);
                }
                if (!string.IsNullOrEmpty(result.StdErr))
                {
                    Console.Error.WriteLine(result.StdErr);
                }
                Print(result.Reports);
            }
        }

        public static void Print(IEnumerable<ErrorTextAndHelp> reports)
        {
            foreach (var report in reports)
            {
                Console.Error.WriteLine($"{report.Severity}: {report.ReportText}");
                if (!string.IsNullOrEmpty(report.HelpText))
                {
                    Console.Error.WriteLine("  " + report.HelpText);
                }
                if (!string.IsNullOrEmpty(report.LabelForAdditionalInfo))
                {
                    Console.Error.WriteLine("  " + report.LabelForAdditionalInfo);
                }
                report.AdditionalInfo.ForEach(info => Console.Error.WriteLine("    " + info));
            }
        }
    }
}
