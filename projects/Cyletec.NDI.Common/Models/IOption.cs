/*
 * Named option with icon data, a sort order and its owning category.
 */
namespace Cyletec.NDI.Common.Models
{
    public interface IOption : INamedEntity
    {
        string Icon { get; }

        string IconMimeType { get; }

        ICategory GetCategory();

        int Order { get; }
    }
}
