/*
 * Logs in to an internal server with the stored user name and password, offered for both Basic and
 * Digest challenges, and on a 200 marks the server authenticated and reads its URI map from the
 * response. Failures are sorted by status: a 407 clears the proxy credentials and rethrows, a 401
 * becomes an AuthenticationException, and others rethrow the caught WebException or, when none was
 * thrown, report the status.
 */
using Cyletec.NDI.Utilities;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    /// <summary>
    /// This class represents an internal server to connect to.
    /// </summary>
    public class InternalServerInfo : ServerInfo
    {
        /// <summary>
        /// Internal server IServerInfo Constructor
        /// </summary>
        /// <param name="serverConfiguration"></param>
        /// <param name="credentials"></param>
        public InternalServerInfo(ServerConfiguration serverConfiguration, ICredentials credentials) : base(serverConfiguration, credentials)
        {

        }

        /// <summary>
        /// Login with username and password credentials stored in MugenCredentials
        /// </summary>
        /// <returns></returns>
        public async override Task LoginAsync()
        {
            AuthenticationUri = MugenCredentials.location;
            WebRequest loginRequest = NDIWebUtils.GetNDIWebRequest(MugenCredentials.location);
            // Registering one credential under both schemes for the request URI lets whichever
            // challenge the server issues be answered.
            CredentialCache credentialCache = new CredentialCache();
            string unsecure = Utils.SecureStringToUnsecure(MugenCredentials.password);
            credentialCache.Add(loginRequest.RequestUri, "Basic",
                new NetworkCredential(MugenCredentials.user, unsecure));
            credentialCache.Add(loginRequest.RequestUri, "Digest",
                new NetworkCredential(MugenCredentials.user, unsecure));
            loginRequest.Credentials = credentialCache;

            WebException exception = null;

            // No verification so we can call this straight away 
            // Process request and response
            HttpWebResponse response = null;

            Version version = Utils.AppVersion;
            string agent = string.Format("NDI{0}{1} ({2})", "/", version, Environment.OSVersion.ToString());

            ((HttpWebRequest)loginRequest).UserAgent = agent;
            
            try
            {

                // Error statuses come back as a WebException; its attached response is kept so the
                // checks below can read the status.
                response = (await loginRequest.GetResponseAsync()) as HttpWebResponse;

            }
            catch (WebException ex)
            {
                exception = ex;
                response = ex.Response as HttpWebResponse;
            }

            // Without a response there is no status to judge, so the connection failure is thrown
            // with the original exception inside.
            if (response == null)
            {
                throw new WebException(Localization.InstallerModel_UnableToConnectToServer, exception);
            }

            // Process Response
            if (response.StatusCode == HttpStatusCode.OK)
            {
                IsAuthenticated = true;
            }
            else if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                Proxy.Credentials = null;
                throw exception;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new AuthenticationException();
            }
            else if(exception != null)
            {
                throw exception;
            }
            else
            {
                throw new AuthenticationException(string.Format(Localization
                    .InstallerModel_UnableToLoginWithStatusAndDescription,
                        response.StatusCode, response.StatusDescription));
            }

            // Update the URI map
            ReadUrisFromServer(response);
        }


        /// <summary>
        /// Internal server uses Basic and Digest
        /// </summary>
        /// <param name="endpoint"></param>
        /// <returns></returns>
        public override System.Net.ICredentials GetCredentials(Uri endpoint)
        {
            // Returns the stored password as it is, whereas LoginAsync converts it to plain text
            // first.
            return new NetworkCredential(MugenCredentials.user, MugenCredentials.password);
        }
    }
}
