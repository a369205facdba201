/*
 * Tests the installer model without the engine. Each test gets its services from the container
 * that EngineTests.Services builds and works in its own temp folder. The shared Xml manifest has
 * two families, Lib and Tool, with one release each, and Tool lists Lib in an InstallerDependency.
 * Most tests parse that manifest through Parse and then check the parser's rules, the recorder
 * file round trip, the recorder schema upgrade, environments kept on the manifest, and how
 * selecting a release pulls in its dependency. The "NDI data" collection makes xUnit run these
 * tests one after another with that collection's other tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Cyletec.Mugen;
using Cyletec.NDI.Common.Models;
using Unity;
using Xunit;

/// <summary>
/// The model the jobs rest on, without the engine: manifest parsing, the recorder file,
/// environments, and the dependency rules of families.
/// </summary>
[Collection("NDI data")]
public class ModelTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh folder whose name is a
    /// new GUID in "N" form (32 hex digits, no hyphens).
    /// </summary>
    readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mugen-model-" + Guid.NewGuid().ToString("N"))).FullName;
    /// <summary>
    /// Deletes the folder recursively after each test, removing the recorder files and package
    /// caches the tests wrote.
    /// </summary>
    public void Dispose() => Directory.Delete(root, true);

    /// <summary>
    /// Each test instance gets its own container, so objects the container registers as singletons
    /// are not shared between tests.
    /// </summary>
    readonly IUnityContainer services = EngineTests.Services();

    /// <summary>
    /// Fixed GUIDs let the assertions compare parsed references with Guid.Parse of the same
    /// strings.
    /// </summary>
    internal const string LibId = "11111111-1111-1111-1111-111111111111", ToolId = "22222222-2222-2222-2222-222222222222";

    /// <summary>Tool 1.0.0 needs Lib 1.0.0 installed first.</summary>
    internal const string Xml =
        "<Manifest SchemaVersion='13' Name='tests'>" +
        "<Family Id='aaaaaaaa-0000-0000-0000-000000000001' Name='Lib' Order='1'><ReleaseRef Id='" + LibId + "'/></Family>" +
        "<Family Id='aaaaaaaa-0000-0000-0000-000000000002' Name='Tool' Order='2'><ReleaseRef Id='" + ToolId + "'/></Family>" +
        "<Release Id='" + LibId + "' Name='Lib' Version='1.0.0' InstallDir='Lib' PackagingFormat='1'/>" +
        "<Release Id='" + ToolId + "' Name='Tool' Version='1.0.0' InstallDir='Tool' PackagingFormat='1'>" +
        "<InstallerDependency><ReleaseRef Id='" + LibId + "'/></InstallerDependency></Release>" +
        "</Manifest>";

    /// <summary>
    /// Resolves the parser on every call and parses the text in memory, with no file involved.
    /// </summary>
    IManifest Parse(string xml) => services.Resolve<IManifestParser>().ParseFromString(xml);

    [Fact]
    public void ManifestParser_ReadsFamiliesAndReleases()
    {
        var manifest = Parse(Xml);

        Assert.Equal(13, manifest.SchemaVersion);
        var tool = manifest.Releases.Single(r => r.Name == "Tool");
        Assert.Equal("Tool", tool.Family.Name);
        Assert.Equal(PackagingFormat.Zarf, tool.PackagingFormat);
        // SelectMany flattens every dependency's PackageRefs into one sequence, so this checks
        // that Lib is the only reference across all of Tool's dependencies.
        Assert.Equal(new[] { Guid.Parse(LibId) }, tool.Dependencies.SelectMany(d => d.PackageRefs));
    }

    [Fact]
    public void ManifestParser_RefusesUnknownAttributeAndBadRoot()
    {
        // Both failures surface as XmlException, and the specific reason is in InnerException. The
        // unknown attribute is reported by its path, "Manifest/Colour".
        var attribute = Assert.Throws<XmlException>(() => Parse("<Manifest Colour='red'/>"));
        var rootElement = Assert.Throws<XmlException>(() => Parse("<Feed/>"));

        Assert.Equal(string.Format(Localization.ManifestParser_UnrecognizedAttribute, "Manifest/Colour"), attribute.InnerException.Message);
        Assert.Equal(string.Format(Localization.ManifestParser_BadRootElement, "Feed"), rootElement.InnerException.Message);
    }

    [Fact]
    public void ManifestParser_RefWithEndTag_KeepsTheDependencyRefsAfterIt()
    {
        const string ExtraId = "33333333-3333-3333-3333-333333333333";
        // The first ReleaseRef of Extra has an explicit end tag rather than being self-closing.
        // The parser must still read the sibling ReleaseRef after it, giving two refs in order:
        // Lib, then Tool.
        var manifest = Parse(Xml.Replace("</Manifest>",
            "<Family Id='aaaaaaaa-0000-0000-0000-000000000003' Name='Extra' Order='3'><ReleaseRef Id='" + ExtraId + "'/></Family>" +
            "<Release Id='" + ExtraId + "' Name='Extra' Version='1.0.0' InstallDir='Extra' PackagingFormat='1'>" +
            "<InstallerDependency><ReleaseRef Id='" + LibId + "'></ReleaseRef><ReleaseRef Id='" + ToolId + "'/></InstallerDependency></Release>" +
            "</Manifest>"));

        var extra = manifest.Releases.Single(r => r.Name == "Extra");
        Assert.Equal(new[] { Guid.Parse(LibId), Guid.Parse(ToolId) }, extra.Dependencies.SelectMany(d => d.PackageRefs));
    }

    [Fact]
    public void ManifestParser_EmptyLocale_KeepsTheElementAfterIt()
    {
        // Puts an empty Locale element right before InstallerDependency, then checks that the
        // dependency after it is still read.
        var manifest = Parse(Xml.Replace("<InstallerDependency>", "<Locale/><InstallerDependency>"));

        var tool = manifest.Releases.Single(r => r.Name == "Tool");
        Assert.Equal(new[] { Guid.Parse(LibId) }, tool.Dependencies.SelectMany(d => d.PackageRefs));
    }

    [Fact]
    public void LocalManifestGenerator_GivesTheHighestVersionOrderOne()
    {
        string cache = Path.Combine(root, "packages");
        OfflineCache.Package(cache, "Tool", "9.0.0");
        OfflineCache.Package(cache, "Tool", "10.0.0");

        var manifest = Parse(File.ReadAllText(Path.Combine(cache, "manifest.xml")));

        // The versions are compared as numbers. An ordinal string comparison would rank "9.0.0"
        // above "10.0.0", but here 10.0.0 gets Order one.
        Assert.Equal(new[] { "10.0.0", "9.0.0" }, manifest.Releases.OrderBy(r => r.Order).Select(r => r.Version));
    }

    IEnvironmentInfo NewEnvironment(string name)
    {
        var environment = services.Resolve<IEnvironmentInfo>();
        environment.Name = name;
        environment.Root = root;
        // A fixed UseDate keeps the environment's data the same on every run.
        environment.UseDate = new DateTime(2020, 1, 1);
        return environment;
    }

    [Fact]
    public void Recorder_EnvironmentAndInstalledPackage_SurviveSaveAndReload()
    {
        string file = Path.Combine(root, "recorder.xml");
        // The first recorder writes to the file. A second one on the same path reloads it through
        // Initialize, so the assertions below read only what went to disk.
        var recorder = new Recorder(file, services.Resolve<IApplicationContext>(), services.Resolve<ISerializerFactory>());
        var environment = NewEnvironment("Env1");
        var tool = Parse(Xml).Releases.Single(r => r.Name == "Tool");

        Assert.True(recorder.RecordEnvironment(environment));
        Assert.True(recorder.RecordPackage(tool, environment.Id));

        var reloaded = new Recorder(file, services.Resolve<IApplicationContext>(), services.Resolve<ISerializerFactory>());
        reloaded.Initialize();
        var loaded = reloaded.Environments[environment.Id];
        Assert.Equal(new[] { "Env1", root }, new[] { loaded.Name, loaded.Root });
        Assert.Equal(new[] { tool.Id }, loaded.InstalledPackageIds);
        // The reloaded release still has its family name and its dependency on Lib, so the
        // recorder stores these along with the release id.
        Assert.Equal("Tool", reloaded.Releases[tool.Id].Family.Name);
        Assert.Equal(new[] { Guid.Parse(LibId) }, reloaded.Releases[tool.Id].Dependencies.SelectMany(d => d.PackageRefs));
    }

    [Fact]
    public void RecorderUpdate_CommaCulture_UpgradesARecorderAtVersionOnePointTwo()
    {
        string file = Path.Combine(root, "recorder.xml");
        // A recorder file at schema version 1.2 is written, then upgraded under de-DE, whose
        // decimal separator is a comma. The updater must bring it to version 11 whatever the
        // current culture is.
        File.WriteAllText(file, "<?xml version='1.0' encoding='utf-8'?><Recorder SchemaVersion='1.2'/>");
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            NDISchemaUpdater.RecorderUpdate(file);
        }
        finally
        {
            // Restores the culture even if the update throws, so later tests keep the original
            // culture.
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }

        // Casting the XAttribute to string reads its value.
        Assert.Equal("11", (string)System.Xml.Linq.XDocument.Load(file).Root.Attribute("SchemaVersion"));
    }

    [Fact]
    public void Environment_InstalledReleases_SkipsAPackageTheManifestLacks()
    {
        var manifest = Parse(Xml);
        var environment = NewEnvironment("Env1");
        manifest.AddEnvironment(environment);
        var tool = manifest.Releases.Single(r => r.Name == "Tool");

        ((EnvironmentInfo)environment).AddPackagesToEnvironment(tool.Id, Guid.NewGuid());

        Assert.Equal(new[] { tool }, environment.InstalledReleases);
    }

    [Fact]
    public void Context_AddEnvironmentTwice_KeepsOneWithNewUseDate_RemoveResetsSelections()
    {
        var manifest = Parse(Xml);
        var environment = NewEnvironment("Env1");
        var again = environment.Clone();
        // The clone differs only by a UseDate one day later.
        again.UseDate = environment.UseDate.AddDays(1);

        manifest.AddEnvironment(environment);
        manifest.AddEnvironment(again);

        // Adding the clone keeps the first instance as the only environment and copies the later
        // UseDate onto it.
        Assert.Same(environment, manifest.Environments.Single());
        Assert.Equal(again.UseDate, environment.UseDate);

        manifest.SetEnvironment(environment);
        var tool = manifest.Releases.Single(r => r.Name == "Tool");
        tool.Family.ReleaseSelected = tool;
        // With the environment current and Tool selected, removing it returns true, empties the
        // list and clears the family's selection.
        Assert.True(manifest.RemoveEnvironment(environment.Id));

        Assert.Empty(manifest.Environments);
        Assert.Null(tool.Family.ReleaseSelected);
    }

    [Fact]
    public void Family_SelectedRelease_PullsInItsDependency_ComparerOrdersDependencyFirst()
    {
        var manifest = Parse(Xml);
        var environment = NewEnvironment("Env1");
        manifest.AddEnvironment(environment);
        manifest.SetEnvironment(environment);
        var tool = manifest.Releases.Single(r => r.Name == "Tool");
        var lib = manifest.Releases.Single(r => r.Name == "Lib");

        tool.Family.ReleaseSelected = tool;

        // Selecting Tool makes its family Update, and Lib's family becomes Dependency with Lib
        // selected, with no direct selection of Lib.
        Assert.Equal(InstallerAction.Update, tool.Family.Action);
        Assert.Equal(InstallerAction.Dependency, lib.Family.Action);
        Assert.Same(lib, lib.Family.ReleaseSelected);
        var selected = new[] { tool, lib };
        // The comparer gets the selected set, and it puts lib before tool even though the input
        // order is tool, lib.
        Assert.Equal(new[] { lib, tool }, selected.OrderBy(r => r, new InstallationOrderComparer(selected)));
    }
}
