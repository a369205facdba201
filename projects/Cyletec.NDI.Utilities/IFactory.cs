/*
 * Produces an instance of T on each call to Get.
 */
namespace Cyletec.NDI.Utilities
{
    public interface IFactory<T>
    {
        T Get();
    }
}
