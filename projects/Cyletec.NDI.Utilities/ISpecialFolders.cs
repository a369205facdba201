/*
 * Gives the local application data folder and the application root path.
 */
using System.Security.AccessControl;
using System.Security.Principal;

namespace Cyletec.NDI.Utilities
{
    public interface ISpecialFolders
    {
        string LocalApplicationData { get; }
        string ApplicationRoot { get; }
    }
}
