using Cyletec.NDI.Infrastructure;
using Cyletec.NDI.InstallerModel;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Pairs a display name with an SDK key.
    /// </summary>
    public class DocumentationLanguage
    {
        public string DisplayName { get; set; }

        public string SdkKey { get; set; } 
    }
}
