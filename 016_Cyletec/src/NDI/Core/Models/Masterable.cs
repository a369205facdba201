/*
 * A plain settable model for the common IMasterable, holding a RomType, a start and an optional
 * end.
 */
using System;
using Cyletec.NDI.Common;

namespace Cyletec.NDI.Core.Models
{
    public class Masterable : Cyletec.NDI.Common.Models.IMasterable
    {
        public DateTime? End { get; set; }

        public RomType RomType { get; set; }

        public DateTime Start { get; set; }
    }
}
