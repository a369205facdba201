using System.Collections.Generic;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents an error that occurs when cannot update from a given path.
    /// </summary>
    public class UpdateNotPossibleException : System.Exception
    {
        /// <summary>
        /// The invalid families when installing manifest.
        /// </summary>
        public IEnumerable<IFamily> Families { get; }

        /// <summary>
        /// Initializes a new instance of the UpdateNotPossibleException class with a specified error families.
        /// </summary>
        /// <param name="families">The invalid families.</param>
        public UpdateNotPossibleException(IEnumerable<IFamily> families)
        {
            // The sequence is kept as given, with no copy and no null check, so later enumeration
            // sees any changes the caller makes to it.
            Families = families;
        }
    }
}
