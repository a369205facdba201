// Stand-in for the devkit bridge: the network board (MION for a Wii U kit, HostBridge for a Switch kit) in front of
// a dev kit, as the hardware plug-ins see it (019 BridgeDiscover, 020 NXDiscover, 021 Discover and Update_MION, and
// the tools of stubs/DevkitTools). One program on one IP, keeping the kit's state in memory:
//   UDP 7974  discovery: '*' + board keyword + "enumV1" (enumerate) or '?' + keyword + length + name (name search)
//             -> 272 bytes: [0]=0x20, [7]=name length, name at 16, firmware at 12..14, serial (UTF-8, 20 bytes) at 239,
//             SDK version at 0x104..0x106, boot mode at 0x109 (2 = PCFS). Only requests with its own keyword are answered.
//   TCP 7978  parameter space: 8 zero bytes -> 1024 bytes in the same layout; {1, offset lo, offset hi, value, 0..}
//             first writes one byte (the mionps stand-in). ps 2 = boot mode (1 NAND, 2 PCFS), ps 3..5 = SDK version,
//             other offsets n >= 16 (e.g. 100 + bank, the OS flag) show at 0x100 + n of the 1024-byte reply.
//   HTTP 80   the image-upload pages of stubs/MionDevice; the firmware-update pages request.cgi, signal_get.cgi,
//             http_pow_off.cgi (Basic login mion:<password>), update.cgi, update_fw.cgi / update_fpga.cgi (multipart
//             fw.<version>.bin / fpga.<version>.bin -> "Confirmation"), do_fw_update.cgi / do_fpga_update.cgi
//             ("Update Complete"), sysrst.cgi, menu.cgi ("MION Board Configuration"); and the stand-in's own pages under
//             /devkit/ through which the cafex and devkitmsg stand-ins drive the kit (power, boot log, launch messages).
//   DevkitBridge.exe <ip> [-type wiiu|nx] [-name <name>] [-serial <serial>] [-fw <a.b.c>] [-sdk <a.b.c>]
//       [-bootmode PCFS|NAND] [-password <pw>] [-launchctrl <port>] [-drc paired|unpaired] [-banksize <GB>] [-bank <n>[:<id>]]...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MionDevice;

namespace DevkitBridge
{
    public class Bridge : Device
    {
        public const string WiiUKeyword = "MULTI_I/O_NETWORK_BOARD\0", NXKeyword = "HOTBRIDGE_NETWORK_BOARD\0";
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        public string Name = "bridge", Serial = "", Keyword = WiiUKeyword, Password = "<MION_PASSWORD>";
        public int LaunchPort = 6004;
        public bool DrcPaired = true;
        public byte[] Firmware = { 3, 15, 0 };
        public readonly byte[] Ps = new byte[0x300];
        readonly object gate = new object();

        // Firmware update: update.cgi opens update mode, update_*.cgi holds an image, do_*_update.cgi writes it.
        bool updateMode;
        string pendingKind, pendingVersion, fpga = "none";

        // The kit behind the bridge: power, the current cafex session and its boot log, and what the tools changed.
        bool power, ended = true, recovered, finalizePending;
        int session, bootBank = -1, region = -1;
        string menu = "", coldbootTid = "";
        List<string> pending = new List<string>();
        readonly List<string> log = new List<string>();

