/*
 * Runs the installer engine end to end against real folders and checks the results on disk, in the
 * recorder and in the messages shown. Each test builds the container with Services, makes zarf
 * packages in a cache folder under its own temp root with Package, and gets an engine from the
 * disconnected session, from OfflineEngine or from a child container with a server. It then
 * selects releases or family actions, runs the engine and asserts on release statuses, installed
 * files and recovery data. The cache location must be set before an offline engine is made,
 * because that engine's manifest comes from the cache. A test reopens an environment by passing
 * its id to a fresh OfflineEngine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyletec.Mugen;
using Cyletec.NDI.Runtime;
using Cyletec.NDI.UI.Dialogs;
using Unity;
using Xunit;

/// <summary>
/// The test classes that use the NDI data folder run one after another, sharing it.
/// </summary>
[CollectionDefinition("NDI data")]
public class NdiData : ICollectionFixture<NdiDataFolder> { }

/// <summary>
/// The engine jobs through the container the program builds (the composition root, then the modules),
/// signed in to the Offline server of a cache folder made in the test, with the NDI data folder
/// (recorder, tracking, zarf copies) in a temp folder.
/// </summary>
[Collection("NDI data")]
public class EngineTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own uniquely named folder;
    /// the "N" format gives 32 hex digits with no hyphens.
    /// </summary>
    readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mugen-engine-" + Guid.NewGuid().ToString("N"))).FullName;
    /// <summary>
    /// Deletes the whole tree recursively: cache, server, environments and exported files.
    /// </summary>
    public void Dispose() => Directory.Delete(root, true);

    public EngineTests()
    {
        // Each test starts with no recorder, tracking or zarf copies.
        NdiDataFolder.ClearEnvironments();
    }

    /// <summary>
    /// Joins the parts under the root: P("envs", "Env1", "Tool") gives root\envs\Env1\Tool, and P()
    /// gives the root itself.
    /// </summary>
    string P(params string[] parts) => Path.Combine(new[] { root }.Concat(parts).ToArray());

    /// <summary>
    /// Keeps every popup message and answers OK at once, so a run never waits on a user.
    /// </summary>
    class Dispatcher : IMessageDispatcher
    {
        public readonly List<string> Shown = new List<string>();
        /// <summary>
        /// Every other member funnels into this one, so Shown holds the messages from all popup
        /// kinds.
        /// </summary>
        public Task<PopupResult> Show(string title, string message, PopupButtons buttons, PopupIcon icon, int id = 0) { Shown.Add(message); return Task.FromResult(PopupResult.OK); }
        public Task<PopupResult> ShowError(string message, int id = 0) => Show(null, message, PopupButtons.OK, PopupIcon.Error);
        public Task<PopupResult> ShowError(Exception ex, int id = 0) => Show(null, ex.Message, PopupButtons.OK, PopupIcon.Error);
        public Task<PopupResult> ShowMessageWithSubMessages(string title, string message, IEnumerable<MessageWithSubMessagesPopup.SubMessage> subMessages, PopupButtons buttons, PopupIcon icon) => Show(title, message, buttons, icon);
        /// <summary>
        /// This overload ignores the given buttons and passes OK.
        /// </summary>
        public Task<PopupResult> ShowMessageWithSubMessages(string title, string message, IEnumerable<MessageWithSubMessagesPopup.SubMessage> subMessages, IEnumerable<PopupButton> buttons, PopupIcon icon) => Show(title, message, PopupButtons.OK, icon);
        /// <summary>
        /// Returns null for any folder request.
        /// </summary>
        public Task<string> GetDirectoryAsync() => Task.FromResult<string>(null);
        public void Log(string message) { }
        public void RegisterInterceptor(int id, Func<string, PopupResult> action) { }
    }

    /// <summary>
    /// Report adds to the list directly on the calling thread, so the messages are all there once
    /// the awaited call returns.
    /// </summary>
    class Messages : List<string>, IProgress<string>
    {
        public void Report(string value) => Add(value);
    }

    /// <summary>
    /// The container as NDICmd builds it (008 GlobalAppState): the composition root, the front end's
    /// message dispatcher (here one that keeps the messages), then the modules.
    /// </summary>
    internal static IUnityContainer Services()
    {
        var c = Bootstrapper.ConfigureUnity(null, MouseService.None);
        // An instance registration makes every resolve return this same object, which is why a
        // test can cast the resolved dispatcher back to Dispatcher and read Shown.
        c.RegisterInstance<IMessageDispatcher>(new Dispatcher());
        return c.UseModules();
    }

    /// <summary>
    /// A package in the cache folder (packages), with the manifest.xml made from the cache anew.
    /// </summary>
    string Package(string name, string version, string compatibleWith = null) => OfflineCache.Package(P("packages"), name, version, compatibleWith);

    /// <summary>
    /// The package is passed by path to an engine from the disconnected session, so no cache
    /// location is set here.
    /// </summary>
    [Fact]
    public async Task InstallZarf_InstallsLocalPackageIntoFolder()
    {
        var services = Services();
        var engine = services.Resolve<ISessionManager>().Disconnected.CreateInstallerEngine();
        var messages = new Messages();

        await engine.InstallOneZarfAsync(Package("Tool", "1.0.0"), P("target"), messages, null);

        // The package's file lands in a folder named after the package, and its text is the
        // package name and version.
        Assert.Equal("Tool 1.0.0", File.ReadAllText(P("target", "Tool", "tool.txt")));
        Assert.Contains("Tool is ready", messages);
    }

    [Fact]
    public async Task LegacyInstall_WithoutEnvironment_ExtractsIntoInstallRoot()
    {
        var services = Services();
        // A one-release manifest parsed in place: a family that refers to the release by
        // ModelTests.ToolId, and the release itself with a single piece, tool.txt, and the install
        // folder Tool.
        var release = services.Resolve<IManifestParser>().ParseFromString(
            "<Manifest SchemaVersion='13' Name='tests'><Family Id='aaaaaaaa-0000-0000-0000-000000000002' Name='Tool' Order='1'><ReleaseRef Id='" + ModelTests.ToolId + "'/></Family>" +
            "<Release Id='" + ModelTests.ToolId + "' Name='Tool' Version='1.0.0' InstallDir='Tool' PackagingFormat='0'><Piece Name='tool.txt'/></Release></Manifest>").Releases.Single();
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(P("source")).FullName, "tool.txt"), "Tool 1.0.0");
        // The factory picks the installer from the release; SourcePath and InstallRoot are set
        // before InstallAsync, which reads the piece from the source folder.
        var installer = services.Resolve<IInstallerFactory>().CreateCompatibleInstance(release);
        installer.SourcePath = P("source");
        installer.InstallRoot = P("target");

        await installer.InstallAsync(release, System.Threading.CancellationToken.None);

        Assert.Equal("Tool 1.0.0", File.ReadAllText(P("target", "Tool", "tool.txt")));
    }

    /// <summary>
    /// An engine as the program makes it after signing in to the Offline server: the manifest is
    /// the cache's manifest.xml, joined with the recorder; no server to download from.
    /// </summary>
    static async Task<IInstallerEngine> OfflineEngine(IUnityContainer services, Guid? environmentId = null)
    {
        var sessions = services.Resolve<ISessionManager>();
        var session = sessions.CreateSession();
        await session.StartAsync(new ServerConfiguration { AuthenticationMode = AuthenticationMode.Offline }, null, null);
        sessions.Current = session;
        var engine = session.CreateInstallerEngine();
        if (environmentId.HasValue)
        {
            // ThrowIfFailure turns a failed switch into an exception, so a test stops here rather
            // than running in no environment.
            engine.SetEnvironment(engine.ActiveContext.Environments[environmentId.Value]).ThrowIfFailure();
        }
        return engine;
    }

    /// <summary>
    /// Single throws when no release or more than one matches, so a missing or duplicated package
    /// fails the test at this point.
    /// </summary>
    IRelease Release(IInstallerEngine engine, string name, string version = "1.0.0") =>
        engine.ActiveContext.Releases.Single(r => r.Name == name && r.Version == version);

    /// <summary>
    /// A new environment with the SDK and the tool, installed from the cache.
    /// </summary>
    async Task<Guid> InstallSdkAndTool(IUnityContainer services)
    {
        // Set before the packages and the engine, so the offline manifest lists both releases.
        services.Resolve<ICacheManager>().CacheLocation = P("packages");
        Package("Sdk", "1.0.0");
        // Tool is made compatible with Sdk, so it can be installed into the Sdk environment.
        Package("Tool", "1.0.0", "Sdk");

        var engine = await OfflineEngine(services);
        var sdk = Release(engine, "Sdk");
        // The name Env1 under envs gives the folder envs\Env1 that Installed reads.
        var env = engine.CreateEnvironment("Env1", P("envs"), new[] { sdk });
        engine.SetEnvironment(env).ThrowIfFailure();
        sdk.Family.ReleaseSelected = sdk;
        Release(engine, "Tool").Family.ReleaseSelected = Release(engine, "Tool");
        // Sdk comes before Tool, since the tool needs it.
        Assert.Equal(new[] { "Sdk", "Tool" }, engine.InstallationSequence.Select(r => r.Name));

        await engine.RunAsync();

        Assert.All(engine.InstallationSequence, r => Assert.Equal(ReleaseInstallationStatus.Completed, r.Status));
        // After a fully successful run no recovery data is left.
        Assert.False(engine.IsRecoveryPossible());
        // The id is returned so that later engines can reopen this environment.
        return env.Id;
    }

    /// <summary>
    /// Returns null for a missing file, so an assert tells an absent file from wrong content.
    /// </summary>
    string Installed(string file) => File.Exists(P("envs", "Env1", "Tool", file)) ? File.ReadAllText(P("envs", "Env1", "Tool", file)) : null;

    [Fact]
    public async Task Install_ThenUninstall_FromCacheIntoNewEnvironment()
    {
        var services = Services();
        var envId = await InstallSdkAndTool(services);
        // A fresh engine is made only to read the tool release's id.
        var toolId = Release(await OfflineEngine(services), "Tool").Id;

        Assert.Equal("Tool 1.0.0", Installed("tool.txt"));
        Assert.Contains(toolId, services.Resolve<IRecorder>().Environments[envId].InstalledPackageIds);
        Assert.True(File.Exists(P("envs", "Env1", "NDIContentIndex.xml")));
        Assert.Contains("Tool is ready", ((Dispatcher)services.Resolve<IMessageDispatcher>()).Shown);

        var engine = await OfflineEngine(services, envId);
        // Only the tool family is set to uninstall; the Sdk's files, checked below, stay.
        engine.ActiveContext.Families.Single(f => f.Name == "Tool").Action = InstallerAction.Uninstall;
        await engine.RunAsync();

        Assert.Null(Installed("tool.txt"));
        Assert.Equal("Sdk 1.0.0", File.ReadAllText(P("envs", "Env1", "Sdk", "tool.txt")));
        Assert.DoesNotContain(toolId, services.Resolve<IRecorder>().Environments[envId].InstalledPackageIds);
    }

    [Fact]
    public async Task Update_ThenRollback_RestoresPreviousFiles()
    {
        var services = Services();
        var envId = await InstallSdkAndTool(services);
        // Added after the first install; the next offline engine sees 2.0.0 because its manifest
        // is built from the cache again.
        Package("Tool", "2.0.0", "Sdk");

        var engine = await OfflineEngine(services, envId);
        var tool2 = Release(engine, "Tool", "2.0.0");
        tool2.Family.ReleaseSelected = tool2;
        await engine.RunAsync();

        Assert.Equal(ReleaseInstallationStatus.Completed, tool2.Status);
        Assert.Equal("Tool 2.0.0", Installed("tool.txt"));

        engine = await OfflineEngine(services, envId);
        var family = engine.ActiveContext.Families.Single(f => f.Name == "Tool");
        // The version that 2.0.0 replaced is the one offered for rollback.
        Assert.Equal("1.0.0", family.RollbackRelease.Version);
        family.Action = InstallerAction.Rollback;
        await engine.RunAsync();

        Assert.Equal("Tool 1.0.0", Installed("tool.txt"));
        // A third engine reads the installed version back from the recorder.
        Assert.Equal("1.0.0", (await OfflineEngine(services, envId)).ActiveContext.Families.Single(f => f.Name == "Tool").VersionInstalled);
    }

    /// <summary>
    /// The tool's release fails in a new environment (its piece missing from the cache, its piece in
    /// the cache with a wrong size, or its install instruction failing): the SDK is installed, the tool
    /// is not (no files, no recorder entry) and the recovery data stays; once the fault is gone the
    /// recovery installs the tool.
    /// </summary>
    [Theory]
    [InlineData("missing piece", ReleaseInstallationStatus.DownloadFailed)]
    [InlineData("wrong size", ReleaseInstallationStatus.DownloadFailed)]
    [InlineData("failing instruction", ReleaseInstallationStatus.InstallationFailed)]
    public async Task Install_ToolFails_LeavesRecoveryData_ThenRecoveryInstallsIt(string fault, ReleaseInstallationStatus status)
    {
        var services = Services();
        services.Resolve<ICacheManager>().CacheLocation = P("packages");
        Package("Sdk", "1.0.0");
        string toolZarf = Package("Tool", "1.0.0", "Sdk");
        string zarfCopy = P("tool.zarf"), lockFile = P("envs", "Env1", "Tool", "lock.txt");
        // The good package is moved aside; with nothing else done this is the missing-piece case.
        File.Move(toolZarf, zarfCopy);
        if (fault == "wrong size")
        {
            // Dropping the first byte leaves a package one byte shorter than the manifest says.
            File.WriteAllBytes(toolZarf, File.ReadAllBytes(zarfCopy).Skip(1).ToArray());
        }
        else if (fault == "failing instruction")
        {
            // The package is intact, and an empty lock.txt is put into the tool's install folder
            // before the run.
            File.Copy(zarfCopy, toolZarf);
            Directory.CreateDirectory(Path.GetDirectoryName(lockFile));
            File.WriteAllText(lockFile, "");
        }

        var engine = await OfflineEngine(services);
        var sdk = Release(engine, "Sdk");
        var env = engine.CreateEnvironment("Env1", P("envs"), new[] { sdk });
        engine.SetEnvironment(env).ThrowIfFailure();
        sdk.Family.ReleaseSelected = sdk;
        var tool = Release(engine, "Tool");
        tool.Family.ReleaseSelected = tool;
        await engine.RunAsync();

        Assert.Equal(ReleaseInstallationStatus.Completed, sdk.Status);
        Assert.Equal(status, tool.Status);
        Assert.Null(Installed("tool.txt"));
        Assert.DoesNotContain(tool.Id, services.Resolve<IRecorder>().Environments[env.Id].InstalledPackageIds);
        Assert.True(engine.IsRecoveryPossible());

        // The fault is removed: the intact package is copied back over the cache file and the lock
        // file is deleted.
        File.Copy(zarfCopy, toolZarf, true);
        File.Delete(lockFile);
        var retry = await OfflineEngine(services, env.Id);
        // Recovery reports a pending install and plans only the tool, since the Sdk finished in
        // the first run.
        Assert.Equal(InstallationRecoveryState.PendingInstall, retry.TrySetRecovery(out _));
        Assert.Equal(new[] { "Tool" }, retry.InstallationSequence.Select(r => r.Name));
        await retry.RunAsync();

        Assert.Equal("Tool 1.0.0", Installed("tool.txt"));
        Assert.False(retry.IsRecoveryPossible());
    }

    [Fact]
    public async Task ExportEnvironment_ThenLoadItsMetadata()
    {
        var services = Services();
        var envId = await InstallSdkAndTool(services);
        var engine = await OfflineEngine(services, envId);

        // The export includes the binaries and allows the name to be overridden; the metadata is
        // then loaded by an engine with no environment.
        await engine.ExportEnvironmentAsync(new UserDefinedEnvironmentExportConfiguration { Filename = P("env1.megazarf"), CreatedBy = "tests", AllowNameOverride = true }, null, default);
        var imported = await (await OfflineEngine(services)).LoadEnvironmentDistributionMetadataAsync(new UserDefinedEnviromentImportConfiguration { Filename = P("env1.megazarf") }, null, default);

        Assert.Equal(new[] { "Sdk", "Tool" }, imported.Manifest.Releases.Select(r => r.Name).OrderBy(n => n));
        // One file for each of the two releases.
        Assert.Equal(2, imported.ReleaseFilenames.Count);
        Assert.Equal("Env1", imported.EnvironmentName);
        Assert.True(imported.AllowNameOverride);
        Assert.False(imported.AllowLocationOverride);
        Assert.True(imported.BinariesIncluded);
        // Only the Sdk's id is listed as an SDK.
        Assert.Equal(new[] { Release(engine, "Sdk").Id }, imported.SdkIds);
    }

    [Fact]
    public async Task Install_DownloadsPiecesMissingFromCache_RefusesWrongHash()
    {
        var services = Services();
        services.Resolve<ICacheManager>().CacheLocation = P("packages");
        Package("Sdk", "1.0.0");
        Package("Tool", "1.0.0", "Sdk");
        // The manifest is made while the packages are still in the cache folder, so its pieces
        // describe those files.
        var manifest = services.Resolve<IManifestParser>().ParseFromString(new LocalManifestGenerator(P("packages"), "en_US").Generate());
        // The packages become the server's files, and the cache now points at an empty folder, so
        // each piece has to be downloaded.
        Directory.Move(P("packages"), P("server"));
        services.Resolve<ICacheManager>().CacheLocation = P("cache");

        // The upper bound is exclusive, so the port is in 20000 to 59999.
        int port = new Random().Next(20000, 60000);
        var listener = new System.Net.HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/files/");
        listener.Start();
        var serving = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                // Serves the file named by the last segment of the request path from the server
                // folder.
                var bytes = File.ReadAllBytes(P("server", Path.GetFileName(context.Request.Url.AbsolutePath)));
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        });

        try
        {
            foreach (Piece piece in manifest.Releases.SelectMany(r => r.Pieces))
            {
                // Each piece's Url is pointed at the local listener.
                piece.Url = $"http://127.0.0.1:{port}/files/{piece.FileName}";
            }
            var toolPiece = (Piece)manifest.Releases.Single(r => r.Name == "Tool").Pieces[0];
            // The tool's expected SHA-1 is overwritten so that it no longer matches the served
            // file.
            toolPiece.SHA1 = new string('0', 40);

            // A child container gets a server entry with credentials, and the engine is resolved
            // with its context parameter replaced by the edited manifest joined with the recorder.
            var session = services.CreateChildContainer();
            session.RegisterInstance<IServerInfo>(new InternalServerInfo(new ServerConfiguration { Uri = new Uri($"http://127.0.0.1:{port}/"), AuthenticationMode = AuthenticationMode.ReferenceServerV1 }, new Credentials("user")));
            var engine = session.Resolve<IInstallerEngine>(new Unity.Resolution.ParameterOverride("context", manifest.Join(services.Resolve<IRecorder>())));
            var sdk = Release(engine, "Sdk");
            var tool = Release(engine, "Tool");
            engine.SetEnvironment(engine.CreateEnvironment("Env1", P("envs"), new[] { sdk })).ThrowIfFailure();
            sdk.Family.ReleaseSelected = sdk;
            tool.Family.ReleaseSelected = tool;
            await engine.RunAsync();

            Assert.Equal(ReleaseInstallationStatus.Completed, sdk.Status);
            Assert.Equal("Sdk 1.0.0", File.ReadAllText(P("envs", "Env1", "Sdk", "tool.txt")));
            // The Sdk piece was downloaded into the cache folder.
            Assert.Contains(P("cache", sdk.Pieces[0].FileName), InstallerEngine.FilesDownloaded);
            Assert.Equal(ReleaseInstallationStatus.DownloadFailed, tool.Status);
            // The download refused for its hash leaves no file in the cache.
            Assert.False(File.Exists(P("cache", toolPiece.FileName)));
        }
        finally
        {
            // Runs even when an assert fails, so the listener does not keep the port.
            listener.Stop();
        }
    }
}
