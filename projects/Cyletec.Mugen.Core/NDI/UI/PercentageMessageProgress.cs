/*
 * Plain mutable holder that reports progress as both a text message and a whole-number percentage.
 */
#pragma warning disable 1591 // don't require public type comments

namespace Cyletec.NDI.UI
{
  public class PercentageMessageProgress : IPercentageProgress, IMessageProgress
  {
    public string Message { get; set; }

    public int Percentage { get; set; }
  }
}
#pragma warning restore 1591 // restore comment requirement
