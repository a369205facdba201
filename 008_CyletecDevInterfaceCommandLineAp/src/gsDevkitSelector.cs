using Cyletec.Common;
using Cyletec.Common.FileStorage;
using Cyletec.DevInterface.CommandlineParser;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// Defines which devkit is currently being used for various operations.
    /// </summary>
    [GSAllowFromSchema(typeof(qsrcHardwareDevices))]
    public sealed class gsDevkitSelector
    {
        /// <summary>
        /// Platform and Identifier carry the same names as the filter properties on mxDevKit, which
        /// the schema attribute ties to the devices query.
        /// </summary>
        public string Platform { get; set; }
        public string Identifier { get; set; }
    }
}
