/*
 * Passes a non-null exception to the shared Logger instance; the Guid overload also passes that
 * context.
 */
using System;

namespace Cyletec.Mugen {
  public static class ExceptionExtensions {
    public static void Log(this Exception ex) {
      if (ex == null) {
        return;
      }

      Logger.Instance.Log(ex, true);
    }

    public static void Log(this Exception ex, Guid context) {
      if (ex == null) {
        return;
      }
      Logger.Instance.Log(ex, context, null, true);
    }
  }
}
