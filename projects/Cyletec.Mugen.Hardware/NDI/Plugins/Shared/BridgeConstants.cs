/*
 * Discovers network bridge devices over UDP and caches them by IP address in a dictionary shared
 * by every discoverer with the same TDevice. findbridge sends a search datagram from each usable
 * IPv4 interface. ReceivePacket runs as the receive callback and pushes replies into a locked
 * queue. findbridge's wait loop drains that queue, turns each reply into a device and hands it to
 * a callback. The Findbridge callbacks store each device in the shared cache and a result list,
 * and mionps uses TCP to fill in the SDK version or boot mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cyletec.Mugen;
using Cyletec.NDI.Utilities;

namespace Cyletec.NDI.Plugins.Shared
{
    /// <summary>
    /// Ports, protocol bytes and timeouts for the discovery code. MION_SEARCH_TIMEOUT is in
    /// milliseconds, since findbridge adds it with AddMilliseconds and ReceivePacket passes it to
    /// WaitOne.
    /// </summary>
    public class BridgeConstants
    {
        public static int[] MION_ENHANCED_FW = new int[] { 0, 0, 14, 63 };
        public const string PCFS = "PCFS";
        public const string NAND = "NAND";

        /// <summary>
        /// UDP searches go to this port, and mionps connects over TCP to this port plus four.
        /// </summary>
        public const int MION_CONTROL_PORT = 7974;
        public const string MION_ENUM_V1_TAG = "enumV1\0";


        public const byte MION_SEARCH = 0x3f;
        public const byte MION_ENUMERATE = 0x2a;
        /// <summary>
        /// ParseMIONReply accepts a reply only when its first byte is MION_ACK or MION_BCAST.
        /// </summary>
        public const byte MION_ACK = 0x20;
        public const byte MION_BCAST = 0x21;

        public const int MION_SEARCH_TIMEOUT = 25000;

        public static class GroupNames
        {
            public const string Sdk = "SDK";
            public const string HostBridge = "Bridge";
            public const string MenuChanger = "Menu Changer";
        }
    }

    /// <summary>
    /// Subclasses override TryParseDeviceInformation to fill these properties from a reply buffer.
    /// The string properties below convert each value to and from text.
    /// </summary>
    public abstract class BridgeDevice : IBridgeDevice
    {
        [DevkitIdentifier("Type", Width = double.NaN)]
        public abstract string Type { get; }

        public int HashCode { get; private set; }

        public System.Net.IPAddress ipaddr { get; set; }

        public int[] fwver { get; protected set; }

        public int[] sdkver { get; protected set; }

        public bool bootmode { get; set; }

        public string Serial { get; set; }

        /// <summary>
        /// The default does nothing and reports failure. ParseMIONReply, findbridge and mionps
        /// ignore the return value, so a reply that fails to parse still yields a device that is
        /// passed on or cached.
        /// </summary>
        public virtual bool TryParseDeviceInformation(System.Net.IPAddress endPoint, byte[] byteArray) { return false; }

        [DevkitIdentifier("Name")]
        public string Name { get; set; }

        /// <summary>
        /// The address text, so it is null until ipaddr is set.
        /// </summary>
        [DevkitIdentifier("Location")]
        public string Location { get { return ipaddr_s; } }


        public string ipaddr_s
        {
            get
            {
                if (ipaddr == null) return null;
                return ipaddr.ToString();
            }
            set
            {
                System.Net.IPAddress s_ipaddr = null;
                // A null or unparseable string leaves s_ipaddr null, so the setter clears ipaddr
                // rather than throwing.
                System.Net.IPAddress.TryParse(value, out s_ipaddr);
                ipaddr = s_ipaddr;
            }
        }

        public string fwver_s
        {
            get
            {
                if ((fwver == null) || (fwver.Length == 0)) return null;
                var s_fwver = new StringBuilder();
                foreach (var ver in fwver)
                {
                    if (s_fwver.Length > 0) s_fwver.Append(".");
                    s_fwver.Append(ver);
                }
                return s_fwver.ToString();
            }
            set
            {
                try
                {
                    // Any non-numeric part, or a null value, lands in the catch and clears fwver.
                    // For example, "1.2.x" gives null rather than a partial array.
                    fwver = Array.ConvertAll<string, int>(value.Split('.'), int.Parse);
                }
                catch
                {
                    fwver = null;
                }
            }
        }
        public string sdkver_s
        {
            get
            {
                // Unlike fwver_s, an empty array gives an empty string here, not null. GetDevice
                // and mionps treat only null as a missing SDK version.
                if (sdkver == null) return null;
                var s_sdkver = new StringBuilder();
                foreach (var ver in sdkver)
                {
                    if (s_sdkver.Length > 0) s_sdkver.Append(".");
                    s_sdkver.Append(ver);
                }
                return s_sdkver.ToString();
            }
            set
            {
                try
                {
                    sdkver = Array.ConvertAll<string, int>(value.Split('.'), int.Parse);
                }
                catch
                {
                    sdkver = null;
                }
            }
        }

        public string bootmode_s
        {
            get
            {
                // A false bootmode is reported as PCFS and a true one as NAND.
                if (!bootmode) return BridgeConstants.PCFS;
                else return BridgeConstants.NAND;
            }
            set
            {
                // Any text other than PCFS, compared case-insensitively through ToUpper, selects
                // NAND. So "pcfs" gives false and "xyz" gives true, while a null value throws.
                bootmode = true;
                if (value.ToUpper().Equals(BridgeConstants.PCFS)) bootmode = false;
            }
        }

        /// <summary>
        /// Hashes by Name when one is set; otherwise it falls back to the default object hash.
        /// </summary>
        public override int GetHashCode()
        {
            if (String.IsNullOrEmpty(this.Name))
                return base.GetHashCode();

            return Name.GetHashCode();

        }

        public override bool Equals(object obj)
        {
            BridgeDevice b = obj as BridgeDevice;
            if (b == null)
                return false;

            // Two devices are equal when both Name and Type match, whatever their address or
            // versions.
            return (b.Name == Name && b.Type == Type);
        }

    }

    /// <summary>
    /// Copies at most 272 bytes of the datagram into a fresh zero-filled buffer, so parsers always
    /// index a fixed-length array. A shorter datagram is padded with zeros and a longer one is
    /// truncated.
    /// </summary>
    internal class ReplyQueueItem
    {
        public ReplyQueueItem(System.Net.IPEndPoint ip, byte[] buffer)
        {
            this.ip = ip;
            this.buffer = new byte[272];
            System.Buffer.BlockCopy(buffer, 0, this.buffer, 0, System.Math.Min(System.Buffer.ByteLength(buffer), this.buffer.Length));
        }

        public System.Net.IPEndPoint ip;
        public byte[] buffer;
    }

    public abstract class BridgeDiscover<TDevice>
        where TDevice : IBridgeDevice, new()
    {
        #region Singleton
        /// <summary>
        /// Returns the device for an address string, discovering it if it is not cached. A null or
        /// invalid string gives default(TDevice) instead of throwing, because ArgumentNullException
        /// derives from ArgumentException.
        /// </summary>
        public TDevice this[System.String ip_s]
        {
            get
            {
                System.Net.IPAddress ip = null;
                try { ip = System.Net.IPAddress.Parse(ip_s); }
                catch (System.ArgumentException) { return default(TDevice); }
                catch (System.FormatException) { return default(TDevice); }
                return this.GetDevice(ip);
            }
        }

        private TDevice GetDevice(System.Net.IPAddress ip)
        {
            // The cache lock is held across both the search and the version query, so concurrent
            // lookups through the same closed type wait for each other.
            lock (cyletecDevices)
            {
                if (!cyletecDevices.ContainsKey(ip))
                {
                    List<Cyletec.Mugen.DeviceFound> ignore = new List<Cyletec.Mugen.DeviceFound>();
                    // A unicast search to this IP fills the cache through
                    // FindbridgeAddOnlyCallback. Because Monitor locks are re-entrant, the
                    // callback can lock cyletecDevices again on this thread.
                    this.findbridge(ip.ToString(), (TDevice f) => this.FindbridgeAddOnlyCallback(ignore, null, f), System.Threading.CancellationToken.None);
                }

                // If the search timed out or found nothing, the address is still missing and
                // default(TDevice) is returned.
                if (!cyletecDevices.ContainsKey(ip)) return default(TDevice);

                // A cached device without an SDK version gets one through mionps, which parses the
                // TCP reply into this same cached instance.
                if (cyletecDevices[ip].sdkver_s == null)
                {
                    this.mionps(ip);
                }

                return cyletecDevices[ip];
            } // lock
        }

        #endregion Singleton

        /// <summary>
        /// Rediscovers a specific device, to update its BridgeDevice attributes.
        /// It's like an inverse of findbridge, since it won't attempt to search for multiple devices.
        /// </summary>
        /// <param name="device">The device to update</param>
        public void RefreshDevice(TDevice device)
        {
            Argument.ValidateNotNull(() => device);

            List<Cyletec.Mugen.DeviceFound> ignore = new List<Cyletec.Mugen.DeviceFound>();
            // Passing existingDevice makes findbridge parse the reply into this instance instead
            // of a new one. The callback then stores it in the cache under its address, and the
            // search stops at the first reply because the scope is non-empty.
            this.findbridge(device.ipaddr.ToString(), (TDevice f) => this.FindbridgeAddOnlyCallback(ignore, null, f), System.Threading.CancellationToken.None, waittime: BridgeConstants.MION_SEARCH_TIMEOUT, existingDevice: device);
        }

        public TDevice ForceRefresh(System.String ip_s)
        {
            System.Net.IPAddress ip = null;
            try { ip = System.Net.IPAddress.Parse(ip_s); }
            catch (System.ArgumentException) { return default(TDevice); }
            catch (System.FormatException) { return default(TDevice); }

            // Dropping the entry makes GetDevice run a fresh unicast search and version query for
            // this address.
            lock (cyletecDevices)
            {
                if (cyletecDevices.ContainsKey(ip))
                    cyletecDevices.Remove(ip);
            } // lock

            return GetDevice(ip);
        }

        #region PlatformDiscoverer specific variables

        public abstract Guid PlatformId { get; }

        public abstract String BroadcastKeyword { get; }

        #endregion

        /// <summary>
        /// Static, so one cache is shared by all discoverer instances with the same TDevice. Each
        /// write to it takes a lock on the dictionary.
        /// </summary>
        static private IDictionary<System.Net.IPAddress, TDevice> cyletecDevices = new Dictionary<System.Net.IPAddress, TDevice>();

        /// <summary>
        /// Records disposal so that ReceivePacket can stop before calling EndReceive on a client
        /// that findbridge has already closed.
        /// </summary>
        public class MugenUdpClient : System.Net.Sockets.UdpClient
        {
            public MugenUdpClient(System.Net.IPEndPoint endPoint) : base(endPoint) { }

            protected override void Dispose(bool disposing)
            {
                this.IsDisposed = true;
                base.Dispose(disposing);
            }

            public bool IsDisposed
            {
                get;
                private set;
            }

        }

        #region Device Liveness and Update functions

        /// <summary>
        /// Holds replies from ReceivePacket until findbridge takes them. cancel also queues a null
        /// item here, which findbridge dequeues and skips. replylocker guards the queue and is the
        /// monitor that wakes the waiting loop.
        /// </summary>
        private Queue<ReplyQueueItem> replyqueue = new Queue<ReplyQueueItem>();
        private object replylocker = new object();
        private class UdpConnection
        {
            public System.Net.IPEndPoint ip { get; set; }
            public MugenUdpClient client { get; set; }
        }

        /// <summary>
        /// Discards pending replies and queues one null item so that a waiting findbridge wakes.
        /// The loop itself still ends only on timeout, cancellation or a callback result.
        /// </summary>
        public void cancel()
        {
            lock (this.replylocker)
            {
                this.replyqueue.Clear();
                this.replyqueue.Enqueue(null);
                System.Threading.Monitor.PulseAll(this.replylocker);
            }
        }

        /// <summary>
        /// Stores the device in the shared cache under its address, replacing any earlier entry,
        /// and appends it to devices. It returns true, so findbridge keeps listening unless the
        /// search targets a single device.
        /// </summary>
        public bool FindbridgeAddOnlyCallback(IList<Cyletec.Mugen.DeviceFound> devices, Cyletec.Mugen.DeviceSelector sel, TDevice cafedev)
        {
            lock (cyletecDevices)
                cyletecDevices[cafedev.ipaddr] = cafedev;

            var deviceArray = new Cyletec.Mugen.DeviceFound[] { new Cyletec.Mugen.DeviceFound(this.PlatformId, null, cafedev, sel) };
            lock (devices)
                devices.Add(deviceArray[0]);
            return true;
        }

        /// <summary>
        /// Does the same caching as FindbridgeAddOnlyCallback, then reports a rough progress value
        /// and the new device to progressHandler.
        /// </summary>
        public bool FindbridgeAddAndReportCallback(Cyletec.Mugen.NDIHardwareDiscoverProgressEventHandler progressHandler, IList<Cyletec.Mugen.DeviceFound> devices, Cyletec.Mugen.DeviceSelector sel, TDevice cafedev)
        {
            lock (cyletecDevices)
                cyletecDevices[cafedev.ipaddr] = cafedev;

            var deviceArray = new List<Cyletec.Mugen.DeviceFound>();
            deviceArray.Add(new Cyletec.Mugen.DeviceFound(this.PlatformId, null, cafedev, sel));
            lock (devices)
                devices.Add(deviceArray[0]);

            if (progressHandler != null)
            {
                // Turns the cache size into a rough percentage, capped at 100. For example, 5
                // devices give 50, 25 give 50, 50 stay 50, 150 give 50 and 250 give 25.
                var progressCount = cyletecDevices.Count;

                if (progressCount >= 200)
                    progressCount /= 10;
                else if (progressCount >= 100)
                    progressCount /= 3;
                else if (progressCount < 40)
                {
                    if (progressCount >= 10)
                        progressCount *= 2;
                    else if (progressCount >= 0)
                        progressCount *= 10;
                }
                if (progressCount > 100)
                    progressCount = 100;

                // Exceptions of these two types from the handler are swallowed, so the search
                // continues. Any other exception propagates into findbridge's loop.
                try
                {
                    progressHandler(this, new Cyletec.Mugen.NDIHardwareDiscoverProgressEventArgs(progressCount, deviceArray));
                }
                // Access protection.
                catch (NullReferenceException) { }
                catch (InvalidOperationException) { }

            }

            return true;
        }

        // *************************************************************************************************************//
        // findbridge: this function will find a console on the ethernet by a particular scope
        // 
        // scope : a particular console ip or console name
        // callback : the function that will be called back after the console is found on the ethernet
        // waittime: time for working duration of this function
        // *************************************************************************************************************//
        public void findbridge(System.String scope, System.Func<TDevice, bool> callback, System.Threading.CancellationToken cancellationToken,
                                int waittime = BridgeConstants.MION_SEARCH_TIMEOUT, TDevice existingDevice = default(TDevice))
        {
            // Defaults to a broadcast on the control port. A scope that parses as an IP address
            // replaces this with a unicast target.
            System.Net.IPEndPoint searchEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Broadcast, BridgeConstants.MION_CONTROL_PORT);

            if (callback == null) throw new Cyletec.Mugen.HardwareException("callback");

            string
                search = "*" + BroadcastKeyword + "enumV1\0\0";
            bool singledevice = false;

            // Search a particular console ip or console name
            if (!String.IsNullOrEmpty(scope))
            {
                System.Net.IPAddress ip; ;
                if (System.Net.IPAddress.TryParse(scope, out ip))
                {
                    searchEndPoint = new System.Net.IPEndPoint(ip, BridgeConstants.MION_CONTROL_PORT);
                }
                else
                {
                    // For a name scope, the query carries the name's length as one character
                    // before the name. For example, "dev1" becomes '?', then the keyword, then
                    // (char)4, "dev1" and a NUL. This query is still broadcast.
                    search = "?" + BroadcastKeyword + ((char)(scope.Length)).ToString() + scope + "\0";
                }
                // Any non-empty scope makes the reply loop stop after the first parsed device.
                singledevice = true;
            }

            byte[] searchbytes = Encoding.ASCII.GetBytes(search);

            // start a socket and send the query look for mion devices
            List<System.Net.IPAddress> internetworks = new List<System.Net.IPAddress>();

            // go through each ethernet interface and find console     
            System.Net.NetworkInformation.NetworkInterface[] nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            lock (replylocker)
            {
                // Drops replies left over from an earlier search, including the null item that
                // cancel queued at its end, so they are not taken as answers to this query.
                while (replyqueue.Count > 0 && !cancellationToken.IsCancellationRequested)
                {
                    if (replyqueue.Count > 0)
                    {
                        replyqueue.Dequeue();
                    }
                }
            }

            // Collects each distinct non-loopback IPv4 address on interfaces that are up. Each
            // address becomes the local endpoint of its own client, so the query goes out through
            // every network.
            foreach (System.Net.NetworkInformation.NetworkInterface card in nics)
            {
                if (card.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                {
                    System.Net.NetworkInformation.UnicastIPAddressInformationCollection addresses = card.GetIPProperties().UnicastAddresses;
                    if (addresses != null)
                    {
                        foreach (System.Net.NetworkInformation.UnicastIPAddressInformation address in addresses)
                        {
                            // address family InterNetwork to select properly
                            if (address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
                                // check that DuplicateAddressDetection is Preferred (Windows only: Mono does not implement it)
                                && (Environment.OSVersion.Platform != PlatformID.Win32NT || address.DuplicateAddressDetectionState == System.Net.NetworkInformation.DuplicateAddressDetectionState.Preferred)
                                && !System.Net.IPAddress.IsLoopback(address.Address) && !internetworks.Contains(address.Address))
                            {
                                internetworks.Add(address.Address);
                            }
                        }
                    }
                }
            }

            // if no address is found, search local ip address
            if (internetworks.Count == 0)
            {
                try
                {
                    // Falls back to the host's DNS IPv4 addresses. If the lookup fails, the list
                    // stays empty, nothing is sent, and the loop below only waits until the
                    // deadline.
                    var host = System.Net.Dns.GetHostName();
                    var entry = System.Net.Dns.GetHostAddresses(host);
                    internetworks = entry.Where(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).ToList();
                }
                catch (System.NullReferenceException)
                {
                }
                catch (System.ArgumentException)
                {
                }
                catch (System.Net.Sockets.SocketException)
                {
                }
            }

            DateTime startping = DateTime.Now;
            // The whole search, sending included, is bounded by waittime milliseconds from this
            // point.
            DateTime stopping = startping.AddMilliseconds(waittime);
            bool isTimingOut = DateTime.Now > stopping;

            var mionClients = new List<MugenUdpClient>();

            foreach (var address in internetworks)
            {
                isTimingOut = DateTime.Now > stopping;
                if ((cancellationToken.IsCancellationRequested) || (isTimingOut))
                {
                    break;
                }
                else
                {
                    // Port 0 lets the system pick a free local port, and replies to that port are
                    // collected by ReceivePacket.
                    var client_ = new MugenUdpClient(new System.Net.IPEndPoint(address, 0));
                    client_.EnableBroadcast = true;

                    var connection = new UdpConnection();
                    connection.ip = searchEndPoint;
                    connection.client = client_;
                    try
                    {
                        client_.Send(searchbytes, searchbytes.Length, searchEndPoint);
                        // BeginReceive starts the ReceivePacket chain, which re-arms itself until
                        // the client is closed below.
                        client_.BeginReceive(ReceivePacket, connection);
                        mionClients.Add(client_);

                    }
                    catch (System.Exception e)
                    {
                        // A failed send is logged and its client closed, and the search continues
                        // on the remaining addresses.
                        Cyletec.Mugen.Logger.Instance.Log("Socket exception when trying to broadcast on ip " + address +
                                                            " to find CAT-DEVs, which may prevent finding any device in this network.\n" +
                                                            "Error:" + e.ToString(), Cyletec.Mugen.ErrorLevel.Low, true);
                        if (client_ != null)
                        {
                            try
                            {
                                client_.Close();
                            }
                            catch (System.Exception)
                            {
                            }
                            client_ = null;
                        }
                    }
                }
            }
            isTimingOut = DateTime.Now > stopping;
            // Each pass waits on the monitor, handles at most one reply, and then rechecks the
            // deadline. The wait wakes on a pulse from ReceivePacket or cancel, or every 500 ms to
            // recheck the deadline and token.
            while (!isTimingOut && !cancellationToken.IsCancellationRequested)
            {
                ReplyQueueItem reply = null;
                lock (replylocker)
                {
                    while (this.replyqueue.Count == 0 && !isTimingOut && !cancellationToken.IsCancellationRequested)
                    {
                        System.Threading.Monitor.Wait(replylocker, 500); // Check every 0.5 seconds if we should stop.
                        isTimingOut = System.DateTime.Now > stopping;
                    }
                    if (this.replyqueue.Count > 0)
                        reply = this.replyqueue.Dequeue();
                }

                // A reply taken in the same pass that reaches the deadline or sees cancellation is
                // dropped.
                if (isTimingOut || cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                if (reply != null)
                {
                    Cyletec.Mugen.Logger.Instance.Log("********************** " + reply,
                                        Cyletec.Mugen.ErrorLevel.Low);
                    TDevice device;
                    // Without existingDevice, each reply becomes a new device through
                    // ParseMIONReply, which gives default(TDevice) for an unknown first byte. With
                    // existingDevice, the reply is parsed into that instance, so device is never
                    // null on that path.
                    if (existingDevice == null)
                    {
                        device = this.ParseMIONReply(reply.ip, reply.buffer);
                    }
                    else
                    {
                        device = existingDevice;
                        device.TryParseDeviceInformation(reply.ip.Address, reply.buffer);
                    }

                    if (device != null)
                    {
                        // The search ends early when a callback returns false or when a
                        // single-device search gets its first device.
                        if (!callback(device) || singledevice)
                        {
                            break;
                        }
                    }
                }
                isTimingOut = DateTime.Now > stopping;
            }

            if (mionClients.Any())
            {
                // Closing disposes each client, which sets IsDisposed and completes its pending
                // receive, so the ReceivePacket chain ends.
                foreach (var client in mionClients.ToList())
                {
                    if (client != null)
                    {
                        try
                        {
                            client.Close();
                        }
                        catch
                        {

                        }
                    }
                }
            }
            // Clears late replies and wakes any other waiters on this instance. It leaves one null
            // item, which the next findbridge drains at its start.
            cancel();
        }

        public TDevice ParseMIONReply(System.Net.IPEndPoint partner, byte[] reply)
        {
            // An empty array throws IndexOutOfRangeException here; buffers from the reply queue
            // are always 272 bytes long.
            if ((reply[0] != Cyletec.NDI.Plugins.Shared.BridgeConstants.MION_ACK) && (reply[0] != Cyletec.NDI.Plugins.Shared.BridgeConstants.MION_BCAST)) return default(TDevice);

            var result = new TDevice();
            result.TryParseDeviceInformation(partner.Address, reply);
            return result;
        }

        /// <summary>
        /// Runs as the BeginReceive callback. It queues the datagram with its sender, pulses
        /// findbridge, and re-arms itself with the same UdpConnection state.
        /// </summary>
        public void ReceivePacket(System.IAsyncResult ar)
        {
            var ip = ((UdpConnection)ar.AsyncState).ip;
            var client = ((UdpConnection)ar.AsyncState).client;
            // If the operation's wait handle is not set within MION_SEARCH_TIMEOUT, the receive is
            // abandoned and cancel wakes findbridge.
            if (ar.AsyncWaitHandle.WaitOne(BridgeConstants.MION_SEARCH_TIMEOUT))
            {
                try
                {
                    if (client.IsDisposed) return;

                    // EndReceive overwrites ip with the sender's endpoint, so each queued item
                    // records which device answered rather than the search target.
                    var datagram = client.EndReceive(ar, ref ip);
                    lock (this.replylocker)
                    {
                        this.replyqueue.Enqueue(new ReplyQueueItem(ip, datagram));
                        System.Threading.Monitor.PulseAll(this.replylocker);
                    }
                    client.BeginReceive(ReceivePacket, ar.AsyncState);
                }
                catch (Exception e)
                {
                    // Disposal or socket errors end this client's receive chain, and the pulse
                    // lets findbridge recheck its conditions. Other exceptions are swallowed and
                    // also end the chain, since BeginReceive is not called again.
                    if ((e is System.ObjectDisposedException) ||
                        (e is System.Net.Sockets.SocketException))
                    {
                        lock (this.replylocker)
                        {
                            System.Threading.Monitor.PulseAll(this.replylocker);
                        }
                    }
                }
            }
            else
            {
                this.cancel();


            }
        }

        /// <summary>
        /// Find SDK version from MION port, if called with bootmode true it will find boot mode instead.
        /// </summary>

        public string mionps(System.Net.IPAddress ip, bool bootmode = false)
        {
            // Any failure, from connecting through parsing, makes the method return an empty
            // string.
            string result = string.Empty;
            try
            {
                if (cyletecDevices.ContainsKey(ip))
                {
                    var d = cyletecDevices[ip];
                    if (d.sdkver_s != null)
                    {
                        // A cached value is returned only once the SDK version is known. A device
                        // with only a boot mode set still triggers the TCP query.
                        return ((bootmode == false) ? cyletecDevices[ip].sdkver_s : cyletecDevices[ip].bootmode_s);
                    }
                }
                // open mion connection
                var cafdev = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                cafdev.Connect(ip, BridgeConstants.MION_CONTROL_PORT + 4); // get ps device on port 7978

                // send request
                cafdev.Send(new byte[8]);

                // try to receive, wait for 1024 bytes or no data
                int recved = 0;
                byte[] rbuf = new Byte[1024];
                // Reads until 1024 bytes arrive or no more data is buffered after a receive. A
                // shorter answer leaves the rest of rbuf zero, and the parser always sees the full
                // 1024-byte array.
                do
                {
                    recved += cafdev.Receive(rbuf, recved, 1024 - recved, System.Net.Sockets.SocketFlags.None);
                }
                while (recved < 1024 && cafdev.Available > 0);

                // close connection
                cafdev.Close(0);
                // The write happens under the cache lock. An address with no entry gets a new
                // TDevice, so querying an address that was never discovered adds it to the cache.
                lock (cyletecDevices)
                {
                    if (!cyletecDevices.ContainsKey(ip))
                        cyletecDevices[ip] = new TDevice();

                    // parse
                    cyletecDevices[ip].TryParseDeviceInformation(ip, rbuf);
                    // With bootmode true, the boot mode text (PCFS or NAND) is returned instead of
                    // the SDK version.
                    result = (bootmode == false) ? cyletecDevices[ip].sdkver_s : cyletecDevices[ip].bootmode_s;
                }
                return result;
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }
        #endregion
    }
}
