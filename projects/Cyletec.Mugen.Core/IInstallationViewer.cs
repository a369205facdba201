/*
 * Exposes a single asynchronous GoAsync operation for an installation viewer.
 */
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
	public interface IInstallationViewer
	{
		Task GoAsync();
	}
}
