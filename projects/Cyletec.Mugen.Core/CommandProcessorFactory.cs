namespace Cyletec.Mugen
{
    using Unity;

    /// <summary>
    /// Command processor factory.
    /// </summary>
    public class CommandProcessorFactory : ICommandProcessorFactory
    {
        private readonly IUnityContainer _services;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandProcessorFactory"/> class.
        /// </summary>
        /// <param name="services">The services.</param>
        public CommandProcessorFactory(IUnityContainer services)
        {
            // The container must have an ICommandProcessor registered under each packaging
            // format's name.
            _services = services;
        }

        /// <summary>
        /// Gets the command processor.
        /// </summary>
        /// <param name="packagingFormat">The packaging format.</param>
        /// <returns></returns>
        public ICommandProcessor GetCommandProcessor(Cyletec.NDI.Common.Models.PackagingFormat packagingFormat)
        {
            // Resolution is keyed by the enum name, e.g. PackagingFormat.Zarf resolves the
            // registration named "Zarf".
            return _services.Resolve<ICommandProcessor>(packagingFormat.ToString());
        }
    }
}
