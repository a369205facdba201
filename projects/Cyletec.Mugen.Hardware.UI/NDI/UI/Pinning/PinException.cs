/*
 * Exception for pin failures that only carries a message, handed straight to the base Exception.
 */
using System;

namespace Cyletec.NDI.UI.Pinning
{
#pragma warning disable 1591 // don't require public type comments
  public class PinException : Exception
#pragma warning restore 1591 // restore comment requirement
  {
    public PinException(string message)
      : base(message)
    {
    }
  }
}
