using System.Windows.Input;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Pinning;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
    /// <summary>
    /// A module for the Home Tab service.
    /// </summary>
    /// <seealso cref="Cyletec.NDI.UI.ViewModelBase" />
    /// <seealso cref="Cyletec.NDI.UI.IModuleTile" />
    public class FavoritesViewModel : ViewModelBase, IModuleTile
    {
        private readonly IPinService _pinService;

        private ICommand _launchPinCommand;
        private int _index;

        private ICommand _unpinCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="FavoritesViewModel"/> class.
        /// </summary>
        /// <param name="pinService">The pin service.</param>
        /// <exception cref="System.ArgumentNullException">pinService.</exception>
        public FavoritesViewModel(IPinService pinService)
        {
            // A null pin service fails at construction time, so it cannot turn up later as a fault
            // during launch or binding.
            Argument.ValidateNotNull(() => pinService);
            _pinService = pinService;
        }

        /// <summary>
        /// Gets a command that launches a <see cref="Pin" /> from the item on the UI.
        /// </summary>
        /// <value>The launch pin command.</value>
        public ICommand LaunchPinCommand => _launchPinCommand ??
            (_launchPinCommand = new RelayCommand<Pin>(
                p => HoleInTheMiddle.HandleError(() => _pinService.LaunchPinAsync(p), PopupManager)));

        /// <summary>
        /// Gets the list of pins.
        /// </summary>
        /// <value>The list of pins.</value>
        public NDIReadOnlyObservableCollection<Pin> Pins
        {
            // The service's collection is returned as-is, so the tile reflects pins or unpins made
            // anywhere else.
            get { return _pinService.Pins; }
        }

        /// <summary>
        /// Gets the tile header.
        /// </summary>
        /// <value>The tile header.</value>
        public string Header
        {
            get { return Localization.Labels_Favorites; }
        }

        /// <summary>
        /// Gets or sets the index of this module on the module list.
        /// </summary>
        /// <value>The index.</value>
        public int Index
        {
            get { return _index; }
            set
            {
                // Negative values are silently ignored, so the index stays at its previous value,
                // which starts at 0.
                if (value >= 0)
                {
                    _index = value;
                }
            }
        }
    }
}
