/*
 * Windows networking helpers. One ends the WinInet browser session through a native
 * InternetSetOption call, and the other pings a fixed host to judge whether the internet is
 * reachable.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Cyletec.NDI.Infrastructure;

namespace Cyletec.Mugen
{
    public static class Internet
    {
        private const string ConnectivityTestUrl = "www.connectivity-check.example";

        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool InternetSetOption(
            IntPtr hInternet,
            int dwOption,
            IntPtr lpBuffer,
            int dwBufferLength);
        
        public static void SuppressWininetBehavior()
        {
            // wininet.dll exists on Windows only; elsewhere there is no WinInet session to end.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;
            // The option number and the value flags keep these local names. The value is passed as
            // a four-byte unmanaged integer.
            int INTERNET_OPTION_END_BROWSER_SESSION = 81;
            int INTERNET_OPTION_SUPPRESS_SECURITY_DIALOGS = 1 | 2;
            int secureOptions = INTERNET_OPTION_SUPPRESS_SECURITY_DIALOGS;
            // The unmanaged block is freed right after the native call and before the result is
            // checked, so the failure path releases it too.
            IntPtr secureOptsPtr = Marshal.AllocHGlobal(4);
            Marshal.WriteInt32(secureOptsPtr, secureOptions);

            // A zero handle applies the option to the whole process rather than to a single
            // connection.
            var internetBehavior = InternetSetOption(
                IntPtr.Zero,
                INTERNET_OPTION_END_BROWSER_SESSION,
                secureOptsPtr, 4);

            Marshal.FreeHGlobal(secureOptsPtr);

            if (!internetBehavior)
            {
                throw new ApplicationException(Localization.InstallerDesktopView_UnableToSetCookieSandbox);
            }
        }

        public static async Task<bool> CheckInternetConnectivityAsync()
        {
            try
            {
                Ping pingSender = new Ping();

                try
                {
                    // Waits up to 3000 ms. A reply with any status other than Success, or one of
                    // the exceptions caught below, yields false.
                    var pingReply = await pingSender.SendPingAsync(ConnectivityTestUrl, 3000);
                    if (pingReply.Status == IPStatus.Success)
                        return true;
                }
                //swallowed exceptions
                catch (ArgumentNullException)
                { } catch (ArgumentOutOfRangeException)
                { } catch (InvalidOperationException)
                { } catch (System.Net.Sockets.SocketException)
                { }
            }
            catch (Exception ex)
            {
                // Any other exception, such as a PingException when the host cannot be resolved,
                // is logged and rethrown to the caller.
                Logger.Instance.Log(ex, true);
                throw ex;
            }

            return false;
        }
    }
}
