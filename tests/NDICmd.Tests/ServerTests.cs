/*
 * Each test gets its own temp root. The constructor clears the NDI environments, builds the
 * offline packages under packages/cache, copies Sdk 1.0.0 and Tool 1.0.0 into server/, and starts
 * the stub server with the single account alice/secret. Tests drive CommandTests.Run with commands
 * chained by "then", either signing in through SetGS or reloading saved state through LoadGS, and
 * check the exit code, the output text and the installed payload. Dispose stops the server before
 * it deletes the root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyletec.Mugen;
using Cyletec.NDI.Connectivity;
using Xunit;

/// <summary>
/// Sign-in, manifest and piece downloads through EntryPoint.Run against the server stand-in
/// (stubs/NdiServer), started here on the address that NDIGlobalConfiguration.config beside the
/// program names (DeathRay1 sign-in at 127.0.0.1:8472). The NDI data folder is the one of CommandTests.
/// </summary>
public class ServerTests : IDisposable, IClassFixture<CommandTests.Data>
{
    const string Portal = "Cyletec Developer Portal";
    const string Address = "http://127.0.0.1:8472/";

    readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ndicmd-server-" + Guid.NewGuid().ToString("N"))).FullName;
    readonly NdiServer.Server server;

    public ServerTests(CommandTests.Data data)
    {
        // The NDI data folder is shared through the CommandTests.Data fixture, so an Env1 or
        // recorder left by an earlier test has to go before this one creates its own.
        NdiDataFolder.ClearEnvironments();
        OfflineCache.Make(P("packages"));
        // Tool 2.0.0 is built but held back, so the update test can publish it later.
        Serve("Sdk-1.0.0.zarf", "Tool-1.0.0.zarf");
        server = new NdiServer.Server(new Uri(Address), P("server"), new Dictionary<string, string> { ["alice"] = "secret" });
        server.Start();
    }

    public void Dispose()
    {
        server.Stop();
        Directory.Delete(root, true);
    }

    string P(params string[] parts) => Path.Combine(new[] { root }.Concat(parts).ToArray());

    string Cache => P("cache");

    /// <summary>
    /// Puts the packages on the server, which publishes the manifest from them (no manifest.xml).
    /// </summary>
    void Serve(params string[] packages)
    {
        Directory.CreateDirectory(P("server"));
        foreach (string package in packages)
        {
            // File.Copy does not overwrite here, so serving a package twice in one test throws.
            File.Copy(P("packages", "cache", package), P("server", package));
        }
    }

    /// <summary>
    /// The SetGS pairs set the server, user, password, save flag and cache folder; the commands in
    /// then run after the sign-in.
    /// </summary>
    Task<(int Code, string Text)> SignIn(string password, params string[] then) =>
        CommandTests.Run(new[] { "SetGS", "Login.ServerID", Portal, "Login.UserName", "alice", "Login.NonInteractivePassword", password,
            "Login.SavePassword", "true", "DownloadCachePath", Cache }.Concat(then).ToArray());

    /// <summary>
    /// Signs in with the state saved by the first sign-in (SaveGS keeps the password when
    /// Login.SavePassword is set), then runs the commands.
    /// </summary>
    async Task<(int Code, string Text)> Saved(params string[] commands)
    {
        // Only the first call in a test signs in and writes gs.json under the root. Later calls
        // reload that file, so each test signs in with a password once.
        if (!File.Exists(P("gs.json")))
        {
            Assert.Equal(0, (await SignIn("secret", "then", "SaveGS", P("gs.json"))).Code);
        }
        return await CommandTests.Run(new[] { "LoadGS", P("gs.json"), "then" }.Concat(commands).ToArray());
    }

    /// <summary>
    /// Package writes "name version" into tool.txt, so this reads "Tool 1.0.0" after installing
    /// that release.
    /// </summary>
    string Tool() => File.ReadAllText(P("envs", "Env1", "Tool", "tool.txt"));

    [Fact]
    public async Task SignIn_DownloadsAndListsTheManifest_AWrongPasswordIsRefused()
    {
        var (code, text) = await SignIn("secret", "then", "List", "Releases", "server");

        Assert.True(code == 0, text);
        Assert.Contains("\"FamilyName\": \"Tool\"", text);
        Assert.Contains("\"Version\": \"1.0.0\"", text);

        (code, text) = await SignIn("wrong");

        Assert.Equal(1, code);
        Assert.Contains(Localization.Errors_BadCredentials, text);
    }

    [Fact]
    public async Task Install_DownloadsThePieces_UpdateAllFindsTheNewerRelease()
    {
        var (code, text) = await Saved("Create", "Env1", "Platform", "Standard", "Sdk", P("envs"), "then", "Install", "Tool", "Env1");

        Assert.True(code == 0, text);
        Assert.Equal("Tool 1.0.0", Tool());
        Assert.True(File.Exists(Path.Combine(Cache, "Tool-1.0.0.zarf")));

        Serve("Tool-2.0.0.zarf");
        // Serving 2.0.0 adds it to the manifest the server publishes, which UpdateAll must find to
        // replace 1.0.0.
        Assert.Equal(0, (await Saved("UpdateAll", "Env1")).Code);

        Assert.Equal("Tool 2.0.0", Tool());
    }

    [Fact]
    public async Task Install_ResumesAPieceDownloadThatWasCut()
    {
        Assert.Equal(0, (await Saved("Create", "Env1", "Platform", "Standard", "Sdk", P("envs"))).Code);
        string piece = Path.Combine(Cache, "Tool-1.0.0.zarf");
        string partial = new Downloader().GetDownloadPath(piece, true);
        // A partial file holding the first 1000 bytes stands in for a cut download, so the next
        // request has to ask for the rest and get 206.
        File.WriteAllBytes(partial, File.ReadAllBytes(P("server", "Tool-1.0.0.zarf")).Take(1000).ToArray());

        var (code, text) = await Saved("Install", "Tool", "Env1");

        Assert.True(code == 0, text);
        Assert.Contains("GET /files/Tool-1.0.0.zarf -> 206", text);
        Assert.False(File.Exists(partial));
        Assert.Equal("Tool 1.0.0", Tool());
    }

    [Fact]
    public async Task Install_StartsAPieceDownloadAgainWhenItsPartialFileIsLonger()
    {
        Assert.Equal(0, (await Saved("Create", "Env1", "Platform", "Standard", "Sdk", P("envs"))).Code);
        string piece = Path.Combine(Cache, "Tool-1.0.0.zarf");
        string partial = new Downloader().GetDownloadPath(piece, true);
        // The partial file is 1000 bytes longer than the package. The range request fails with
        // 416, and the downloader must then fetch the whole file with 200.
        File.WriteAllBytes(partial, File.ReadAllBytes(P("server", "Tool-1.0.0.zarf")).Concat(new byte[1000]).ToArray());

        var (code, text) = await Saved("Install", "Tool", "Env1");

        Assert.True(code == 0, text);
        Assert.Contains("GET /files/Tool-1.0.0.zarf -> 416", text);
        Assert.Contains("GET /files/Tool-1.0.0.zarf -> 200", text);
        Assert.False(File.Exists(partial));
        Assert.Equal("Tool 1.0.0", Tool());
    }
}
