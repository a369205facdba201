/*
 * Sets up the whole session that the "kit" test collection shares. The static constructor sends
 * the per-user data folders into a temp Root. The instance constructor runs layout.sh, starts two
 * DevkitBridge processes, builds the Unity container with the plug-ins, and saves a recorder
 * environment "dev". ReadBridge and WriteBridge talk to a bridge's parameter space over TCP, and
 * Dispose stops both bridges and deletes Root. The assembly attribute turns off parallel tests, so
 * only one test at a time uses the bridges and the changed environment variables.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using Cyletec.Mugen;
using Cyletec.NDI.Infrastructure.IO;
using Cyletec.NDI.Infrastructure.Startup;
using Cyletec.NDI.PluginInterfaces;
using Cyletec.NDI.Plugins.NX;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.Utilities;
using Prism.Events;
using Unity;
using Unity.Lifetime;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The stand-ins for a whole session: the vendor tools laid out by stubs/DevkitTools/layout.sh in a temp folder (one
/// recorder environment "dev" holding the Switch SDK and the Cafe SDK), a Wii U bridge on 127.0.0.3 and a Switch
/// bridge on 127.0.0.4 (stubs/DevkitBridge, as root), and the container the programs build, with the plug-ins loaded.
/// </summary>
public class Kit : IDisposable
{
    public const string WiiUIp = "127.0.0.3", NXIp = "127.0.0.4";
    /// <summary>
    /// Root is static so the static constructor, the static bridge helpers and every instance share
    /// one folder name for the whole test run.
    /// </summary>
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "hw-tests-" + Guid.NewGuid().ToString("N"));
    public readonly string EnvDir = Path.Combine(Root, "envs", "dev"), Tools = Path.Combine(Root, "bridge-tools");
    public readonly IUnityContainer Services;
    readonly Process[] bridges;

    /// <summary>
    /// Runs before the first use of Kit, so the data folders under both variable names already
    /// point inside Root when the constructor resolves services.
    /// </summary>
    static Kit()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(Root, "data"));
    }

    public Kit()
    {
        string bin = AppDomain.CurrentDomain.BaseDirectory;
        Environment.SetEnvironmentVariable("MION_BRIDGE_TOOLS", Tools);
        // Runs layout.sh with the environment folder, the tools folder, the cafe folder, "bridge"
        // and the Wii U address. The two variables set below go only to the script's process.
        var layout = new ProcessStartInfo("sh", $"\"{Path.Combine(bin, "layout.sh")}\" \"{EnvDir}\" \"{Tools}\" \"{Path.Combine(EnvDir, "cafe")}\" bridge {WiiUIp}")
        { UseShellExecute = false, RedirectStandardOutput = true };
        layout.EnvironmentVariables["DEVKITTOOLS_EXE"] = Path.Combine(bin, "DevkitTools.exe");
        layout.EnvironmentVariables["IMAGEUPLOADER_DIR"] = bin;
        using (Process p = Process.Start(layout))
        {
            // Reads stdout to the end before waiting, so the script cannot block on a full pipe.
            p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }

        // The second slot stays null until the Switch bridge starts. If that start throws, the Wii
        // U bridge is killed and the error rethrown, so no bridge process is left running.
        bridges = new[] { Bridge(WiiUIp, "-type", "wiiu", "-name", "wiiu-kit", "-sdk", "2.12.1"), null };
        try
        {
            bridges[1] = Bridge(NXIp, "-type", "nx", "-name", "nx-kit", "-serial", "XAW00000000001");
        }
        catch (Exception)
        {
            bridges[0].Kill();
            throw;
        }

        var c = new UnityContainer();
        // Objects registered with ContainerControlledLifetimeManager are single instances for the
        // whole container.
        c.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
        c.RegisterType<ISpecialFolders, SpecialFolders>();
        c.RegisterType<IFileSystem, FileSystem>();
        c.UseSettings();
        c.RegisterType<INDIComponentManager, NDIComponentManager>(new ContainerControlledLifetimeManager());
        c.RegisterType<IApplicationContext, ApplicationContext>(new ContainerControlledLifetimeManager());
        c.RegisterType<ISessionManager, SessionManager>(new ContainerControlledLifetimeManager());
        c.RegisterType<IStartupNotifications, StartupNotifications>(new ContainerControlledLifetimeManager());
        // Dialogs are answered without any UI.
        c.RegisterInstance<IMessageDispatcher>(new NoDialogs());
        new InstallerModule(c);
        c.RegisterType<IHardwareEngine, HardwareEngine>(new ContainerControlledLifetimeManager());
        Services = c;

        var env = c.Resolve<EnvironmentInfo>();
        env.Name = "dev";
        // The environment's Root is the envs folder, the parent of EnvDir.
        env.Root = Path.GetDirectoryName(EnvDir);
        var recorder = c.Resolve<IRecorder>();
        recorder.AddEnvironment(env);
        // The recorder must save the environment to disk before the programs read it.
        Assert.True(recorder.Save());

        // The plug-in assemblies are referenced here, so they are loaded before PlatformServices looks.
        Assert.NotNull(typeof(NXPlugin).Assembly.Location + typeof(WiiUMugenPlugin).Assembly.Location);
        PlatformServices.Initialize(c.Resolve<IApplicationContext>());
    }

    static Process Bridge(string ip, params string[] args)
    {
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DevkitBridge.exe");
        // Runs DevkitBridge.exe under mono with the address first. Its stdout is redirected so
        // that readiness can be seen.
        var start = new ProcessStartInfo("mono", $"\"{exe}\" {ip} {string.Join(" ", args)}") { UseShellExecute = false, RedirectStandardOutput = true };
        Process p = Process.Start(start);
        var ready = new System.Threading.ManualResetEventSlim();
        // The handler is attached before BeginOutputReadLine, so the first line is not missed. A
        // line that starts with "DevkitBridge" marks the bridge as ready.
        p.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("DevkitBridge")) ready.Set(); };
        p.BeginOutputReadLine();
        // Waits up to 20000 ms. A bridge that is not ready by then is killed, and the start fails.
        if (!ready.Wait(20000))
        {
            p.Kill();
            throw new InvalidOperationException("DevkitBridge did not start on " + ip);
        }
        return p;
    }

    /// <summary>The bridge's parameter-space reply (TCP 7978): firmware at 12..14, SDK at 0x104..0x106, boot mode at 0x109.</summary>
    public static byte[] ReadBridge(string ip)
    {
        using (var client = new TcpClient(ip, 7978))
        {
            NetworkStream s = client.GetStream();
            // Eight zero bytes make the read request.
            s.Write(new byte[8], 0, 8);
            var r = new byte[1024];
            int got = 0, n;
            // Reads until the 1024-byte buffer is full or the bridge closes the stream. Bytes that
            // were never received stay zero.
            while (got < r.Length && (n = s.Read(r, got, r.Length - got)) > 0)
                got += n;
            return r;
        }
    }

    /// <summary>Writes one byte of the bridge's parameter space (what the mionps tool does).</summary>
    public static void WriteBridge(string ip, int offset, byte value)
    {
        using (var client = new TcpClient(ip, 7978))
        {
            NetworkStream s = client.GetStream();
            // The request is command 1, the offset as two little-endian bytes, the value, then
            // four zeros. For example, offset 0x104 becomes bytes 0x04 and 0x01.
            s.Write(new byte[] { 1, (byte)offset, (byte)(offset >> 8), value, 0, 0, 0, 0 }, 0, 8);
            // Reads the reply and discards it.
            s.Read(new byte[1024], 0, 1024);
        }
    }

    public void Dispose()
    {
        foreach (Process p in bridges)
        {
            // Every slot is non-null here, because the constructor throws before returning if
            // either bridge fails to start.
            p.Kill();
            p.WaitForExit();
        }
        // An IOException while deleting the folder is ignored, so Dispose still finishes.
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }

    /// <summary>
    /// Every dialog resolves to OK, the directory picker returns null, and logging and interceptors
    /// do nothing.
    /// </summary>
    class NoDialogs : IMessageDispatcher
    {
        public System.Threading.Tasks.Task<PopupResult> Show(string title, string message, PopupButtons buttons, PopupIcon icon, int id = 0) => System.Threading.Tasks.Task.FromResult(PopupResult.OK);
        public System.Threading.Tasks.Task<PopupResult> ShowError(string message, int id = 0) => Show(null, message, PopupButtons.OK, PopupIcon.Error);
        public System.Threading.Tasks.Task<PopupResult> ShowError(Exception ex, int id = 0) => Show(null, ex.Message, PopupButtons.OK, PopupIcon.Error);
        public System.Threading.Tasks.Task<PopupResult> ShowMessageWithSubMessages(string title, string message, System.Collections.Generic.IEnumerable<MessageWithSubMessagesPopup.SubMessage> subMessages, PopupButtons buttons, PopupIcon icon) => Show(title, message, buttons, icon);
        public System.Threading.Tasks.Task<PopupResult> ShowMessageWithSubMessages(string title, string message, System.Collections.Generic.IEnumerable<MessageWithSubMessagesPopup.SubMessage> subMessages, System.Collections.Generic.IEnumerable<PopupButton> buttons, PopupIcon icon) => Show(title, message, PopupButtons.OK, icon);
        public System.Threading.Tasks.Task<string> GetDirectoryAsync() => System.Threading.Tasks.Task.FromResult<string>(null);
        public void Log(string message) { }
        public void RegisterInterceptor(int id, Func<string, PopupResult> action) { }
    }
}

/// <summary>
/// Ties the "kit" collection to one Kit that xUnit creates before the collection's first test and
/// disposes after its last.
/// </summary>
[CollectionDefinition("kit")]
public class KitCollection : ICollectionFixture<Kit> { }
