using Cyletec.DevInterface.CommandlineParser;
using System.Collections.Generic;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// This defines a sub-section of a query target.
    /// </summary>
    public sealed class mxQueryInformation
    {
        /// <summary>
        /// The list of queries that fetch data (ignoring filter).
        /// </summary>
        public List<string> UnfilterableQueries
        {
            get; set;
        }

        /// <summary>
        /// The list of queries that fetch data (using filters).
        /// </summary>
        public List<string> FilterableQueries
        {
            get; set;
        }

        /// <summary>
        /// The list of actions that result in data store operations (always using filters).
        /// </summary>
        public List<string> StorageTargets
        {
            get; set;
        }

        /// <summary>
        /// All three lists start empty rather than null, so callers can add to them straight away.
        /// </summary>
        public
            mxQueryInformation()
        {
            UnfilterableQueries = new List<string>();
            FilterableQueries = new List<string>();
            StorageTargets = new List<string>();
        }
    }
}
