using Unity;
using Unity.Resolution;

namespace Cyletec.Mugen.Servers
{
    /// <summary>
    /// Service locator for IOAuthSignInProvider 
    /// </summary>
    public interface IOAuthSignInProviderFactory
    {
        /// <summary>
        /// Returns a provider already bound to the given server, so callers never construct
        /// providers themselves.
        /// </summary>
        IOAuthSignInProvider GetOAuthSignInProvider(OAuthServerInfo server);
    }

    /// <summary>
    /// Poorly named and just there to provide services
    /// </summary>
    public class OAuthSignInProviderFactory : IOAuthSignInProviderFactory
    {
        private readonly IUnityContainer _services;

        /// <summary>
        /// Default initializer.
        /// </summary>
        /// <param name="services">Servife locator.</param>
        public OAuthSignInProviderFactory(IUnityContainer services)
        {
            _services = services;
        }

        /// <summary>Gets an instance of IOAuthSignInProvider for the specified server.</summary>
        /// <param name="server">OAuth server with which to initialize the provider with.</param>
        /// <returns>IOAuthSignInProvider instance.</returns>
        public IOAuthSignInProvider GetOAuthSignInProvider(OAuthServerInfo server)
        {
            // "oAuthServer" has to match the constructor parameter name of the registered
            // implementation exactly; if that parameter is renamed, the override no longer applies
            // and the server argument is lost.
            return _services.Resolve<IOAuthSignInProvider>(new ParameterOverride("oAuthServer", server));
        }
    }
}
