/*
 * Returns an instance for a requested type T.
 */
namespace Cyletec.NDI.Utilities
{
    public interface IDependencyResolver
    {
        T Get<T>();
    }
}
