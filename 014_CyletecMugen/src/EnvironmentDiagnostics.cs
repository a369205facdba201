/*
 * Builds a plain-text diagnostic report for one environment. It lists the name, the root folder,
 * the installed size, the capacity and free space of the drive, the SDKs and an aligned table of
 * installed releases. A read failure does not throw: a one-line notice is appended after whatever
 * the report already holds.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
  /// <summary>
  /// This class will provide a way to gather disk diagnostic data for Mugen Environments
  /// </summary>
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
      var report = new StringBuilder();

      try
      {
        // The root of the environment's directory gives the drive, for example "C:\Envs\A" gives
        // "C:\". A malformed root ends in the ArgumentException handler.
        var drive = Directory.GetDirectoryRoot(_environment.Root);
        var driveInfo = new DriveInfo(drive);

        // The size is measured on the installation path, which can differ from the Root shown in
        // the next lines.
        var size = Utils.GetFolderSize(_environment.GetInstallationPath());

        report.AppendLine("Name: " + _environment.Name);
        report.AppendLine("Installation Directory: " + _environment.Root);
        report.AppendLine("Environment Size: " + Utils.SizeConverter(size));
        // A drive that is not ready would throw when its sizes are read, so the sizes are reported
        // as unavailable instead.
        if (driveInfo.IsReady)
        {
          report.AppendLine("Total Disk Size (" + drive + "): " + Utils.SizeConverter((ulong)driveInfo.TotalSize));
          report.AppendLine("Total Disk Available (" + drive + "): " + Utils.SizeConverter((ulong)driveInfo.AvailableFreeSpace));
        }
        else
        {
          report.AppendLine("Total Disk Size (" + drive + "): Unavailable");
          report.AppendLine("Total Disk Available (" + drive + "): Unavailable");
        }
        report.AppendLine("SDK: " + string.Join(",", _environment.Sdks.Select(sdk => sdk.Family.Name + " - " + sdk.Version)));

        if (_environment.InstalledReleases.Any())
        {
          var releases = _environment.InstalledReleases.OrderBy(r => r.Family.Name).ToList();
          var maxFamilyName = 0;
          var maxFamilyVersion = 0;
          foreach (var r in releases)
          {
            if (r.Family.Name.Length > maxFamilyName)
            {
              maxFamilyName = r.Family.Name.Length;
            }
            if (r.Version.Length > maxFamilyVersion)
            {
              maxFamilyVersion = r.Version.Length;
            }
          }
          // Each column is two characters wider than its longest entry. For example, families
          // "Core" and "Toolkit" give width 9, and the format "{0,-9}" left-aligns each name with
          // padding to 9 characters.
          maxFamilyVersion += 2;
          maxFamilyName += 2;
          report.AppendLine("Software Installed:");
          report.AppendLine("\t" + string.Format("{0,-" + maxFamilyName + "}", "Family") + string.Format("{0,-" + maxFamilyVersion + "}", "Version"));
          foreach (var release in releases)
          {
            report.AppendLine("\t" + string.Format("{0,-" + maxFamilyName + "}", release.Family.Name) + string.Format("{0,-" + maxFamilyVersion + "}", release.Version));
          }
        }
        else
        {
          report.AppendLine("Software Installed: none");
        }
      }
      catch (IOException)
      {
        report.AppendLine("Invalid environment. Unable to read from disk.");
      }
      catch (ArgumentException)
      {
        report.AppendLine("Invalid environment. Unable to read from disk.");
      }

      return report.ToString();
    }
  }
}
