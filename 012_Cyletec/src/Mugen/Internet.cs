/*
 * Turns off WinINet cookie persistence and checks internet reachability by pinging a fixed host.
 * The two static methods share no state; the first throws if the native call reports failure, and
 * the second returns true or false.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    public static class Internet
    {
        /// <summary>
        /// Host name pinged by CheckInternetConnectivityAsync.
        /// </summary>
        private const string ConnectivityTestUrl = "www.connectivity-check.example";

        // The INTERNET_OPTION_SUPPRESS_BEHAVIOR enumeration value.
        private const int INTERNET_OPTION_SUPPRESS_BEHAVIOR = 81;

        // The INTERNET_SUPPRESS_COOKIE_PERSIST enumeration value.
        private const int INTERNET_SUPPRESS_COOKIE_PERSIST = 3;

        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool InternetSetOption(
            IntPtr hInternet,
            int dwOption,
            IntPtr lpBuffer,
            int dwBufferLength);

        public static unsafe void SuppressWininetBehavior()
        {
            // Prevent cookie files from being imported or exported in Browsing-history folders
            int nSuppress = INTERNET_SUPPRESS_COOKIE_PERSIST; // = 3
            // The pointer targets a local int; it only needs to stay valid during the synchronous
            // native call below.
            int* pSuppress = &nSuppress;
            IntPtr suppressBufferHandle = new IntPtr(pSuppress);
            int structSize = sizeof(int);
            // Passing IntPtr.Zero as the handle sets the option for the whole process rather than
            // for one connection.
            bool bReturn = InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SUPPRESS_BEHAVIOR, suppressBufferHandle, structSize);
            if (!bReturn)
                throw new ApplicationException(Localization.InstallerDesktopView_UnableToSetCookieSandbox);
        }

        public static async Task<bool> CheckInternetConnectivityAsync()
        {
            try
            {
                Ping ping = new Ping();
                try
                {
                    // The timeout is 3000 ms; a timeout or other non-Success status falls through
                    // to return false.
                    PingReply reply = await ping.SendPingAsync(ConnectivityTestUrl, 3000);
                    if (reply.Status == IPStatus.Success)
                        return true;
                }
                catch (ArgumentNullException) { }
                catch (ArgumentOutOfRangeException) { }
                catch (InvalidOperationException) { }
                catch (System.Net.Sockets.SocketException) { }
            }
            catch (Exception ex)
            {
                // Any other exception is logged and then rethrown to the caller.
                Logger.Instance.Log(ex, true);
                throw ex;
            }
            return false;
        }
    }
}
