using System.Collections.Generic;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Encapsulates the result of an update check: the available updates and the families that can't be updated.
    /// </summary>
    public class UpdateDetails
    {
        public List<IRelease> Updates { get; } = new List<IRelease>();

        public List<IFamily> NotUpdatable { get; } = new List<IFamily>();
    }
}
