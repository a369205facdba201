/*
 * Category holds a named list of options and deep-clones them, pointing each cloned option back at
 * the new category.
 */
using Cyletec.NDI.Utilities.Extensions;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.Mugen
{
    public class Category : ICategory
    {
        public Category()
        {
            // Options starts empty; its setter is private, so outside code can only change the
            // list's contents.
            Options = new List<IOption>();
        }

        public bool RecorderOnly { get; internal set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        internal MugenContextBase Manifest { get; set; }
        public IList<IOption> Options { get; private set; }

        public IEnumerable<Cyletec.NDI.Common.Models.IOption> GetOptions()
        {
            return Options;
        }

        /// <summary>
        /// The locale is ignored, so every locale gets the same Name, and GetDescription works the
        /// same way.
        /// </summary>
        public string GetName( string locale )
        {
            return Name;
        }

        public string GetDescription( string locale )
        {
            return Description;
        }

        /// <summary>
        /// Guid is only another name for Id.
        /// </summary>
        public Guid Guid
        {
            get { return Id; }
        }

        public ICategory Clone()
        {
            // Manifest is not copied, so the clone starts with it unset.
            Category clonedCategory =
                new Category()
                {
                    Id = Id,
                    Name = Name,
                    Description = Description,
                    RecorderOnly = RecorderOnly,
                    Options = Options.Select( o => o.Clone() ).ToList()
                };

            // Each cloned option is cast to Option to set its Category, so the cast throws for any
            // option of another type.
            clonedCategory.Options.ForEach( o => ( ( Option )o ).Category = clonedCategory );

            return clonedCategory;
        }
    }
}
