/*
 * Buffers each Write call as one line in Messages, which the command runner reads and clears after
 * every command.
 */
using Cyletec.NDI.Infrastructure;
using System.Text;

namespace Cyletec.DevInterface.CommandlineParser
{
    public class CommandProcessOutputHandler : IProcessOutputHandler
    {
        public void Write(string message)
        {
            Messages.AppendLine(message);
        }

        public StringBuilder Messages { get; } = new StringBuilder();
    }
}
