/*
 * Holds three fixed, unordered lists of JSON property names, one each for metadata, instruction
 * and rollback content. Each list is a flat set of names with no duplicates inside it, and nothing
 * here records nesting or which properties are required.
 */
namespace Cyletec.Zarf.v1
{
    internal static class ValidJsonProperties
    {
        /// <summary>
        /// Names from different nesting levels sit side by side: "en" and "ja" appear next to the
        /// top-level "type", so a name being in this list says nothing about where it may occur.
        /// </summary>
        internal static readonly string[] Metadata =
        {
            "type",
            "about",
            "family",
            "key",
            "department",
            "familyId",
            "release",
            "name",
            "en",
            "ja",
            "description",
            "version",
            "buildNumber",
            "contentsLocale",
            "consoleRegion",
            "consolePlatform",
            "qualifier",
            "evolvedFrom",
            "installerDependencies",
            "runtimeDependencies",
            "addOnTo",
            "compatibilities",
            "externalDependencies",
            "versions",
            "xRefString",
            "url",
            "urlDisplayOverride",
            "binPieces",
            "logicPieces",
            "filename",
            "signature",
            "warningBeforeInstall",
            "eula"
        };

        /// <summary>
        /// Holds the instruction key "rollBack" with a capital B. It is a separate entry from
        /// anything in the Rollback list below.
        /// </summary>
        internal static readonly string[] Instructions =
        {
            "type",
            "install",
            "commandList",
            "handler",
            "cmdSpecifier",
            "cmdArgs",
            "predicate",
            "predicateArgs",
            "successReturnCodes",
            "whichExternalDependency",
            "onFailure",
            "rollBack",
            "postInstallText",
            "en",
            "ja",
            "uninstall",
            "postRemovalText",
            "prerequisites",
            "uninstallPrerequisites",
            "postInstall",
            "installDirectory",
            "registryKeys",
            "logicRequiresContentsFromBinFolder",
            "dashboardDetails",
            "groupName",
            "args",
            "groupDisplayName",
            "icon",
            "displayText",
            "dashboardItemDisplayTextJa",
            "dashboardItemHandler",
            "dashboardItemCmdSpecifier",
            "dashboardItemCmdArgs"
        };

        /// <summary>
        /// Shares "type", "filename" and "signature" with Metadata. Each array is separate, so
        /// adding a name here leaves the other lists unchanged.
        /// </summary>
        internal static readonly string[] Rollback =
        {
            "type",
            "sigUnchanged",
            "sigModified",
            "filesNotTracked",
            "filesDeleted",
            "filename",
            "signature"
        };
    }
}
