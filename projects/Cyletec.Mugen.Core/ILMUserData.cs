using System;
using System.Collections.Generic;
using System.Security;
using Cyletec.NDI.Infrastructure.Servers;

using static System.Environment;

namespace Cyletec.Mugen
{
    /// <summary>Interface to user credentials and login Data.</summary>
    public interface ILMUserData
    {
        /// <summary>User name associated with the user data.</summary>
        string UserName { get; }

        /// <summary>List of <see cref="ICredentials"/> authentication responses available for this user.</summary>
        IList<ICredentials> CredentialList { get; }

        /// <summary>Adds or updates the credentials for the specified IC credentials instance.</summary>
        /// <param name="credentials">Credentials to add or update.</param>
        void AddOrUpdateCredentials(ICredentials credentials);

        /// <summary>
        /// Deletes a set of <see cref="ICredentials"/> instances that reference the specified
        /// URI (location) and user if presented (default is null).
        /// </summary>
        /// <param name="location">Location of the server.</param>
        /// <param name="user">User credentials.</param>
        /// <returns>True if deleted.</returns>
        bool DeleteSavedCredentials(Uri location, string user);

        /// <summary>Deletes a set of <see cref="ICredentials"/> instances that reference the specified user.</summary>
        /// <param name="user">User credentials (default is null, i.e. unknown).</param>
        /// <returns>True if deleted.</returns>
        bool DeleteSavedCredentials(string user);

        /// <summary>Gets the existing credentials specified by the user name and create new credentials.</summary>
        /// <param name="user">The username to set.</param>
        /// <param name="password">The password to set.</param>
        /// <param name="mode">The mode to set.</param>
        /// <param name="loginLocation">The location to set.</param>
        /// <returns>The existing credentials specified by the user name provided.</returns>
        ICredentials GetNewOrExistingCredentials(string user, SecureString password, AuthenticationMode mode, Uri loginLocation);
    }
}
