/*
 * Signs in to the server by posting a new replacement token, sending the stored user name and
 * current token as credentials. It follows HTTP 302 redirects by hand up to a bound. A 200 saves
 * the new token and marks the object authenticated. A 401 reads endpoint and error data from the
 * body, asks an IOAuthSignInProvider from the service locator to prompt the user, saves the token
 * and starts a fresh login. The redirect URL and redirect count live in fields shared across the
 * recursive calls of one attempt. Header lists add a sentinel header to the base set.
 */
using System;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Threading.Tasks;

using Cyletec.Mugen.Servers;
using Cyletec.NDI.Connectivity;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
    public class OAuthServerInfo : ServerInfo
    {
        /// <summary>
        /// Location from the last 302 response; the next request consumes it and clears it, so only
        /// the call right after a redirect uses it.
        /// </summary>
        private string _redirectUrl;
        /// <summary>
        /// Checked with &lt;= before incrementing, so with MaximumRedirects at 3 up to four
        /// consecutive 302s are followed; a fifth falls through to the status checks below.
        /// </summary>
        private int _redirects;
        private const int MaximumRedirects = 3;

        /// <summary>
        /// The HTTP sentinel header sent with login requests
        /// </summary>
        public static readonly string SENTINEL_HEADER = "X-Cyletec-Liferay-OMAS-Request: true";

        /// <summary>
        /// Constructs a new ServerInfo instance
        /// </summary>
        public OAuthServerInfo(ServerConfiguration serverConfiguration, ICredentials credentials)
            : this(serverConfiguration, credentials, null)
        {
        }

        /// <summary>
        /// Constructs a new ServerInfo instance
        /// </summary>
        public OAuthServerInfo(ServerConfiguration serverConfiguration, ICredentials credentials, string manifestName = null)
            : base(serverConfiguration, credentials, manifestName)
        {
        }

        /// <summary>
        /// Authenticate with the server
        /// </summary>
        /// <returns>true if the user is now authenticated</returns>
        public override async Task<bool> LoginAsync()
        {
            // Clears status and endpoints, then uses a fresh random GUID as the token to propose.
            Reset();
            return await this.LoginAsync(Guid.NewGuid());
        }

        /// <summary>
        /// refreshToken goes in the body as the proposed replacement and becomes the stored token
        /// only after a 200 or a completed sign-in prompt.
        /// </summary>
        public async Task<bool> LoginAsync(Guid refreshToken)
        {
            Logger.Instance.Log("Starting ServerInfo.Login\n", Context);

            // reset authentication url
            IsAuthenticated = false;
            AuthenticationUri = null;

            WebRequest loginRequest = string.IsNullOrEmpty(_redirectUrl)
                ? NDIWebUtils.GetNDIWebRequest(MugenCredentials.location)
                : NDIWebUtils.GetNDIWebRequest(_redirectUrl);
            _redirectUrl = null;

            // The credentials carry the current stored token, while the body carries the proposed
            // new one.
            System.Net.ICredentials credentials = GetCredentials(loginRequest.RequestUri);

            loginRequest.Credentials = credentials;
            loginRequest.Headers.Add(SENTINEL_HEADER);
            loginRequest.Headers.Add(NdiVersionHeader);
            
            // The body is "ReplacementToken=" followed by the GUID in its default hyphenated text
            // form.
            var postData = Encoding.UTF8.GetBytes("ReplacementToken=" + refreshToken);
            loginRequest.Method = POST_METHOD;
            loginRequest.ContentType = POST_CONTENT_TYPE;
            loginRequest.ContentLength = postData.Length;
            
            ((HttpWebRequest)loginRequest).UserAgent = UserAgent.Current;
            ((HttpWebRequest)loginRequest).AllowAutoRedirect = false;

            // A failure while sending the body rethrows a proxy-authentication (407) error
            // unchanged and wraps any other error in MugenException.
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
                LoginStatusDescription = ex.Message;

                var statusResponse = ex.Response as HttpWebResponse;
                if (statusResponse != null && statusResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                {
                    throw ex;
                }

                throw new MugenException(Localization.InstallerModel_UnableToLogin, ex);
            }

            // Error status codes make GetResponseAsync throw WebException; keeping ex.Response
            // lets the status branches below still run.
            WebException webException = null;
            HttpWebResponse loginResponse = null;
            try
            {
                var response = await loginRequest.GetResponseAsync();
                loginResponse = response as HttpWebResponse;
            }
            catch (WebException ex)
            {
                webException = ex;
                loginResponse = ex.Response as HttpWebResponse;
            }

            bool loginResult = false; //status
            // No HTTP response at all (for example, a connection failure) cannot be handled by
            // status code, so it is raised as an unable-to-connect error.
            if (loginResponse == null)
            {
                var ex = new WebException(Localization.InstallerModel_UnableToConnectToServer, webException);
                Logger.Instance.Log(new WebException(Localization.InstallerModel_UnableToConnectToServer, webException),
                    Context);
                throw ex;
            }

            LoginStatusCode = loginResponse.StatusCode;
            LoginStatusDescription = loginResponse.StatusDescription;

            // This branch is reachable because AllowAutoRedirect is false. Each 302 rebuilds the
            // whole request, so credentials, headers and the same refreshToken are sent again to
            // the new location.
            if (loginResponse.StatusCode == HttpStatusCode.Found && _redirects <= MaximumRedirects)
            {
                _redirects++;
                _redirectUrl = loginResponse.Headers["Location"];
                loginResponse.Close();
                return await LoginAsync(refreshToken);
            }

            if (loginResponse.StatusCode == HttpStatusCode.OK)
            {
                // logged in
                SaveAuthenticatedRefreshToken(refreshToken);
                IsAuthenticated = true;
                loginResult = true;
            }
            else if (loginResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                // Clears the stored proxy credentials and rethrows the original exception.
                Proxy.Credentials = null;
                throw webException;
            }
            else if (loginResponse.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Parsing the 401 body fills AuthenticationUri and error text before the prompt.
                // If the prompt throws, the exception leaves this method. Otherwise the retry
                // calls the parameterless overload, which resets state and proposes another new
                // GUID.
                ReadUrisFromServer(loginResponse);
                loginResponse.Close();

                var prompter = ServiceLocator.Get<IOAuthSignInProvider>(
                    new Tuple<string, object>("oAuthServer", this));

                await prompter.PromptForPasswordAsync();

                // logged in via popup
                SaveAuthenticatedRefreshToken(refreshToken);

                // retry login
                return await this.LoginAsync();
            }

            //ok
            ReadUrisFromServer(loginResponse);
            // For a 200 this loads the endpoint list. For other codes, ReadUrisFromServer only
            // clears the endpoints, and the method returns false.
            loginResponse.Close();
            _redirects = 0;
            return loginResult;
        }

        public void SaveAuthenticatedRefreshToken(Guid refreshToken)
        {
            MugenCredentials.UpdateToken(refreshToken);
        }

        public override System.Net.ICredentials GetCredentials(Uri endpoint)
        {
            // The endpoint is ignored, so every URI gets the same user name and current-token
            // pair.
            return new NetworkCredential(MugenCredentials.user, MugenCredentials.CurrentToken.ToString());
        }

        public override IList<string> GetHeaders()
        {
            // The version header from the base list comes first, then the sentinel, built under
            // syncLock.
            lock (syncLock)
            {
                var list = base.GetHeaders();
                list.Add(OAuthServerInfo.SENTINEL_HEADER);
                return list;
            }
        }

        public override IDictionary<string, string> GetHeadersEx()
        {
            // Unlike GetHeaders, this returns only the sentinel as a name/value pair, without the
            // schema-version header.
            return new Dictionary<string, string>
            {
                { "X-Cyletec-Liferay-OMAS-Request", "true" }
            };
        }
    }
}
