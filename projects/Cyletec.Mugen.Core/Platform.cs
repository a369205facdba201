using System;
using System.Diagnostics;
using Newtonsoft.Json;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    [DebuggerDisplay("Platform: {Name}")]
    public class Platform : IPlatform
    {
        #region IPlatform members        
        public Guid Id
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public bool RecorderOnly
        {
            get ;
            set ;
        }
        /// <summary>
        /// Fixed display order: NX is 0, WiiU is 1, Cyletec3DS is 2, and every other platform is
        /// int.MaxValue. Adding a platform to the order needs a branch here.
        /// </summary>
        public int Order
        {
            get {
                if (Id == NDI.Common.Constants.Platforms.NX)
                {
                    return 0;
                }
                if (Id == NDI.Common.Constants.Platforms.WiiU)
                {
                    return 1;
                }
                if (Id == NDI.Common.Constants.Platforms.Cyletec3DS)
                {
                    return 2;
                }
                return int.MaxValue;
            }
        }

        internal MugenContextBase Manifest
        {
            get;
            set;
        }

        /// <summary>
        /// Only Id and Name are copied. RecorderOnly, Icon, IconMimeType and Manifest take their
        /// defaults on the clone.
        /// </summary>
        public IPlatform Clone()
        {
            return new Platform { Id = this.Id, Name = this.Name };
        }

        /// <summary>
        /// Uniquely identifies this entity
        /// </summary>
        public Guid Guid
        {
            get
            {
                return Id;
            }
        }

        /// <summary>
        /// base64 string representing an icon.
        /// </summary>
        public string Icon
        {
            get;
            set;
        }

        //---------------------------------------------------------------------
        // The mime type needs to be communicated down
        // to the UI framework so it can decide to create the image correctly
        // in the menu's which it owns.
        //---------------------------------------------------------------------
        public string IconMimeType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the entity's name in the preferred locale
        /// </summary>
        /// <remarks>
        /// Add some convenience methods to satisfy the INamedEntity interface
        /// </remarks>
        /// <param name="locale"></param>
        /// <returns></returns>
        public string GetName(string locale)
        {
            return this.Name;
        }

        /// <summary>
        /// Gets the entity's description in the preferred locale
        /// </summary>
        /// <param name="locale"></param>
        /// <returns></returns>
        public string GetDescription(string locale)
        {
            return string.Empty;
        }

        #endregion
    }
}
