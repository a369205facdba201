using System.Windows;

namespace Cyletec.Mugen
{
    /// <summary>
    /// An Interface that defines the object creator.
    /// </summary>
    public interface IObjectCreator
    {
        /// <summary>
        /// Creates the object by the name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The created object.</returns>
        object CreateObjectByName(string name);
    }
}
