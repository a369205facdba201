/*
 * Logs in to the authentication server over HTTP with the stored Mugen user name and password,
 * offered for both Basic and Digest schemes. It records the response status on the shared
 * ServerInfo state and then hands the response to ReadUrisFromServer. LoginAsync does its network
 * call synchronously and returns an already completed task.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen {

	/**
	 * InternalServerInfo
	 * Information about the internal authentication server.
	 */
	public class InternalServerInfo : ServerInfo {
		/// <summary>
		/// Chains to the second constructor with no manifest name.
		/// </summary>
		public InternalServerInfo(ServerConfiguration serverConfiguration, ICredentials credentials) : this(serverConfiguration, credentials, null) { }
		public InternalServerInfo(ServerConfiguration serverConfiguration, ICredentials credentials, string manifestName = null) : base(serverConfiguration, credentials, manifestName) { }

		/**
		 * Log in to the authentication server with the accumulated login information.
		 * @return	True if the server accepted the login, else false.
		 */
		public override Task<bool> LoginAsync() {
			// AuthenticationUri is set before the request is sent, so it holds the location even
			// when the login fails.
			AuthenticationUri = MugenCredentials.location;
			var request = NDIWebUtils.GetNDIWebRequest(MugenCredentials.location);
			var credentials = new CredentialCache();
			var cleantext = Utils.SecureStringToUnsecure(MugenCredentials.password);


			// Registering both schemes under the request URI lets the CredentialCache answer
			// whichever challenge the server sends.
			credentials.Add(request.RequestUri, "Basic", new NetworkCredential(MugenCredentials.user, cleantext));
			credentials.Add(request.RequestUri, "Digest", new NetworkCredential(MugenCredentials.user, cleantext));

			request.Credentials = credentials;
			WebException ex = null;
			HttpWebResponse response = null;

			string version = Utils.AppVersion;
			// Builds the user agent, for example version "1.2" gives "NDI/1.2 (" plus the OS
			// string and ")", and an empty version drops the slash to give "NDI (...)".
			string clientName = string.Format("NDI{0}{1} ({2})", (version == string.Empty) ? string.Empty : "/", version, Environment.OSVersion.ToString());
			((HttpWebRequest)request).UserAgent = clientName;

			try {
				response = request.GetResponse() as HttpWebResponse;
			} catch (WebException ex2) {
				ex = ex2;
				response = ex2.Response as HttpWebResponse;
			}

			bool result = false;
			if (response == null) {
				throw new WebException(Cyletec.Mugen.Localization.InstallerModel_UnableToConnectToServer, ex);
			}

			LoginStatusCode = response.StatusCode;
			LoginStatusDescription = response.StatusDescription;

			// Only 200 marks the login as authenticated; any other status returns false, but the
			// server's URIs are still read from the response.
			if (response.StatusCode == HttpStatusCode.OK) {
				IsAuthenticated = true;
				result = true;
			} else if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired) {
				Proxy.Credentials = null;
				throw ex;
			}

			ReadUrisFromServer(response);
			return Task.FromResult(result);
		}

		/// <summary>
		/// The endpoint is not consulted: every endpoint gets the same user and the still-secure
		/// password.
		/// </summary>
		public override ICredentials GetCredentials(Uri endpoint) {
			return new NetworkCredential(MugenCredentials.user, MugenCredentials.password);
		}
	}
}
