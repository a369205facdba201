/*
 * Logs in to a Mugen server with basic authentication built from the user name and current token,
 * sending a fresh replacement token with each attempt. A 200 answer makes the server read its URIs
 * from the body, marks it authenticated and stores the replacement token. A 401 answer instead
 * drives the browser login pages: it fetches the action URL, scrapes the login form, posts the
 * password as an ajax form submit, follows the redirect, and on reaching the home page stores the
 * token and tries again.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using Cyletec.Mugen;
using System.Net;

namespace Cyletec.NDI.Infrastructure.Servers
{
	public class OAuthExServer : ServerInfo
	{
		public OAuthExServer(ServerConfiguration serverConfiguration, Cyletec.Mugen.ICredentials credentials) : base(serverConfiguration, credentials)
		{
		}

		/// <summary>
		/// Clears the server's state before the first attempt, then logs in with a new replacement
		/// token.
		/// </summary>
		public override async System.Threading.Tasks.Task LoginAsync()
		{
			this.Reset();
			await this.LoginAsync(Guid.NewGuid());
		}

		/// <summary>
		/// Returns true only when the server answers 200; a failed form login throws, and any other
		/// outcome returns false.
		/// </summary>
		public async System.Threading.Tasks.Task<bool> LoginAsync(Guid replacementToken)
		{
			string loginUri = "https://developer.portal.example/mugen/start";

			HttpClient http = new HttpClient();
			var defaultHeaders = http.DefaultRequestHeaders;
			defaultHeaders.Add("X-Cyletec-Liferay-OMAS-Request", "true");
			defaultHeaders.Add("X-Cyletec-NDI-Schema-Versions", "13,12,11,10,9,8,7");
			defaultHeaders.Add("User-Agent", "NDI/2.5.2.0 (Microsoft Windows NT 10.0.17134.0)");
			defaultHeaders.Add("Host", "developer.portal.example");
			defaultHeaders.Add("Expect", "100-continue");
			var httpContent = new FormUrlEncodedContent(new[]
			{
				new KeyValuePair<string, string>("ReplacementToken", replacementToken.ToString()),
			});

			// The current token serves as the basic-auth password, so it has to be valid for a 200
			// answer.
			var concatenated = System.Text.Encoding.ASCII.GetBytes(MugenCredentials.user + ":" + MugenCredentials.CurrentToken.ToString());
			string credentials = System.Convert.ToBase64String(concatenated);
			defaultHeaders.Add("Authorization", "Basic " + credentials);

			HttpResponseMessage response = await http.PostAsync(loginUri, httpContent);
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				XDocument xdoc = XDocument.Parse(await response.Content.ReadAsStringAsync());
				string actionUrl = xdoc.Root.Element("ActionURL").Value;
				// Adds the user name and turns off the popup so that the returned page carries the
				// login form.
				actionUrl = actionUrl + "&ndid=" + MugenCredentials.user + "&no_popup=true";
				http = new HttpClient();

				response = await http.GetAsync(actionUrl);
				string responseContent = await response.Content.ReadAsStringAsync();

				// Group 1 captures the opening quote and the back-reference makes group 2 stop at
				// the matching closing quote.
				Regex expression = new Regex("<\\s*form[^>]*\\s+action=([\"'])(.*?)\\1");
				string formAction = expression.Match(responseContent).Groups[2].Value
					.Replace("IFormSubmitListener-login-form", "IBehaviorListener.1-login-form-submit-input");

				string authority = response.RequestMessage.RequestUri.GetLeftPart(UriPartial.Authority);
				// The first three characters of the form action are dropped, so an action of
				// "../abc" gives "authority/ndid/abc".
				string loginFormUrl = authority + "/ndid/" + formAction.Substring(3) + "&random=" + new Random().NextDouble().ToString();
				string referer = response.RequestMessage.RequestUri.ToString();

				defaultHeaders = http.DefaultRequestHeaders;
				defaultHeaders.Add("Accept", "text/xml");
				defaultHeaders.Add("Accept-Language", "en-us");
				defaultHeaders.Add("wicket-ajax", "true");
				defaultHeaders.Add("Referer", referer);
				// Drops the first six characters of the path, so "/ndid/login?x" gives "login?x".
				defaultHeaders.Add("wicket-ajax-baseurl", new Uri(actionUrl).PathAndQuery.Substring(6));
				defaultHeaders.Add("Accept-Encoding", "gzip, deflate");
				defaultHeaders.Add("User-Agent", "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.1; Win64; x64; Trident/6.0; .NET CLR 2.0.50727; SLCC2; .NET CLR 3.5.30729; .NET CLR 3.0.30729; .NET4.0C; .NET4.0E)");
				defaultHeaders.Add("Connection", "Keep-Alive");
				defaultHeaders.Add("Cache-Control", "no-cache");

				httpContent = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("id4_hf_0", string.Empty),
						new KeyValuePair<string, string>("password:input", Utils.SecureStringToUnsecure(MugenCredentials.password)),
						new KeyValuePair<string, string>("submit:input", "1"),
					});

				response = http.PostAsync(loginFormUrl, httpContent).Result;

				XDocument xresponse = XDocument.Parse(response.Content.ReadAsStringAsync().Result);
				// The ajax reply holds a redirect element only when the password was accepted.
				if (xresponse.Root.Element("redirect") == null)
				{
					throw new AuthenticationException();
				}

				string redirectAddress = xresponse.Root.Element("redirect").Value;
				response = http.GetAsync(redirectAddress).Result;
				// Reaching the home page means the browser login worked, so the replacement token
				// is stored and a new attempt is made with another fresh token; any other landing
				// page returns false.
				if (response.RequestMessage.RequestUri.ToString().EndsWith("/group/development/home"))
				{
					this.MugenCredentials.UpdateToken(replacementToken, true);
					return await this.LoginAsync(Guid.NewGuid());
				}
			}
			else if (response.StatusCode == HttpStatusCode.OK)
			{
				var responseContent = await response.Content.ReadAsStringAsync();
				this.ReadUrisFromServer(responseContent);
				this.IsAuthenticated = true;

				// The token is stored only after the URIs are read, so a parse failure leaves the
				// old token in use.
				this.MugenCredentials.UpdateToken(replacementToken, true);
				return true;
			}

			return false;
		}

		public override System.Net.ICredentials GetCredentials(Uri endpoint)
		{
			// Gives the same user name and token pair that the login's Authorization header uses.
			return new NetworkCredential(MugenCredentials.user, MugenCredentials.CurrentToken.ToString());
		}

		public override IList<string> GetHeaders()
		{
			var headers = base.GetHeaders();
			// Appends the sentinel header to the base list.
			headers.Add(OAuthServerInfo.SentinelHeader);
			return headers;
		}

		public override IDictionary<string, string> GetHeadersEx()
		{
			var headers = new Dictionary<string, string>();
			headers.Add("X-Cyletec-Liferay-OMAS-Request", "true");
			return headers;
		}
	}
}
