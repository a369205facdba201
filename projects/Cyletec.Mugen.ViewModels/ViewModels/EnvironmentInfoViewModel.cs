using System;
using System.Linq;

namespace Cyletec.Mugen
{
    /// <summary>
    /// One row of the environment list (dashboard): the recorded environment with what the row
    /// shows about it. <see cref="Refresh"/> makes the row read the environment again.
    /// </summary>
    public class EnvironmentInfoViewModel : ViewModelBase
    {
        public EnvironmentInfoViewModel(IEnvironmentInfo environment)
        {
            Environment = environment ?? throw new ArgumentNullException(nameof(environment));
        }

        public IEnvironmentInfo Environment { get; }

        /// <summary>False when the environment's folder or SDK is gone (it can then only be deleted).</summary>
        public bool IsValid => Environment.IsValid;

        public string Name => Environment.Name;

        public string InstallationPath => Environment.GetInstallationPath();

        public string ProductName => Environment.ProductName;

        public DateTime UseDate => Environment.UseDate;

        public string Sdks => string.Join(", ", Environment.Sdks.Where(s => s != null).Select(s => s.DisplayName));

        public void Refresh()
        {
            OnPropertyChanged(string.Empty);
        }
    }
}
