/*
 * Averages the last period samples in a ring buffer. Sample overwrites the oldest slot and counts
 * up to period, and Average uses only the filled slots until the buffer is full.
 */
using System.Linq;

namespace Cyletec.NDI.Utilities
{
    public class MovingAverage
    {
        double[] buffer;
        int currentIndex;
        int size;

        public MovingAverage(int period)
        {
            this.buffer = new double[period];
            this.currentIndex = 0;
            this.size = 0;
        }

        public void Sample(double value)
        {
            buffer[this.currentIndex] = value;
            this.currentIndex = (this.currentIndex + 1) % this.buffer.Length;

            if (this.size < this.buffer.Length)
            {
                this.size++;
            }
        }

        public double Average
        {
            get
            {
                if (this.size < this.buffer.Length)
                {
                    // Before the buffer is full, the filled slots are the first size ones; with no
                    // samples this throws InvalidOperationException. With period 3, samples
                    // 1,2,3,4 leave [4,2,3], averaging 3.
                    return this.buffer.Take(this.size).Average();
                }

                return this.buffer.Average();
            }
        }
    }
}