        public static int Main(string[] args)
        {
            IPAddress ip;
            var bridge = new Bridge();
            bridge.Ps[2] = 2;
            try
            {
                if (args.Length < 1 || args.Length % 2 == 0 || !IPAddress.TryParse(args[0], out ip))
                    throw new FormatException("missing or bad address");
                for (int i = 1; i < args.Length; i += 2)
                {
                    string v = args[i + 1];
                    switch (args[i])
                    {
                        case "-type": bridge.Keyword = v == "nx" ? NXKeyword : v == "wiiu" ? WiiUKeyword : throw new FormatException("bad type " + v); break;
                        case "-name": bridge.Name = v; break;
                        case "-serial": bridge.Serial = v; break;
                        case "-fw": bridge.Firmware = Version3(v); break;
                        case "-sdk": Version3(v).CopyTo(bridge.Ps, 3); break;
                        case "-bootmode": bridge.Ps[2] = BootModeByte(v); break;
                        case "-password": bridge.Password = v; break;
                        case "-launchctrl": bridge.LaunchPort = int.Parse(v); break;
                        case "-drc": bridge.DrcPaired = v == "paired"; break;
                        case "-banksize":
                            if (!BankSizes.Contains(int.Parse(v)))
                                throw new FormatException("bad bank size " + v);
                            bridge.BankSizeGB = int.Parse(v);
                            break;
                        case "-bank":
                            string[] nv = v.Split(new[] { ':' }, 2);
                            bridge.Banks[int.Parse(nv[0])] = new Bank { IdCode = nv.Length > 1 ? nv[1] : "" };
                            break;
                        default: throw new FormatException("unknown option " + args[i]);
                    }
                }
            }
            catch (FormatException e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine("usage: DevkitBridge.exe <ip> [-type wiiu|nx] [-name <name>] [-serial <serial>] [-fw <a.b.c>] [-sdk <a.b.c>]\n" +
                    "    [-bootmode PCFS|NAND] [-password <pw>] [-launchctrl <port>] [-drc paired|unpaired] [-banksize <GB>] [-bank <n>[:<id>]]...");
                return 1;
            }
            bridge.Start(ip);
            bridge.StartBridge(ip);
            Console.WriteLine("DevkitBridge {0} '{1}' on {2} (UDP 7974, TCP 7978, HTTP 80): firmware {3}, SDK {4}, boot mode {5}",
                bridge.Keyword == NXKeyword ? "nx" : "wiiu", bridge.Name, ip, bridge.FirmwareText, bridge.SdkText, bridge.BootMode);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>The last three numbers of a dotted version ("0.3.15.0" and "3.15.0" give 3, 15, 0; "5.1" gives 5, 1, 0).</summary>
        public static byte[] Version3(string v)
        {
            byte[] n = v.Split('.').Select(x => byte.TryParse(x, out byte b) ? b : throw new FormatException("bad version " + v)).ToArray();
            if (n.Length < 2 || n.Length > 4)
                throw new FormatException("bad version " + v);
            return n.Length == 4 ? n.Skip(1).ToArray() : n.Concat(new byte[3 - n.Length]).ToArray();
        }

        static byte BootModeByte(string mode) =>
            mode.ToUpperInvariant() == "NAND" ? (byte)1 : mode.ToUpperInvariant() == "PCFS" ? (byte)2 : throw new FormatException("bad boot mode " + mode);

        string BootMode => Ps[2] == 2 ? "PCFS" : "NAND";
        string FirmwareText => "0." + string.Join(".", Firmware);
        string SdkText => string.Join(".", Ps.Skip(3).Take(3));

        public void StartBridge(IPAddress ip)
        {
            var udp = new UdpClient(new IPEndPoint(ip, 7974));
            var ps = new TcpListener(ip, 7978);
            ps.Start();
            Background(() =>
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] q;
                    try { q = udp.Receive(ref from); }
                    catch (SocketException) { continue; } // an ICMP error from an earlier reply's sender
                    bool asked = Asked(q);
                    if (asked)
                    {
                        byte[] r = Reply(272);
                        udp.Send(r, r.Length, from);
                    }
                    Console.WriteLine("UDP '{0}' from {1} -> {2}", (char)q[0], from, asked ? "reply" : "not for this board");
                }
            });
            Background(() =>
            {
                while (true)
                {
                    TcpClient c = ps.AcceptTcpClient();
                    Background(() => ServePs(c));
                }
            });
        }

        static void Background(Action work) =>
            new Thread(() =>
            {
                try { work(); }
                catch (Exception e) when (e is SocketException || e is IOException || e is ObjectDisposedException) { }
            }) { IsBackground = true }.Start();

        /// <summary>True for an enumerate request with this board's keyword, or a name search for this board's name.</summary>
        bool Asked(byte[] q)
        {
            string s = Latin1.GetString(q);
            if (s.Length < 1 + Keyword.Length || s.Substring(1, Keyword.Length) != Keyword)
                return false;
            string rest = s.Substring(1 + Keyword.Length);
            if (s[0] == '*')
                return rest.StartsWith("enumV1");
            return s[0] == '?' && rest.Length > rest[0] && rest.Substring(1, rest[0]) == Name;
        }

        byte[] Reply(int size)
        {
            var r = new byte[size];
            lock (gate)
            {
                r[0] = 0x20;
                byte[] name = Encoding.ASCII.GetBytes(Name);
                r[7] = (byte)Math.Min(name.Length, 239 - 16);
                Array.Copy(name, 0, r, 16, r[7]);
                Firmware.CopyTo(r, 12);
                byte[] serial = Encoding.UTF8.GetBytes(Serial);
                Array.Copy(serial, 0, r, 239, Math.Min(serial.Length, 20));
                for (int n = 16; n < Ps.Length && 0x100 + n < size; n++)
                    r[0x100 + n] = Ps[n];
                Array.Copy(Ps, 3, r, 0x104, 3);
                r[0x109] = Ps[2];
            }
            return r;
        }

        void ServePs(TcpClient client)
        {
            using (client)
            {
                NetworkStream s = client.GetStream();
                var q = new byte[8];
                int got = 0, n;
                while (got < q.Length && (n = s.Read(q, got, q.Length - got)) > 0)
                    got += n;
                int offset = q[1] | q[2] << 8;
                if (got < q.Length || (q[0] == 1 ? offset >= Ps.Length : q.Any(x => x != 0)))
                {
                    Console.WriteLine("TCP 7978: bad request, closed");
                    return;
                }
                if (q[0] == 1)
                    lock (gate)
                        Ps[offset] = q[3];
                byte[] r = Reply(1024);
                s.Write(r, 0, r.Length);
                Console.WriteLine(q[0] == 1 ? "TCP 7978: ps[{0}] = {1}" : "TCP 7978: read", offset, q[3]);
            }
        }

        protected override int Authorize(string path, string authorization, IPAddress peer)
        {
            if (path != "/request.cgi" && path != "/signal_get.cgi" && path != "/http_pow_off.cgi")
                return base.Authorize(path, authorization, peer);
            return authorization == "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("mion:" + Password)) ? 200 : 401;
        }

        protected override string Handle(string method, string target, Dictionary<string, string> headers, byte[] body, long length, out int status)
        {
            string path = target.Split('?')[0];
            string text = Latin1.GetString(body);
            var form = Form(method == "GET" ? target.Substring(path.Length).TrimStart('?') : text);
            string page;
            lock (gate)
                page = Page(path, form, text);
            status = 200;
            return page ?? base.Handle(method, target, headers, body, length, out status);
        }

        string Page(string path, Dictionary<string, List<string>> f, string text)
        {
            switch (path)
            {
                case "/request.cgi": return Html("MION request", "sdioif=" + Get(f, "sdioif"));
                case "/signal_get.cgi": return Html("MION signal", Get(f, "sig") + "=" + (power ? 1 : 0));
                case "/http_pow_off.cgi": PowerOff(); return Html("MION power", "Power Off");
                case "/update.cgi":
                    updateMode = true;
                    pendingKind = null;
                    return Html("MION Update", "Choose a firmware or FPGA image to upload.");
                case "/update_fw.cgi": return Upload(text, "fw.");
                case "/update_fpga.cgi": return Upload(text, "fpga.");
                case "/do_fw_update.cgi": return Apply("fw.");
                case "/do_fpga_update.cgi": return Apply("fpga.");
                // The reset takes effect at once and only clears update mode, the held image and
                // the kit's power. The page announces a delay, but this process never restarts, so
                // its UDP, TCP and HTTP services stay reachable throughout. A real board reboots
                // and drops off the network for that time.
                case "/sysrst.cgi":
                    updateMode = false;
                    pendingKind = null;
                    PowerOff();
                    return Html("MION reset", "MION reset starts in about 3000 milli seconds");
                case "/menu.cgi":
                    return Html("MION Board Configuration", "Name: " + Name + "<br>Firmware: " + FirmwareText + "<br>FPGA: " + fpga +
                        "<br>Boot mode: " + BootMode + "<br>SDK: " + SdkText + "<br>Menu changer: " + menu + "<br>Region: " + region +
                        "<br>Coldboot title: " + coldbootTid);
                case "/devkit/cafex.cgi": return CafeX(f);
                case "/devkit/console.cgi": return ConsoleLog(f);
                case "/devkit/launch.cgi": return Launch(f);
            }
            return null;
        }

        static string Html(string title, string body) =>
            "<html><head><title>" + title + "</title></head><body>\r\n" + body + "\r\n</body></html>\r\n";

        /// <summary>Holds the image of a multipart upload whose file is named prefix + version + ".bin".</summary>
        string Upload(string text, string prefix)
        {
            if (!updateMode)
                return Html("MION Update", "Error: the board is not in update mode");
            // Only the multipart file name is read, and the version comes from it. The image bytes
            // are neither kept nor checked, whereas a real board's update takes its firmware from
            // the uploaded file itself.
            Match file = Regex.Match(text, "filename=\"([^\"]*)\"");
            Match version = Regex.Match(file.Groups[1].Value, "^" + Regex.Escape(prefix) + "(.+)\\.bin$", RegexOptions.IgnoreCase);
            if (!version.Success)
                return Html("MION Update", "Error: no " + prefix + "*.bin image in the request");
            try
            {
                if (prefix == "fw.")
                    Version3(version.Groups[1].Value);
            }
            catch (FormatException)
            {
                return Html("MION Update", "Error: " + file.Groups[1].Value + " carries no firmware version");
            }
            pendingKind = prefix;
            pendingVersion = version.Groups[1].Value;
            return Html("MION Update", "Confirmation: " + file.Groups[1].Value + " (version " + pendingVersion + ") will be written.");
        }

        string Apply(string prefix)
        {
            if (!updateMode || pendingKind != prefix)
                return Html("MION Update", "Error: no " + prefix + "*.bin image was uploaded");
            // Applying an update only changes the reported firmware bytes or the FPGA text;
            // nothing is written or verified, unlike a real board, which writes the uploaded
            // image.
            if (prefix == "fw.")
                Firmware = Version3(pendingVersion);
            else
                fpga = pendingVersion;
            pendingKind = null;
            return Html("MION Update", "Update Complete: version " + pendingVersion);
        }

        void PowerOff()
        {
            if (!ended)
                log.Add("console powered off");
            power = false;
            ended = true;
            recovered = false;
        }

        /// <summary>cafex on/run start a session (boot log), stop ends it, setbootmode writes the boot mode.</summary>
        string CafeX(Dictionary<string, List<string>> f)
        {
            string op = Get(f, "op");
            if (op == "on" || op == "run")
            {
                session++;
                log.Clear();
                ended = false;
                power = true;
                recovered = false;
                bootBank = int.TryParse(Get(f, "boot"), out int bank) ? bank : -1;
                pending = f.TryGetValue("cmd", out List<string> cmds) ? new List<string>(cmds) : new List<string>();
                Boot(false);
                if (op == "run")
                    RunTitle(Get(f, "title"));
                return "OK session=" + session;
            }
            if (op == "stop")
            {
                if (Get(f, "hostonly") == "1")
                    ended = true;
                else
                    PowerOff();
                return "OK";
            }
            if (op == "setbootmode")
            {
                try { Ps[2] = BootModeByte(Get(f, "mode")); }
                catch (FormatException e) { return "ERROR " + e.Message; }
                ended = true;
                return "OK boot mode " + BootMode;
            }
            return "ERROR unknown operation '" + op + "'";
        }

        string ConsoleLog(Dictionary<string, List<string>> f)
        {
            bool mine = Get(f, "session") == session.ToString();
            var sb = new StringBuilder("state=" + (mine && !ended ? "running" : "ended") + " next=" + log.Count + "\n");
            if (mine)
                for (int i = Math.Max(0, int.TryParse(Get(f, "from"), out int from) ? from : 0); i < log.Count; i++)
                    sb.Append(log[i]).Append('\n');
            return sb.ToString();
        }

        void Boot(bool recovery)
        {
            // The boot log is the same fixed list of lines every time, plus the menu-changer lines
            // once after an update has finished. A real console's log comes from its actual boot.
            log.Add("BOOT1: booting " + (recovery ? "the recovery image" : bootBank >= 0 ? "from HDD bank " + bootBank : "from " + BootMode));
            log.Add("00:00:00:000: IOSU: kernel started");
            log.Add("MCP: Titles scanned");
            if (finalizePending && bootBank >= 0 && !recovery)
            {
                log.Add("sysconfig: menu changer " + menu + " set up");
                log.Add("End of demo");
                finalizePending = false;
            }
            log.Add("\"WUD_BCMFWCheck\" found");
            log.Add("PCFS: Ping complete.");
        }

        /// <summary>A devkitmsg message to the running kit, sent to its launch control port.</summary>
        string Launch(Dictionary<string, List<string>> f)
        {
            if (Get(f, "port") != LaunchPort.ToString())
                return "ERROR nothing listens on launch control port " + Get(f, "port");
            if (!power)
                return "ERROR the console is off";
            string[] w = Get(f, "msg").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string arg = w.Length > 1 ? w[1] : "";
            switch (w.Length > 0 ? w[0] : "")
            {
                case "recover":
                    if (recovered)
                        log.Add("command recover not supported");
                    else
                    {
                        recovered = true;
                        Boot(true);
                    }
                    return "OK";
                case "update":
                    if (!recovered)
                        return "ERROR update needs the recovery image";
                    log.AddRange(new[] { "MCP: Update 1st stage from " + arg, "MCP: discarding ramdisk", "MCP: discarding ramdisk", "MCP: Update 2nd stage", "Update Done, err 0" });
                    return "OK";
                case "reflash":
                    if (!recovered)
                        return "ERROR reflash needs the recovery image";
                    log.Add("MCP: writing NAND from " + arg);
                    log.Add("System update was successful");
                    recovered = false;
                    return "OK";
                case "default_tid":
                    coldbootTid = arg;
                    log.Add("Setting coldboot title id to " + arg);
                    return "OK";
                case "title_softlaunch":
                    if (w.Length < 3)
                        return "ERROR title_softlaunch <os id> <title id> <device>";
                    log.Add("Launching title " + w[2]);
                    foreach (string cmd in pending)
                        Command(cmd);
                    pending.Clear();
                    return "OK";
            }
            return "ERROR unknown message '" + Get(f, "msg") + "'";
        }

        /// <summary>A cafex -c command, run by the title that devkitmsg launched.</summary>
        void Command(string cmd)
        {
            string[] w = cmd.Split(new[] { ' ' }, 2);
            string arg = w.Length > 1 ? w[1] : "", id = UpdateId(), path = "/vol/storage_odd02/update/" + id;
            switch (w[0])
            {
                case "update_check":
                    log.Add(id == null ? "update_check: no update image in the drive" : "Checking Update_" + id + " at " + path + "...");
                    break;
                case "update_launch":
                    if (id == null || arg != path)
                    {
                        log.Add("MCP: Update Failed, no update at " + arg);
                        break;
                    }
                    log.AddRange(new[] { "MCP: Update 1st stage", "MCP: Update 2nd stage", "MCP: Update finalize" });
                    menu = id;
                    finalizePending = true;
                    break;
                case "prodarea":
                    region = int.Parse(arg);
                    log.Add("prodarea: region set to " + region);
                    break;
                case "sys_mode":
                    log.Add("sys_mode: " + arg);
                    break;
                case "exit":
                    log.Add("sysconf: shutdown");
                    log.Add("*APPLICATION EXITED 0*");
                    ended = true;
                    break;
                default:
                    log.Add(w[0] + ": command not found");
                    break;
            }
        }

        /// <summary>The update on the disc in the boot bank (ImageUploader's upload, disc "in"), named by its disc mark, or null.</summary>
        string UpdateId()
        {
            lock (Banks)
            {
                if (bootBank < 0 || DiscState != "in" || !Banks.TryGetValue(bootBank, out Bank b))
                    return null;
                string id = Regex.Replace(b.DiscMark.Length > 0 ? b.DiscMark : b.IdCode, "[^A-Za-z0-9]", "_");
                return id.Length > 0 ? id : "bank" + bootBank;
            }
        }

        /// <summary>
        /// No program is loaded or run, and only the title's name matters. PairDRC gives the
        /// pairing lines, and every title then logs an immediate exit with code 0, except PairDRC
        /// with no paired gamepad, which stays running.
        /// </summary>
        void RunTitle(string title)
        {
            log.Add("Launching " + title);
            if (title == "PairDRC" && !DrcPaired)
            {
                var random = new Random();
                log.Add("* PAIR_DRC: press SYNC on the gamepad, pincode = " + string.Concat(Enumerable.Range(0, 4).Select(i => random.Next(4))));
                return;
            }
            if (title == "PairDRC")
                log.Add("* PAIR_DRC: the gamepad is already paired");
            log.Add("*APPLICATION EXITED 0*");
            ended = true;
        }

        static Dictionary<string, List<string>> Form(string s)
        {
            var f = new Dictionary<string, List<string>>();
            foreach (string pair in s.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq <= 0)
                    continue;
                string key = WebUtility.UrlDecode(pair.Substring(0, eq));
                if (!f.ContainsKey(key))
                    f[key] = new List<string>();
                f[key].Add(WebUtility.UrlDecode(pair.Substring(eq + 1)));
            }
            return f;
        }

        static string Get(Dictionary<string, List<string>> f, string key) => f.TryGetValue(key, out List<string> v) ? v[0] : "";
    }
}
