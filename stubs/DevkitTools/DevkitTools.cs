// Stand-in for the dev-kit command-line tools that the hardware plug-ins start (020 NXPlugin / NXUSBDiscover /
// TargetFirmware, 021 Discover / Update_Util / Update_Cafe / Update_MenuChanger / SessionManagerUtil). One program that
// acts as the tool its file is named after (layout.sh copies it under each name):
//   InitializeSdev | InitializeEdev | InitializeHdev  --list-available-targets | --display-available-version
//       | --target <ip|serial> [--verbose] [--target-version <v>] | --target-connected-usb
//   cafex on [-e h:<bank>] [-e <flag>] [-h:<bank>] [-c <command>]... | run <file.rpx> | stop [-hostonly] | setbootmode PCFS|NAND
//   devkitmsg "<message>" [-v] -p <launch control port>
//   getbridgeconfig -default           SessionManagerUtil -p <KEY>...
//   mionps [-t <ms>] <ip> <offset> -s <value>           FSEmul (only has to exist)
// The kit is the stubs/DevkitBridge stand-in. cafex and devkitmsg reach it at $BRIDGE_CURRENT_IP_ADDRESS (set by the
// plug-in) through its /devkit/ pages; mionps and InitializeXdev through its UDP 7974 / TCP 7978 services.
// getbridgeconfig and SessionManagerUtil read HostBridge.ini beside the exe; InitializeXdev reads the SDK's NX firmware
// folder ($CYLETEC_SDK_ROOT, else two folders above the exe).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace DevkitTools
{
    public static class Tools
    {
        static string ExeDir => Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

        public static int Main(string[] args)
        {
            string role = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            try
            {
                switch (role.ToLowerInvariant())
                {
                    case "initializesdev": return Initialize("Sdev", args);
                    case "initializeedev": return Initialize("Edev", args);
                    case "initializehdev": return Initialize("Hdev", args);
                    case "cafex": return CafeX(args);
                    case "devkitmsg": return DevkitMsg(args);
                    case "getbridgeconfig": return GetBridgeConfig(args);
                    case "sessionmanagerutil": return SessionManagerUtil(args);
                    case "mionps": return MionPs(args);
                    case "fsemul":
                        Console.WriteLine("FSEmul: no PC file system to serve in this stand-in");
                        return 0;
                }
                Console.WriteLine("DevkitTools: copy this program as InitializeSdev, InitializeEdev, InitializeHdev, cafex, devkitmsg, " +
                    "getbridgeconfig, SessionManagerUtil, mionps or FSEmul (see layout.sh)");
                return 2;
            }
            catch (Exception e) when (e is WebException || e is SocketException || e is IOException)
            {
                Console.WriteLine(role + ": Failed to reach the bridge: " + e.Message);
                return 3;
            }
        }

        static string After(string[] args, string option)
        {
            int i = Array.IndexOf(args, option);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }

        // ---- InitializeSdev / InitializeEdev / InitializeHdev --------------------------------------------------------

        class Target
        {
            public IPAddress Address;
            public string Name, Serial;
        }

        static int Initialize(string tool, string[] args)
        {
            string sdk = Environment.GetEnvironmentVariable("CYLETEC_SDK_ROOT");
            if (string.IsNullOrEmpty(sdk))
                sdk = Path.GetFullPath(Path.Combine(ExeDir, "..", ".."));
            List<string> versions = AvailableVersions(sdk);
            if (args.Contains("--display-available-version"))
            {
                Console.WriteLine("Firmware versions available in " + sdk + ":");
                foreach (string v in versions)
                    Console.WriteLine("[" + string.Concat(Regex.Match(v, @"^(\d+)\.(\d+)\.(\d+)").Groups.Cast<Group>().Skip(1).Select(g => g.Value)) + "] " + v);
                return 0;
            }
            if (args.Contains("--list-available-targets"))
            {
                foreach (Target t in Find(null).Where(t => tool == "Sdev" || (tool == "Hdev") == t.Serial.StartsWith("XJL")))
                    Console.WriteLine(t.Name);
                return 0;
            }
            string target = After(args, "--target");
            if (target == null && !args.Contains("--target-connected-usb"))
            {
                Console.WriteLine("usage: Initialize" + tool + " --target <ip|serial> [--target-version <v>] [--verbose] | --target-connected-usb" +
                    " | --list-available-targets | --display-available-version");
                return 2;
            }
            Target found = Find(target).FirstOrDefault(t => target == null ? tool == "Sdev" || (tool == "Hdev") == t.Serial.StartsWith("XJL")
                : t.Address.ToString() == target || t.Serial == target);
            if (found == null)
            {
                Console.WriteLine("ERROR: target " + (target ?? "on USB") + " was not found.");
                return 1;
            }
            string version = After(args, "--target-version") ?? versions.FirstOrDefault();
            Match number = Regex.Match(version ?? "", @"^(\d+)\.(\d+)\.(\d+)");
            if (!versions.Contains(version) || !number.Success)
            {
                Console.WriteLine("ERROR: firmware " + version + " is not in " + sdk + " (available: " + string.Join(", ", versions) + ")");
                return 4;
            }
            Console.WriteLine("targetManagerPath = " + Path.Combine(sdk, "Tools", "CommandLineTools"));
            Console.WriteLine("Target " + found.Name + " (serial " + found.Serial + ") at " + found.Address);
            Console.WriteLine("Writing firmware " + version + " ...");
            // Only the three version numbers are written, to parameter-space offsets 3 to 5. No
            // firmware image is sent, unlike the real initialize tools, which write the firmware
            // to the kit.
            for (int i = 0; i < 3; i++)
                PsWrite(found.Address, 3 + i, int.Parse(number.Groups[i + 1].Value), 3000);
            Console.WriteLine(tool + " initialized SUCCEEDED.");
            return 0;
        }

        /// <summary>The version of NX/FirmwareVersion.txt (NN_FIRMWARE_VERSION lines), then the version-named sub-folders.</summary>
        static List<string> AvailableVersions(string sdk)
        {
            string nx = Path.Combine(sdk, "Resources", "Firmwares", "NX"), file = Path.Combine(nx, "FirmwareVersion.txt");
            var versions = new List<string>();
            if (File.Exists(file))
            {
                string[] parts = File.ReadAllLines(file).Select(l => Regex.Match(l, @"NN_FIRMWARE_VERSION\S*\s+(\d+)"))
                    .Where(m => m.Success).Select(m => m.Groups[1].Value).Take(3).ToArray();
                if (parts.Length == 3)
                    versions.Add(string.Join(".", parts));
            }
            if (Directory.Exists(nx))
                versions.AddRange(Directory.GetDirectories(nx).Select(Path.GetFileName).Where(d => Regex.IsMatch(d, @"^\d+\.\d+\.\d+")));
            return versions.Distinct().ToList();
        }

        /// <summary>Switch bridges answering the enumerate request: at the given IP, else on this host and the local network.</summary>
        static List<Target> Find(string target)
        {
            bool byIp = IPAddress.TryParse(target ?? "", out IPAddress one);
            byte[] q = Encoding.ASCII.GetBytes("*HOTBRIDGE_NETWORK_BOARD\0enumV1\0\0");
            var found = new List<Target>();
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)) { EnableBroadcast = true })
            {
                foreach (IPAddress to in byIp ? new[] { one } : new[] { IPAddress.Loopback, IPAddress.Broadcast })
                {
                    try { udp.Send(q, q.Length, new IPEndPoint(to, 7974)); }
                    catch (SocketException) { }
                }
                DateTime end = DateTime.Now.AddMilliseconds(1500);
                while (DateTime.Now < end && !(byIp && found.Count > 0))
                {
                    udp.Client.ReceiveTimeout = Math.Max(1, (int)(end - DateTime.Now).TotalMilliseconds);
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] r;
                    try { r = udp.Receive(ref from); }
                    catch (SocketException) { break; }
                    if (r.Length >= 259 && (r[0] == 0x20 || r[0] == 0x21) && !found.Any(t => t.Address.Equals(from.Address)))
                        found.Add(new Target
                        {
                            Address = from.Address,
                            Name = Encoding.ASCII.GetString(r, 16, r[7]),
                            Serial = Encoding.UTF8.GetString(r, 239, 20).Replace("\0", "")
                        });
                }
            }
            return found;
        }

        /// <summary>Writes one byte of the bridge's parameter space over TCP 7978.</summary>
        static void PsWrite(IPAddress ip, int offset, int value, int timeoutMs)
        {
            using (var client = new TcpClient())
            {
                IAsyncResult connecting = client.BeginConnect(ip, 7978, null, null);
                if (!connecting.AsyncWaitHandle.WaitOne(timeoutMs))
                    throw new IOException("no answer from " + ip + ":7978");
                client.EndConnect(connecting);
                NetworkStream s = client.GetStream();
                s.ReadTimeout = timeoutMs;
                s.Write(new byte[] { 1, (byte)offset, (byte)(offset >> 8), (byte)value, 0, 0, 0, 0 }, 0, 8);
                var reply = new byte[1024];
                int got = 0, n;
                while (got < reply.Length && (n = s.Read(reply, got, reply.Length - got)) > 0)
                    got += n;
                if (got < reply.Length)
                    throw new IOException("the bridge at " + ip + " refused offset " + offset);
            }
        }

        // ---- mionps --------------------------------------------------------------------------------------------------

        static int MionPs(string[] args)
        {
            var a = args.ToList();
            int timeout = 700, t = a.IndexOf("-t");
            if (t >= 0 && t + 1 < a.Count && int.TryParse(a[t + 1], out timeout))
                a.RemoveRange(t, 2);
            if (a.Count != 4 || a[2] != "-s" || !IPAddress.TryParse(a[0], out IPAddress ip) || !ushort.TryParse(a[1], out ushort offset)
                || !byte.TryParse(a[3], out byte value))
            {
                Console.Error.WriteLine("usage: mionps [-t <ms>] <ip> <offset> -s <value 0..255>");
                return 2;
            }
            PsWrite(ip, offset, value, timeout);
            Console.WriteLine("mionps: " + ip + " offset " + offset + " = " + value);
            return 0;
        }

        // ---- cafex and devkitmsg -------------------------------------------------------------------------------------

        static string Bridge()
        {
            string ip = Environment.GetEnvironmentVariable("BRIDGE_CURRENT_IP_ADDRESS");
            if (string.IsNullOrEmpty(ip))
                throw new IOException("BRIDGE_CURRENT_IP_ADDRESS is not set");
            return ip;
        }

        static string Post(string page, IEnumerable<string> form)
        {
            using (var web = new WebClient { Proxy = null })
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return web.UploadString("http://" + Bridge() + "/devkit/" + page, string.Join("&", form));
            }
        }

        static string Esc(string s) => Uri.EscapeDataString(s);

        static int CafeX(string[] args)
        {
            string cmd = args.Length > 0 ? args[0] : "";
            var form = new List<string> { "op=" + Esc(cmd) };
            string reply;
            switch (cmd)
            {
                case "on":
                    for (int i = 1; i < args.Length; i++)
                    {
                        if (args[i] == "-c" && i + 1 < args.Length)
                            form.Add("cmd=" + Esc(args[++i]));
                        else if (args[i] == "-e" && i + 1 < args.Length && args[++i].StartsWith("h:"))
                            form.Add("boot=" + Esc(args[i].Substring(2)));
                        else if (args[i].StartsWith("-h:"))
                            form.Add("boot=" + Esc(args[i].Substring(3)));
                    }
                    return Attach(Post("cafex.cgi", form), cmd);
                case "run":
                    if (args.Length < 2 || !File.Exists(args[1]))
                    {
                        Console.WriteLine("cafex run failed: cannot open " + (args.Length > 1 ? args[1] : "(no file given)"));
                        return 1;
                    }
                    // Only the file's name without its extension is sent. The .rpx is checked for
                    // existence but never read or uploaded, unlike the real tool, which loads the
                    // program onto the kit.
                    form.Add("title=" + Esc(Path.GetFileNameWithoutExtension(args[1])));
                    return Attach(Post("cafex.cgi", form), cmd);
                case "stop":
                    if (args.Contains("-hostonly"))
                        form.Add("hostonly=1");
                    reply = Post("cafex.cgi", form);
                    Console.WriteLine(reply.StartsWith("OK") ? "cafex stop: PASS" : "cafex stop: Failed, " + reply);
                    return reply.StartsWith("OK") ? 0 : 1;
                case "setbootmode":
                    form.Add("mode=" + Esc(args.Length > 1 ? args[1] : ""));
                    Console.WriteLine("cafex setbootmode: setting " + (args.Length > 1 ? args[1] : "(none)"));
                    reply = Post("cafex.cgi", form);
                    Console.WriteLine(reply.StartsWith("OK") ? "cafex setbootmode: PASS" : "cafex setbootmode: FAIL, " + reply);
                    return reply.StartsWith("OK") ? 0 : 1;
            }
            Console.WriteLine("cafex: Failed, unknown command '" + cmd + "'");
            return 2;
        }

        /// <summary>Prints the kit's log of the session just started until the session ends (or cafex is killed).</summary>
        static int Attach(string reply, string cmd)
        {
            Match started = Regex.Match(reply, @"^OK session=(\d+)");
            if (!started.Success)
            {
                Console.WriteLine("cafex " + cmd + ": Failed, " + reply);
                return 1;
            }
            for (int next = 0; ; Thread.Sleep(200))
            {
                string[] lines;
                using (var web = new WebClient { Proxy = null })
                    lines = web.DownloadString("http://" + Bridge() + "/devkit/console.cgi?session=" + started.Groups[1].Value + "&from=" + next).Split('\n');
                Match state = Regex.Match(lines[0], @"state=(\w+) next=(\d+)");
                foreach (string line in lines.Skip(1).Where(l => l.Length > 0))
                    Console.WriteLine(line);
                next = int.Parse(state.Groups[2].Value);
                if (state.Groups[1].Value != "running")
                    return 0;
            }
        }

        static int DevkitMsg(string[] args)
        {
            string message = null, port = null;
            bool verbose = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-p" && i + 1 < args.Length)
                    port = args[++i];
                else if (args[i] == "-v")
                    verbose = true;
                else if (message == null)
                    message = args[i];
            }
            if (message == null || port == null)
            {
                Console.WriteLine("usage: devkitmsg \"<message>\" [-v] -p <launch control port>");
                return 2;
            }
            string reply = Post("launch.cgi", new[] { "port=" + Esc(port), "msg=" + Esc(message) });
            if (verbose)
                Console.WriteLine("devkitmsg: sent '" + message + "' to launch control port " + port);
            Console.WriteLine(reply.StartsWith("OK") ? "devkitmsg: done" : "devkitmsg: " + reply);
            return reply.StartsWith("OK") ? 0 : 1;
        }

        // ---- getbridgeconfig and SessionManagerUtil (HostBridge.ini) -------------------------------------------------

        static Dictionary<string, string> Ini()
        {
            var ini = new Dictionary<string, string>();
            string file = Path.Combine(ExeDir, "HostBridge.ini");
            if (File.Exists(file))
                foreach (string line in File.ReadAllLines(file))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && !line.StartsWith("#"))
                        ini[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            return ini;
        }

        static int GetBridgeConfig(string[] args)
        {
            if (args.Length != 1 || args[0] != "-default")
            {
                Console.WriteLine("usage: getbridgeconfig -default");
                return 2;
            }
            Dictionary<string, string> ini = Ini();
            if (!ini.TryGetValue("DEFAULT_BRIDGE_NAME", out string name) || name.Length == 0)
            {
                Console.WriteLine("No default bridge is set.");
                return 1;
            }
            Console.WriteLine("Default bridge name: " + name);
            if (ini.TryGetValue("DEFAULT_BRIDGE_IP", out string ip))
                Console.WriteLine("Default bridge IP address: " + ip);
            return 0;
        }

        /// <summary>Prints the session's values for the keys, in order, on one line.</summary>
        static int SessionManagerUtil(string[] args)
        {
            if (args.Length < 2 || args[0] != "-p")
            {
                Console.Error.WriteLine("usage: SessionManagerUtil -p <KEY>...");
                return 2;
            }
            Dictionary<string, string> ini = Ini();
            ini["SESSION_INIFILE"] = Path.Combine(ExeDir, "HostBridge.ini");
            var values = new List<string>();
            foreach (string key in args.Skip(1))
            {
                if (!ini.TryGetValue("SESSION_" + key, out string value))
                {
                    Console.Error.WriteLine("SessionManagerUtil: no session value " + key);
                    return 1;
                }
                values.Add(value);
            }
            Console.WriteLine(string.Join(" ", values));
            return 0;
        }
    }
}
