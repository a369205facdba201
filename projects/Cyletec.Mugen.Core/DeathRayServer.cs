/*
 * Logs in to a DeathRay endpoint by POSTing a form that holds a newly generated replacement token
 * and the user's password. The request itself authenticates with the user name and the currently
 * saved token. A 302 is followed by hand: the Location is stored in _redirectUrl and the method
 * calls itself, with _redirects capping the chain. A 200 saves the replacement token, so later
 * GetCredentials calls present it.
 */
using Cyletec.NDI.Connectivity;
using Cyletec.NDI.Utilities;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    /// <summary>
    /// This class represents an internal server to connect to via DeathRay.
    /// </summary>
    public class DeathRayServer : InternalServerInfo
    {
        /// <summary>
        /// Location from the last 302; read and cleared by the next LoginAsync call.
        /// </summary>
        private string _redirectUrl;
        /// <summary>
        /// Redirects followed so far in the current chain; set back to zero only when a login
        /// finishes without throwing.
        /// </summary>
        private int _redirects;
        private const int MaximumRedirects = 3;

        /// <summary>
        /// Internal server IServerInfo Constructor
        /// </summary>
        /// <param name="serverConfiguration"></param>
        /// <param name="credentials"></param>
        public DeathRayServer(ServerConfiguration serverConfiguration, ICredentials credentials) : base(serverConfiguration, credentials)
        {

        }

        /// <summary>
        /// Starts with Reset and proposes a fresh Guid as the replacement token for this attempt.
        /// </summary>
        public async override Task LoginAsync()
        {
            Reset();
            await LoginAsync(Guid.NewGuid());
        }

        /// <summary>
        /// Prepares the variables before calling the login method of the web client. As this server
        /// type uses verification handshakes, information about the verification is obtained via an
        /// event handler.
        /// </summary>
        /// <returns>void</returns>
        public async Task LoginAsync(Guid refreshToken)
        {
            Logger.Instance.Log("Starting DeathRay Login\n", Guid.Empty, null, ErrorLevel.CyletecTrace, writeFile: true);

            // Prepare for verification
            IsAuthenticated = false;
            AuthenticationUri = null;
            HttpWebResponse response = null;

            HttpWebRequest loginRequest;

            // The configured location is used unless a redirect is pending; clearing _redirectUrl
            // once read sends any later login back to the configured location.
            if(String.IsNullOrEmpty(_redirectUrl)) {
                loginRequest = (HttpWebRequest)NDIWebUtils.GetNDIWebRequest(MugenCredentials.location);
            }
            else
            {
                loginRequest = (HttpWebRequest)NDIWebUtils.GetNDIWebRequest(_redirectUrl);
                _redirectUrl = null;
            }

            // The credentials carry the user name and the token saved by the last successful
            // login.
            System.Net.ICredentials creds = GetCredentials(loginRequest.RequestUri);

            loginRequest.Credentials = creds;
            loginRequest.Headers.Add(OAuthServerInfo.SentinelHeader);
            loginRequest.Headers.Add(NdiVersionHeader);

            // The password is URL-escaped so characters such as & or = cannot break the form
            // fields; the Guid text needs no escaping.
            byte[] postData = System.Text.Encoding.UTF8.GetBytes("ReplacementToken=" + refreshToken.ToString()
                + "&Password=" + Uri.EscapeDataString(Utils.SecureStringToUnsecure(MugenCredentials.password)));
            loginRequest.Method = POST_METHOD;
            loginRequest.ContentType = POST_CONTENT_TYPE;
            loginRequest.ContentLength = postData.Length;
            loginRequest.UserAgent = UserAgent.Current;
            // Automatic redirects are off so a 302 reaches the code below, which repeats the whole
            // POST, body and credentials included, against the new location.
            loginRequest.AllowAutoRedirect = false;

            try
            {

                using (var stream = await loginRequest.GetRequestStreamAsync())
                {
                    if (stream != null)
                    {
                        stream.Write(postData, 0, postData.Length);
                    }
                }
            }
            catch (WebException ex)
            {
                // if proxy authentication is required, don't handle here...
                var httpWebResponse = ex.Response as HttpWebResponse;
                // A 407 is rethrown as is so the caller sees the proxy challenge; any other
                // failure while sending the body becomes a MugenException.
                if (httpWebResponse != null 
                    && httpWebResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                {
                    throw ex;
                }

                throw new MugenException(Localization.InstallerModel_UnableToLogin, ex);
            }


            WebException exception = null;

            // Process request and response
            try
            {
                // Error statuses arrive as a WebException that still carries the response, so both
                // paths end with a response whose status is checked below.
                response = (await loginRequest.GetResponseAsync()) as HttpWebResponse;
            }
            catch (WebException ex)
            {
                exception = ex;
                response = ex.Response as HttpWebResponse;
            }

            // No response means the server was never reached; the failure is logged and thrown
            // with the original exception inside.
            if (response == null)
            {
                WebException exceptionToThrow = new WebException(
                    Localization.InstallerModel_UnableToConnectToServer, exception);
                Logger.Instance.Log(new WebException(Localization.InstallerModel_UnableToConnectToServer, 
                    exception), Guid.Empty);

                throw exceptionToThrow;
            }

            try
            {
            // Process 302 response
            if (response.StatusCode == HttpStatusCode.Found && _redirects <= MaximumRedirects)
            {
                // The check passes while _redirects is 0 to 3, so up to four 302s are followed; a
                // fifth 302 falls to the last branch and throws an AuthenticationException naming
                // status Found.
                _redirects++;
                _redirectUrl = response.Headers["Location"];
                response.Dispose();
                // The redirected attempt reuses the same token, so the token saved is the one the
                // final server accepted.
                await LoginAsync(refreshToken);
                return;
            }

            // Process response based on status
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // Only this branch reaches the URI map update after the if chain; every other
                // status throws.
                SaveAuthenticatedRefreshToken(refreshToken);
                IsAuthenticated = true;
            }
            else if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                // Clearing the proxy credentials makes the next attempt supply them again.
                Proxy.Credentials = null;
                // The response goes on with the exception, whose catcher reads the 407 from it.
                response = null;
                throw exception;
            }
            else if(response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new AuthenticationException();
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
            finally
            {
                response?.Dispose();
            }

            // Reset redirect variables
            _redirects = 0;
        }

        public void SaveAuthenticatedRefreshToken(Guid refreshToken)
        {
            MugenCredentials.UpdateToken(refreshToken);
        }

        /// <summary>
        /// Internal server uses username/token credentials
        /// </summary>
        /// <returns></returns>
        public override System.Net.ICredentials GetCredentials(Uri endpoint)
        {
			// The current token takes the place of the password; the password itself travels only
			// in the POST body of LoginAsync.
			return new NetworkCredential(MugenCredentials.user, MugenCredentials.CurrentToken.ToString());
        }

        /// <summary>
        /// Override of GetHeaders()
        /// </summary>
        /// <returns>A list of custom request headers</returns>
        public override IList<string> GetHeaders()
        {
            // Extends the base header list with the sentinel header that LoginAsync also sends.
            IList<string> headers = base.GetHeaders();
            headers.Add(OAuthServerInfo.SentinelHeader);
            return headers;
        }

        /// <summary>
        /// Additional request headers
        /// </summary>
        /// <returns></returns>
        public override IDictionary<string, string> GetHeadersEx()
        {
            return new Dictionary<string, string>
            {
                { "X-Cyletec-Liferay-OMAS-Request", "true" }
            };
        }
    }
}
