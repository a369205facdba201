/*
 * Named entity whose options are read through GetOptions.
 */
using System.Collections.Generic;

namespace Cyletec.NDI.Common.Models
{
    public interface ICategory : INamedEntity
    {
        IEnumerable<IOption> GetOptions();
    }
}
