// Stand-in for the MION image-upload device (the dev-kit disc emulator) that ImageUploader (006)
// talks to over HTTP on port 80: POST setup.cgi (bank size), POST upload.cgi (bank list and one
// bank's header fields), POST do_del_img.cgi (delete a bank), POST upload_image.cgi (multipart
// image upload), GET mion/status.cgi. It keeps its banks in memory, serves each connection on its
// own thread (HTTP/1.1 keep-alive, Expect: 100-continue) and checks a Basic login when one is sent.
//   MionDevice.exe <ip> [-banksize <GB>] [-bank <n>[:<id>]]...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace MionDevice
{
    /// <summary>One loaded bank: the fields of the master header it was uploaded with.</summary>
    public class Bank
    {
        public string IdCode = "", TitleKey = "", DiscTotal = "", HeaderFlag = "", DiscMark = "";
        public long Size;
    }

    public class Device
    {
        const long DiskBytes = 320072933888;
        const int KeptBodyBytes = 1 << 20;
        public static readonly int[] BankSizes = { 5, 9, 12, 14, 16, 18, 21, 25 };
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        public int BankSizeGB = 25;
        public readonly SortedDictionary<int, Bank> Banks = new SortedDictionary<int, Bank>();
        public string DiscState = "out";
        TcpListener listener;

        public long BankLimit => BankSizeGB * (1L << 30) + 32768;
        public int BankCount => (int)(DiskBytes / BankLimit);

        public static int Main(string[] args)
        {
            IPAddress ip;
            if (args.Length < 1 || !IPAddress.TryParse(args[0], out ip))
            {
                Console.WriteLine("usage: MionDevice.exe <ip> [-banksize <GB>] [-bank <n>[:<id>]]...");
                return 1;
            }
            var device = new Device();
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "-banksize" && BankSizes.Contains(int.Parse(args[i + 1])))
                    device.BankSizeGB = int.Parse(args[i + 1]);
                else if (args[i] == "-bank")
                {
                    string[] nv = args[i + 1].Split(new[] { ':' }, 2);
                    device.Banks[int.Parse(nv[0])] = new Bank { IdCode = nv.Length > 1 ? nv[1] : "" };
                }
                else
                {
                    Console.WriteLine("unknown or bad option: {0} {1}", args[i], args[i + 1]);
                    return 1;
                }
            }
            device.Start(ip);
            Console.WriteLine("MionDevice listening on {0}:80, bank size {1}GB, {2} banks", ip, device.BankSizeGB, device.BankCount);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public void Start(IPAddress ip, int port = 80)
        {
            listener = new TcpListener(ip, port);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        public void Stop() => listener.Stop();

        /// <summary>Reads requests off one connection until the client closes it.</summary>
        void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream s = client.GetStream();
                    IPAddress peer = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
                    string line;
                    while ((line = ReadLine(s)) != null)
                    {
                        if (line.Length == 0)
                            continue;
                        string[] request = line.Split(' ');
                        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        string h;
                        while (!string.IsNullOrEmpty(h = ReadLine(s)))
                        {
                            int colon = h.IndexOf(':');
                            if (colon > 0)
                                headers[h.Substring(0, colon).Trim()] = h.Substring(colon + 1).Trim();
                        }
                        if (h == null || request.Length < 2)
                            return;
                        string value;
                        if (headers.TryGetValue("Expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                            Send(s, "HTTP/1.1 100 Continue\r\n\r\n");
                        long length = headers.TryGetValue("Content-Length", out value) ? long.Parse(value) : 0;
                        byte[] body = ReadBody(s, length);

                        int status = 200;
                        string reply;
                        if (headers.TryGetValue("Authorization", out value) && value != Login(peer))
                        {
                            status = 403;
                            reply = "<html><body>Forbidden</body></html>\r\n";
                        }
                        else
                        {
                            reply = Handle(request[0], request[1], headers, body, length, out status);
                        }
                        byte[] bytes = Encoding.ASCII.GetBytes(reply);
                        Send(s, "HTTP/1.1 " + status + (status == 200 ? " OK" : status == 403 ? " Forbidden" : " Not Found") +
                            "\r\nContent-Type: text/html\r\nContent-Length: " + bytes.Length + "\r\nConnection: keep-alive\r\n\r\n");
                        s.Write(bytes, 0, bytes.Length);
                        Console.WriteLine("{0} {1} -> {2}{3}", request[0], request[1], status, headers.ContainsKey("Authorization") ? " (login sent)" : "");
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
            catch (Exception e)
            {
                Console.WriteLine("MionDevice: connection dropped: " + e.Message);
            }
        }

        /// <summary>The login the uploader derives: user = password = the client's IPv4 octets reversed, as hex.</summary>
        static string Login(IPAddress peer)
        {
            string id = string.Concat(peer.GetAddressBytes().Reverse().Select(b => b.ToString("x2")));
            return "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(id + ":" + id));
        }

        string Handle(string method, string target, Dictionary<string, string> headers, byte[] body, long length, out int status)
        {
            status = 200;
            string path = target.Split('?')[0];
            string form = Latin1.GetString(body, 0, Math.Min(body.Length, 4096));
            lock (Banks)
            {
                if (method == "POST" && path == "/setup.cgi")
                    return SetupPage();
                if (method == "POST" && path == "/upload.cgi")
                    return BankPage(FormInt(form, "disp_bank"));
                if (method == "POST" && path == "/do_del_img.cgi")
                {
                    int bank = FormInt(form, "bank");
                    bool had = Banks.Remove(bank);
                    return "<html><body>\r\nBank " + bank + (had ? " deleted." : " was empty.") + "\r\n</body></html>\r\n";
                }
                if (method == "POST" && path == "/upload_image.cgi")
                    return "<html><body>\r\n" + Upload(headers.TryGetValue("Content-Type", out string type) ? type : "", body, length) + "\r\n</body></html>\r\n";
                if (method == "GET" && path == "/mion/status.cgi")
                {
                    Match m = Regex.Match(target, "[?&]disc=(\\w+)");
                    if (target.Contains("operation=eject") && m.Success)
                        DiscState = m.Groups[1].Value;
                    return "<html><body>\r\ndisc=" + DiscState + "\r\n</body></html>\r\n";
                }
            }
            status = 404;
            return "<html><body>Not Found</body></html>\r\n";
        }

        static int FormInt(string form, string name)
        {
            Match m = Regex.Match(form, "(^|&)" + name + "=(-?\\d+)");
            return m.Success ? int.Parse(m.Groups[2].Value) : -1;
        }

        string SetupPage()
        {
            var sb = new StringBuilder("<html><head><title>MION setup</title></head><body>\r\n<form method=\"post\" action=\"setup.cgi\">\r\n");
            sb.Append("<select name=\"id_26\" id=\"id_26\">\r\n");
            for (int i = 0; i < BankSizes.Length; i++)
                sb.AppendFormat("<option value=\"{0}\"{1}>{2}GB</option>\r\n", i, BankSizes[i] == BankSizeGB ? " selected" : "", BankSizes[i]);
            return sb.Append("</select>\r\n</form>\r\n</body></html>\r\n").ToString();
        }

        /// <summary>The list of loaded banks, then the header fields of bank n (each row on its own line, starting with td).</summary>
        string BankPage(int n)
        {
            var sb = new StringBuilder("<html><head><title>MION upload</title></head><body>\r\n<form method=\"post\" action=\"upload.cgi\">\r\n");
            sb.Append("<select name=\"disp_bank\">\r\n");
            foreach (int b in Banks.Keys)
                sb.AppendFormat("<option value=\"{0}\"{1}>Bank {0}</option>\r\n", b, b == n ? " selected" : "");
            sb.Append("</select>\r\n</form>\r\n<table>\r\n");
            Bank bank;
            if (Banks.TryGetValue(n, out bank))
            {
                sb.Append("<td>Bank</td><td>" + n + "</td>\r\n");
                sb.Append("<td>Identification Code</td><td>" + bank.IdCode + "</td>\r\n");
                sb.Append("<td>Title Key</td><td>" + bank.TitleKey + "</td>\r\n");
                sb.Append("<td>Disc Total Number</td><td>" + bank.DiscTotal + "</td>\r\n");
                sb.Append("<td>Header Flag</td><td>" + bank.HeaderFlag + "</td>\r\n");
                sb.Append("<td>Disc Mark</td><td>" + bank.DiscMark + "</td>\r\n");
                sb.Append("<td>Size</td><td>" + bank.Size + "</td>\r\n");
            }
            return sb.Append("</table>\r\n</body></html>\r\n").ToString();
        }

        /// <summary>Takes the bank number and the MION.BIN payload out of the multipart body and fills the bank
        /// from the payload's master header.</summary>
        string Upload(string contentType, byte[] body, long length)
        {
            Match b = Regex.Match(contentType, "boundary=(\\S+)");
            string text = Latin1.GetString(body);
            Match bankField = Regex.Match(text, "name=\"bankno\"\r\n\r\n(-?\\d+)\r\n");
            int fileHead = text.IndexOf("filename=\"", StringComparison.Ordinal);
            int start = fileHead < 0 ? -1 : text.IndexOf("\r\n\r\n", fileHead, StringComparison.Ordinal);
            if (!b.Success || !bankField.Success || start < 0)
                return "Error: malformed upload request";
            start += 4;
            long size = length - start - ("\r\n--" + b.Groups[1].Value + "--\r\n").Length;
            int n = int.Parse(bankField.Groups[1].Value);
            if (n < 0 || n >= BankCount)
                return "Error: bank " + n + " is out of range";
            if (size > BankLimit)
                return "Error: image larger than the bank";
            if (size < 0x10000 || !(text.Substring(start, 3) == "Wii" || text.Substring(start, 4) == "CAFE"))
                return "Error: no master header";
            Banks[n] = new Bank
            {
                IdCode = Ascii(body, start, 8),
                TitleKey = string.Join(" ", body.Skip(start + 0x810).Take(16).Select(x => x.ToString("X2"))),
                DiscTotal = ((body[start + 0x844] >> 4) * 10 + (body[start + 0x844] & 0x0f)).ToString(),
                HeaderFlag = body[start + 0x845].ToString("X") + body[start + 0x846].ToString("X"),
                DiscMark = Ascii(body, start + 0x854, 0x14),
                Size = size
            };
            return "Upload Complete";
        }

        static string Ascii(byte[] data, int offset, int count) =>
            new string(data.Skip(offset).Take(count).TakeWhile(x => x != 0).Where(x => x >= 0x20 && x < 0x7f && x != '<' && x != '>').Select(x => (char)x).ToArray());

        static string ReadLine(Stream s)
        {
            var sb = new StringBuilder();
            int c;
            while ((c = s.ReadByte()) >= 0)
            {
                if (c == '\n')
                    return sb.ToString().TrimEnd('\r');
                sb.Append((char)c);
            }
            return sb.Length > 0 ? sb.ToString() : null;
        }

        /// <summary>Reads the whole body and keeps its first MiB (enough for the form fields and a master header).</summary>
        static byte[] ReadBody(Stream s, long length)
        {
            var kept = new MemoryStream();
            byte[] buf = new byte[65536];
            while (length > 0)
            {
                int got = s.Read(buf, 0, (int)Math.Min(buf.Length, length));
                if (got <= 0)
                    throw new IOException("connection closed in the body");
                if (kept.Length < KeptBodyBytes)
                    kept.Write(buf, 0, (int)Math.Min(got, KeptBodyBytes - kept.Length));
                length -= got;
            }
            return kept.ToArray();
        }

        static void Send(Stream s, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            s.Write(bytes, 0, bytes.Length);
        }
    }
}
