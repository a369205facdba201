/*
 * Exercises the Series1Zarf packaging API end to end against real files under a temporary root
 * folder. Folder builds a valid package folder from the generated outline: it swaps the
 * placeholder for tool.txt, gives install and uninstall one command each, and records every file
 * in deploy-bin and deploy-logic in the metadata with a signature from Sig. Package zips that
 * folder into a .zarf beside it, and the tests then load, extract, repack, validate or corrupt
 * that archive. Codes flattens an error tree so a test can find one code anywhere in it. xUnit
 * makes a new instance for each test, so each test gets its own root, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Cyletec.DevInterface.DirScanner;
using Cyletec.MegaZarf.v1;
using Cyletec.Zarf;
using Cyletec.Zarf.v1;
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using Xunit;

public class ZarfTests : IDisposable
{
    /// <summary>
    /// The root folder is created when the instance is constructed, and the GUID suffix keeps
    /// separate instances and runs apart.
    /// </summary>
    readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zarf-tests-" + Guid.NewGuid().ToString("N"))).FullName;
    /// <summary>
    /// The delete is recursive, so it also removes packages, extraction folders and copies made by
    /// a test.
    /// </summary>
    public void Dispose() => Directory.Delete(root, true);

    /// <summary>
    /// Joins root with the given parts, e.g. P("pkg", "deploy-bin") gives root/pkg/deploy-bin.
    /// </summary>
    string P(params string[] parts) => Path.Combine(new[] { root }.Concat(parts).ToArray());

    /// <summary>
    /// Builds the hex SHA-1 of the file's bytes, a dot, and the byte count; for "abc" this is the
    /// same string FileRecord produces in the signature test.
    /// </summary>
    static string Sig(string file)
    {
        var bytes = File.ReadAllBytes(file);
        using (var sha = SHA1.Create())
            return string.Concat(sha.ComputeHash(bytes).Select(b => b.ToString("x2"))) + "." + bytes.Length;
    }

    // A valid package folder: the outline, one payload file, one command per list, every piece inventoried.
    string Folder(string name = "pkg")
    {
        string dir = P(name);
        Series1Zarf.CreateNewZarfOutlineOnFileSystem(dir);
        // The placeholder is removed before the inventory is taken, so BinPieces lists only
        // tool.txt.
        File.Delete(Path.Combine(dir, "deploy-bin", "replace_me.txt"));
        // "payload " is 8 bytes, repeated 64 times gives 512 bytes; the bad-signature case writes
        // 512 other bytes, so the size part still matches and only the SHA-1 differs.
        File.WriteAllText(Path.Combine(dir, "deploy-bin", "tool.txt"), string.Concat(Enumerable.Repeat("payload ", 64)));
        string insns = Path.Combine(dir, "deploy-logic", "ndi-instructions.json");
        var ji = JObject.Parse(File.ReadAllText(insns));
        var cmd = new JArray(JObject.Parse("{ 'handler': 'Internal-Parser', 'cmdSpecifier': 'cleanTempDir', 'cmdArgs': [] }"));
        ji["install"]["commandList"] = cmd;
        ji["uninstall"]["commandList"] = cmd;
        // The instructions are rewritten before the inventory below, so their signature covers the
        // edited content.
        File.WriteAllText(insns, ji.ToString());
        string meta = Path.Combine(dir, "ndi-metadata.json");
        var jm = JObject.Parse(File.ReadAllText(meta));
        // Files are sorted by full path for a stable order, and each signature is taken from the
        // file as it is at this point.
        JArray Pieces(string sub) => new JArray(Directory.GetFiles(Path.Combine(dir, sub)).OrderBy(f => f)
            .Select(f => new JObject { ["filename"] = Path.GetFileName(f), ["signature"] = Sig(f) }));
        // Any write to deploy-bin or deploy-logic after this step would leave a stale signature,
        // which thorough signature validation reports.
        jm["binPieces"] = Pieces("deploy-bin");
        jm["logicPieces"] = Pieces("deploy-logic");
        File.WriteAllText(meta, jm.ToString());
        return dir;
    }

    string Package(string name = "pkg")
    {
        string zarf = P(name + ".zarf");
        // The source folder and the archive share a name, so P(name) still holds the unpacked
        // files that later tests reread or change.
        Series1Zarf.CreateNewZarfFromExistingDirectory(zarf, Folder(name), false);
        return zarf;
    }

    /// <summary>
    /// Walks the tree depth-first, taking this level's codes, then those of named children, then
    /// anonymous ones.
    /// </summary>
    static IEnumerable<ErrorCode> Codes(IErrorNode node) => node.ProblemsAtThisLevel.Select(p => p.ErrorCode)
        .Concat(node.NamedChildren.Values.Concat(node.AnonymousChildren).SelectMany(Codes));

    [Fact]
    public void CreateNewZarfOutlineOnFileSystem_WritesTemplateAndRefusesExistingFolder()
    {
        string dir = P("outline");
        Series1Zarf.CreateNewZarfOutlineOnFileSystem(dir);
        Assert.Equal("\"Zarf/1\"", File.ReadAllText(Path.Combine(dir, "zarf-spec.json")));
        Assert.Equal("please fill in", (string)JObject.Parse(File.ReadAllText(Path.Combine(dir, "ndi-metadata.json")))["about"]["family"]["key"]);
        Assert.True(File.Exists(Path.Combine(dir, "deploy-bin", "replace_me.txt")));
        Assert.Equal(new[] { "ndi-instructions.json", "ndi-rollback.json" }, Directory.GetFiles(Path.Combine(dir, "deploy-logic")).Select(Path.GetFileName).OrderBy(n => n));
        // A second call on a folder that now exists must throw.
        Assert.Throws<ApplicationException>(() => Series1Zarf.CreateNewZarfOutlineOnFileSystem(dir));
    }

    [Fact]
    public void CreateNewZarfFromExistingDirectory_StoresUncompressedAndRefusesToOverwrite()
    {
        string zarf = Package();
        using (var zip = ZipFile.Read(zarf))
        {
            Assert.Contains("deploy-bin/tool.txt", zip.EntryFileNames);
            Assert.Contains("deploy-logic/ndi-instructions.json", zip.EntryFileNames);
            // Every entry is stored, not compressed; the "compressed" fault case depends on
            // thorough validation rejecting a deflated entry.
            Assert.All(zip.Entries, e => Assert.Equal(CompressionMethod.None, e.CompressionMethod));
        }
        var before = File.ReadAllBytes(zarf);
        var ex = Assert.Throws<ApplicationException>(() => Series1Zarf.CreateNewZarfFromExistingDirectory(zarf, P("pkg"), false));
        Assert.Contains(zarf, ex.Message);
        // The refused call leaves the existing archive byte-for-byte unchanged.
        Assert.Equal(before, File.ReadAllBytes(zarf));
    }

    [Theory]
    [InlineData(LoadFlags.None)]
    [InlineData(LoadFlags.MetadataOnly)]
    [InlineData(LoadFlags.DoThoroughValidation)]
    [InlineData(LoadFlags.ValidateFileSignature)]
    [InlineData(LoadFlags.DoThoroughValidationAndValidateFileSignature)]
    public void Load_ReadsTheThreeJsonFiles(LoadFlags flags)
    {
        // Even with MetadataOnly, all three JSON files are read, and ExtractionInfo stays null
        // because Load writes nothing to disk.
        var zarf = Series1Zarf.Load(Package(), null, flags).Zarfs.Single();
        Assert.Equal("pkg.zarf", zarf.Name);
        Assert.Equal("0.0.0", zarf.NdiMetadataJson.About.Release.Version);
        Assert.Equal("tool.txt", zarf.NdiMetadataJson.BinPieces.Single().Filename);
        var cmd = zarf.NdiInstructionsJson.Install.CommandList.Single();
        Assert.Equal(Command.HandlerKind.InternalParser, cmd.Handler);
        Assert.Contains("\"Internal-Parser\"", cmd.ToString());
        Assert.NotNull(zarf.NdiRollbackJson);
        Assert.Null(zarf.ExtractionInfo);
    }

    [Fact]
    public void LoadAndExtract_PutsEachFolderIntoItsOwnSubfolder()
    {
        string zarf = Package(), outDir = Directory.CreateDirectory(P("out")).FullName;
        var loaded = Series1Zarf.LoadAndExtract(zarf, outDir, null).Zarfs.Single();
        var at = loaded.ExtractionInfo.Locations;
        // The keys are sorted so the check does not depend on the dictionary's order.
        Assert.Equal(new[] { ZarfContentFolderId.DeployBin, ZarfContentFolderId.DeployLogic }, at.Keys.OrderBy(k => k).ToArray());
        Assert.Equal(File.ReadAllText(P("pkg", "deploy-bin", "tool.txt")), File.ReadAllText(Path.Combine(at[ZarfContentFolderId.DeployBin], "tool.txt")));
        Assert.True(File.Exists(Path.Combine(at[ZarfContentFolderId.DeployLogic], "ndi-rollback.json")));
        // Each content folder is extracted into its own direct child of outDir.
        Assert.Equal(outDir, Path.GetDirectoryName(at[ZarfContentFolderId.DeployBin]));
    }

    [Fact]
    public void LoadAndExtract_ThoroughWithSignatureStillExtractsDeployBin()
    {
        var loaded = Series1Zarf.LoadAndExtract(Package(), Directory.CreateDirectory(P("out")).FullName, null, LoadFlags.DoThoroughValidationAndValidateFileSignature).Zarfs.Single();
        Assert.True(File.Exists(Path.Combine(loaded.ExtractionInfo.Locations[ZarfContentFolderId.DeployBin], "tool.txt")));
    }

    [Fact]
    public void CreateMegaZarf_ThenLoadAndExtract()
    {
        string a = Package("a"), b = Package("b"), mz = P("env", "all.megazarf");
        Series1Zarf.CreateMegaZarf(mz, new[] { a, b }, null, new MegaZarfInstructions { CreatedBy = "tests" }, "<manifest/>");
        var loaded = Assert.IsType<MegaZarfContainer>(Series1Zarf.Load(mz, null));
        // InstallOrder follows the order the packages were passed in, named by file name.
        Assert.Equal(new[] { "a.zarf", "b.zarf" }, loaded.Instructions.InstallOrder);
        Assert.Equal("tests", loaded.Instructions.CreatedBy);
        Assert.Equal("<manifest/>", loaded.Manifest);
        string outDir = Directory.CreateDirectory(P("mzout")).FullName;
        var extracted = (MegaZarfContainer)Series1Zarf.LoadAndExtract(mz, outDir, null);
        Assert.Equal(MegaZarfFormat.MegaZarf, extracted.MegaZarfFormat);
        // Inner packages come out of the megazarf byte-for-byte equal to their sources.
        Assert.Equal(File.ReadAllBytes(b), File.ReadAllBytes(Path.Combine(outDir, "b.zarf")));
        // The megazarf path already exists, so creating it again is refused.
        Assert.Throws<ApplicationException>(() => Series1Zarf.CreateMegaZarf(mz, new[] { a }, null, new MegaZarfInstructions(), "<m/>"));
    }

    [Fact]
    public void Save_RepacksAnExtractedPackageThatLoadsThoroughly()
    {
        var loaded = Series1Zarf.LoadAndExtract(Package(), Directory.CreateDirectory(P("out")).FullName, null).Zarfs.Single();
        string copy = P("copy.zarf");
        loaded.Save(copy);
        var again = Series1Zarf.Load(copy, null, LoadFlags.DoThoroughValidationAndValidateFileSignature).Zarfs.Single();
        Assert.Equal("tool.txt", again.NdiMetadataJson.BinPieces.Single().Filename);
        Assert.Equal("cleanTempDir", again.NdiInstructionsJson.Uninstall.CommandList.Single().CmdSpecifier);
        // A package that was only loaded, never extracted, cannot be saved.
        Assert.Throws<InvalidOperationException>(() => Series1Zarf.Load(copy, null).Zarfs[0].Save(P("never.zarf")));
    }

    [Fact]
    public void Zarf1Validator_ComparesInventoryWithExtractedFiles()
    {
        string good = Package();
        // Passes when no exception is thrown.
        Zarf1Validator.ExtractAndValidate(good);
        var inventory = Zarf1Validator.GetDirectoryInventory(P("pkg", "deploy-logic"));
        Assert.Equal(new[] { "ndi-instructions.json", "ndi-rollback.json" }, inventory.Select(i => i.Filename));
        // The inventory is in filename order, so index 1 is ndi-rollback.json.
        Assert.Equal(Sig(P("pkg", "deploy-logic", "ndi-rollback.json")), inventory[1].Signature);

        // An extra file in deploy-bin that the metadata does not list.
        File.WriteAllText(P("pkg", "deploy-bin", "extra.txt"), "x");
        // A new archive name is used because the existing pkg.zarf would be refused.
        Series1Zarf.CreateNewZarfFromExistingDirectory(P("extra.zarf"), P("pkg"), false);
        var ex = Assert.Throws<ApplicationException>(() => Zarf1Validator.ExtractAndValidate(P("extra.zarf")));
        Assert.Contains("more files on disk", ex.Message);
    }

    [Fact]
    public void Load_ThoroughlyValidatesInstructionsWithUninstallBeforeInstall()
    {
        string zarf = Package();
        // Removing and re-adding "install" moves it to the end of the object, so "uninstall" comes
        // before it in the JSON text.
        var ji = JObject.Parse(File.ReadAllText(P("pkg", "deploy-logic", "ndi-instructions.json")));
        var install = ji["install"];
        ji.Remove("install");
        ji.Add("install", install);
        using (var zip = ZipFile.Read(zarf))
        {
            // The replacement entry is stored uncompressed so the compression check does not fire;
            // the signature flag stays off because the reordered file no longer matches its
            // inventoried signature.
            zip.UpdateEntry("deploy-logic/ndi-instructions.json", ji.ToString()).CompressionMethod = CompressionMethod.None;
            zip.Save();
        }
        var zarfs = Series1Zarf.Load(zarf, null, LoadFlags.DoThoroughValidation).Zarfs;
        Assert.Equal("cleanTempDir", zarfs.Single().NdiInstructionsJson.Install.CommandList.Single().CmdSpecifier);
    }

    [Fact]
    public void FileRecord_CalculatedSignatureIsSha1DotSize()
    {
        File.WriteAllText(P("abc.txt"), "abc");
        // SHA-1 of the three bytes "abc", then ".3" for their length.
        Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d.3", new FileRecord(P("abc.txt")).CalculatedSignature);
    }

    [Theory]
    [InlineData("not a zip", LoadFlags.None, ErrorCode.FileStructure_NotAZipArchive)]
    [InlineData("wrong spec", LoadFlags.None, ErrorCode.ZarfSpec_NoGood)]
    [InlineData("compressed", LoadFlags.DoThoroughValidation, ErrorCode.FileStructure_ZipArchiveIsCompressed)]
    [InlineData("bad signature", LoadFlags.DoThoroughValidationAndValidateFileSignature, ErrorCode.FileInventory_Sha1Incorrect)]
    [InlineData("no instructions", LoadFlags.None, ErrorCode.FileStructure_MissingRequiredFiles)]
    public void Load_RefusesBrokenPackages(string fault, LoadFlags flags, ErrorCode expected)
    {
        // Each case starts from a valid package and breaks exactly one thing in it.
        string zarf = Package();
        if (fault == "not a zip")
            File.WriteAllText(zarf, "just text");
        else
            using (var zip = ZipFile.Read(zarf))
            {
                // Any spec string other than the template's "Zarf/1" is expected to be rejected.
                if (fault == "wrong spec") zip.UpdateEntry("zarf-spec.json", "\"Zarf/9\"");
                // The same bytes as the original, only deflated, so compression is the only fault.
                if (fault == "compressed") zip.UpdateEntry("deploy-bin/tool.txt", File.ReadAllBytes(P("pkg", "deploy-bin", "tool.txt"))).CompressionMethod = CompressionMethod.Deflate;
                // 512 bytes, the same length as the original payload, so only the hash part of the
                // signature differs.
                if (fault == "bad signature") zip.UpdateEntry("deploy-bin/tool.txt", Encoding.ASCII.GetBytes(new string('x', 512)));
                if (fault == "no instructions") zip.RemoveEntry("deploy-logic/ndi-instructions.json");
                zip.Save();
            }
        // The error tree can nest the expected code below the top level, which Codes searches
        // through.
        var ex = Assert.Throws<ZarfExceptionEx>(() => Series1Zarf.Load(zarf, null, flags));
        Assert.Contains(expected, Codes(ex.ErrorTree));
        Assert.NotEmpty(ex.ErrorTree.ErrorMessages);
        // Without the flags that look for it, a content fault does not stop the load.
        if (flags != LoadFlags.None)
            Assert.NotNull(Series1Zarf.Load(zarf, null, LoadFlags.None));
    }
}
