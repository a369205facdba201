/*
 * Extends the common category model with an id, editable name and description, an option list, a
 * recorder-only flag and cloning.
 */
using System;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    public interface ICategory : Cyletec.NDI.Common.Models.ICategory
    {
        Guid Id { get; }

        string Name { get; set; }

        string Description { get; set; }

        IList<IOption> Options { get; }

        bool RecorderOnly { get; }

        ICategory Clone();
    }
}
