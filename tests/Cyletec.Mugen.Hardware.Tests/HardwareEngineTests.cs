/*
 * Runs each plug-in's discover, version, potential-version and update path through the
 * IHardwareEngine resolved from the shared Kit fixture. Devices are found by platform id and
 * address scope, at Kit.NXIp and Kit.WiiUIp. Update outcomes arrive through the
 * UpdateDeviceCompleted and UpdateDeviceStatus events, so the tests subscribe before calling
 * UpdateDeviceAsync. Progress messages and installed versions are only written to the test output,
 * while the result type, the kit's stored state and the thrown exceptions are asserted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyletec.Mugen;
using Cyletec.NDI.Plugins.NX;
using Unity;
using Xunit;
using Xunit.Abstractions;

/// <summary>Discover, versions, potential versions and update of each plug-in through HardwareEngine, against the stand-ins.</summary>
[Collection("kit")]
public class HardwareEngineTests
{
    readonly Kit kit;
    readonly IHardwareEngine engine;
    readonly ITestOutputHelper output;

    public HardwareEngineTests(Kit kit, ITestOutputHelper output)
    {
        this.kit = kit;
        this.output = output;
        // Each test instance resolves the engine again from the fixture's container.
        engine = kit.Services.Resolve<IHardwareEngine>();
    }

    /// <summary>
    /// Apart from the platform, only the scope (an address) narrows the search; Single() requires
    /// exactly one device to answer there.
    /// </summary>
    async Task<DeviceFound> Discover(Guid platform, string scope)
    {
        DiscoverDeviceResult result = await engine.DiscoverDevicesAsync(new DeviceSelector(platform, null, null, scope), PluginMode.CmdLineEnabled);
        return result.devices.Single();
    }

    [Fact]
    public async Task Switch_DiscoverVersionsPotentialVersionsUpdate()
    {
        // SupportedPlatforms maps a platform's display name to its id.
        Assert.Equal(NXPlugin.PlatformId, engine.SupportedPlatforms["Switch"]);
        DeviceFound kitFound = await Discover(NXPlugin.PlatformId, Kit.NXIp);
        var device = Assert.IsType<NXSDEV>(kitFound.Device);
        Assert.Equal("nx-kit", device.Name);
        Assert.Equal("XAW00000000001", device.Serial);
        Assert.Equal(Kit.NXIp, device.Location);

        DeviceVersion installed = await engine.DiscoverVersionsAsync(kitFound, PluginMode.CmdLineEnabled);
        // Logged only, as the installed versions are not asserted.
        output.WriteLine(string.Join(",", HardwarePluginResultReflectionHelper.GetDevkitDescriptor(kitFound, installed).Versions.Select(v => v.GroupName + "=" + v.Value)));

        // A set of tasks; awaiting them all and taking Single() requires exactly one of them to
        // produce an offer, here from the "dev" environment at kit.EnvDir.
        var offered = engine.DiscoverPotentialVersionsAsync(kitFound, PluginMode.CmdLineEnabled);
        DevicePotentialVersion potential = (await Task.WhenAll(offered)).Single();
        Assert.Equal(new EnvironmentSearchCriteria { Name = "dev", Root = kit.EnvDir }, potential.environment);
        var sdk = HardwarePluginResultReflectionHelper.ReflectPotentialVersions(potential).Single();
        Assert.Equal("SDK", sdk.GroupName);
        Assert.Equal(new[] { "5.1.0" }, sdk.Versions.Select(v => v.VersionString));

        var results = new List<RequestResult>();
        // Subscribed before the update starts, so Assert.Single below sees exactly one completion.
        engine.UpdateDeviceCompleted += results.Add;
        var messages = new List<string>();
        engine.UpdateDeviceStatus += e => messages.Add(e.Message);
        await engine.UpdateDeviceAsync(kitFound, potential, false, PluginMode.CmdLineEnabled);
        output.WriteLine(string.Join("\n", messages));
        Assert.Equal(RequestResult.Result.Success, Assert.Single(results).ResultType);
        // The kit's bridge record now holds bytes 5, 1, 0 at the offset read here, which matches
        // the offered "5.1.0".
        Assert.Equal(new byte[] { 5, 1, 0 }, Kit.ReadBridge(Kit.NXIp).Skip(0x104).Take(3));
    }

    /// <summary>An SDK root with a space: the host-bridge updater (a script that echoes its arguments) gets the image path whole.</summary>
    [Fact]
    public async Task Switch_HostBridgeUpdate_SdkRootWithASpace()
    {
        DeviceFound kitFound = await Discover(NXPlugin.PlatformId, Kit.NXIp);
        // The space in "nx sdk" is the point of the test; the image path below inherits it.
        string sdk = Path.Combine(Kit.Root, "nx sdk"), tools = Path.Combine(sdk, "Tools", "CommandLineTools");
        string image = Path.Combine(sdk, @"Resources\Firmwares\NX", "5.1.0", "hb.nhf");
        Directory.CreateDirectory(tools);
        Directory.CreateDirectory(Path.GetDirectoryName(image));
        File.WriteAllText(image, "");
        // A shell script under the tool's name that prints each argument it receives on its own
        // line.
        File.WriteAllText(Path.Combine(tools, "UpdateHostBridge.exe"), "#!/bin/sh\nfor a; do echo \"$a\"; done\n");
        // Marks the script executable, otherwise starting it would fail.
        using (Process chmod = Process.Start("chmod", "+x \"" + Path.Combine(tools, "UpdateHostBridge.exe") + "\""))
            chmod.WaitForExit();

        var lines = new List<string>();
        // The callback may arrive on another thread, so the list is locked here and when read.
        HostBridgeFirmware.Update(sdk, kitFound, "5.1.0", CancellationToken.None, (s, e) => { lock (lines) lines.Add(e.Message); });
        lock (lines)
            Assert.Contains(image, lines);
    }

    [Fact]
    public async Task WiiU_DiscoverVersionsPotentialVersionsUpdate()
    {
        DeviceFound kitFound = await Discover(WiiUMugenPlugin.PlatformId, Kit.WiiUIp);
        var device = Assert.IsType<WiiUDevice>(kitFound.Device);
        Assert.Equal("wiiu-kit", device.Name);

        DeviceVersion installed = await engine.DiscoverVersionsAsync(kitFound, PluginMode.CmdLineEnabled);
        output.WriteLine(string.Join(",", HardwarePluginResultReflectionHelper.GetDevkitDescriptor(kitFound, installed).Versions.Select(v => v.GroupName + "=" + v.Value)));

        var offered = engine.DiscoverPotentialVersionsAsync(kitFound, PluginMode.CmdLineEnabled);
        DevicePotentialVersion potential = (await Task.WhenAll(offered)).Single();
        var groups = HardwarePluginResultReflectionHelper.ReflectPotentialVersions(potential);
        output.WriteLine(string.Join("\n", groups.Select(g => g.GroupName + ": " + string.Join(",", g.Versions.Select(v => v.VersionString)))));

        // Takes the only version of the SDK group and wraps that version's plug-in object with the
        // same environment for the update.
        var sdk = groups.Single(g => g.GroupName == "SDK").Versions.Single();
        var results = new List<RequestResult>();
        engine.UpdateDeviceCompleted += results.Add;
        var messages = new List<string>();
        engine.UpdateDeviceStatus += e => messages.Add(e.Progress + " " + e.Message);
        await engine.UpdateDeviceAsync(kitFound, new DevicePotentialVersion(kitFound, sdk.PluginPotentialVersionObject, potential.environment), false, PluginMode.CmdLineEnabled);
        output.WriteLine(string.Join("\n", messages));
        Assert.Equal(RequestResult.Result.Success, Assert.Single(results).ResultType);
        // The recover sequence ran on the kit: the last step sets the cold-boot title.
        using (var web = new System.Net.WebClient { Proxy = null })
            Assert.Contains("Coldboot title: 0x000500101f700500", web.DownloadString("http://" + Kit.WiiUIp + "/menu.cgi"));
    }

    /// <summary>A search for a kit that does not answer runs 25 s; cancelling with no selector (all tasks) ends it at once.</summary>
    [Fact]
    public async Task WiiU_CancelDiscoverWithoutASelector_EndsTheSearch()
    {
        // No kit answers at this address, so without a cancel the search runs its full time.
        var selector = new DeviceSelector(WiiUMugenPlugin.PlatformId, null, null, "127.0.0.9");
        Task<DiscoverDeviceResult> search = engine.DiscoverDevicesAsync(selector, PluginMode.CmdLineEnabled);
        // Gives the search time to start before it is cancelled.
        await Task.Delay(500);
        // The plug-in is read from the selector after the search began; null cancels every
        // discover task.
        selector.DiscoveryPlugin.CancelDiscover(null);
        // WhenAny returns whichever finishes first, so Same proves the search ended before the 10
        // s delay.
        Assert.Same(search, await Task.WhenAny(search, Task.Delay(10000)));
    }

    /// <summary>A firmware the SDK does not hold: InitializeSdev exits non-zero, the update fails with its log.</summary>
    [Fact]
    public async Task Switch_UpdateFailsWhenTheToolExitsNonZero()
    {
        DeviceFound kitFound = await Discover(NXPlugin.PlatformId, Kit.NXIp);
        var results = new List<RequestResult>();
        engine.UpdateDeviceCompleted += results.Add;

        // The SDK holds no firmware 9.9.9, so the update tool exits non-zero.
        var version = new DevicePotentialVersion(kitFound, new NXSdkVersion("9.9.9"), new EnvironmentSearchCriteria { Name = "dev", Root = kit.EnvDir });
        // The failure is thrown, not raised as a completion event: the tool's log is the inner
        // exception's message, and results stays empty.
        var e = await Assert.ThrowsAsync<HardwareException>(() => engine.UpdateDeviceAsync(kitFound, version, false, PluginMode.CmdLineEnabled));

        Assert.Equal(Localization.InstallerViewModel_HardwareUpdate_Failed, e.Message);
        Assert.Contains("firmware 9.9.9 is not in", e.InnerException.Message);
        Assert.Empty(results);
    }
}
