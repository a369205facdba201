using System.Collections.Generic;

namespace Cyletec.Zarf.v1
{
    /// <summary>
    /// Each member matches one folder in Constants.DirectoryNames; keep the two in step when adding
    /// a folder.
    /// </summary>
    public enum ZarfContentFolderId
    {
        DeployBin,
        DeployLogic,
        PrivateMeta,
        // Aliases: the names other files use for the same folders.
        Bin = DeployBin, Logic = DeployLogic, Content = DeployBin, Files = DeployBin, ContentRoot = DeployBin,
        Binaries = DeployBin, Manifests = DeployLogic
    }

    /// <summary>
    /// Despite the name, this is an interface; implementers expose a settable list of commands.
    /// </summary>
    public interface ZarfCommandList
    {
        IList<Command> CommandList { get; set; }
    }

}
