using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen.Runtime;
using System.Collections.Generic;

namespace Cyletec.DevInterface.CommandLineApp
{
    internal interface IUserEditableFilter
    {
        /// <summary>
        /// The query source this filter belongs to.
        /// </summary>
        IGenericQuerySource Owner { get; }

        object FilterObject { get; set; }

        // A readonly list lets the help for each filter property be enumerated in a fixed order
        IReadOnlyList<mxFilterPropertyHelp> FilterPropertyHelp { get; }
    }
}
