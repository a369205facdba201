/*
 * Exception type for this library; every constructor runs the empty _break_during_init hook, and
 * the Exception-only constructor takes its message from the inner exception.
 */
using System;

namespace Cyletec.Mugen
{
    public class MugenException : Exception
    {
        public MugenException(string info)
            : base(info)
        {
            _break_during_init();
        }

        public MugenException(string info, Exception inner_exception)
            : base(info, inner_exception)
        {
            _break_during_init();
        }

        public MugenException(Exception innerException)
            : this(innerException.Message, innerException)
        {
            _break_during_init();
        }

        private void _break_during_init()
        {
        }
    }
}
