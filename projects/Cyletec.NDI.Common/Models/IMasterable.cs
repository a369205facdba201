/*
 * Time window from Start to an optional End, tagged with a RomType.
 */
using System;

namespace Cyletec.NDI.Common.Models
{
    public interface IMasterable
    {
        DateTime Start { get; }
        DateTime? End { get; }
        RomType RomType { get; }
    }
}
