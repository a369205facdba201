/*
 * One masterable window: a ROM type, a start, and an optional end; a null End leaves it open.
 */
using System;
using Cyletec.NDI.Common;
using Cyletec.NDI.Common.Models;

namespace Cyletec.NDI.Core.Models
{
    public class Masterable : IMasterable
    {
        public DateTime? End { get; set; }
        public RomType RomType { get; set; }
        public DateTime Start { get; set; }
    }
}
