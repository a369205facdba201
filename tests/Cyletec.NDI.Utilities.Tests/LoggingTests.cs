/*
 * Checks the console and multi loggers by swapping Console.Out for a StringWriter and searching
 * the captured text. One test merges a message's own properties and a per-call context with the
 * logger's default context. The other test sends a nested AggregateException through a MultiLogger
 * of two console loggers and counts how often each expected line appears. The Console collection
 * keeps these tests from running in parallel with other tests of that collection, since the
 * console writer is process-wide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyletec.NDI.Utilities.Logging;
using Xunit;

namespace Cyletec.NDI.Utilities.Tests
{
    [Collection("Console")]
    public class LoggingTests
    {
        private static string Capture(Action write)
        {
            var previous = Console.Out;
            var sw = new StringWriter();
            // Console.Out is shared by the whole process, so the previous writer is put back in
            // finally even when write throws; otherwise later output would keep landing in this
            // StringWriter.
            Console.SetOut(sw);
            try { write(); }
            finally { Console.SetOut(previous); }
            return sw.ToString();
        }

        [Fact]
        public void ConsoleLogger_WritesMessageAndNonBlankProperties_CallContextWins()
        {
            var logger = new ConsoleLogger();
            logger.Context.Properties["env"] = "default";
            logger.Context.Properties["site"] = "lab";
            var call = new Context();
            call.Properties["env"] = "call";

            string text = Capture(() => logger.Warning("disk low", new Dictionary<string, string> { ["drive"] = "C", ["blank"] = " " }, call));

            Assert.Contains(": disk low", text);
            Assert.Contains("\tdrive: C", text);
            // The call context's "env" replaces the logger's default "env", while "site", set only
            // on the logger, still comes through.
            Assert.Contains("\tenv: call", text);
            Assert.Contains("\tsite: lab", text);
            Assert.DoesNotContain("env: default", text);
            // A value of a single space counts as blank, so the entry is left out entirely, name
            // included.
            Assert.DoesNotContain("blank", text);
        }

        [Fact]
        public void Exception_LogsEachLeafWithDataAndMessage_ThroughMultiLogger()
        {
            var inner = new InvalidOperationException("first");
            inner.Data["file"] = "a.zarf";
            var agg = new AggregateException(inner, new AggregateException(new IOException("second")));
            var multi = new MultiLogger(new ConsoleLogger(), new ConsoleLogger());

            string text = Capture(() => multi.Exception(agg, "install failed", metrics: new Dictionary<string, double> { ["tries"] = 3 }));

            // Per logger: the header line and the exception text.
            Assert.Equal(4, Count(text, ": first"));
            Assert.Equal(4, Count(text, ": second"));
            // The custom message, the metric and the chain's data appear once per leaf per logger:
            // two leaves times two loggers gives 4.
            Assert.Equal(4, Count(text, "\tcustom-message: install failed"));
            Assert.Equal(4, Count(text, "\ttries: 3"));
            // The data of the whole chain goes with every leaf.
            Assert.Equal(4, Count(text, "\texception-data.file: a.zarf"));
            // A MultiLogger built with no loggers reports Error as not enabled.
            Assert.False(new MultiLogger().IsEnabledFor(LogLevel.Error));
        }

        private static int Count(string text, string part)
        {
            int n = 0;
            // Each search restarts one character past the last hit, so overlapping matches count:
            // "aa" in "aaa" is found at 0 and at 1, giving 2.
            for (int i = text.IndexOf(part); i >= 0; i = text.IndexOf(part, i + 1)) n++;
            return n;
        }
    }
}
