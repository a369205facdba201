/*
 * Date range tagged with a RomType string, where a null To leaves the range open. Equals compares
 * all three fields by value.
 */
using System;

namespace Cyletec.NDI.Common.RestModels
{
    public class MasterableEntry : IEquatable<MasterableEntry>
    {
        public string RomType { get; set; }
        public DateTime From { get; set; }
        public DateTime? To { get; set; }

        public bool Equals(MasterableEntry other)
        {
            // This is an ordinal, case-sensitive string comparison.
            if (other.RomType != this.RomType)
                return false;
            if (!other.From.Equals(From))
                return false;
            // Fails when exactly one To is null, or when both are set and differ. Two null To
            // values count as equal.
            if ((other.To.HasValue || To.HasValue) &&
                (!other.To.HasValue || !To.HasValue ||
                !other.To.Value.Equals(To.Value)))
            {
                return false;
            }
                
            return true;
        }
    }
}
