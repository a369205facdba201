/*
 * Pinned item: a generated id, a launch type that picks its launcher, an icon and the launcher's
 * data.
 */
using Cyletec.Mugen;
using System;

namespace Cyletec.NDI.UI.Pinning
{
#pragma warning disable 1591 // don't require public type comments
  public class Pin : DisplayTextBase
  {
    public Guid PinId { get; set; }

    public string LaunchType { get; set; }

    public string Icon { get; set; }

    public string Data { get; set; }
  }
#pragma warning restore 1591 // restore comment requirement
}
