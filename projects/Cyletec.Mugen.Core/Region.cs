using System;
using Newtonsoft.Json;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    public class Region : Cyletec.NDI.Common.Models.IRegion
    {
        public string Name
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public Guid Id
        {
            get;
            set;
        }

        internal MugenContextBase Manifest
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
            return this.Description;
        }

        public Guid Guid
        {
            get
            {
                return Id;
            }
        }

        /// <summary>
        /// Manifest is not copied to the clone.
        /// </summary>
        public Region Clone()
        {
            return new Region() { Name = this.Name, Description = this.Description, Id = this.Id };
        }
    }
}
