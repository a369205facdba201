/*
 * Client upgrade resource that points at a file by id, carries a version string, and builds its
 * Href from Id, so Id 42 gives "/clientupgrades/42".
 */
namespace Cyletec.NDI.Common.RestModels
{
    public class ClientUpgrade : Entity, IResource
    {
        public int FileId { get; set; }
        public string Version { get; set; }
        public string Href { get { return "/clientupgrades/" + Id.ToString(); } }
    }
}
