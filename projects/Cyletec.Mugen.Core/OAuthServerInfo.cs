/*
 * Logs in by POSTing a fresh replacement token while authenticating with the user name and the
 * current token, then acts on the status. A 302 is followed by recursion, and a 200 stores the new
 * token and reads the endpoint list. A 401 reads the sign-in address, prompts through the injected
 * provider and restarts; other statuses throw. The pending redirect target and the redirect count
 * are the only state carried between the recursive calls.
 */
namespace Cyletec.Mugen
{
	using System;
	using System.Net;
	using System.Threading.Tasks;
	using Cyletec.Mugen.Servers;
	using Cyletec.NDI.Utilities;

	public class OAuthServerInfo : ServerInfo
	{
		/// <summary>
		/// Kept as one "name: value" line because WebHeaderCollection.Add(string) parses that form;
		/// GetHeadersEx gives the same pair split into key and value.
		/// </summary>
		public static readonly string SentinelHeader = @"X-Cyletec-Liferay-OMAS-Request: true";

		private readonly IOAuthSignInProviderFactory _oauthSignInProviderFactory;

		/// <summary>
		/// Set from a 302 Location header and consumed by the next call, which clears it so later
		/// logins start from the configured location again.
		/// </summary>
		private string _redirectUrl;

		/// <summary>
		/// The check at 112 uses &lt;=, so with a maximum of 3 the counts 0 to 3 pass and up to
		/// four 302 responses are followed; a fifth falls to the final else and throws. The count
		/// returns to zero only when a 200 login completes.
		/// </summary>
		private int _redirects;

		private const int MaximumRedirects = 3;

		public OAuthServerInfo(ServerConfiguration serverConfiguration, ICredentials credentials, IOAuthSignInProviderFactory oauthSignInProviderFactory)
			: base(serverConfiguration, credentials)
		{
			_oauthSignInProviderFactory = oauthSignInProviderFactory;
		}

		public override async Task LoginAsync()
		{
			Reset();
			await LoginAsync(Guid.NewGuid());
		}

