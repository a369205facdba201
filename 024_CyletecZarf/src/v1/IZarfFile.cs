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
        PrivateMeta
    }

    /// <summary>
    /// Despite the name, this is an interface; implementers expose a settable list of commands.
    /// </summary>
    public interface ZarfCommandList
    {
        IList<Command> CommandList { get; set; }
    }

}
