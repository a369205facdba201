// Added: the pool that 024 DirScanner/SHA1Util names (System.Collections.Concurrent.ObjectPool<T>,
// ctor Func<T>, GetObject, PutObject); the framework has no such class.
namespace System.Collections.Concurrent
{
    public class ObjectPool<T>
    {
        private readonly ConcurrentBag<T> _objects = new ConcurrentBag<T>();
        private readonly Func<T> _objectGenerator;

        public ObjectPool(Func<T> objectGenerator)
        {
            _objectGenerator = objectGenerator ?? throw new ArgumentNullException(nameof(objectGenerator));
        }

        public T GetObject() => _objects.TryTake(out T item) ? item : _objectGenerator();

        public void PutObject(T item) => _objects.Add(item);
    }
}
