using System.IO;
using Cyletec.Mugen;
using Cyletec.DevInterface.DirScanner;
using Cyletec.Zarf;
using Newtonsoft.Json.Linq;

/// <summary>
/// An offline environment as the Offline server reads it: a cache folder with .zarf packages and
/// the manifest.xml made from them, plus a state file (gs.json) that signs in to the Offline
/// server with that cache.
/// </summary>
public static class OfflineCache
{
    /// <summary>
    /// Sdk 1.0.0 (the SDK: no compatibilities), Tool 1.0.0 and 2.0.0 (for Sdk), and with
    /// <paramref name="licensed"/> Licensed 1.0.0 whose release has licence text.
    /// </summary>
    public static string Make(string root, bool licensed = false)
    {
        string cache = Directory.CreateDirectory(Path.Combine(root, "cache")).FullName;
        Package(root, cache, "Sdk", "1.0.0", null, null);
        Package(root, cache, "Tool", "1.0.0", "Sdk", null);
        Package(root, cache, "Tool", "2.0.0", "Sdk", null);
        if (licensed)
        {
            Package(root, cache, "Licensed", "1.0.0", "Sdk", "Terms of Licensed");
        }
        File.WriteAllText(Path.Combine(cache, "manifest.xml"), new LocalManifestGenerator(cache, "en_US").Generate());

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
    /// A package whose install copies deploy-bin (tool.txt: "name version") into a folder named
    /// after the family, and whose uninstall removes the copied files.
    /// </summary>
    static void Package(string root, string cache, string name, string version, string compatibleWith, string eula)
    {
        string dir = Path.Combine(root, "src", name + "-" + version);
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
        ji["installDirectory"] = name;
        ji["install"]["commandList"] = JArray.Parse("[{ 'handler': 'Internal-Parser', 'cmdSpecifier': 'replacementCopy', 'cmdArgs': ['{fulldir-deploy-bin}', '{release-installdir}'] }]");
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

        Series1Zarf.CreateNewZarfFromExistingDirectory(Path.Combine(cache, name + "-" + version + ".zarf"), dir, false);
    }
}
