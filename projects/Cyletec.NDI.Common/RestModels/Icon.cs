/*
 * Icon image held as raw bytes with its MIME type, linked by id to installation categories and
 * platforms. It derives from Entity, not AtomicEntity, so it has no audit fields.
 */
using System.Collections.Generic;

namespace Cyletec.NDI.Common.RestModels
{
    public class Icon : Entity
    {
        public byte[] Data { get; set; }
        public string MimeType { get; set; }
        public IList<int> InstallationCategoryIds { get; set; }
        public IList<int> PlatformIds { get; set; }
    }
}
