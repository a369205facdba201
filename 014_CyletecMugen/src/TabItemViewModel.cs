/*
 * Wraps a tab module as a bindable tile view model. Header, description and icon are read from the
 * module each time they are requested. The entry step is produced by a factory delegate on demand.
 */
using System;
using System.Windows.Media;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents a tile layout such as Windows 8 metro tiles.
    /// </summary>
    public interface IModuleTile
    {
        /// <summary>
        /// Gets the header of the modeule (tile).
        /// </summary>
        string Header { get; }

        int Index { get; set; }
    }

    public class TabItemViewModel : ViewModelBase, IModuleTile
    {
        private readonly Func<StateMachineViewModelBase> _getEntryStep;

        /// <summary>
        /// The starting index comes from the module's TabPreferredOrder cast to int; for example,
        /// order 2 gives index 2.
        /// </summary>
        public TabItemViewModel(IMugenTabModule tabModule, Func<StateMachineViewModelBase> tabContent)
        {
            Argument.ValidateNotNull(() => tabModule);
            Argument.ValidateNotNull(() => tabContent);

            Module = tabModule;
            _index = (int)tabModule.TabPreferredOrder;
            _getEntryStep = tabContent;
        }

        /// <summary>
        /// Raises change notifications so bindings re-read Header and Description from the module.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged("Header");
            OnPropertyChanged("Description");
        }

        public IMugenTabModule Module { get; }

        public string Header => Module.TabHeader;

        public string Description => Module.TabDescription;

        /// <summary>
        /// Parses the module's path string into a new Geometry on every read.
        /// </summary>
        public Geometry IconPath => Geometry.Parse(Module.TabIconPath);

        private int _index;
        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                // Negative values are ignored and the previous index is kept.
                if (value >= 0)
                {
                    _index = value;
                }
            }
        }

        /// <summary>
        /// Invokes the factory on each read, so each access may yield a new content object.
        /// </summary>
        public StateMachineViewModelBase EntryStep => _getEntryStep.Invoke();

        /// <summary>
        /// For a module of type UpdateTabModule this gives "UpdateTabModule_Index".
        /// </summary>
        public string IndexSetting => $"{MetricName}_Index";

        public string MetricName => Module.GetType().Name;

        public override string ToString()
        {
            if (Module != null) return Header;
                return "not configured";
        }
    }
}
