using System.Net.NetworkInformation;

namespace Cyletec.NDI.UI
{
    /// <summary>
    /// Generic Message Progress Interface
    /// </summary>
    public interface IMessageProgress
    {
        /// <summary>
        /// Gets or sets the printable message string
        /// </summary>
        string Message { get; set; }
    }
}
