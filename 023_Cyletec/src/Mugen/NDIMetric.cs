namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents a metric captured by an NDI module.
    /// </summary>
    public struct NDIMetric
    {
        private double currentValue;
        
        /// <summary>
        /// Gets or sets the display name of the metric.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the maximum observed value for the metric.
        /// </summary>
        public double? Max { get; set; }

        /// <summary>
        /// Gets the minimum observed value for the metric.
        /// </summary>
        public double? Min { get; set; }

        /// <summary>
        /// Gets or sets the observed value of for the metric.
        /// </summary>
        public double Value
        {
            get { return currentValue; }
            set
            {
                // Max and Min start null and take the first value. Setting 5, 3 and 8 leaves Min 3
                // and Max 8.
                currentValue = value;
                if (!Max.HasValue || Max.Value < currentValue)
                {
                    Max = currentValue;
                }

                if (!Min.HasValue || Min.Value > currentValue)
                {
                    Min = currentValue;
                }
            }
        }
    }
}
