using Unity;

namespace Cyletec.NDI.Infrastructure.Downloads
{
    /// <summary>
    /// Hands out the <see cref="IDownloader"/> registered in the container.
    /// </summary>
    public class DownloaderFactory : IDownloaderFactory
    {
        private readonly IUnityContainer _container;

        public DownloaderFactory(IUnityContainer container)
        {
            _container = container;
        }

        public IDownloader GetDownloader()
        {
            return _container.Resolve<IDownloader>();
        }
    }
}
