using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MionDevice;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImageUploader.Tests
{
    /// <summary>One stand-in device on 127.0.0.1:80 for all tests (25 GB banks: banks 0..10).</summary>
    public class DeviceFixture : IDisposable
    {
        public readonly Device Device = new Device();
        /// <summary>
        /// Started in the constructor, so the device is listening before any test of the collection
        /// runs.
        /// </summary>
        public DeviceFixture() => Device.Start(IPAddress.Loopback);
        public void Dispose() => Device.Stop();
    }

    /// <summary>
    /// Every test class marked with this collection name shares the one DeviceFixture instance.
    /// </summary>
    [CollectionDefinition("device")]
    public class DeviceCollection : ICollectionFixture<DeviceFixture> { }

    /// <summary>Runs ImageUploader.exe under Mono (Main ends in Environment.Exit) against the stand-in.</summary>
    [Collection("device")]
    public class ImageUploaderTests : IDisposable
    {
        readonly Device device;
        /// <summary>
        /// A fresh GUID folder per test instance; it also serves as the uploader's working
        /// directory.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "iu-" + Guid.NewGuid().ToString("N"));

        public ImageUploaderTests(DeviceFixture fixture)
        {
            device = fixture.Device;
            // Banks is cleared under its lock, as every access here is, so each test starts with
            // an empty device even though the device outlives the test.
            lock (device.Banks)
                device.Banks.Clear();
            Directory.CreateDirectory(dir);
        }

        public void Dispose() => Directory.Delete(dir, true);

        (int code, string output) Run(params string[] args)
        {
            // The exe is expected beside the test assembly in the base directory.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ImageUploader.exe");
            // Each argument is wrapped in quotes so a path with spaces stays a single argument.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = dir,
            };
            // MONO_IOMAP=all makes Mono's file access map Windows-style paths, ignoring case and
            // accepting backslashes.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(start))
            {
                // Standard output is read to the end before waiting, because a full pipe buffer
                // would otherwise block the child and the wait.
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000), "ImageUploader did not end");
                // On Unix an exit code arrives as 0..255, so the sbyte cast restores negative
                // codes: 254 becomes -2.
                return ((sbyte)p.ExitCode, output);
            }
        }

        Bank BankOf(int n)
        {
            // Returns null when the device holds nothing at bank n, which the tests use to show
            // that a bank was never written or was deleted.
            lock (device.Banks)
                return device.Banks.TryGetValue(n, out Bank b) ? b : null;
        }

        /// <summary>A file with an old 0x8000-byte image header (id, title key, BCD disc count, flag, mark), then data.</summary>
        string PaddedImage(string name, int dataBytes)
        {
            // Apart from the id at offset 0 and the byte at 0x844, the buffer stays zero,
            // including all of the data after the header.
            var b = new byte[0x8000 + dataBytes];
            Put(b, 0, "ABCD0001");
            b[0x844] = 0x12;
            return Write(name, b);
        }

        /// <summary>A folder with masterheader.bin (signature sig) naming one 64 KiB file part0.bin.</summary>
        string MasterFolder(string name, string sig = "Wii U")
        {
            string folder = Path.Combine(dir, name);
            Directory.CreateDirectory(folder);
            var h = new byte[0x10000];
            Put(h, 0, sig);
            Put(h, 0x854, "MARK-MASTER");
            h[0x844] = 0x01;
            h[0x1000] = 0x20; // address 0x20 * 2 KiB
            h[0x1004] = 2;    // size 2 * 32 KiB
            Put(h, 0x4000, "part0.bin");
            File.WriteAllBytes(Path.Combine(folder, "masterheader.bin"), h);
            // part0.bin is 64 KiB, matching the size field of 2 × 32 KiB.
            File.WriteAllBytes(Path.Combine(folder, "part0.bin"), new byte[0x10000]);
            return folder;
        }

        /// <summary>
        /// The ASCII bytes are copied without a terminator, and the rest of the buffer keeps its
        /// zeros.
        /// </summary>
        static void Put(byte[] b, int at, string s) => Encoding.ASCII.GetBytes(s).CopyTo(b, at);

        string Write(string name, byte[] bytes)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        string Wumad()
        {
            string mh = MasterFolder("content");
            string path = Path.Combine(dir, "game.wumad");
            using (var zip = new Ionic.Zip.ZipFile())
            {
                // The empty directory path puts each file at the root of the zip, not in a folder.
                zip.AddFile(Path.Combine(mh, "masterheader.bin"), "");
                zip.AddFile(Path.Combine(mh, "part0.bin"), "");
                zip.AddEntry("res.appxml.bin", "<app><os_version>0005001010008000</os_version></app>");
                zip.Save(path);
            }
            return path;
        }

        [Fact]
        public void BankInfo_lists_loaded_banks()
        {
            lock (device.Banks)
                device.Banks[3] = new Bank { IdCode = "ABCD0001", DiscTotal = "2" };
            var (code, output) = Run("-ip", "127.0.0.1", "-bankinfo");
            Assert.Equal(0, code);
            Assert.Contains("MaxBankNum : 10", output);
            Assert.Contains("3 : ABCD0001 :  : 2 :  : ", output);
        }

        [Fact]
        public void Delete_empties_the_bank()
        {
            lock (device.Banks)
                device.Banks[3] = new Bank();
            var (code, output) = Run("-ip", "127.0.0.1", "-delete", "3");
            Assert.Equal(0, code);
            Assert.Contains("Done.", output);
            Assert.Null(BankOf(3));
        }

        [Fact]
        public void Delete_out_of_range_is_refused()
        {
            // Bank 11 is one past the last bank the device offers, so the run exits with 1.
            var (code, output) = Run("-ip", "127.0.0.1", "-delete", "11");
            Assert.Equal(1, code);
            Assert.Contains("BankNum is out of range.", output);
        }

        [Fact]
        public void Upload_padded_image_sends_generated_header()
        {
            // The image has 100000 bytes of data after its 0x8000-byte old header.
            var (code, output) = Run("-ip", "127.0.0.1", "-upload", "1", PaddedImage("game.img", 100000));
            Assert.Equal(0, code);
            Assert.Contains("ABCD0001 : ", output);
            Assert.Contains("ImageUplaoder: Done.", output);
            Assert.Equal("Wii U", BankOf(1).IdCode);
            // The 100000 data bytes round up to four 32 KiB blocks (131072 = 0x20000), following a
            // 0x10000-byte header.
            Assert.Equal(0x10000 + 0x20000, BankOf(1).Size); // header + data padded to 32 KiB
        }

        [Fact]
        public void Upload_folder_sends_its_master_header_and_files()
        {
            var (code, output) = Run("-ip", "127.0.0.1", "-upload", "2", MasterFolder("mh"));
            Assert.Equal(0, code);
            Assert.Equal("MARK-MASTER", BankOf(2).DiscMark);
            // masterheader.bin (0x10000) plus part0.bin (0x10000) make the 0x20000 the bank holds.
            Assert.Equal(0x20000, BankOf(2).Size);
        }

        [Fact]
        public void Upload_read_only_folder_is_taken_as_a_folder()
        {
            var folder = new DirectoryInfo(MasterFolder("mh"));
            // The read-only flag is cleared again in finally, so the recursive delete in Dispose
            // isn't blocked.
            folder.Attributes |= FileAttributes.ReadOnly;
            try
            {
                var (code, output) = Run("-ip", "127.0.0.1", "-upload", "2", folder.FullName);
                Assert.Equal(0, code);
                Assert.Equal("MARK-MASTER", BankOf(2).DiscMark);
            }
            finally
            {
                folder.Attributes &= ~FileAttributes.ReadOnly;
            }
        }

        [Fact]
        public void Upload_master_header_file()
        {
            var (code, output) = Run("-ip", "127.0.0.1", "-upload", "4", Path.Combine(MasterFolder("mh"), "masterheader.bin"));
            Assert.Equal(0, code);
            Assert.Contains("is a master image header file", output);
            Assert.Equal("1", BankOf(4).DiscTotal);
        }

        [Fact]
        public void Upload_with_header_file_skips_the_old_header()
        {
            string header = Write("hdr.bin", new byte[0x8000]);
            string image = Write("data.img", new byte[70000]);
            var (code, output) = Run("-ip", "127.0.0.1", "-upload", "5", "-h:" + header, image);
            Assert.Equal(0, code);
            // All 70000 bytes of the image are sent as data, rounding up to three 32 KiB blocks
            // (98304 = 0x18000), after a 0x10000-byte header.
            Assert.Equal(0x10000 + 0x18000, BankOf(5).Size);
        }

        [Fact]
        public void Upload_wumad_extracts_and_uploads()
        {
            // -tmp points extraction at the test's own folder, so the extracted files go when it
            // is deleted.
            var (code, output) = Run("-ip", "127.0.0.1", "-upload", "6", Wumad(), "-tmp", dir);
            Assert.Equal(0, code);
            Assert.Contains("App built with DEBUG OS.", output);
            Assert.Contains("127.0.0.1 106 -s 2", output); // the mionps.exe call (absent here)
            Assert.Equal("MARK-MASTER", BankOf(6).DiscMark);
        }

        [Fact]
        public void Wumad_to_0_0_0_0_only_extracts()
        {
            var (code, output) = Run("-ip", "0.0.0.0", "-upload", "6", Wumad(), "-tmp", dir);
            Assert.Equal(0, code);
            Assert.Contains("WUMAD file extraction complete.", output);
            Assert.True(File.Exists(Path.Combine(dir, "NHBImageUploader", "part0.bin")));
            Assert.Null(BankOf(6));
        }

        [Fact]
        public void Timeout_option_sets_the_upload_wait()
        {
            var (code, output) = Run("-ip", "127.0.0.1", "-upload", "7", PaddedImage("game.img", 10), "-timeout", "60");
            Assert.Equal(0, code);
            Assert.Contains("Upload Timeout seconds : 60", output);
        }

        [Fact]
        public void Upload_to_bank_out_of_range_is_refused()
        {
            var (code, output) = Run("-ip", "127.0.0.1", "-upload", "11", PaddedImage("game.img", 10));
            Assert.Equal(1, code);
            Assert.Contains("BankNum is out of range.", output);
        }

        [Fact]
        public void Folder_without_master_header_is_refused()
        {
            Directory.CreateDirectory(Path.Combine(dir, "empty"));
            var (code, output) = Run("-ip", "127.0.0.1", "-upload", "1", Path.Combine(dir, "empty"));
            // This test sees -2 only because Run casts the exit code to sbyte.
            Assert.Equal(-2, code);
            Assert.Contains("incorrect master header", output);
        }

        [Fact]
        public void Master_header_with_bad_id_is_refused()
        {
            // A master header whose signature is "CAFE" is refused before anything is written, so
            // bank 1 stays empty.
            var (code, output) = Run("-ip", "127.0.0.1", "-upload", "1", MasterFolder("mh", "CAFE"));
            Assert.Equal(1, code);
            Assert.Contains("Bad Master Header Id: [CAFE]", output);
            Assert.Null(BankOf(1));
        }

        [Fact]
        public void Upload_past_its_timeout_fails()
        {
            // A 4 MiB image (4 << 20 bytes) can't finish within a 0-second timeout; the message
            // gives the limit in milliseconds.
            var (code, output) = Run("-ip", "127.0.0.1", "-upload", "1", PaddedImage("game.img", 4 << 20), "-timeout", "0");
            Assert.Equal(1, code);
            Assert.Contains("Timeout of 0ms was exceeded", output);
        }
    }
}
