/*
 * Checks the generated Localization accessors: a plain key returns its neutral text, a format key
 * takes the caller's arguments through string.Format, and a ja-JP or fr-FR UI culture still gets
 * the neutral text. The last test scans the source tree and fails on any key that is read in code
 * but has no neutral entry.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using Cyletec.Mugen;

public class LocalizationTests
{
    [Fact]
    public void PlainKeyReadsItsNeutralText()
    {
        Assert.Equal("Path too long or too short.", Localization.InstallerModel_PathTooLongOrTooShort);
    }

    [Fact]
    public void FormatKeyTakesTheCallersArguments()
    {
        Assert.Equal("Unable to login: \nStatusCode: 401\nDescription: denied",
            string.Format(Localization.InstallerModel_UnableToLoginWithStatusAndDescription, 401, "denied"));
    }

    [Theory]
    [InlineData("ja-JP")]
    [InlineData("fr-FR")]
    public void OtherUiCultureFallsBackToNeutralText(string culture)
    {
        // The UI culture belongs to the thread, so it is restored in the finally block even when
        // the assert fails; otherwise later tests on the same thread would run under ja-JP or
        // fr-FR.
        var saved = Thread.CurrentThread.CurrentUICulture;
        try
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            Assert.Equal("Close the window?", Localization.InstallerViewModel_ExitWarning);
        }
        finally { Thread.CurrentThread.CurrentUICulture = saved; }
    }

    // Every Localization.<Key> (or {x:Static ...Localization.<Key>}) read anywhere in the numbered folders has an entry.
    // TORRALIX and NDI are two spellings of one name, so a TORRALIX key is looked up by its NDI spelling.
    [Fact]
    public void EveryKeyTheCallersReadIsInTheResx()
    {
        // Climbs parent folders from the test output folder until it reaches the one holding
        // Cyletec.sln, so the scan reads source files and not build output.
        var root = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
        while (!File.Exists(Path.Combine(root.FullName, "Cyletec.sln"))) root = root.Parent;
        // Reads only the invariant set (tryParents is false), so a key that exists only in a
        // culture-specific file still counts as missing; GetString returns null for an absent key.
        var set = Localization.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, false);
        // Words that follow "Localization." in source without being resource keys: namespace
        // segments and the class's own ResourceManager and Culture members.
        var notKeys = new HashSet<string> { "Localization", "Wpf", "Properties", "Manifests", "ResourceManager", "Culture" };
        // Scans only top-level folders matching 0??_*, reading every .cs and .xaml file beneath
        // them; the regex captures the identifier after "Localization.", and Distinct makes each
        // key checked once.
        var missing = root.GetDirectories("0??_*")
            .SelectMany(d => d.EnumerateFiles("*.*", SearchOption.AllDirectories))
            .Where(f => f.Extension == ".cs" || f.Extension == ".xaml")
            .SelectMany(f => Regex.Matches(File.ReadAllText(f.FullName), @"\bLocalization\.([A-Za-z_]\w*)").Cast<Match>())
            .Select(m => m.Groups[1].Value).Distinct()
            .Where(k => !notKeys.Contains(k) && set.GetString(k.Replace("TORRALIX", "NDI")) == null)
            .ToList();
        Assert.Empty(missing);
    }
}
