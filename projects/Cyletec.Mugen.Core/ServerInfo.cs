/*
 * Base for server connections: it holds the configuration and credentials, tracks whether login
 * succeeded, and keeps a name-to-address map of endpoints guarded by syncLock. Derived classes
 * perform the login and pass the HTTP response to ReadUrisFromServer. That method replaces the
 * map, fills it from the EndpointList element of the XML body, and takes AuthenticationUri from an
 * ActionURL inside an Error element. Callers then look endpoints up with TryGetUrl and send the
 * headers from GetHeaders.
 */
namespace Cyletec.Mugen
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Threading.Tasks;
	using System.Web;
	using System.Xml;
	using Cyletec.NDI.Infrastructure.Downloads;
	using Cyletec.NDI.Utilities;
	using Unity;

	public abstract class ServerInfo : IServerInfo
	{
		// use single source of truth of supported schema versions!
		public static readonly int[] SupportedSchemaVersions = { 7, 8, 9, 10, 11, 12, 13 };
		/// <summary>
		/// Lists the versions in descending order, e.g. "X-Cyletec-NDI-Schema-Versions:
		/// 13,12,11,10,9,8,7".
		/// </summary>
		public static readonly string NdiVersionHeader = $"X-Cyletec-NDI-Schema-Versions: {string.Join(",", (from i in SupportedSchemaVersions orderby i descending select i).ToArray())}";

		public static readonly IServerInfo Disconnected = new Mugen.Servers.DisconnectedServerInfo();
		public static readonly string POST_METHOD = "POST";
		public static readonly string POST_CONTENT_TYPE = @"application/x-www-form-urlencoded";

		public ServerInfo(ServerConfiguration serverConfiguration, ICredentials credentials)
		{
			// serverConfiguration gets no such check but is read for AuthenticationMode below, so
			// it must not be null either.
			if (credentials == null)
			{
				throw new ArgumentNullException(nameof(credentials));
			}

			_serverConfiguration = serverConfiguration;
			IsAuthenticated = false;
			MugenCredentials = credentials;
			AuthenticationUri = null;
			Mode = serverConfiguration.AuthenticationMode;
		}

		/// <summary>
		/// Installs a new empty dictionary instead of clearing the old one, so a reference obtained
		/// earlier from ServerUris keeps its old entries.
		/// </summary>
		public virtual void Reset()
		{
			IsAuthenticated = false;
			AuthenticationUri = null;

			lock (syncLock)
			{
				uriDic = new Dictionary<string, Uri>();
			}

			Internet.SuppressWininetBehavior();
		}

		public ServerConfiguration Configuration
		{
			get
			{
				return _serverConfiguration;
			}
		}

		[Unity.Dependency]
		public IDownloaderFactory DownloaderFactory { get; set; }

		public virtual string Locale { get; set; }

		public bool IsAuthenticated { get; protected set; }

		/// <summary>
		/// Returns the live map, not a copy, without taking syncLock; Reset and ReadUrisFromServer
		/// swap in a new instance, so a held reference can go stale.
		/// </summary>
		public Dictionary<string, Uri> ServerUris
		{
			get { return uriDic; }
		}

		public AuthenticationMode Mode { get; protected set; }

		public Uri AuthenticationUri { get; protected set; }

		public ICredentials MugenCredentials { get; protected set; }

		/// <summary>
		/// Adds or overwrites the entry; the default comparer is case-sensitive, so a name
		/// differing only in case becomes a separate entry.
		/// </summary>
		public void AddUrl(string Name, Uri Address)
		{
			if (string.IsNullOrEmpty(Name))
			{
				throw new ArgumentException("name");
			}
			if (Address == null)
			{
				throw new ArgumentNullException("address");
			}

			lock (syncLock)
			{
				if (uriDic.ContainsKey(Name))
				{
					uriDic[Name] = Address;
				}
				else
				{
					uriDic.Add(Name, Address);
				}
			}
		}

		public Guid CurrentToken
		{
			get { return MugenCredentials.CurrentToken; }
		}

		public string UserName
		{
			get { return MugenCredentials.user; }
		}

		public virtual bool TryGetUrl(string Name, out Uri Address)
		{
			if (string.IsNullOrEmpty(Name))
			{
				throw new ArgumentException("name");
			}

			lock (syncLock)
			{
				Address = null;
				bool found = false;
				if (uriDic.ContainsKey(Name))
				{
					// for manifest downloads, we will be requesting a locale specific file
					if (Name == ServerInfo.MANIFEST_DICTIONARY_KEY)
					{
						// For example, a stored manifest address ending in /manifest with Locale
						// en-US becomes .../manifest?locale=en-US; a null Locale gives an empty
						// locale= value.
						Address = new Uri(string.Format("{0}?locale={1}", uriDic[Name], Locale));
					}
					else
					{
						Address = uriDic[Name];
					}
					found = true;
				}
				return found;
			}
		}

		public abstract Task LoginAsync();

		/// <summary>
		/// Derived classes that hand out credentials must override this; OAuthServerInfo returns a
		/// NetworkCredential built from the user name and token.
		/// </summary>
		public virtual System.Net.ICredentials GetCredentials(Uri endpoint)
		{
			// because the URI can vary over time, it's perfectly legitimate to return null if the
			// credentials can not be determined and it does not represent an error state
			throw new NotImplementedException("GetCredentials");
		}

		public virtual IList<string> GetHeaders()
		{
			return new List<string>()
				{
					ServerInfo.NdiVersionHeader
				};
		}

		public virtual IDictionary<string, string> GetHeadersEx()
		{
			return null;
		}

		/// <summary>
		/// DownloaderFactory is filled by Unity property injection when the object is built through
		/// a container; without it each call makes a new Downloader.
		/// </summary>
		public Cyletec.NDI.Infrastructure.Downloads.IDownloader GetDownloader()
		{
			if (DownloaderFactory == null)
			{
				//If there is no DownloaderFactory, return an instance of the default downloader
				return new Downloader();
			}
			return DownloaderFactory.GetDownloader();
		}

		public virtual void SaveProxyAuthentication(System.Net.NetworkCredential proxyCredential)
		{
			if (this.MugenCredentials == null) // no credentials saved due to policy?
				return;
			if (proxyCredential == null) // nothing valid given?
				return;

			// special magic to reset the proxy user and password to "empty" (empty string) instead of null, so they'll get stored to preferences correctly
			var proxyUser = string.Empty;
			var proxyPassword = string.Empty;
			// Whitespace-only values count as absent: a user name of three spaces is stored as
			// empty, as is a null password.
			if (!string.IsNullOrWhiteSpace(proxyCredential.UserName))
				proxyUser = proxyCredential.UserName;
			if (!string.IsNullOrWhiteSpace(proxyCredential.Password))
				proxyPassword = proxyCredential.Password;

			this.MugenCredentials.ProxyUser = proxyUser;
			// The SecureString is built character by character with AppendChar; an empty password
			// yields an empty SecureString.
			var proxyPasswordSecureString = new System.Security.SecureString();
			foreach (char c in proxyPassword)
			{
				proxyPasswordSecureString.AppendChar(c);
			}
			this.MugenCredentials.ProxyPassword = proxyPasswordSecureString;

			// save the updated settings to the preferences file
			this.MugenCredentials.SaveToDisk();
		}

		/// <summary>
		/// Used by AddUrl, TryGetUrl, Reset and both ReadUrisFromServer overloads;
		/// OAuthServerInfo's GetHeaders also locks syncLock.
		/// </summary>
		protected Dictionary<string, Uri> uriDic = new Dictionary<string, Uri>();
		private readonly ServerConfiguration _serverConfiguration;
		protected object syncLock = new object();

		public static readonly string MANIFEST_DICTIONARY_KEY = "Manifest";
		public static readonly string AUTHENTICATION_DICTIONARY_KEY = "Authentication";

		public static readonly string URL_LIST_NODE = "EndpointList";
		public static readonly string ERROR_NODE = "Error";
		public static readonly string AUTHENTICATION_NODE = "ActionURL";
		public static readonly string DESCRIPTION_NODE = "Description";
		public static readonly string REASON_NODE = "Reason";

		/// <summary>
		/// Reads forward-only with two flags recording whether the reader is inside EndpointList or
		/// Error; each flag drops at its matching end tag, so the same names outside those sections
		/// are ignored.
		/// </summary>
		protected void ReadUrisFromServer(string response)
		{
			bool insideUrlListNode = false;
			bool insideErrorNode = false;

			Logger.Instance.Log(string.Format("Reading 3PT Response URIs from response:" + Environment.NewLine + "{0}" + Environment.NewLine, !string.IsNullOrWhiteSpace(response) ? response : "Empty"), Guid.Empty, (IDictionary<string, string>)null, ErrorLevel.CyletecTrace, true, true);

			Logger.Instance.Log("Trying to parse response as XML:" + Environment.NewLine + response + Environment.NewLine, Guid.Empty, (IDictionary<string, string>)null, ErrorLevel.CyletecTrace, true, true);
			// A null or empty body leaves the map and AuthenticationUri untouched.
			if (!string.IsNullOrEmpty(response))
			{
				try
				{
					using (var stringReader = new StringReader(response))
					using (var responseXMLReader = XmlReader.Create(stringReader))
					{
						while (responseXMLReader.Read())
						{
							if (responseXMLReader.IsStartElement())
							{
								if (responseXMLReader.LocalName.Equals(ERROR_NODE))
								{
									insideErrorNode = true;
								}
								if (responseXMLReader.LocalName.Equals(URL_LIST_NODE))
								{
									insideUrlListNode = true;
								}
								else if (insideUrlListNode)
								{
									// Each child's local name becomes the key and its text the
									// address, e.g. <Manifest>text</Manifest> adds key Manifest. A
									// repeated name makes Add throw, and a non-absolute address
									// makes new Uri throw; the catch at the end logs either and
									// stops with the entries read so far.
									string name = responseXMLReader.LocalName;
									string val = responseXMLReader.ReadString();
									lock (syncLock)
									{
										uriDic.Add(name, new Uri(val));
									}
								}
								else if (insideErrorNode && responseXMLReader.LocalName.Equals(AUTHENTICATION_NODE))
								{
									var url = responseXMLReader.ReadString();
									if (!string.IsNullOrEmpty(url))
									{
										try
										{
											// Addresses containing /authorized? in any letter case
											// get ndid set to the user name and no_popup=true,
											// overwriting those keys; the query is re-encoded, so
											// a=1 becomes a=1&ndid=<user>&no_popup=true.
											if (url.ToLowerInvariant().Contains("/authorized?"))
											{
												var builder = new UriBuilder(url);
												var parameters = HttpUtility.ParseQueryString(builder.Query);
												parameters["ndid"] = UserName;
												parameters["no_popup"] = "true";
												builder.Query = parameters.ToString();
												url = builder.ToString();
											}

											AuthenticationUri = new Uri(url);
										}
										catch (UriFormatException)
										{
											// A malformed address leaves AuthenticationUri as it
											// was, and parsing continues.
											Logger.Instance.Log(@"Server returned an malformed URL in actionURL node for the login request.", Guid.Empty, (IDictionary<string, string>)null, ErrorLevel.Error, true, true);
										}
									}
									else
									{
										Logger.Instance.Log(@"Server returned an empty URL in actionURL node for the login request.", Guid.Empty, (IDictionary<string, string>)null, ErrorLevel.Error, true, true);
									}
								}
								else if (insideErrorNode && responseXMLReader.LocalName.Equals(DESCRIPTION_NODE))
								{
									var description = responseXMLReader.ReadString();
								}
								else if (insideErrorNode && responseXMLReader.LocalName.Equals(REASON_NODE))
								{
									var reason = responseXMLReader.ReadString();
								}
							}
							else if (XmlNodeType.EndElement == responseXMLReader.NodeType)
							{
								if (responseXMLReader.Name.Equals(ERROR_NODE))
								{
									insideErrorNode = false;
								}
								else if (responseXMLReader.Name.Equals(URL_LIST_NODE))
								{
									insideUrlListNode = false;
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Parse failures are logged and swallowed, so callers keep whatever entries
					// and AuthenticationUri were set before the error.
					Logger.Instance.Log(ex, Guid.Empty, (IDictionary<string, string>)null, true);
				}
			}
		}

		/// <summary>
		/// Clears AuthenticationUri and the map before checking the status, so a null response or a
		/// status other than 200 or 401 leaves no endpoints at all.
		/// </summary>
		protected void ReadUrisFromServer(HttpWebResponse serverResponse)
		{
			AuthenticationUri = null;
			uriDic = new Dictionary<string, Uri>();
			if (serverResponse == null
			   || (serverResponse.StatusCode != HttpStatusCode.OK
					&& serverResponse.StatusCode != HttpStatusCode.Unauthorized))
			{
				return;
			}
			string responseXml = string.Empty;
			using (StreamReader errorReader = new StreamReader(serverResponse.GetResponseStream()))
			{
				if (!errorReader.EndOfStream)
				{
					responseXml = errorReader.ReadToEnd();
				}
			}

			ReadUrisFromServer(responseXml);
		}
	}
}
