/*
 * Hands out a command processor chosen by packaging format.
 */
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
	public interface ICommandProcessorFactory
	{
		ICommandProcessor GetCommandProcessor(PackagingFormat packageFormat);
	}
}
