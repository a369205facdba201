/*
 * Holds a progress number with a message; the parameterless constructor leaves Progress at 0 and
 * Message null.
 */
using System;

namespace Cyletec.NDI.Utilities
{
    public class MessageProgress
    {
        public MessageProgress() { }

        public MessageProgress(int progress, string message)
        {
            this.Progress = progress;
            this.Message = message;
        }

        public int Progress { get; set; }

        public string Message { get; set; }

    }
}
