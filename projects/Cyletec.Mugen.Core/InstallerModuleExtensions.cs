using Cyletec.Mugen.Servers;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Infrastructure.IO;
using Cyletec.NDI.Infrastructure.Servers;
using System.Collections.Generic;
using Unity;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Static class meant to facilitate the injection of known concrete types into a <see cref="IUnityContainer"/>. 
    /// </summary>
    public static class InstallerModuleExtensions
    {
        /// <summary>
        /// Injects known <see cref="IInstaller"/> into the given <see cref="IUnityContainer"/>.
        /// </summary>
        /// <param name="container">
        /// Container to inject all known <see cref="IInstaller"/> concrete types into.
        /// </param>
        /// <returns>
        /// The container passed into this extentions with all known <see cref="IInstaller"/> concrete types injected.
        /// </returns>
        public static IUnityContainer UseInstallers(this IUnityContainer container)
        {
            // Installers and command processors are named by PackagingFormat, so the factories can
            // resolve them by that name.
            container.RegisterType<IInstallerFactory, InstallerFactory>(); 
            // Named with PackagingFormat.ToString(); renaming an enum member changes the
            // registration name, and resolving by the old name will fail.
            container.RegisterType<IInstaller, MugenZarfV1Installer>(PackagingFormat.ZarfV1.ToString());
            container.RegisterType<IInstaller, MugenInstaller>(PackagingFormat.Legacy.ToString());
            container.RegisterType<IEnvironmentTrackingManager, EnvironmentTrackingManager>();
            container.RegisterType<ICommandProcessorFactory, CommandProcessorFactory>();
            container.RegisterType<ICommandProcessor, ZarfCommandProcessor>(PackagingFormat.ZarfV1.ToString());
            container.RegisterType<ICommandProcessor, LegacyCommandProcessor>(PackagingFormat.Legacy.ToString());
            return container;
        }

        /// <summary>                
        /// Injects know <see cref="IServer"/> into the given <see cref="IUnityContainer"/>.        
        /// </summary>                                                                              
        /// <param name="container">                                                        
        /// Container to inject all known <see cref="IServer"/> concrete types into.
        /// </param>                                                                        
        /// <returns>                                                                       
        /// The container passed into this extentions with all known <see cref="IServer"/> concrete types injected.
        /// </returns> 
        public static IUnityContainer UseServers(this IUnityContainer container)
        {
            // Each server type is registered under its AuthenticationMode name; adding a mode
            // needs a registration here.
            container.RegisterType<IServerInfoFactory, ServerInfoFactory>();
            container.RegisterType<IServerInfo, OAuthServerInfo>(AuthenticationMode.OAuth.ToString());
            container.RegisterType<IServerInfo, InternalServerInfo>(AuthenticationMode.Internal.ToString());
            container.RegisterType<IServerInfo, OfflineInfo>(AuthenticationMode.Offline.ToString());
            container.RegisterType<IServerInfo, OAuthExServer>(AuthenticationMode.OAuthEx.ToString());
            container.RegisterType<IServerInfo, DeathRayServer>(AuthenticationMode.DeathRay.ToString());
            container.RegisterType<IOAuthSignInProviderFactory, OAuthSignInProviderFactory>();
            return container;
        }

        /// <summary>                
        /// Injects know <see cref="IPinCreator"/> into the given <see cref="IUnityContainer"/>.        
        /// </summary>                                                                              
        /// <param name="container">                                                        
        /// Container to inject all known <see cref="IPinCreator"/> concrete types into.
        /// </param>                                                                        
        /// <returns>                                                                       
        /// The container passed into this extentions with all known <see cref="IPinCreator"/> concrete types injected.
        /// </returns>            
        public static IUnityContainer UsePins(this IUnityContainer container)
        {
            container.RegisterType<IPinCreatorFactory, PinCreatorFactory>();
            // The array mapping makes IEnumerable<IPinCreator> resolve every named pin creator,
            // including "Default".
            container.RegisterFactory<IEnumerable<IPinCreator>>(c => c.Resolve<IPinCreator[]>());
            // Unnamed registrations are not included in the array resolve, so pin creators need a
            // name.
            container.RegisterType<IPinCreator, DefaultPinCreator>("Default");
            return container;
        }
        /// <summary>                
        /// Injects know Mugen.Infrastructure Services into the given <see cref="IUnityContainer"/>.        
        /// </summary>                                                                              
        /// <param name="container">                                                        
        /// Container to inject all known Mugen.Infrastructure Services into container.
        /// </param>                                                                        
        /// <returns>                                                                       
        /// The container passed into this extentions with all known concrete types injected.
        /// </returns>  
        public static IUnityContainer UseFileSystem(this IUnityContainer container)
        {
            // Not called from InstallerModule's chain.
            container.RegisterType<IFileSystem, Cyletec.NDI.Infrastructure.IO.FileSystem>();
            return container;
        }
    }
}
