/*
 * Wraps a tab module for display. Header, description and icon are read from the module each time,
 * and Refresh raises change notifications so bindings re-read the header and description.
 * EntryStep calls the supplied factory on every read. Index starts at the module's preferred order
 * and ignores negative values.
 */
using System;
using System.Windows.Media;

namespace Cyletec.Mugen
{
    public class TabItemViewModel : ViewModelBase, IModuleTile
    {
        public TabItemViewModel(IMugenTabModule tabModule, Func<StateMachineViewModelBase> tabContent)
        {
            if (tabModule == null)
            {
                throw new ArgumentNullException("tabModule");
            }

            if (tabContent == null)
            {
                throw new ArgumentNullException("tabContent");
            }

            Module = tabModule;
            _index = (int)tabModule.TabPreferredOrder;
            _getEntryStep = tabContent;
        }

        public void Refresh()
        {
            this.OnPropertyChanged(nameof(Header));
            this.OnPropertyChanged(nameof(Description));
        }

        public IMugenTabModule Module { get; }

        public string Header => Module.Header;

        public string Description => Module.Description;

        /// <summary>
        /// The path text is parsed on every read; invalid path data throws FormatException.
        /// </summary>
        public object IconPath => Geometry.Parse(Module.TabIconPath);

        private int _index;
        public int Index
        {
            get => _index;
            set { if (value >= 0) _index = value; }
        }

        /// <summary>
        /// For a module whose runtime class is X, this gives "X_Index".
        /// </summary>
        public string IndexSetting => MetricName + "_Index";

        private readonly Func<StateMachineViewModelBase> _getEntryStep;
        public StateMachineViewModelBase EntryStep => _getEntryStep();

        public string MetricName => Module.GetType().Name;

        public override string ToString() => Module != null ? Header : "not configured";

    }
}