		public async Task LoginAsync(Guid refreshToken)
		{
			Logger.Instance.Log("Starting ServerInfo.Login\n", Guid.Empty, (System.Collections.Generic.IDictionary<string, string>)null, ErrorLevel.CyletecTrace, true, true);

			IsAuthenticated = false;
			AuthenticationUri = null;

			HttpWebResponse loginResponse = null;
			HttpWebRequest loginRequest;

			if (string.IsNullOrEmpty(_redirectUrl))
			{
				loginRequest = (HttpWebRequest)NDIWebUtils.GetNDIWebRequest(MugenCredentials.location);
			}
			else
			{
				loginRequest = (HttpWebRequest)NDIWebUtils.GetNDIWebRequest(_redirectUrl);
				_redirectUrl = null;
			}

			// The credential carries the token in use now, not refreshToken; the server sees
			// refreshToken only in the form body.
			var networkCredential = this.GetCredentials(loginRequest.RequestUri);
			loginRequest.Credentials = networkCredential;
			loginRequest.Headers.Add(SentinelHeader);
			loginRequest.Headers.Add(NdiVersionHeader);

			byte[] postData = System.Text.Encoding.UTF8.GetBytes("ReplacementToken=" + refreshToken.ToString());
			loginRequest.Method = POST_METHOD;
			loginRequest.ContentType = POST_CONTENT_TYPE;
			loginRequest.ContentLength = postData.Length;
			loginRequest.UserAgent = NDI.Connectivity.UserAgent.Current;

			// prevent automatic resolving of the redirect, we want to return the 302-status code back to the caller to check what the new url is
			loginRequest.AllowAutoRedirect = false;

			try
			{
				using (var postStream = await loginRequest.GetRequestStreamAsync())
				{
					// Add the post data to the web request
					if (postStream != null)
					{
						postStream.Write(postData, 0, postData.Length);
					}
				}
			}
			catch (System.Net.WebException ex)
			{
				// A 407 keeps its original exception so callers can handle proxy sign-in; any
				// other failure to open the request stream becomes a MugenException.
				var originalResponse = ex.Response as HttpWebResponse;

				if (originalResponse != null && originalResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
				{
					// rethrow the original HTTP 407 Proxy Authentication Required
					throw;
				}
				else
				{
					throw new MugenException(Localization.InstallerModel_UnableToLogin, ex);
				}
			}

			WebException responseException = null;
			try
			{
				loginResponse = await loginRequest.GetResponseAsync() as HttpWebResponse;
			}
			catch (WebException ex)
			{
				// HttpWebRequest reports error statuses as a WebException; keeping ex.Response
				// lets the checks below see 401 and 407, and the 407 branch rethrows this
				// exception.
				responseException = ex;
				loginResponse = ex.Response as HttpWebResponse;
			}

			if (loginResponse == null)
			{
				var webExMessage = new WebException(Localization.InstallerModel_UnableToConnectToServer, responseException);
				Logger.Instance.Log(new WebException(Localization.InstallerModel_UnableToConnectToServer, responseException), Guid.Empty, (System.Collections.Generic.IDictionary<string, string>)null, true);
				throw webExMessage;
			}

			if (loginResponse.StatusCode == HttpStatusCode.Found
					&& _redirects <= MaximumRedirects)
			{
				_redirects++;
				_redirectUrl = loginResponse.Headers["Location"];
				loginResponse.Close();
				// The recursive call posts the same refreshToken to the stored Location, so a
				// redirect chain never changes the token being registered.
				await LoginAsync(refreshToken);
				return;
			}
			else if (loginResponse.StatusCode == HttpStatusCode.OK)
			{
				this.SaveAuthenticatedRefreshToken(refreshToken);
				IsAuthenticated = true;
			}
			else if (loginResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
			{
				Proxy.Credentials = null;

				throw responseException;
			}
			else if (loginResponse.StatusCode == HttpStatusCode.Unauthorized)
			{
				// Parsing the 401 body first sets AuthenticationUri before the provider prompts;
				// the parameterless LoginAsync then restarts with Reset and a new Guid.
				ReadUrisFromServer(loginResponse);
				loginResponse.Close();
				await _oauthSignInProviderFactory.GetOAuthSignInProvider(this).PromptForPasswordAsync();
				this.SaveAuthenticatedRefreshToken(refreshToken);

				// re-initiate login attempt
				await LoginAsync();
				return;
			}
			else
			{
				using (loginResponse)
				{
					throw new AuthenticationException(string.Format(Localization.InstallerModel_UnableToLoginWithStatusAndDescription, loginResponse.StatusCode, loginResponse.StatusDescription));
				}
			}

			ReadUrisFromServer(loginResponse);
			loginResponse.Close();
			_redirects = 0;
		}

		public void SaveAuthenticatedRefreshToken(Guid refreshToken)
		{
			this.MugenCredentials.UpdateToken(refreshToken, SaveToDisk: true);
		}

		public override System.Net.ICredentials GetCredentials(Uri endpoint)
		{
			// endpoint is ignored: every request gets the same user name, with the current token
			// as password.
			return new NetworkCredential(MugenCredentials.user, MugenCredentials.CurrentToken.ToString());
		}

		public override System.Collections.Generic.IList<string> GetHeaders()
		{
			lock (syncLock)
			{
				// Taking syncLock serialises this with the base class's endpoint map updates; the
				// list holds the schema-version header, then the sentinel.
				var headers = base.GetHeaders();
				headers.Add(SentinelHeader);
				return headers;
			}
		}

		public override System.Collections.Generic.IDictionary<string, string> GetHeadersEx()
		{
			return new System.Collections.Generic.Dictionary<string, string>()
			{
				{ "X-Cyletec-Liferay-OMAS-Request", "true" }
			};
		}
	}
}
