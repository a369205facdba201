namespace Cyletec.Mugen
{    
    using Extensions;

    public partial class MugenContext : Manifest, IMugenContext
    {
        /// <summary>
        /// Adds the environment to the MugenContext
        /// </summary>
        /// <param name="environment">environment to add</param>
        public void AddEnvironment(IEnvironmentInfo environment)
        {
            // Two environments are the same entry when their Ids match, so re-adding one only
            // refreshes its use date.
            var key = environment.Id;
            if (Environments.ContainsKey(key))
            {
                Environments[key].UseDate = environment.UseDate;//update last use
            }
            else
            {
                // The stored instance is kept on a repeat add; the passed instance still gets its
                // context set below.
                _environments.Add(key, environment);
            }

            //now set the context
            ((EnvironmentInfo)environment).Context = this;
        }

        /// <summary>
        /// Removes the environment from the MugenContext given a valid environment, if it belongs to it.
        /// </summary>
        /// <param name="environment">The environment.</param>
        /// <returns>True/False if it removed it.  nonexistent environment returns true</returns>
        public bool RemoveEnvironment(IEnvironmentInfo environment)
        {
            if (environment == null)
            {
                return true;
            }

            // Removing an environment that isn't present is not an error, so this method always
            // returns true.
            var key = environment.Id;
            if (Environments.ContainsKey(key))
            {
                _environments.Remove(key);
            }

            return true;
        }
    }
}
