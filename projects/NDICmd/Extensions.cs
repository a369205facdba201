/*
 * Resolves the default devkit configured in the global app state (GS) into one discovered device,
 * and writes any failure into the command output. It first checks that the GS platform and
 * identifier strings are set. It then checks the platform against the engine's supported
 * platforms. Last, it runs a discovery narrowed to that identifier and waits up to the configured
 * timeout. On success it returns the first device found and prints a selection line; every failure
 * path returns null instead.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using System;
using System.Linq;

namespace Cyletec.DevInterface.CommandLineApp
{
    public static class Extensions
    {
        internal static DeviceFound GetDevkitFromGS(this IGlobalAppState globalAppState, CommandOutput rc, HardwareMonitor hardwareMonitor)
        {
            gsDevkitSelector ds = globalAppState.DefaultDevkit;
            // Blank or whitespace-only values count as missing, so "  " fails the same way as
            // null.
            bool badpl = String.IsNullOrWhiteSpace(ds.Platform);
            bool baddev = String.IsNullOrWhiteSpace(ds.Identifier);

            var heading = "GS: Devkit is configured incorrectly. Cannot continue. See below.";
            var help = $"You must configure your GS with a valid Platform and Devkit Identifier.";
            // One report is built up front and shared by the first two failure paths, which only
            // append details to its AdditionalInfo.
            var report = new ErrorTextAndHelp(ProblemSeverity.Failure, heading, help);

            // The flags are computed separately, so when both settings are missing the report gets
            // one line for each.
            if ( badpl | baddev)
            {
                // report specifics
                if ( badpl )
                    report.AdditionalInfo.Add("GS.DefaultDevkit.Platform is null or empty. Please set a string from: NDICmd q HW:Plugins.");
                if ( baddev )
                    report.AdditionalInfo.Add("GS.DefaultDevkit.Identifier is null or empty. Please set an identifying string from: NDICmd q HW:Devices.");

                report.AdditionalInfo.Add(string.Empty);
                report.AdditionalInfo.Add($"You can also try 'NDICmd LoadGS [filename]' to initialize the GS with your desired values.");

                rc.Reports.Add(report);
                return null;
            }

            IHardwareEngine engine = hardwareMonitor.HardwareEngine;
            var state = hardwareMonitor.HardwareState;

            if ( !engine.SupportedPlatforms.ContainsKey(ds.Platform) )
            {
                var badplinfo = $"GS.DefaultDevkit.Platform is {ds.Platform}, which is not supported. Please set a string from: NDICmd q HW:Plugins.";
                report.AdditionalInfo.Add(badplinfo);

                rc.Reports.Add(report);
                return null;
            }
            else
            {
                // The first argument is the value the engine maps to the platform name, and the GS
                // identifier narrows discovery to that devkit.
                var selector = new DeviceSelector(engine.SupportedPlatforms[ds.Platform], null, null, ds.Identifier);
                var searchTask = engine.DiscoverDevicesAsync(selector,PluginMode.CmdLineEnabled);

                // The timeout is whole seconds from the GS, so 30 gives a 30-second wait; a
                // timeout goes to PrintedResults rather than Reports.
                if (!searchTask.Wait(new TimeSpan(0, 0, globalAppState.SecondsBeforeTimeout)))
                {
                    rc.PrintedResults.Add($"GS: Timed out while searching for [{ds.Identifier}].");
                    return null;
                }

                // A null result and an empty device list are both treated as "not found" and get a
                // fresh report.
                if (searchTask.Result == null
                    || (!searchTask.Result.devices.Any()))
                {
                    heading = $"Devkit not found. Cannot continue. See below.";
                    help = $"You must check your network and configure your GS with a valid Platform and Devkit Identifier.";
                    report = new ErrorTextAndHelp(ProblemSeverity.Failure, heading, help);
                    rc.Reports.Add(report);
                    return null;
                }

                // Only the first matching device is used, even when discovery returns several.
                var devkitEntry = new DeviceFound(selector.platform, null, searchTask.Result.devices[0].Device, selector);
                var starterKitResults = rc.PrintedResults;

                starterKitResults.Add($"Devkit selected: {ds.Identifier}");
                starterKitResults.Add(string.Empty);

                return devkitEntry;
            }
        }
    }
}
