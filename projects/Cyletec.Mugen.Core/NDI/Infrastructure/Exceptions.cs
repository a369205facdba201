using System;

namespace Cyletec.NDI.Infrastructure
{
    public static class Exceptions
    {
        /// <summary>Runs the action and ignores any exception it throws.</summary>
        public static void Swallow(Action action)
        {
            try
            {
                action();
            }
            catch (Exception)
            {
            }
        }
    }
}
