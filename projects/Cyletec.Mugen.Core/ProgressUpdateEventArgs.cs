/*
 * Carries a progress message and a percentage, both set only through the constructor and fixed
 * afterwards.
 */
using System;

namespace Cyletec.Mugen
{
    public class ProgressUpdateEventArgs : EventArgs
    {
        public ProgressUpdateEventArgs(string message, uint percentage)
        {
            Message = message;
            Percentage = percentage;
        }

        public string Message { get; private set; }
        public uint Percentage { get; private set; }
    }
}
