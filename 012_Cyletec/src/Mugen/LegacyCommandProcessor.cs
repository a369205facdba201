using Cyletec.NDI.Common.Models;
using Cyletec.Zarf;
using Cyletec.Zarf.v1;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    internal class LegacyCommandProcessor : ICommandProcessor
    {
        /// <summary>
        /// The command argument is not stored.
        /// </summary>
        public LegacyCommandProcessor(string fullEnvironmentName, IRelease package, string command)
        {
            FullEnvironmentName = fullEnvironmentName;
            Package = package;
        }

        public string TempLocation { get; set; }
        public IDictionary<ZarfContentFolderId, string> Locations { get; set; }

        public IRelease Package { get; private set; }

        public string FullEnvironmentName { get; private set; }

        public event InstallUtilities.MessageReportDelegate StandardOutput;

        public event InstallUtilities.MessageReportDelegate ErrorOutput;

        public event InstallUtilities.PercentageReportDelegate PercentageCompleted;
    }
}
