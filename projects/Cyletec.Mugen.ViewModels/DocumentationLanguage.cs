/*
 * Pairs a display name with an SDK key string, with no behaviour.
 */
using Cyletec.NDI.Infrastructure;

namespace Cyletec.Mugen
{
    public class DocumentationLanguage
    {
        public string DisplayName { get; set; }

        public string SdkKey { get; set; } 
    }
}
