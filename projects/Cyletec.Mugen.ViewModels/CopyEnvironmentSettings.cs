using Cyletec.NDI.UI;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Stores the settings needed to perform an environment copy.
    /// </summary>
    class CopyEnvironmentSettings
    {

        /// <summary>
        /// Plain settings holder; nothing here checks that the values are non-null.
        /// </summary>
        public IEnvironmentInfo SourceEnvironment { get; set; }
        public string DestinationRoot         { get; set; }
        public string DestinationName         { get; set; }

        public CopyEnvironmentSettings() 
        {
        }
    }
}
