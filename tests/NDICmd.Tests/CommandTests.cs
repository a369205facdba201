/*
 * Drives the NDICmd entry point in-process, as the executable would, and checks exit codes,
 * printed text and the files and environment records each command leaves. Run swaps both console
 * streams for one StringWriter around EntryPoint.Run. Offline and OfflineWith put a LoadGS of a
 * state file and "then" in front of the command, so the command runs in the same invocation as the
 * sign-in. The Data fixture makes one offline cache for the whole class, and each test gets its
 * own temp root for environment folders. Tests that need to change a cache build their own under
 * the root.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyletec.DevInterface.CommandLineApp;
using Cyletec.Mugen;
using Xunit;

/// <summary>
/// Each command through EntryPoint.Run, as 'NDICmd ...' runs it, against an offline environment
/// (OfflineCache). The NDI data folder (recorder, tracking, settings) is a temp folder for the
/// whole class: Mono reads LocalApplicationData from XDG_DATA_HOME.
/// </summary>
public class CommandTests : IDisposable, IClassFixture<CommandTests.Data>
{
    /// <summary>
    /// The NDI data folder, with the state file that signs in to the shared offline cache.
    /// </summary>
    public class Data : NdiDataFolder
    {
        /// <summary>
        /// Built once, when the class fixture is created, under the data folder; Gs is the state
        /// file path that LoadGS is given.
        /// </summary>
        public readonly string Gs = OfflineCache.Make(Path.Combine(Folder, "offline"));
    }

    readonly Data data;
    /// <summary>
    /// xUnit makes a new class instance for each test, so every test gets its own root, and Dispose
    /// removes it along with everything put there.
    /// </summary>
    readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ndicmd-" + Guid.NewGuid().ToString("N"))).FullName;

    public CommandTests(Data data)
    {
        this.data = data;
        // Each test starts with no environments.
        NdiDataFolder.ClearEnvironments();
    }

    public void Dispose() => Directory.Delete(root, true);

    /// <summary>
    /// For example, P("envs", "Env1") gives root/envs/Env1.
    /// </summary>
    string P(params string[] parts) => Path.Combine(new[] { root }.Concat(parts).ToArray());

    /// <summary>
    /// Runs NDICmd with these arguments; returns its exit code and what it printed (both streams).
    /// </summary>
    internal static async Task<(int Code, string Text)> Run(params string[] args)
    {
        var text = new StringWriter();
        TextWriter stdout = Console.Out, stderr = Console.Error;
        Console.SetOut(text);
        // Both streams go to the same writer, so error messages appear in Text in the order they
        // were written.
        Console.SetError(text);
        try
        {
            // EntryPoint.Run is synchronous; it runs on a pool thread and is awaited, and the
            // console stays redirected until it returns.
            int code = await Task.Run(() => new EntryPoint().Run(args));
            return (code, text.ToString());
        }
        finally
        {
            // The real streams are restored even when Run throws, so later tests print normally.
            Console.SetOut(stdout);
            Console.SetError(stderr);
        }
    }

    /// <summary>
    /// The same, signed in to the offline server first (the session lasts one run).
    /// </summary>
    Task<(int Code, string Text)> Offline(params string[] args) => OfflineWith(data.Gs, args);

    /// <summary>
    /// Commands are chained with "then": OfflineWith(gs, "Delete", "Env1") runs "LoadGS gs then
    /// Delete Env1". The sign-in lasts only that one run, so each run that needs the server goes
    /// through here.
    /// </summary>
    static Task<(int Code, string Text)> OfflineWith(string gs, params string[] args) => Run(new[] { "LoadGS", gs, "then" }.Concat(args).ToArray());

    async Task CreateEnv1(string gs = null)
    {
        // Creates Env1 on Platform with Sdk under root/envs; the output is passed as the assert
        // message, so a failure shows what NDICmd printed.
        var (code, text) = await OfflineWith(gs ?? data.Gs, "Create", "Env1", "Platform", "Standard", "Sdk", P("envs"));
        Assert.True(code == 0, text);
    }

    async Task InstallTool1()
    {
        await CreateEnv1();
        Assert.Equal(0, (await Offline("Install", "Tool@1.0.0", "Env1")).Code);
    }

    /// <summary>
    /// Returns null when the file is missing, which the uninstall test relies on.
    /// </summary>
    string Tool() => File.Exists(P("envs", "Env1", "Tool", "tool.txt")) ? File.ReadAllText(P("envs", "Env1", "Tool", "tool.txt")) : null;

    /// <summary>
    /// The shared cache sits beside the state file, in a folder named cache.
    /// </summary>
    string Cache => Path.Combine(Path.GetDirectoryName(data.Gs), "cache");

    // ---- state

    [Fact]
    public async Task EchoGS_PrintsTheState()
    {
        // EchoGS needs no sign-in; it prints whatever state is current.
        var (code, text) = await Run("EchoGS");

        Assert.Equal(0, code);
        Assert.Contains("\"SchemaVersion\": 1", text);
    }

    [Fact]
    public async Task EchoGS_PrintsTheStateWithoutThePassword()
    {
        // The password set earlier in the same run comes out blank in the printed state.
        var (code, text) = await Run("SetGS", "Login.NonInteractivePassword", "secret", "then", "EchoGS");

        Assert.Contains("\"NonInteractivePassword\": \"\"", text);
        Assert.DoesNotContain("secret", text);
    }

    [Fact]
    public async Task SaveGS_WritesTheStateWithoutThePassword()
    {
        await Run("SetGS", "Login.NonInteractivePassword", "secret", "then", "SaveGS", P("gs.json"));

        Assert.Contains("\"SchemaVersion\": 1", File.ReadAllText(P("gs.json")));
        Assert.DoesNotContain("secret", File.ReadAllText(P("gs.json")));
    }

    [Fact]
    public async Task LoadGS_ReplacesTheStateAndSignsIn()
    {
        var (code, text) = await Run("LoadGS", data.Gs, "then", "EchoGS");

        Assert.Equal(0, code);
        // The loaded message gets the state file's path, and the echoed state contains the shared
        // cache's path.
        Assert.Contains(string.Format(Localization.Cmd2_GS_FileLoaded_Ok, data.Gs), text);
        Assert.Contains(Cache, text);
    }

    [Fact]
    public async Task SetGS_SetsThePathsAndSignsIn_RefusesAnUnknownName()
    {
        // Signs in without LoadGS: setting the server id to the localized cached-manifest name,
        // with DownloadCachePath on the shared cache, lets List query it.
        var (code, text) = await Run("SetGS", "Login.ServerID", Localization.InstallerDesktopView_UseCachedManifest, "DownloadCachePath", Cache, "then", "List", "Families");

        Assert.Equal(0, code);
        Assert.Contains("\"FamilyName\": \"Tool\"", text);

        (code, text) = await Run("SetGS", "Login.Bogus", "x");
        Assert.Equal(1, code);
        Assert.Contains(string.Format(Localization.Cmd2_SetGS_BadPropName_Error, "Bogus", "Login.Bogus"), text);
    }

    /// <summary>
    /// A cache with packages and no manifest.xml: the Offline server makes the manifest from the
    /// packages only when settings.json grants all permissions; without that it refuses.
    /// </summary>
    [Fact]
    public async Task SetGS_CacheWithoutManifest_MakesItOnlyWithAllPermissionsGranted()
    {
        string cache = P("bare", "cache"), manifest = Path.Combine(cache, "manifest.xml");
        string settings = Path.Combine(NdiDataFolder.Folder, "Cyletec", "NDI", "settings.json");
        OfflineCache.Package(cache, "Sdk", "1.0.0");
        // The package stays in the cache while its manifest.xml is removed.
        File.Delete(manifest);
        var list = new[] { "SetGS", "Login.ServerID", Localization.InstallerDesktopView_UseCachedManifest, "DownloadCachePath", cache, "then", "List", "Families" };

        var (code, text) = await Run(list);
        Assert.Equal(1, code);
        // Only the text before the message's first placeholder is compared, so the check doesn't
        // depend on the formatted arguments.
        Assert.Contains(Localization.InstallerModel_ManifestGeneralError.Split('{')[0], text);
        // A refused run must not leave a manifest behind.
        Assert.False(File.Exists(manifest));

        File.WriteAllText(settings, "{ \"AllPermissionsGranted\": \"true\" }");
        try
        {
            (code, text) = await Run(list);
        }
        finally
        {
            // Deleted in finally so later tests in the class run without the grant; the asserts
            // come after, once the file is gone.
            File.Delete(settings);
        }
        Assert.Equal(0, code);
        Assert.Contains("\"FamilyName\": \"Sdk\"", text);
        Assert.True(File.Exists(manifest));
    }

    [Fact]
    public async Task UnsafeSwitch_IsTakenWithOrWithoutValue()
    {
        // -u takes no value and --unsafe accepts :off; the theory at the end shows that a value
        // like :maybe is refused.
        Assert.Equal(0, (await Run("-u", "EchoGS")).Code);
        Assert.Equal(0, (await Run("--unsafe:off", "EchoGS")).Code);
    }

    // ---- queries

    [Fact]
    public async Task Query_PrintsTheSourceAsJson()
    {
        var (code, text) = await Offline("q", "SW:All:Families");

        Assert.Equal(0, code);
        Assert.Contains("\"FamilyName\": \"Sdk\"", text);
        Assert.Contains("\"FamilyName\": \"Tool\"", text);
    }

    [Fact]
    public async Task Query_FiltersTheFamiliesByName()
    {
        // qe SetProp puts a filter on the source, and the q that follows in the same run applies
        // it: T* keeps Tool and drops Sdk.
        var (code, text) = await Offline("qe", "SetProp", "SW:All:Families", "FamilyName", "T*", "then", "q", "SW:All:Families");

        Assert.Equal(0, code);
        Assert.Contains("\"FamilyName\": \"Tool\"", text);
        Assert.DoesNotContain("\"FamilyName\": \"Sdk\"", text);
    }

    [Fact]
    public async Task QueryHelp_DescribesTheSourceAndItsFilter()
    {
        // Help for a query source needs no sign-in.
        var (code, text) = await Run("q?", "Environments");

        Assert.Equal(0, code);
        Assert.Contains("\"NDICmd Q Environments\"", text);
        Assert.Contains(" * SDKs: ", text);
    }

    [Fact]
    public async Task QueryEditor_SetsSavesResetsAndLoadsAFilter()
    {
        // The Name and SDKs filters are saved to filter.json. ClearProp and Defaults then wipe
        // them before Load. The final Echo can show E* and S* only if Load restored what Save
        // wrote.
        var (code, text) = await Run("qe", "SetProp", "Environments", "Name", "E*", "then", "qe", "AddToProp", "Environments", "SDKs", "S*",
            "then", "qe", "Save", "Environments", P("filter.json"), "then", "qe", "ClearProp", "Environments", "Name",
            "then", "qe", "Defaults", "Environments", "then", "qe", "Load", "Environments", P("filter.json"), "then", "qe", "Echo", "Environments");

        Assert.Equal(0, code);
        // Carriage returns are removed so the expected JSON matches on any line-ending convention.
        Assert.EndsWith("\"Name\": \"E*\",\n  \"Root\": null,\n  \"SDKs\": [\n    \"S*\"\n  ],\n  \"InstalledFamilies\": []\n}\n", text.Replace("\r", ""));
    }

    [Fact]
    public async Task QueryThenSet_StoresTheInstalledReleasesAsSelected()
    {
        await CreateEnv1();

        // qts runs the installed-locals query and stores its results as the selected releases,
        // which the next query reads back as families.
        var (code, text) = await Offline("qts", "SW:Installed:All:Locals", "Selected:Releases", "then", "q", "FamiliesOfSelectedReleases");

        Assert.Equal(0, code);
        // Only the text from the last '[' on is searched, so Sdk must appear in the final query's
        // output and not just in earlier output.
        Assert.Contains("\"FamilyName\": \"Sdk\"", text.Substring(text.LastIndexOf('[')));
    }

    [Fact]
    public async Task List_PrintsEachKind()
    {
        // A single signed-in run lists all six kinds in turn.
        var (code, text) = await Offline("List", "Servers", "then", "List", "Families", "then", "List", "Releases", "then", "List", "Platforms",
            "then", "List", "Bundles", "then", "List", "Environments");

        Assert.Equal(0, code);
        Assert.Contains("\"Kind\": \"Offline\"", text);
        Assert.Contains("\"Version\": \"2.0.0\"", text);
        Assert.Contains("\"Name\": \"Platform\"", text);
    }

    [Fact]
    public async Task List_Environments_ListsOnlyTheNamesThatMatch()
    {
        await CreateEnv1();

        // Listing environments needs no sign-in; the extra argument is a name pattern.
        var (code, text) = await Run("List", "Environments", "Env*");
        Assert.Equal(0, code);
        Assert.Contains("\"Name\": \"Env1\"", text);

        (code, text) = await Run("List", "Environments", "Other");
        Assert.Equal(0, code);
        // A pattern matching no environment still exits with 0 and prints the no-results message.
        Assert.Contains(Localization.Cmd2_Q_NoResults, text);
        Assert.DoesNotContain("Env1", text);
    }

    // ---- environments

    [Fact]
    public async Task Create_MakesTheEnvironmentWithItsSdk()
    {
        await CreateEnv1();

        // Each package's tool.txt holds its name and version, so reading it shows which release is
        // installed.
        Assert.Equal("Sdk 1.0.0", File.ReadAllText(P("envs", "Env1", "Sdk", "tool.txt")));
        Assert.Contains(Localization.Cmd2_EnvState_Valid, (await Run("GetState", "Env1")).Text);
    }

    [Fact]
    public async Task CreateEx_CreatesTheEnvironmentThroughTheWizard()
    {
        // CreateEx takes name, root, platform and version as switches, and -family adds Tool 2.0.0
        // on top of the platform's Sdk.
        var (code, text) = await Offline("CreateEx", "-name", "Env1", "-root", P("envs"), "-platform", "Platform", "-version", "1.0.0", "-family", "Tool@2.0.0");

        Assert.True(code == 0, text);
        Assert.Contains("Environment successfully created.", text);
        Assert.Equal("Sdk 1.0.0", File.ReadAllText(P("envs", "Env1", "Sdk", "tool.txt")));
        Assert.Equal("Tool 2.0.0", Tool());
    }

    [Fact]
    public async Task CreateEx_Megazarf_ExportsThePackagesOfTheStatesCache()
    {
        // With -megazarf, the packages from the state's cache are also exported to the given file.
        var (code, text) = await Offline("CreateEx", "-megazarf", P("env1.megazarf"), "-name", "Env1", "-root", P("envs"), "-platform", "Platform", "-version", "1.0.0");

        Assert.True(code == 0, text);
        Assert.Contains("Megazarf successfully created", text);
        Assert.True(File.Exists(P("env1.megazarf")));
    }

    [Fact]
    public async Task Delete_RemovesTheEnvironmentAndItsFolder()
    {
        await CreateEnv1();

        Assert.Equal(0, (await Offline("Delete", "Env1")).Code);

        Assert.False(Directory.Exists(P("envs", "Env1")));
        // GetState of an environment that is no longer known exits with 1.
        Assert.Equal(1, (await Run("GetState", "Env1")).Code);
    }

    [Fact]
    public async Task Delete_OfTheLastEnvironment_UninstallsItsGlobals()
    {
        string gs = OfflineCache.Make(P("own"));
        // An install directory that starts with an environment variable makes the release global.
        Environment.SetEnvironmentVariable("NDI_TEST_GLOBALS", P("globals"));
        // Global depends on Sdk and installs under the expanded variable, outside the environment
        // folder.
        OfflineCache.Package(P("own", "cache"), "Global", "1.0.0", "Sdk", installDirectory: "%NDI_TEST_GLOBALS%");
        await CreateEnv1(gs);
        Assert.Equal(0, (await OfflineWith(gs, "Install", "Global", "Env1")).Code);
        Assert.True(File.Exists(P("globals", "tool.txt")));

        var (code, text) = await OfflineWith(gs, "Delete", "Env1");

        Assert.True(code == 0, text);
        Assert.False(File.Exists(P("globals", "tool.txt")));
    }

    [Fact]
    public async Task Unlink_ForgetsTheEnvironment_LinkKnowsItAgain()
    {
        await CreateEnv1();

        // Unlink drops only the record and leaves the folder, so Link can bring it back by path.
        Assert.Equal(0, (await Run("Unlink", "Env1")).Code);
        Assert.Equal(1, (await Run("GetState", "Env1")).Code);
        Assert.True(Directory.Exists(P("envs", "Env1")));

        Assert.Equal(0, (await Run("Link", P("envs", "Env1"))).Code);
        Assert.Contains(Localization.Cmd2_EnvState_Valid, (await Run("GetState", "Env1")).Text);
    }

    [Fact]
    public async Task LocateMissing_PointsTheEnvironmentAtItsNewFolder()
    {
        await CreateEnv1();
        Directory.CreateDirectory(P("elsewhere"));
        // The folder is moved outside NDICmd, so the record still points at the old path and
        // GetState reports the environment as missing.
        Directory.Move(P("envs", "Env1"), P("elsewhere", "Env1"));
        Assert.Contains(Localization.Cmd2_EnvState_Missing, (await Run("GetState", "Env1")).Text);

        Assert.Equal(0, (await Run("LocateMissing", "Env1", P("elsewhere", "Env1"))).Code);

        Assert.Contains(Localization.Cmd2_EnvState_Valid, (await Run("GetState", "Env1")).Text);
    }

    [Fact]
    public async Task Move_MovesTheFolderAndTheRecord()
    {
        await CreateEnv1();

        // The moved folder doesn't exist yet, and the Move command creates it.
        Assert.Equal(0, (await Run("Move", "Env1", P("moved", "Env1"))).Code);

        Assert.True(File.Exists(P("moved", "Env1", "Sdk", "tool.txt")));
        Assert.False(Directory.Exists(P("envs", "Env1")));
        Assert.Contains(Localization.Cmd2_EnvState_Valid, (await Run("GetState", "Env1")).Text);
    }

    [Fact]
    public async Task SetDefault_ThenGetDefault_PrintsItsPath()
    {
        await CreateEnv1();

        // The default environment is set per platform, and GetDefault prints its folder.
        Assert.Equal(0, (await Run("SetDefault", "Env1", "Platform")).Code);
        var (code, text) = await Run("GetDefault", "Platform");

        Assert.Equal(0, code);
        Assert.Contains(P("envs", "Env1"), text);
    }

    /// <summary>
    /// A cache of its own whose Tool 2.0.0 package is away, so installing it fails and leaves
    /// recovery data.
    /// </summary>
    async Task<string> FailedInstall()
    {
        string gs = OfflineCache.Make(P("own"));
        await CreateEnv1(gs);
        // The package for Tool 2.0.0 is moved out of the cache and into the root, so an install of
        // the latest release can't download it.
        File.Move(P("own", "cache", "Tool-2.0.0.zarf"), P("Tool-2.0.0.zarf"));
        Assert.Contains("DownloadFailed", (await OfflineWith(gs, "Install", "Tool", "Env1")).Text);
        // The failed install leaves the environment in the failed-install state, which
        // DismissInstall and RetryInstall start from.
        Assert.Contains(Localization.Cmd2_EnvState_FailedInstall, (await Run("GetState", "Env1")).Text);
        return gs;
    }

    [Fact]
    public async Task DismissInstall_PurgesTheFailedInstall()
    {
        string gs = await FailedInstall();

        // Dismissing purges the failed install and returns the environment to valid without
        // installing Tool.
        Assert.Equal(0, (await OfflineWith(gs, "DismissInstall", "Env1")).Code);

        Assert.Contains(Localization.Cmd2_EnvState_Valid, (await Run("GetState", "Env1")).Text);
    }

    // ---- installs

    [Fact]
    public async Task RetryInstall_InstallsWhatFailedBefore()
    {
        string gs = await FailedInstall();
        // Putting the package back first lets the retried install complete.
        File.Move(P("Tool-2.0.0.zarf"), P("own", "cache", "Tool-2.0.0.zarf"));

        Assert.Equal(0, (await OfflineWith(gs, "RetryInstall", "Env1")).Code);

        Assert.Equal("Tool 2.0.0", Tool());
    }

    [Fact]
    public async Task InstallZarf_UnpacksThePackageIntoTheFolder()
    {
        // InstallZarf works on a package file directly, with no sign-in, and unpacks it into a
        // Tool folder under the target.
        var (code, _) = await Run("InstallZarf", P("target"), Path.Combine(Cache, "Tool-1.0.0.zarf"));

        Assert.Equal(0, code);
        Assert.Equal("Tool 1.0.0", File.ReadAllText(P("target", "Tool", "tool.txt")));
    }

    [Fact]
    public async Task Install_InstallsTheVersionAsked()
    {
        await InstallTool1();

        Assert.Equal("Tool 1.0.0", Tool());
    }

    [Fact]
    public async Task Install_RefusesAReleaseWithLicenceTerms()
    {
        // This cache's release named Licensed carries licence terms that a non-interactive run
        // doesn't accept.
        string gs = OfflineCache.Make(P("own"), licensed: true);
        await CreateEnv1(gs);

        var (_, text) = await OfflineWith(gs, "Install", "Licensed", "Env1");

        Assert.Contains(Localization.Cmd2_Simple_TermsNotAccepted, text);
        // When the terms are refused, no folder for the release is written.
        Assert.False(Directory.Exists(P("envs", "Env1", "Licensed")));
    }

    [Fact]
    public async Task InstallAll_InstallsTheLatestOfEachFamily()
    {
        await CreateEnv1();

        // InstallAll picks the latest release of each family, so Tool arrives at 2.0.0.
        Assert.Equal(0, (await Offline("InstallAll", "Env1")).Code);

        Assert.Equal("Tool 2.0.0", Tool());
    }

    [Fact]
    public async Task Update_InstallsTheLatestRelease()
    {
        await InstallTool1();

        Assert.Equal(0, (await Offline("Update", "Tool", "Env1")).Code);

        Assert.Equal("Tool 2.0.0", Tool());
    }

    [Fact]
    public async Task UpdateAll_UpdatesEveryFamily()
    {
        await InstallTool1();

        Assert.Equal(0, (await Offline("UpdateAll", "Env1")).Code);

        Assert.Equal("Tool 2.0.0", Tool());
    }

    [Fact]
    public async Task Rollback_ReturnsToThePreviousRelease()
    {
        await InstallTool1();
        Assert.Equal(0, (await Offline("Update", "Tool", "Env1")).Code);

        // Rollback after the update goes back to 1.0.0, the release that was installed before it.
        Assert.Equal(0, (await Offline("Rollback", "Tool", "Env1")).Code);

        Assert.Equal("Tool 1.0.0", Tool());
    }

    [Fact]
    public async Task Uninstall_RemovesTheFamilysFiles()
    {
        await InstallTool1();

        Assert.Equal(0, (await Offline("Uninstall", "Tool", "Env1")).Code);

        Assert.Null(Tool());
    }

    [Fact]
    public async Task RebuildMissing_ReinstallsADeletedEnvironment()
    {
        await InstallTool1();
        // The folder is deleted but the record is kept; RebuildMissing reinstalls what the record
        // lists, including Tool 1.0.0.
        Directory.Delete(P("envs", "Env1"), true);

        Assert.Equal(0, (await Offline("RebuildMissing", "Env1")).Code);

        Assert.Equal("Tool 1.0.0", Tool());
    }

    // ---- the command line

    [Theory]
    [InlineData(2, "Cmd2_Main_NoArgs_Error")]
    [InlineData(2, "Cmd2_CLP_Cmd_Unknown_Error", "bogus")]
    [InlineData(2, "Cmd2_CLP_Switch_NoMatch_Error", "-x", "EchoGS")]
    [InlineData(2, "Cmd2_CLP_Switch_Decoration_Error", "-u:maybe", "EchoGS")]
    [InlineData(2, "Cmd2_CLP_Cmd_BadParam_Error", "LoadGS", "a", "b")]
    [InlineData(2, "Cmd2_CLP_Cmd_MissingParam_Error", "qe")]
    [InlineData(3, "Cmd2_Main_ExceptionBegin", "SetGS")]
    public async Task WrongCommandLine_ShowsItsMessageAndFails(int exitCode, string message, params string[] args)
    {
        var (code, text) = await Run(args);

        // Command-line mistakes exit with 2, while SetGS with no arguments ends in an exception
        // and exits with 3.
        Assert.Equal(exitCode, code);
        // The message argument names a static Localization property, read by reflection, so each
        // InlineData lists a resource name rather than its text.
        string expected = typeof(Localization).GetProperty(message).GetValue(null).ToString();
        // Only the text before the first placeholder is compared, or the whole message when it has
        // none.
        Assert.Contains(expected.Substring(0, expected.IndexOf('{') < 0 ? expected.Length : expected.IndexOf('{')), text);
    }
}
