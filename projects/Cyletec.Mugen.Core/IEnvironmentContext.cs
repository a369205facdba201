using Cyletec.NDI.Common;

namespace Cyletec.Mugen
{
    /// <summary>
    /// This class defines a MugenContext IContext extension
    /// </summary>
    public interface IEnvironmentContext : IManifest, IMugenContextBase
    {        
        /// <summary>
        /// Adds the environment to the context object
        /// </summary>
        /// <param name="env">environment to add</param>
        void AddEnvironment(IEnvironmentInfo env);

        /// <summary>
        /// Removes the environment from the context object
        /// </summary>
        /// <param name="env">environment to remove</param>
        /// <returns>true if success</returns>
        bool RemoveEnvironment(IEnvironmentInfo env);

        /// <summary>
        /// Gets the environments.
        /// </summary>
        /// <value>
        /// The environments.
        /// </value>
        IMugenSet<IEnvironmentInfo, EnvironmentKey> Environments { get; }        
    }
}
