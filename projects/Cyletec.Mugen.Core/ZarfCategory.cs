using System;
using System.Collections.Generic;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents a category specified in a Zarf file.
    /// </summary>
    public class ZarfCategory: Cyletec.NDI.Common.Models.ICategory
    {
        /// <inheritdoc />
        public Guid Guid { get; set; }

        /// <inheritdoc />
        public string Name { get; set; }
        
        /// <inheritdoc />
        public string Description { get; set; }

        /// <inheritdoc />
        public string GetDescription(string locale)
        {
            // Locale is ignored; a local category has only one name and description.
            return Description;
        }

        /// <inheritdoc />
        public string GetName(string locale)
        {
            return Name;
        }

        /// <inheritdoc />
        public IEnumerable<Cyletec.NDI.Common.Models.IOption> GetOptions()
        {
            // Returns the live list, so options added after this call still show up.
            return Options;
        }

        /// <summary>
        /// Represents the collection of options belonging to this category.
        /// </summary>
        public List<Cyletec.NDI.Common.Models.IOption> Options = new List<Cyletec.NDI.Common.Models.IOption>();
    }
}
