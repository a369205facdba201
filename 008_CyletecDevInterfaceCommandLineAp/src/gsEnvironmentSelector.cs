/*
 * Holds an environment's root directory and name, both null until set.
 */
using System;

namespace Cyletec.DevInterface.CommandLineApp
{
    public sealed class gsEnvironmentSelector
    {
        public String RootDir { get; set; }
        public String Name { get; set; }
    }
}
