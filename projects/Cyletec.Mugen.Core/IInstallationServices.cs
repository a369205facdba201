/*
 * Declares the installation services contract: synchronous and async validation of a root and
 * environment name, location-only validation, and creation of an environment from a MEGAZARF
 * package using caller-supplied server connect and disconnect callbacks.
 */
using System;
using System.Threading.Tasks;
using Cyletec.NDI.UI;

namespace Cyletec.Mugen
{
    public interface IInstallationServices
    {
        bool IsNewExperienceNamingValid(string root, string name);

        Task<NamingValidationResult> ValidateNewExperienceNamingAsync(string root, string name, bool exportMode = false);
        Task<NamingValidationResult> ValidateNewExperienceLocationAsync(string root, bool exportMode = false);
        Task<IEnvironmentInfo> CreateEnvironmentAndConfigureReleasesForMegaZarfInstallationAsync(string megaZarfPath,
            string environmentRoot, string environmentName, Action disconnectFromServer, Func<Task<bool>> connectToServerAsync);

    }
}
