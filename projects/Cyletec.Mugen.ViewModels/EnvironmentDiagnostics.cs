/*
 * Builds a plain-text report about one environment: its name, root, size on disk, the total and
 * free space of its drive, its SDKs, and a table of installed releases sorted by family name with
 * aligned columns. All gathering sits in one try block, so an IOException or ArgumentException
 * from disk access appends a single failure line after whatever lines were already written, and
 * the partial text is returned.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
    public class EnvironmentDiagnostics : IDiagnostics
    {
        private readonly IEnvironmentInfo _environment;

        public EnvironmentDiagnostics(IEnvironmentInfo environment)
        {
            Argument.ValidateNotNull(() => environment);
            _environment = environment;
        }

        public string GetDiagnosticInformation()
        {
            var result = new StringBuilder();

            try
            {
                // Takes the drive root of the environment's directory, e.g. "C:\" for
                // "C:\Envs\Main"; it labels the disk lines and opens the DriveInfo.
                string root = Directory.GetDirectoryRoot(_environment.Root);
                DriveInfo drive = new DriveInfo(root);

                // Size is measured on the installation path, not on Root.
                ulong environmentSize = FileSystemUtils.GetDirectorySize(_environment.GetInstallationPath());

                result.AppendLine("Name: " + _environment.Name);
                result.AppendLine("Installation Directory: " + _environment.Root);
                result.AppendLine("Environment Size: " + Utils.SizeConverter(environmentSize, false));

                // DriveInfo size properties throw IOException on a drive that is not ready, so
                // those lines fall back to "Unavailable" instead.
                if (drive.IsReady)
                {
                    result.AppendLine("Total Disk Size (" + root + "): " + Utils.SizeConverter((ulong)drive.TotalSize, false));
                    result.AppendLine("Total Disk Available (" + root + "): " + Utils.SizeConverter((ulong)drive.AvailableFreeSpace, false));
                }
                else
                {
                    result.AppendLine("Total Disk Size (" + root + "): Unavailable");
                    result.AppendLine("Total Disk Available (" + root + "): Unavailable");
                }
                result.AppendLine("SDK: " + string.Join(",", _environment.Sdks.Select(sdk => sdk.Family.Name + " - " + sdk.Version)));

                if (_environment.InstalledReleases.Any())
                {
                    var list = _environment.InstalledReleases.OrderBy((r) => r.Family.Name).ToList();

                    // Column widths are the longest family name and version plus two spaces; e.g.
                    // names "Core" and "Tools" give width 7, so "{0,-7}" pads "Core" to 7
                    // characters, left-aligned.
                    int maxFamilyNameLength = 0;
                    int maxVersionLength = 0;

                    foreach (var result1 in list)
                    {
                        if (result1.Family.Name.Length > maxFamilyNameLength)
                        {
                            maxFamilyNameLength = result1.Family.Name.Length;
                        }
                        if (result1.Version.Length > maxVersionLength)
                        {
                            maxVersionLength = result1.Version.Length;
                        }
                    }

                    maxVersionLength +=2;
                    maxFamilyNameLength+=2;

                    // The widths come only from the data, so a header such as "Family" that is
                    // longer than the column runs straight into the next one.
                    string familyFormat = "{0,-" + maxFamilyNameLength.ToString() + "}";
                    string versionFormat = "{0,-" + maxVersionLength.ToString() + "}";

                    result.AppendLine("Software Installed:");
                    result.AppendLine("\t" + string.Format(familyFormat, "Family") + string.Format(versionFormat, "Version"));

                    foreach (var release in list)
                    {
                        result.AppendLine("\t" + string.Format(familyFormat, release.Family.Name) + string.Format(versionFormat, release.Version));
                    }
                }
                else
                {
                    result.AppendLine("Software Installed: none");
                }
            }
            catch (IOException)
            {
                result.AppendLine("Invalid environment. Unable to read from disk.");
            }
            catch (ArgumentException)
            {
                result.AppendLine("Invalid environment. Unable to read from disk.");
            }

            return result.ToString();
        }
    }
}
