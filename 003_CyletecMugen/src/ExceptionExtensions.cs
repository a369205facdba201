/*
 * Lets any exception log itself through the shared Logger singleton, with a new or supplied
 * context Guid; a null exception is ignored.
 */
using System;

namespace Cyletec.Mugen
{
    public static class ExceptionExtensions
    {
        public static void Log(this Exception ex)
        {
            if (ex != null)
                Logger.Instance.Log(ex, true);
        }

        public static void Log(this Exception ex, Guid context)
        {
            if (ex != null)
                Logger.Instance.Log(ex, context, null, true);
        }
    }
}
