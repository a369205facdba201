namespace Cyletec.Mugen
{
    using Cyletec.NDI.Common.Models;
    using System.Threading;
    using Zarf.v1;

    /// <summary>
    /// Extension methods for the command processor factory.
    /// </summary>
    public static class ProcessorFactoryExtensions
    {
        /// <summary>
        /// Gets the zarf command processor.
        /// </summary>
        /// <param name="processorFactory">The processor factory.</param>
        /// <returns></returns>
        public static ICommandProcessor GetZarfCommandProcessor(this ICommandProcessorFactory processorFactory)
        {
            return processorFactory.GetCommandProcessor(PackagingFormat.Zarf);
        }

        /// <summary>
        /// Gets the zarf command processor.
        /// </summary>
        /// <param name="processorFactory">The processor factory.</param>
        /// <param name="environment">The environment.</param>
        /// <param name="package">The package.</param>
        /// <param name="command">The command.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public static ICommandProcessor GetZarfCommandProcessor(this ICommandProcessorFactory processorFactory, string environment, IRelease package, Command command, CancellationToken cancellationToken)
        {
            // The cast throws InvalidCastException if the Zarf registration resolves to a
            // different processor type.
            var processor = (ZarfCommandProcessor)processorFactory.GetZarfCommandProcessor();
            // Initialize must run before the processor is returned, since callers receive it ready
            // for use.
            processor.Initialize(environment, package, command, cancellationToken);
            return processor;
        }

        /// <summary>
        /// Gets the zarf command processor.
        /// </summary>
        /// <param name="processorFactory">The processor factory.</param>
        /// <param name="trackingManager">The Environment tracking manager</param>
        /// <param name="package">The package.</param>
        /// <param name="command">The command.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public static ICommandProcessor GetZarfCommandProcessor(this ICommandProcessorFactory processorFactory, IEnvironmentTrackingManager trackingManager, IRelease package, Command command, CancellationToken cancellationToken)
        {
            // Same as the environment overload, but initialized from a tracking manager instead of
            // an environment path.
            var processor = (ZarfCommandProcessor)processorFactory.GetZarfCommandProcessor();
            processor.Initialize(trackingManager, package, command, cancellationToken);
            return processor;
        }

        /// <summary>
        /// Gets the legacy processor.
        /// </summary>
        /// <param name="processorFactory">The processor factory.</param>
        /// <returns></returns>
        public static ICommandProcessor GetLegacyProcessor(this ICommandProcessorFactory processorFactory)
        {
            return processorFactory.GetCommandProcessor(PackagingFormat.Legacy);
        }
    }
}
