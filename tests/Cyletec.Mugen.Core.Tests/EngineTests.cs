using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyletec.Mugen;
using Cyletec.NDI.Infrastructure.IO;
using Cyletec.NDI.Infrastructure.Startup;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.Utilities;
using Cyletec.Zarf;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Unity;
using Unity.Lifetime;
using Xunit;

/// <summary>
/// The engine jobs through the container the program builds (InstallerModule on the base services),
/// with the NDI data folder (recorder, tracking, zarf copies) in a temp folder.
/// </summary>
public class EngineTests : IDisposable
{
    static readonly string DataHome = Path.Combine(Path.GetTempPath(), "mugen-core-tests-" + Guid.NewGuid().ToString("N"));

    static EngineTests()
    {
        // LocalApplicationData (where the recorder, tracking and zarf copies live) follows XDG_DATA_HOME under Mono.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
        Environment.SetEnvironmentVariable("LOCALAPPDATA", DataHome);
    }

    readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mugen-engine-" + Guid.NewGuid().ToString("N"))).FullName;
    public void Dispose() => Directory.Delete(root, true);

    string P(params string[] parts) => Path.Combine(new[] { root }.Concat(parts).ToArray());

    class Dispatcher : IMessageDispatcher
    {
        public readonly List<string> Shown = new List<string>();
        public Task<PopupResult> Show(string title, string message, PopupButtons buttons, PopupIcon icon, int id = 0) { Shown.Add(message); return Task.FromResult(PopupResult.OK); }
        public Task<PopupResult> ShowError(string message, int id = 0) => Show(null, message, PopupButtons.OK, PopupIcon.Error);
        public Task<PopupResult> ShowError(Exception ex, int id = 0) => Show(null, ex.Message, PopupButtons.OK, PopupIcon.Error);
        public Task<PopupResult> ShowMessageWithSubMessages(string title, string message, IEnumerable<MessageWithSubMessagesPopup.SubMessage> subMessages, PopupButtons buttons, PopupIcon icon) => Show(title, message, buttons, icon);
        public Task<PopupResult> ShowMessageWithSubMessages(string title, string message, IEnumerable<MessageWithSubMessagesPopup.SubMessage> subMessages, IEnumerable<PopupButton> buttons, PopupIcon icon) => Show(title, message, PopupButtons.OK, icon);
        public Task<string> GetDirectoryAsync() => Task.FromResult<string>(null);
        public void Log(string message) { }
        public void RegisterInterceptor(int id, Func<string, PopupResult> action) { }
    }

    static IUnityContainer Services()
    {
        var c = new UnityContainer();
        c.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
        c.RegisterType<ISpecialFolders, SpecialFolders>();
        c.RegisterType<IFileSystem, FileSystem>();
        c.UseSettings();
        c.RegisterType<TabMaker>(new ContainerControlledLifetimeManager());
        c.RegisterType<INDIComponentManager, NDIComponentManager>(new ContainerControlledLifetimeManager());
        c.RegisterType<IApplicationContext, ApplicationContext>(new ContainerControlledLifetimeManager());
        c.RegisterType<ISessionManager, SessionManager>(new ContainerControlledLifetimeManager());
        c.RegisterType<IStartupNotifications, StartupNotifications>(new ContainerControlledLifetimeManager());
        c.RegisterInstance<IMessageDispatcher>(new Dispatcher());
        new InstallerModule(c);
        return c;
    }

    /// <summary>
    /// A package whose install copies deploy-bin into its install directory and whose uninstall
    /// removes the copied (tracked) files.
    /// </summary>
    string Package(string name, string version, string installDir, string payload)
    {
        string dir = P(name + "-" + version);
        Series1Zarf.CreateNewZarfOutlineOnFileSystem(dir);
        File.Delete(Path.Combine(dir, "deploy-bin", "replace_me.txt"));
        File.WriteAllText(Path.Combine(dir, "deploy-bin", "tool.txt"), payload);

        string meta = Path.Combine(dir, "ndi-metadata.json");
        var jm = JObject.Parse(File.ReadAllText(meta));
        jm["about"]["family"]["key"] = name;
        jm["about"]["family"]["department"] = "Tests";
        jm["about"]["release"]["version"] = version;
        jm["about"]["release"]["name"] = new JObject { ["en"] = name };
        File.WriteAllText(meta, jm.ToString());

        string insns = Path.Combine(dir, "deploy-logic", "ndi-instructions.json");
        var ji = JObject.Parse(File.ReadAllText(insns));
        ji["installDirectory"] = installDir;
        ji["install"]["commandList"] = JArray.Parse("[{ 'handler': 'Internal-Parser', 'cmdSpecifier': 'replacementCopy', 'cmdArgs': ['{fulldir-deploy-bin}', '{release-installdir}'] }]");
        ji["install"]["postInstallText"] = new JObject { ["en"] = name + " is ready" };
        ji["uninstall"]["commandList"] = JArray.Parse("[{ 'handler': 'Internal-Parser', 'cmdSpecifier': 'uninstallCopiedFiles', 'cmdArgs': [] }]");
        File.WriteAllText(insns, ji.ToString());

        string rollback = Path.Combine(dir, "deploy-logic", "ndi-rollback.json");
        var jr = JObject.Parse(File.ReadAllText(rollback));
        jr["sigUnchanged"] = JArray.Parse("[{ 'filename': '{release-installdir}/tool.txt', 'signature': '0.0' }]");
        File.WriteAllText(rollback, jr.ToString());

        string zarf = P("packages", name + "-" + version + ".zarf");
        Directory.CreateDirectory(P("packages"));
        Series1Zarf.CreateNewZarfFromExistingDirectory(zarf, dir, false);
        return zarf;
    }

    [Fact]
    public async Task InstallZarf_InstallsLocalPackageIntoFolder()
    {
        var services = Services();
        var engine = services.Resolve<ISessionManager>().Disconnected.CreateInstallerEngine();
        var messages = new List<string>();

        await engine.InstallOneZarfAsync(Package("Tool", "1.0.0", "Tool", "payload"), P("target"), new Progress<string>(messages.Add), null);

        Assert.Equal("payload", File.ReadAllText(P("target", "Tool", "tool.txt")));
    }
}
