// Attribute-driven description of plug-in objects (missing from the tree): plug-ins mark
// device properties [DevkitIdentifier], installed-version properties [DevkitVersion] and lists of offered
// versions [PotentialVersions]; HardwarePluginResultReflectionHelper reads them into the classes below.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace Cyletec.Mugen
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DevkitIdentifierAttribute : Attribute
    {
        public DevkitIdentifierAttribute(string groupName)
        {
            GroupName = groupName;
        }

        public string GroupName { get; }
        /// <summary>Column width; NaN = automatic.</summary>
        public double Width { get; set; } = double.NaN;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class DevkitVersionAttribute : Attribute
    {
        public DevkitVersionAttribute(string groupName)
        {
            GroupName = groupName;
        }

        public string GroupName { get; }
        /// <summary>Column width; NaN = automatic.</summary>
        public double Width { get; set; } = double.NaN;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PotentialVersionsAttribute : Attribute
    {
        public PotentialVersionsAttribute(string groupName, bool isEnvironmentIndependent)
        {
            GroupName = groupName;
            IsEnvironmentIndependent = isEnvironmentIndependent;
        }

        public string GroupName { get; }
        /// <summary>True when the versions do not come from an environment (the same list for every environment).</summary>
        public bool IsEnvironmentIndependent { get; }
    }

    public class DevkitIdentifier
    {
        public string GroupName { get; set; }
        public string Value { get; set; }
        public double Width { get; set; }
    }

    public class DevkitVersion
    {
        public string GroupName { get; set; }
        public string Value { get; set; }
        public double Width { get; set; }
    }

    /// <summary>A device and its installed versions, as identifier and version strings per group.</summary>
    public class SingleDevkitDescriptor
    {
        public DeviceFound DevkitObject { get; set; }
        public DeviceVersion VersionObject { get; set; }
        public IList<DevkitIdentifier> IDs { get; } = new List<DevkitIdentifier>();
        public IList<DevkitVersion> Versions { get; } = new List<DevkitVersion>();
    }

    /// <summary>One offered version: its text, the plug-in's object (handed back to UpdateAsync) and its environment.</summary>
    public class PotentialVersion
    {
        public string VersionString { get; set; }
        public object PluginPotentialVersionObject { get; set; }
        public string SourceEnvironmentRoot { get; set; }
        public string SourceEnvironmentName { get; set; }
    }

    /// <summary>The same version text from the same environment.</summary>
    public class PotentialVersionEqualityComparer : IEqualityComparer<PotentialVersion>
    {
        public bool Equals(PotentialVersion x, PotentialVersion y)
        {
            if (x == null || y == null)
                return x == y;
            return x.VersionString == y.VersionString && x.SourceEnvironmentName == y.SourceEnvironmentName
                && x.SourceEnvironmentRoot == y.SourceEnvironmentRoot;
        }

        public int GetHashCode(PotentialVersion v) =>
            v == null ? 0 : (v.VersionString ?? "").GetHashCode() ^ (v.SourceEnvironmentName ?? "").GetHashCode();
    }

    /// <summary>
    /// The versions offered for one group (e.g. "SDK"), and which one is chosen: SelectedVersionIndex indexes
    /// Versions, -1 = no update.
    /// </summary>
    public class PossibleHardwareConfiguration : INotifyPropertyChanged
    {
        private int _selectedVersionIndex = -1;
        private List<string> _comboBoxVersionList;

        public string GroupName { get; set; }
        public bool IsEnvironmentIndependent { get; set; }
        public IList<PotentialVersion> Versions { get; set; } = new List<PotentialVersion>();

        public int SelectedVersionIndex
        {
            get { return _selectedVersionIndex; }
            set
            {
                _selectedVersionIndex = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedVersionIndex)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedVersion)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsUpdateSelected)));
            }
        }

        public PotentialVersion SelectedVersion =>
            Versions != null && _selectedVersionIndex >= 0 && _selectedVersionIndex < Versions.Count ? Versions[_selectedVersionIndex] : null;

        public bool IsUpdateSelected => SelectedVersion != null;

        /// <summary>"1.2.3 (env)" per version, in the order of Versions, so equal numbers from two environments differ.</summary>
        public List<string> VersionStringsWithEnvironment =>
            (Versions ?? new List<PotentialVersion>()).Select(v => v.VersionString + " (" + v.SourceEnvironmentName + ")").ToList();

        /// <summary>The choices of a version box: "No update" first, then each version's text (made on first use).</summary>
        public List<string> ComboBoxVersionList
        {
            get
            {
                if (_comboBoxVersionList == null)
                {
                    _comboBoxVersionList = new List<string> { Localization.InstallerModel_NoUpdate };
                    _comboBoxVersionList.AddRange((Versions ?? new List<PotentialVersion>()).Select(v => v.VersionString));
                }
                return _comboBoxVersionList;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Orders version texts by their numbers ("1.10" after "1.2", "5.1.0-1.000-7747" after "5.1.0"); text after the
    /// version (from the first space or parenthesis) is not compared. Texts without numbers come first.
    /// </summary>
    public class VersionNumberStringComparer : IComparable<VersionNumberStringComparer>
    {
        private readonly string[] _numbers;

        public VersionNumberStringComparer(string source)
        {
            SourceString = source;
            string version = Regex.Match(source ?? string.Empty, @"^\s*[^\s(]*").Value;
            _numbers = Regex.Matches(version, @"\d+").Cast<Match>().Select(m => m.Value.TrimStart('0')).ToArray();
        }

        public string SourceString { get; }

        public int CompareTo(VersionNumberStringComparer other)
        {
            if (other == null)
                return 1;
            if (_numbers.Length == 0 || other._numbers.Length == 0)
            {
                int byPresence = (_numbers.Length > 0).CompareTo(other._numbers.Length > 0);
                return byPresence != 0 ? byPresence : string.Compare(SourceString, other.SourceString, StringComparison.OrdinalIgnoreCase);
            }
            for (int i = 0; i < Math.Max(_numbers.Length, other._numbers.Length); i++)
            {
                string a = i < _numbers.Length ? _numbers[i] : "", b = i < other._numbers.Length ? other._numbers[i] : "";
                int c = a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
                if (c != 0)
                    return c;
            }
            return 0;
        }

        public static IList<VersionNumberStringComparer> FromStringList(IEnumerable<string> versions) =>
            versions.Select(v => new VersionNumberStringComparer(v)).ToList();

        /// <summary>The greatest of the list (the first of equals), or null for an empty list.</summary>
        public static VersionNumberStringComparer GetGreatestInList(IEnumerable<VersionNumberStringComparer> versions)
        {
            VersionNumberStringComparer greatest = null;
            foreach (var v in versions)
                if (greatest == null || v.CompareTo(greatest) > 0)
                    greatest = v;
            return greatest;
        }
    }

    public static class HardwareRuntimeTypeHelpers
    {
        /// <summary>The property that holds a group's installed version on a device row: "Menu Changer" gives "Version_Menu_Changer".</summary>
        public static string VersionGroupNameToPropertyName(string groupName) =>
            "Version_" + Regex.Replace(groupName ?? string.Empty, "[^A-Za-z0-9_]", "_");
    }
}
