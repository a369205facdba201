/*
 * Builds one plain-text report for all environments the recorder lists: a heading line, then each
 * environment's own diagnostic text followed by two blank lines.
 */
using System.Text;

namespace Cyletec.Mugen
{
  public class AllEnvironmentsDiagnostics : IDiagnostics
  {
    private readonly IRecorder _recorder;

    public AllEnvironmentsDiagnostics(IRecorder recorder)
    {
      _recorder = recorder;
    }

    public string GetDiagnosticInformation()
    {
      StringBuilder builder = new StringBuilder();
      builder.AppendLine("Installed Environments:");
      // With no environments, the result is only the heading line.
      foreach (IEnvironmentInfo environment in _recorder.Environments)
      {
        builder.AppendLine(new EnvironmentDiagnostics(environment).GetDiagnosticInformation());
        builder.AppendLine();
        builder.AppendLine();
      }
      return builder.ToString();
    }
  }
}
