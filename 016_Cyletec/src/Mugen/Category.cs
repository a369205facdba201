/*
 * A named category that holds its options in a list. The locale argument is ignored when the name
 * or description is read. Cloning deep-copies the options and points each copy back at the new
 * category, so every cloned option belongs to the clone and not to the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyletec.NDI.App.Utilities;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Utilities.Extensions;
using Cyletec.NDI.ZarfLib.Models;

namespace Cyletec.Mugen
{
    public class Category : ICategory
    {
        public Category()
        {
            this.Options = new List<IOption>();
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

        public string GetName(string locale)
        {
            return this.Name;
        }

        public string GetDescription(string locale)
        {
            return this.Description;
        }

        public Guid Guid => this.Id;

        /// <summary>
        /// Each cloned option is cast to Option so its Category can be set, so an option of any
        /// other type throws InvalidCastException here. Manifest is not carried over, so the clone
        /// starts without one.
        /// </summary>
        public ICategory Clone()
        {
            var c = new Category()
            {
                Id = Id,
                Name = Name,
                Description = Description,
                RecorderOnly = RecorderOnly,
                Options = Options.Select(o => o.Clone()).ToList()
            };

            c.Options.ForEach(o =>
            {
                ((Option)o).Category = c;
            });

            return c;
        }
    }
}
