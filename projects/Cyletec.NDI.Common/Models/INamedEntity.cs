/*
 * Entity whose name and description are looked up per locale.
 */
namespace Cyletec.NDI.Common.Models
{
    public interface INamedEntity : IEntity
    {
        string GetName(string locale);

        string GetDescription(string locale);
    }
}
