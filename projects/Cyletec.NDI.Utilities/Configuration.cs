// Added: LoggerBase names this namespace with a using; nothing in it is used.
namespace Cyletec.NDI.Utilities.Configuration
{
}
