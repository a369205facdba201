using System;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Extends the common option model with an id, name, description, recorder-only flag, owning
    /// category, and a Clone that hides the base one.
    /// </summary>
    public interface IOption : Cyletec.NDI.Common.Models.IOption
    {
        Guid Id { get; }

        string Name { get; set; }

        string Description { get; set; }

        bool RecorderOnly { get; }

        ICategory Category { get; }

        new IOption Clone();
    }
}
