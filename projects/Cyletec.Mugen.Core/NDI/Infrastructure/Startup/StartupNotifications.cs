using System.Collections.Generic;

namespace Cyletec.NDI.Infrastructure.Startup
{
    /// <summary>
    /// Notifications raised during start-up, kept in order until they are shown.
    /// </summary>
    public class StartupNotifications : IStartupNotifications
    {
        private readonly Queue<string> _messages = new Queue<string>();

        public void Push(string message)
        {
            lock (_messages)
            {
                _messages.Enqueue(message);
            }
        }

        /// <summary>The earliest notification, or null when there is none.</summary>
        public string Pop()
        {
            lock (_messages)
            {
                return _messages.Count == 0 ? null : _messages.Dequeue();
            }
        }

        public bool IsEmpty
        {
            get
            {
                lock (_messages)
                {
                    return _messages.Count == 0;
                }
            }
        }
    }
}
