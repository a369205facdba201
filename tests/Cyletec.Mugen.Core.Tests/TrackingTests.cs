/*
 * Checks the recovery that guards an install: an environment rooted in a per-test temp folder, and
 * the "Tool" release parsed from ModelTests.Xml. A pre-install recovery is taken from a
 * Zarf1NdiRollback before the files are written, and updated after them. Rolling back then
 * restores the modified file and deletes the added one. Each test instance creates its own
 * GUID-named folder and deletes it in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Cyletec.DevInterface.DirScanner;
using Cyletec.Mugen;
using Cyletec.Zarf.v1;
using Unity;
using Xunit;

/// <summary>
/// File tracking of an install folder (trackers and backups in the NDI data folder): the recovery
/// an install takes before and after writing its files, and the rollback that undoes it.
/// </summary>
[Collection("NDI data")]
public class TrackingTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own folder.
    /// </summary>
    readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mugen-tracking-" + Guid.NewGuid().ToString("N"))).FullName;
    public void Dispose() => Directory.Delete(root, true);

    [Fact]
    public void Install_TrackedFromPreToPostInstall_RollbackRestoresChangedFileAndDeletesNewOne()
    {
        var services = EngineTests.Services();
        var environment = services.Resolve<IEnvironmentInfo>();
        environment.Name = "Env1";
        environment.Root = root;
        var tool = services.Resolve<IManifestParser>().ParseFromString(ModelTests.Xml).Releases.Single(r => r.Name == "Tool");
        var tracking = services.Resolve<IEnvironmentTrackingManager>().CreateInstance(environment);

        // The assertions show that {release-installdir} resolves to root/Env1/Tool.
        string folder = Directory.CreateDirectory(Path.Combine(root, "Env1", "Tool")).FullName;
        string changed = Path.Combine(folder, "settings.txt"), added = Path.Combine(folder, "tool.txt");
        File.WriteAllText(changed, "user settings");
        // This copy exists only to compute the signature of the content "tool", which the added
        // file is given below.
        File.WriteAllText(Path.Combine(root, "tool.txt"), "tool");
        var rollback = new Zarf1NdiRollback
        {
            SigUnchanged = new List<FileInventory> { new FileInventory { Filename = "{release-installdir}/tool.txt", Signature = new FileRecord(Path.Combine(root, "tool.txt")).CalculatedSignature } },
            SigModified = new List<string> { "{release-installdir}/settings.txt" },
        };

        // Order matters: the pre-install recovery must see "user settings" before the install
        // overwrites it.
        tracking.CreatePreInstallRecovery(rollback, tool);
        File.WriteAllText(changed, "installed settings");
        File.WriteAllText(added, "tool");
        // The post-install update runs after both writes; failed lists any file it could not
        // handle.
        Assert.True(tracking.TryUpdatePostInstallRecovery(rollback, tool, out var failed));
        Assert.Empty(failed);

        Assert.True(tracking.TryRollbackFiles(rollback, tool, true, out var notRecovered, CancellationToken.None));

        Assert.Empty(notRecovered);
        Assert.Equal("user settings", File.ReadAllText(changed));
        Assert.False(File.Exists(added));
    }

    [Fact]
    public void SafeFileCreate_CreatesAMissingFile()
    {
        string file = Path.Combine(root, "new.txt");

        Assert.True(FileSystemUtils.SafeFileCreate(file));

        Assert.True(File.Exists(file));
    }
}
