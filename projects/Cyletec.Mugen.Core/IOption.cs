using Cyletec.NDI.Common.Models;
using System;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Extends the shared option model with an id, editable name and description, a category, a
    /// recorder-only flag and cloning.
    /// </summary>
    public interface IOption : Cyletec.NDI.Common.Models.IOption
    {
        Guid Id { get; }
        string Name { get; set; }
        string Description { get; set; }
        bool RecorderOnly { get; }
        ICategory Category { get; }

        IOption Clone();
    }
}
