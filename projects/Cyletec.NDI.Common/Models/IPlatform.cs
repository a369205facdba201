/*
 * Named platform with icon data and the icon's MIME type.
 */
namespace Cyletec.NDI.Common.Models
{
    public interface IPlatform : INamedEntity
    {
        string Icon { get; }

        string IconMimeType { get; }
    }
}
