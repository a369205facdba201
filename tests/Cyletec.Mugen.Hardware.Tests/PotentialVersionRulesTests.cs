using System.Linq;
using Cyletec.Mugen;
using Xunit;

/// <summary>How the versions offered by several environments are merged and which one is chosen by default.</summary>
public class PotentialVersionRulesTests
{
    /// <summary>A device-list row: the installed version of each group in a Version_ property.</summary>
    class Row
    {
        public string Version_SDK { get; set; }
    }

    static PossibleHardwareConfiguration Sdk(string env, params string[] versions) => new PossibleHardwareConfiguration
    {
        GroupName = "SDK",
        Versions = versions.Select(v => new PotentialVersion { VersionString = v, SourceEnvironmentName = env, SourceEnvironmentRoot = "/envs/" + env }).ToList()
    };

    [Fact]
    public void MergedVersions_GreatestIsChosenOnlyWhenNewerThanInstalled()
    {
        var merged = HardwarePluginResultReflectionHelper.MergePotentialConfigs(new[] { Sdk("a", "2.9.0", "2.10.1") }, new[] { Sdk("b", "2.10.0") }).Single();
        Assert.Equal(new[] { "2.9.0", "2.10.1", "2.10.0" }, merged.Versions.Select(v => v.VersionString));

        HardwarePluginResultReflectionHelper.SelectDefaultUpdateOptions(new Row { Version_SDK = "2.9.5" }, new[] { merged });
        Assert.Equal("2.10.1", merged.SelectedVersion.VersionString);

        HardwarePluginResultReflectionHelper.SelectDefaultUpdateOptions(new Row { Version_SDK = "2.10.1" }, new[] { merged });
        Assert.False(merged.IsUpdateSelected);
    }
}
