using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// Untyped query contract. ReturnElementType describes the elements that GenericQuery returns.
    /// </summary>
    internal interface IGenericQuerySource
    {
        // used to display the output with nice headings
        string QueryName { get; }

        string HelpAboutDataResults { get; }

        DataOriginKind DataOrigin { get; }

        /// <summary>
        /// Names of other sources this one reads, as plain strings.
        /// </summary>
        IReadOnlyList<string> OtherQuerySourcesReliedUpon { get; }

        System.Type ReturnElementType { get; }

        System.Collections.IList GenericQuery(CommandOutput co);

        // returning null is a fine way to express that there is no filter
        IUserEditableFilter UserEditableFilter { get; }
    }
}
