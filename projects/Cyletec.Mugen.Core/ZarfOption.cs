using System;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents an Option in a SDK Zarf.
    /// </summary>
    public class ZarfOption: Cyletec.NDI.Common.Models.IOption
    {
        /// <inheritdoc />
        public Guid Guid { get; set; }
        
        /// <inheritdoc />
        public string Icon => null;

        /// <inheritdoc />
        public string IconMimeType => null;

        /// <summary>
        /// Gets or sets the cetegory to which this option belongs.
        /// </summary>
        public ZarfCategory Category { get; set; }

        /// <inheritdoc />
        public Cyletec.NDI.Common.Models.ICategory GetCategory()
        {
            // Icon and icon type are always null for local options.
            return Category;
        }

        /// <summary>
        /// Gets or sets the description for the option.
        /// </summary>
        /// <value>The description for the option.</value>
        public string Description { get; set; }
        
        /// <inheritdoc />
        public string GetDescription(string locale)
        {
            // Locale is ignored; options hold one name and description.
            return Description;
        }

        /// <summary>
        /// Gets or sets the name of the option.
        /// </summary>
        /// <value>The name of the option.</value>
        public string Name { get; set; }
        
        /// <inheritdoc />
        public string GetName(string locale)
        {
            return Name;
        }

        /// <inheritdoc />
        public int Order { get; set; }
    }
}
