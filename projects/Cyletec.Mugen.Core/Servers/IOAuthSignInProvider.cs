/*
 * Declares the sign-in prompt that OAuthServerInfo awaits after a 401.
 */
using System.Threading.Tasks;

namespace Cyletec.Mugen.Servers
{
    public interface IOAuthSignInProvider
    {
        Task PromptForPasswordAsync();

        OAuthServerInfo OAuthServer { get; }
    }
}
