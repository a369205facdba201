/*
 * Holds the hardware engine and a HardwareState built from it. It echoes the engine's progress
 * events to the console in interactive mode and discards them otherwise. Disposing unhooks the
 * progress handler and clears the engine reference, so HardwareEngine returns null afterwards.
 */
using System;
using Cyletec.Mugen;
using System.IO;
using System.Threading;
using Cyletec.DevInterface.CommandlineParser;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// Class that bridges the hardware system with our CLI.
    /// </summary>
    public sealed class HardwareMonitor : IDisposable
    {
        // Hardware
        private IHardwareEngine m_engine;
        private HardwareState m_hw_state_monitor;

        readonly TextWriter m_writer;

        public HardwareMonitor(IHardwareEngine engine, IGlobalAppState appState)
        {
            m_writer = (appState.InteractiveMode) ? System.Console.Out : TextWriter.Null;

            m_engine = engine;
            m_hw_state_monitor = new HardwareState(engine);

            m_engine.UpdateDeviceStatus += M_engine_UpdateDeviceStatus;
        }

        private void M_engine_UpdateDeviceStatus(NDIHardwareUpdateProgressEventArgs obj)
        {
            // The alignment "{0,03}" right-aligns the progress to a width of three, so 5 prints as
            // "  5% -- message".
            m_writer.WriteLine("{0,03}% -- {1}", obj.Progress, obj.Message);
        }

        // DISPOSE
        /////////////////////////////
        void IDisposable.Dispose()
        {
            // Swapping in null atomically means only the first Dispose call sees the engine, so
            // the handler is removed at most once.
            var saveRef = Interlocked.Exchange(ref m_engine, null);

            if (saveRef != null)
            {
                saveRef.UpdateDeviceStatus -= this.M_engine_UpdateDeviceStatus;
            }
        }

        public Cyletec.Mugen.HardwareState HardwareState
        {
            get { return this.m_hw_state_monitor; }
        }

        public Cyletec.Mugen.IHardwareEngine HardwareEngine
        {
            get { return m_engine; }
        }
    }
}
