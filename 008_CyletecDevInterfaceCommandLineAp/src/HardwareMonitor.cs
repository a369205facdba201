using Cyletec.Mugen;
using System.Threading;
using System;
using System.IO;

namespace Cyletec.DevInterface.CommandLineApp
{    
    /// <summary>
    /// This class is an incomplete shim to provide a single context from which to obtain
    /// various monitoring objects related to the discovery of external hardware devices.
    /// 
    /// The concept here is that since internal NDI devkits are monitored automatically from within
    /// the mugen API (henceforth simply referred to as NDI for shorthand purposes), they get discovered automatically. 
    /// The only thing that needs to be done to view status change progress event info is to register a callback
    /// with NDI's hardware engine, and then the data is shown automatically. NDI will clean this up on its own
    /// if the CLI terminates.
    /// 
    /// To that end, this mimics the singleton pattern. We're only targeting internal NDI hardware to enforce this.
    /// </summary>    
    sealed class HardwareMonitor : IDisposable
    {
        private IHardwareEngine m_engine;
        private HardwareState m_hw_state_monitor;
        /// <summary>
        /// Chosen once when the instance is created, so progress output follows the interactive
        /// mode in effect at that moment.
        /// </summary>
        private TextWriter m_writer = (GlobalAppState.InteractiveMode) ? Console.Out : TextWriter.Null;
    
        private static HardwareMonitor s_this = null;
        /// <summary>
        /// Private so that Get is the only way to create an instance; each instance subscribes to
        /// progress events and registers itself for disposal at exit.
        /// </summary>
        private HardwareMonitor(IHardwareEngine engine)
        {
            m_engine = engine;
            m_hw_state_monitor = new HardwareState(engine);
            m_engine.UpdateDeviceStatus += M_engine_UpdateDeviceStatus;
            EntryPoint.ThingsToDisposeAtTheEnd.Add(this);
        }

        private void M_engine_UpdateDeviceStatus(NDIHardwareUpdateProgressEventArgs obj)
        {
            // Progress lines are printed as they arrive from the engine and are discarded when not
            // interactive.
            m_writer.WriteLine("{0,03}% -- {1}", obj.Progress, obj.Message);
        }

        public HardwareState HardwareState
        {
            get { return m_hw_state_monitor; }
        }
        public IHardwareEngine HardwareEngine
        {
            get { return m_engine; }
        }
        void
            IDisposable.Dispose()
        {
            // Exchanging to null makes repeated Dispose calls unsubscribe only once.
            IHardwareEngine we = Interlocked.Exchange(ref m_engine, null);
            if (we == null)
            {
                return;
            }
            we.UpdateDeviceStatus -= M_engine_UpdateDeviceStatus;
        }
        internal static HardwareMonitor Get()
        {
            // Not synchronized, so calls from more than one thread at once can create two
            // monitors, each subscribing separately.
            if (s_this == null)
            {
                s_this = new HardwareMonitor(GlobalAppState.HardwareEngine);
            }
            return s_this;
        }
    }
}
