using System;
using ProtoBuf;

namespace Cyletec.Zarf.v1
{
    /// <summary>
    /// Identifies a product family either by FamilyId or by Key plus Department.
    /// </summary>
    [ProtoContract]
    public class FamilyInfo
    {
        /* We decided to make FamilyId orthogonal to the other two fields. Hence both this
        * and the two below.
        */
        [ProtoMember(1)]
        public Guid? FamilyId { get; set; }

        [ProtoMember(2)]
        public string Key { get; set; }  // i.e. "4V1I4Z59H", "ZC1S3RT21YH", "0011", "BROWSER"

        [ProtoMember(3)]
        public string Department { get; set; }

        public override int GetHashCode()
        {
            // Equals may match on FamilyId or on Key plus Department, so no field can be hashed
            // consistently with it; all instances share one hash code.
            return 0;
        }

        public override bool Equals(object obj)
        {
            // Only the exact same runtime type can be equal, so a subclass never equals a base
            // instance.
            if (null == obj || GetType() != obj.GetType())
                return false;

            // Safe cast, we've just done the tests.
            FamilyInfo fi = (FamilyInfo)obj;

            // If we both have a FamilyId, then it alone decides.
            if (null != FamilyId && fi.FamilyId != null)
                return FamilyId == fi.FamilyId;

            // Otherwise we compare Key and Department.
            return Key == fi.Key &&
                   Department == fi.Department;
        }
    }
}
