using System.Net.NetworkInformation;

namespace Cyletec.NDI.UI
{
    /// <summary>
    /// Generic Progress Interface
    /// </summary>
    public interface IPercentageProgress
    {
        /// <summary>
        /// Gets or sets the percent complete (number from 0 to 100)
        /// </summary>
        int Percentage { get; set; }
    }
}
