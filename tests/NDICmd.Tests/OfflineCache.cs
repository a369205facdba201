using System;
using System.IO;
using System.Linq;
using Cyletec.Mugen;
using Cyletec.DevInterface.DirScanner;
using Cyletec.Zarf;
using Newtonsoft.Json.Linq;

/// <summary>
/// An offline environment as the Offline server reads it: a cache folder with .zarf packages and
/// the manifest.xml made from them, plus a state file (gs.json) that signs in to the Offline
/// server with that cache. Compiled by link into each test project that makes packages.
/// </summary>
public static class OfflineCache
{
    /// <summary>
    /// Sdk 1.0.0 (the SDK: no compatibilities), Tool 1.0.0 and 2.0.0 (for Sdk), and with
    /// <paramref name="licensed"/> Licensed 1.0.0 whose release has licence text.
    /// </summary>
    public static string Make(string root, bool licensed = false)
    {
        string cache = Path.Combine(root, "cache");
        Package(cache, "Sdk", "1.0.0");
        Package(cache, "Tool", "1.0.0", "Sdk");
        Package(cache, "Tool", "2.0.0", "Sdk");
        if (licensed)
        {
            Package(cache, "Licensed", "1.0.0", "Sdk", "Terms of Licensed");
        }

        var gs = new JObject
        {
            ["DownloadCachePath"] = cache,
            ["Login"] = new JObject { ["ServerID"] = Localization.InstallerDesktopView_UseCachedManifest }
        };
        string gsFile = Path.Combine(root, "gs.json");
        File.WriteAllText(gsFile, gs.ToString());
        return gsFile;
    }

    /// <summary>
    /// A package in <paramref name="cache"/> (made from a folder src/ beside it), with the cache's
    /// manifest.xml made anew. Its install copies deploy-bin (tool.txt: "name version") into a folder
    /// named after the family, then fails while a lock.txt is there, and tells "name is ready"; its
    /// uninstall removes the copied (tracked) files. Returns the package's path.
    /// </summary>
    public static string Package(string cache, string name, string version, string compatibleWith = null, string eula = null, string installDirectory = null)
    {
        string dir = Path.Combine(Path.GetDirectoryName(cache), "src", name + "-" + version);
        Series1Zarf.CreateNewZarfOutlineOnFileSystem(dir);
        File.Delete(Path.Combine(dir, "deploy-bin", "replace_me.txt"));
        string payload = Path.Combine(dir, "deploy-bin", "tool.txt");
        File.WriteAllText(payload, name + " " + version);

        string meta = Path.Combine(dir, "ndi-metadata.json");
        var jm = JObject.Parse(File.ReadAllText(meta));
        jm["about"]["family"]["key"] = name;
        jm["about"]["family"]["department"] = "Tests";
        jm["about"]["release"]["version"] = version;
        jm["about"]["release"]["name"] = new JObject { ["en"] = name };
        if (compatibleWith != null)
        {
            jm["about"]["release"]["compatibilities"] = JArray.Parse("[{ 'family': { 'key': '" + compatibleWith + "', 'department': 'Tests' }, 'versions': [ { 'version': '>=1.0.0' } ] }]");
        }
        if (eula != null)
        {
            jm["about"]["release"]["eula"] = new JObject { ["en"] = eula };
        }
        File.WriteAllText(meta, jm.ToString());

        string insns = Path.Combine(dir, "deploy-logic", "ndi-instructions.json");
        var ji = JObject.Parse(File.ReadAllText(insns));
        ji["installDirectory"] = installDirectory ?? name;
        ji["install"]["commandList"] = JArray.Parse("[{ 'handler': 'Internal-Parser', 'cmdSpecifier': 'replacementCopy', 'cmdArgs': ['{fulldir-deploy-bin}', '{release-installdir}'] }, " +
            "{ 'handler': 'Internal-Parser', 'cmdSpecifier': 'failIfEntityExists', 'cmdArgs': ['{release-installdir}/lock.txt'] }]");
        ji["install"]["postInstallText"] = new JObject { ["en"] = name + " is ready" };
        ji["uninstall"]["commandList"] = JArray.Parse("[{ 'handler': 'Internal-Parser', 'cmdSpecifier': 'uninstallCopiedFiles', 'cmdArgs': [] }]");
        File.WriteAllText(insns, ji.ToString());

        string rollback = Path.Combine(dir, "deploy-logic", "ndi-rollback.json");
        var jr = JObject.Parse(File.ReadAllText(rollback));
        jr["sigUnchanged"] = new JArray(new JObject
        {
            ["filename"] = "{release-installdir}/tool.txt",
            ["signature"] = new FileRecord(payload).CalculatedSignature
        });
        File.WriteAllText(rollback, jr.ToString());

        string zarf = Path.Combine(Directory.CreateDirectory(cache).FullName, name + "-" + version + ".zarf");
        Series1Zarf.CreateNewZarfFromExistingDirectory(zarf, dir, false);
        File.WriteAllText(Path.Combine(cache, "manifest.xml"), new LocalManifestGenerator(cache, "en_US").Generate());
        return zarf;
    }
}

/// <summary>
/// The NDI data folder (recorder, tracking, zarf copies, settings) in a temp folder for the test
/// run, as a fixture that removes it at the end: Mono reads LocalApplicationData from XDG_DATA_HOME.
/// The command-line flag as NDICmd sets it.
/// </summary>
public class NdiDataFolder : IDisposable
{
    public static readonly string Folder = Path.Combine(Path.GetTempPath(), "ndi-data-" + Guid.NewGuid().ToString("N"));

    static NdiDataFolder()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
        Environment.SetEnvironmentVariable("LOCALAPPDATA", Folder);
        Environment.SetEnvironmentVariable("NDIGUIMODE", "FALSE");
    }

    /// <summary>
    /// Forgets every environment (the recorder, tracking and zarf copies).
    /// </summary>
    public static void ClearEnvironments()
    {
        string ndi = Path.Combine(Folder, "Cyletec", "NDI");
        foreach (var folder in new[] { "Tracking", "zarf" }.Select(f => Path.Combine(ndi, f)).Where(Directory.Exists))
        {
            Directory.Delete(folder, true);
        }
        File.Delete(Path.Combine(ndi, "recorder.xml"));
    }

    public void Dispose()
    {
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
