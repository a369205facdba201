/*
 * Holds the outcome of an environment import: a result code plus release counts, starting as
 * Success with both counts at zero.
 */
namespace Cyletec.Mugen
{
  public class EnvironmentImportState
  {
    public enum Result
    {
      Success,
      InvalidIndex,
      ContextMiss,
      InternalError
    }

    public EnvironmentImportState()
    {
      State = Result.Success;
      ReleaseCount = 0;
      ReleaseMissCount = 0;
    }

    public Result State { get; set; }
    public int ReleaseCount { get; set; }
    public int ReleaseMissCount { get; set; }
  }
}
