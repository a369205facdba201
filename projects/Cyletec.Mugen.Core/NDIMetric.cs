using Newtonsoft.Json;

namespace Cyletec.Mugen
{
    /// <summary>
    /// A struct: a copy taken from a list or a property is separate, so setting Value on it leaves
    /// the stored one unchanged.
    /// </summary>
    public struct NDIMetric
    {
        private double currentValue;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        public double? Max { get; set; }

        public double? Min { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public double Value
        {
            get
            {
                return currentValue;
            }
            set
            {
                // Each assignment widens Max and Min; after 5, 2 and 8 they are 8 and 2. The
                // setter also runs during deserialization.
                currentValue = value;

                // Update max and min
                if (!this.Max.HasValue
                    || this.Max.Value < currentValue)
                {
                    this.Max = currentValue;
                }
                if (!this.Min.HasValue
                    || this.Min.Value > currentValue)
                {
                    Min = currentValue;
                }
            }
        }
    }
}
