using System;

namespace Cyletec.Mugen
{
    /// <summary>
    /// The container for composite primary key, so that it should be serializable in a zarf
    /// bundle.
    /// </summary>
    public class SdkRef
    {
        /// <summary>
        /// Constructor for SdkRef.
        /// </summary>
        public SdkRef()
        {
        }

        /// <summary>
        /// Constructor of SdkRef given the family ID and SDK ID.
        /// </summary>
        public SdkRef(Guid familyId, Guid sdkId)
        {
            FamilyId = familyId;
            SdkId = sdkId;
        }

        /// <summary>
        /// The ID of the family for this SdkRef.
        /// </summary>
        public Guid FamilyId { get; set; }

        /// <summary>
        /// The ID of the specific SDK.
        /// </summary>
        public Guid SdkId { get; set; }
    }
}
