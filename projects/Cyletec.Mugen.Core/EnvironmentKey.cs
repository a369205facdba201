using System;
using System.IO;
using Cyletec.NDI.Common;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Key for IEnvironment
    /// </summary>
    public class EnvironmentKey
    {
        /// <summary>
        /// Case-insensitive name and case-lowered full root path together make up an environment's
        /// identity.
        /// </summary>
        internal string name { get; set; }
        internal string root { get; set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentKey" /> class.
        /// </summary>
        /// <param name="root">root for the key</param>
        /// <param name="name">name for the key</param>
        public EnvironmentKey(string root, string name)
        {
            // The root is expanded to a full path, so relative and absolute forms of the same
            // folder give equal keys.
            this.root = Path.GetFullPath(root).ToLower();
            this.name = name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentKey" /> class.
        /// </summary>
        /// <param name="env">The environment.</param>
        public EnvironmentKey(IEnvironmentInfo env)
        {
            this.root = Path.GetFullPath(env.Root).ToLower();
            this.name = env.Name;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="T:System.Object"/>.</returns>
        public override int GetHashCode()
        {
            // XOR Hashcode composition ensures that the same environment key always outputs the same hash code.
            return root.GetHashCode() ^ StringComparer.OrdinalIgnoreCase.GetHashCode(name);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            var envKey = obj as EnvironmentKey;

            if (envKey == null)
            {
                return false;
            }
            
            //Is it the same root?
            if (string.Compare(root, envKey.root, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return false;
            }
   
            //Is it the same name?
            if (string.Compare(name, envKey.name, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return false;
            }

            return true;
        }
    }
}
