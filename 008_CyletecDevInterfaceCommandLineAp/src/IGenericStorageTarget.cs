using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// Untyped contract so targets of different element types can be handled together.
    /// </summary>
    internal interface IGenericStorageTarget
    {
        string TargetName { get; }
        string HelpAboutDataSetting { get; }
        Type InputElementType { get; }
        Type ReturnElementType { get; }

        // Returning a nullable type allows the target to decide how many entries it will allow;
        // null means no limit
        int? MaximumEntriesAllowed { get; }

        /// <summary>
        /// Element types should match InputElementType and respect MaximumEntriesAllowed.
        /// </summary>
        bool PushDataToTarget(IList data, CommandOutput co);
        IList CurrentUntypedData { get; }

        IGenericQuerySource SelfAsQuerySource { get; }
    }


}
