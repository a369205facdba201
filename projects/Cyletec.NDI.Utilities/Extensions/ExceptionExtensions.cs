/*
 * Flattens the Data entries of an exception and of its whole InnerException chain into one lazy
 * sequence, outer entries first; a key present at two levels is yielded twice.
 */
namespace Cyletec.NDI.Utilities.Extensions
{
    using System;
    using System.Collections.Generic;

    public static class ExceptionExtensions
    {
        public static IEnumerable<KeyValuePair<string, object>> GetAllExceptionData(this Exception ex)
        {
            if (ex.Data != null)
            {
                foreach (var key in ex.Data.Keys)
                {
                    // A Data key that is not a string throws InvalidCastException here.
                    yield return new KeyValuePair<string, object>((string)key, ex.Data[key]);
                }
            }

            if (ex.InnerException != null)
            {
                foreach (var kvpair in ex.InnerException.GetAllExceptionData())
                {
                    yield return kvpair;
                }
            }
        }
    }
}
