/*
 * REST resource model that exposes its address as an Href string.
 */
namespace Cyletec.NDI.Common.RestModels
{
    public interface IResource
    {
        string Href { get; }
    }
}
