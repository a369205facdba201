/*
 * A value type pairing a task with an IFamily; copies share both references.
 */
using Cyletec.NDI.Common.Models;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
  public struct DownloadFamily
  {
    public Task Task { get; set; }
    public IFamily Family { get; set; }
  }
}
