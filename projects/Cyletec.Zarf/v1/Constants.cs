/*
 * Holds the fixed folder names and JSON file names a zarf package uses, grouped by directories and
 * files.
 */
namespace Cyletec.Zarf.v1
{
    public static class Constants
    {
        public static class DirectoryNames
        {
            /// <summary>
            /// These are static readonly fields, not const, so they cannot serve as case labels or
            /// attribute arguments and must be compared with ordinary string equality.
            /// </summary>
            public readonly static string DeployLogic = "deploy-logic";
            public readonly static string DeployBin = "deploy-bin";
            public readonly static string PrivateMeta = "private-meta";
        }

        public static class FileNames
        {
            public readonly static string ZarfSpec = "zarf-spec.json";
            public readonly static string TorralixInstructions = "torralix-instructions.json";
            public readonly static string TorralixMetadata = "torralix-metadata.json";
            public readonly static string TorralixRollback = "torralix-rollback.json";
            public readonly static string NdiInstructions = "ndi-instructions.json";
            public readonly static string NdiMetadata = "ndi-metadata.json";
            public readonly static string NdiRollback = "ndi-rollback.json";
        }
    }
}
