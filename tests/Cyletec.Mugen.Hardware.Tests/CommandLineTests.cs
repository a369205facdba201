using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyletec.DevInterface.CommandLineApp;
using Cyletec.Mugen;
using Xunit;

/// <summary>
/// The hardware commands of NDICmd through EntryPoint.Run, as 'NDICmd ...' runs them, against the stand-ins. Each run
/// signs in to the Offline server and names the default devkit (platform, and the bridge's IP).
/// </summary>
[Collection("kit")]
public class CommandLineTests
{
    static readonly Lazy<string> cache = new Lazy<string>(() =>
    {
        OfflineCache.Make(Path.Combine(Kit.Root, "offline"));
        return Path.Combine(Kit.Root, "offline", "cache");
    });

    readonly Kit kit;

    public CommandLineTests(Kit kit)
    {
        this.kit = kit;
    }

    /// <summary>Runs NDICmd with the devkit set first; returns its exit code and what it printed.</summary>
    async Task<(int Code, string Text)> Run(string platform, string identifier, int timeout, params string[] args)
    {
        var setGs = new[] { "SetGS", "Login.ServerID", Localization.InstallerDesktopView_UseCachedManifest, "DownloadCachePath", cache.Value,
            "SecondsBeforeTimeout", timeout.ToString(), "DefaultDevkit.Platform", platform, "DefaultDevkit.Identifier", identifier, "then" };
        var text = new StringWriter();
        TextWriter stdout = Console.Out, stderr = Console.Error;
        Console.SetOut(text);
        Console.SetError(text);
        try
        {
            int code = await Task.Run(() => new EntryPoint().Run(setGs.Concat(args).ToArray()));
            return (code, text.ToString());
        }
        finally
        {
            Console.SetOut(stdout);
            Console.SetError(stderr);
        }
    }

    [Fact]
    public async Task ListDeviceTypesAndDevkits()
    {
        var (code, text) = await Run("Wii U", Kit.WiiUIp, 3, "List", "DeviceTypes", "then", "List", "Devkits");
        Assert.Contains("\"Name\": \"Wii U\"", text);
        Assert.Contains("\"Name\": \"Switch\"", text);
        // The default devkit is found by its address; the open search is cut short by the 3 s timeout.
        Assert.Contains("\"Identifier\": \"wiiu-kit\"", text);
        Assert.Contains("Timed out while searching for devices.", text);
        Assert.Equal(0, code);
    }

    [Fact]
    public async Task DevkitListUpdates()
    {
        var (code, text) = await Run("Wii U", Kit.WiiUIp, 30, "Devkit", "ListUpdates");
        Assert.Contains("Devkit selected: " + Kit.WiiUIp, text);
        Assert.Contains("\"key\": \"Bridge\"", text);
        Assert.Contains("\"2.13.02\"", text);
        Assert.Contains("\"wmc_USA_ALL\"", text);
        Assert.Equal(0, code);
    }

    /// <summary>A firmware version file with a single version line: the Switch lookup fails, and both commands skip it.</summary>
    [Fact]
    public async Task DevkitListUpdatesAndUpdate_SkipAFailedLookup()
    {
        string file = Path.Combine(kit.EnvDir, "CyletecSDK", "Resources", "Firmwares", "NX", "FirmwareVersion.txt");
        string saved = File.ReadAllText(file);
        File.WriteAllText(file, "#define NN_FIRMWARE_VERSION_MAJOR 5\n");
        try
        {
            var (code, text) = await Run("Switch", Kit.NXIp, 30, "Devkit", "ListUpdates");
            Assert.Contains(Localization.Cmd2_Devkit_NoUpdatesFound, text);
            Assert.Equal(0, code);

            (code, text) = await Run("Switch", Kit.NXIp, 30, "Devkit", "Update", "dev", "SDK", "5.1.0");
            Assert.Contains(Localization.Cmd2_Devkit_CantFindUpdates_Error, text);
            Assert.Equal(1, code);
        }
        finally
        {
            File.WriteAllText(file, saved);
        }
    }

    /// <summary>An SDK holding exactly firmware 1.0.0 (three version lines) offers the version its tool names.</summary>
    [Fact]
    public async Task DevkitListUpdates_ThreePartFirmwareOneZeroZero()
    {
        string file = Path.Combine(kit.EnvDir, "CyletecSDK", "Resources", "Firmwares", "NX", "FirmwareVersion.txt");
        string saved = File.ReadAllText(file);
        File.WriteAllText(file, "#define NN_FIRMWARE_VERSION_MAJOR 1\n#define NN_FIRMWARE_VERSION_MINOR 0\n#define NN_FIRMWARE_VERSION_MICRO 0\n");
        try
        {
            var (code, text) = await Run("Switch", Kit.NXIp, 30, "Devkit", "ListUpdates");
            Assert.Contains("\"1.0.0\"", text);
            Assert.Equal(0, code);
        }
        finally
        {
            File.WriteAllText(file, saved);
        }
    }

    [Fact]
    public async Task DevkitUpdate()
    {
        Kit.WriteBridge(Kit.NXIp, 3, 0);
        var (code, text) = await Run("Switch", Kit.NXIp, 30, "Devkit", "Update", "dev", "SDK", "5.1.0");
        Assert.Contains(Localization.Cmd2_Devkit_Update_Complete, text);
        Assert.Equal(new byte[] { 5, 1, 0 }, Kit.ReadBridge(Kit.NXIp).Skip(0x104).Take(3));
        Assert.Equal(0, code);
    }

    [Fact]
    public async Task DevkitUpdateMenuChanger()
    {
        Environment.SetEnvironmentVariable("TMP", Kit.Root);   // ImageUploader, started without -tmp, unpacks the WUMAD there
        var (code, text) = await Run("Wii U", Kit.WiiUIp, 30, "Devkit", "Update", "dev", "Menu Changer", "wmc_USA_ALL");
        Assert.Contains(Localization.Cmd2_Devkit_Update_Complete, text);
        // Uploaded, region set, gamepad paired (PairDRC.rpx beside the plug-in), installed: the bridge shows it.
        using (var web = new System.Net.WebClient { Proxy = null })
            Assert.Contains("Menu changer: WMC_USA<br>Region: 1", web.DownloadString("http://" + Kit.WiiUIp + "/menu.cgi"));
        Assert.Equal(0, code);
    }

    [Fact]
    public async Task DevkitErrors_NoDeviceFound_PairMissing()
    {
        var (code, text) = await Run("Switch", "127.0.0.9", 30, "Devkit", "ListUpdates");
        Assert.Contains("Devkit not found. Cannot continue.", text);
        Assert.Equal(1, code);

        (code, text) = await Run("Switch", Kit.NXIp, 30, "Devkit", "Update", "dev", "SDK");
        Assert.Contains(Localization.Cmd2_Devkit_PairMissing_Error, text);
        Assert.Equal(1, code);
    }
}
