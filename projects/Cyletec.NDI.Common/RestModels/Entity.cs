/*
 * Root of the REST models, holding an integer Id and a per-instance set of column names that
 * ShouldSerialize reports as excluded.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Cyletec.NDI.Common.RestModels
{
    public class Entity
    {
        public int Id { get; set; }

        public bool ShouldSerialize(string column)
        {
            // Enumerable.Contains uses default, case-sensitive string equality. With
            // ColumnsToIgnore set to {"Names"}, "Names" returns false but "names" returns true.
            return !ColumnsToIgnore.Contains(column);
        }

        /// <summary>
        /// Kept out of the JSON itself. Its default is empty, so every column passes until a caller
        /// assigns a list.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<string> ColumnsToIgnore = new string[0];
    }
}
