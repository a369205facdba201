using Cyletec.Common.FileStorage;
using Cyletec.DevInterface.CommandlineParser;
using System.Dynamic;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// This class defines a minimal model for the retrieved attributes of a specific connected
    /// Cyletec hardware device.
    /// </summary>
    [GSAllowFromSchema(typeof(qsrcHardwareDevices))]
    public sealed class mxDevKit
    {
        /// <summary>
        /// The constructor sets this to empty rather than null, so pattern matching in the devices
        /// query always gets a string.
        /// </summary>
        public string Identifier
        {
            get; set;
        }

        public string Platform
        {
            get; set;
        }

        /// <summary>
        /// Holds only the properties not mapped to Identifier or Platform; null unless set by the
        /// devices query.
        /// </summary>
        public ExpandoObject Properties
        {
            get; set;
        }

        public mxDevKit()
        {
            Identifier = string.Empty;
            Platform = string.Empty;
        }
    }
}
