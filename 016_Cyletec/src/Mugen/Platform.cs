using System;
using System.Diagnostics;
using Cyletec.NDI.Common;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen {
    [DebuggerDisplay("Platform: {Name}")]
    public class Platform : IPlatform {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool RecorderOnly { get; set; }

        /// <summary>
        /// Sort key for platforms: NX first, then WiiU, then Cyletec3DS; every other id shares
        /// int.MaxValue, so their relative order depends on the sort used.
        /// </summary>
        public int Order {
            get {
                if (Id == Constants.Platforms.NX)
                    return 0;
                if (Id == Constants.Platforms.WiiU)
                    return 1;
                if (Id == Constants.Platforms.Cyletec3DS)
                    return 2;
                return int.MaxValue;
            }
        }

        internal MugenContextBase Manifest { get; set; }

        /// <summary>
        /// Only Id and Name are copied; RecorderOnly, Icon, IconMimeType and Manifest are left at
        /// their defaults on the clone.
        /// </summary>
        public IPlatform Clone() {
            return new Platform {
                Id = Id,
                Name = Name
            };
        }

        public Guid Guid => Id;
        public string Icon { get; set; }
        public string IconMimeType { get; set; }

        /// <summary>
        /// The locale is ignored; the single Name is returned for every locale.
        /// </summary>
        public string GetName(string locale) {
            return Name;
        }

        public string GetDescription(string locale) {
            return string.Empty;
        }
    }
}
