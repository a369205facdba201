/*
 * Names one hardware platform plugin. Its Guid, which only this assembly can set, is what the
 * device query passes to discovery.
 */
using System;

namespace Cyletec.DevInterface.CommandLineApp
{
    public sealed class mxHardwarePlugin
    {
        public string Name { get; set; }

        internal Guid Guid { get; set; }

        public mxHardwarePlugin()
        {
        }

        public mxHardwarePlugin(string name)
        {
            this.Name = name;
        }

        internal mxHardwarePlugin(string name, Guid id)
        {
            this.Name = name;
            this.Guid = id;
        }
    }
}
