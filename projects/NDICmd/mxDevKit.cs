/*
 * Holds one device row for queries and filters: an identifier, a platform and a bag of other
 * properties. Properties stays null until it is assigned.
 */
using System.Dynamic;

namespace Cyletec.DevInterface.CommandLineApp
{
    public sealed class mxDevKit
    {
        public string Identifier { get; set; }

        public string Platform { get; set; }

        public ExpandoObject Properties { get; set; }


        public mxDevKit()
        {
            this.Identifier = string.Empty;
            this.Platform = string.Empty;
        }
    }
}
