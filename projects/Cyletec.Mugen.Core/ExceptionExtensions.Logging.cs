/*
 * Extension methods that send a non-null exception to the shared Logger instance, optionally
 * tagged with a context Guid; a null exception is ignored.
 */
using System;

namespace Cyletec.Mugen
{
    public static partial class ExceptionExtensions
    {
        public static void Log(this Exception ex)
        {
            if (null != ex)
            {
                Logger.Instance.Log(ex, true);
            }
        }

        public static void Log(this Exception ex, Guid context)
        {
            if (null != ex)
            {
                Logger.Instance.Log(ex, context, null, true);
            }
        }
    }
}
