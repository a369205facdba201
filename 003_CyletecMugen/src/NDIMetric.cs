/*
 * A mutable struct that holds a named current value and keeps the largest and smallest values
 * assigned so far.
 */
namespace Cyletec.Mugen
{
    public struct NDIMetric
    {
        public string Name { get; set; }
        public double? Max { get; set; }
        public double? Min { get; set; }
        private double currentValue;
        public double Value
        {
            get { return currentValue; }
            set
            {
                currentValue = value;
                // Max and Min start out null, so the first assignment sets both. For example,
                // assigning 5 and then 2 leaves Value 2, Max 5 and Min 2.
                if (Max == null || Max < currentValue)
                {
                    Max = currentValue;
                }
                if (Min == null || Min > currentValue)
                {
                    Min = currentValue;
                }
            }
        }
    }
}
