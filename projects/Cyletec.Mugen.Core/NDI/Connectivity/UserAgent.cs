using System;
using Cyletec.Mugen;

namespace Cyletec.NDI.Connectivity
{
    /// <summary>
    /// Defines a user agent for requests to external services.
    /// </summary>
    public static class UserAgent
    {
        /// <summary>
        /// Name of the header to use when sending user agent to services.
        /// </summary>
        public const string HeaderName = "User-Agent";

        /// <summary>
        /// Gets the current user agent that should be sent with requests to download files from external services.
        /// </summary>
        public static string Current
        {
            get
            {
                // An empty app version drops the slash, for example "NDI (Microsoft Windows NT
                // ...)" rather than "NDI/ (...)".
                var appversion = Utils.AppVersion.ToString();

                return string.Format( "NDI{0}{1} ({2})",
                    appversion == string.Empty ? string.Empty : "/",
                    appversion,
                    Environment.OSVersion );
            }
        }
    }
}
