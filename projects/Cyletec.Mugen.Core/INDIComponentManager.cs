/*
 * Component names are strings, either listed in full or checked one at a time.
 */
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    /// <summary>Reports which components are active.</summary>
    public interface INDIComponentManager
    {
        IList<string> GetActiveComponentNames();

        bool IsComponentActive(string componentName);
    }
}
