/*
 * View model for the welcome screen. It shows tiles built from Tabs, plus a favorites tile when
 * any pins exist, ordered by each tile's Index. Tile indexes are read from settings when the node
 * is entered and written back when it is left, keyed by each tab's IndexSetting. Navigate, wrapped
 * by NavigationCommand, moves the parent state machine to a tab's entry step. A flag drops
 * repeated requests while a navigation away from this screen is outstanding.
 */
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Pinning;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    public class MainWindowViewModel : WizardControlViewModelBase
    {
        private readonly IPinService _pinService;

        private IAsyncCommand<TabItemViewModel> _navigationCommand;
        private IList<IModuleTile> _items;
        private bool _navigating;

        public override string ViewTypeName { get; } = "Cyletec.Mugen.Views.WelcomeView";

        public MainWindowViewModel(IPinService pinService)
        {
            _pinService = pinService;
        }

        /// <summary>
        /// Returns null without navigating while an earlier navigation from this screen is still
        /// pending; the flag is cleared when this node is entered again or when navigation does not leave it.
        /// </summary>
        public async Task<IMugenStateMachineNode> Navigate(TabItemViewModel wizardStep)
        {
            if (_navigating)
            {
                return null;
            }

            _navigating = true;
            // Captured so the finally block can tell whether the machine actually left this node.
            // If it did, the flag stays set until OnEnteringNode clears it on return.
            var previousNode = ParentStateMachine.CurrentNode;
            try
            {
                await ParentStateMachine.TryGoNextAsync(wizardStep.EntryStep);
            }
            finally
            {
                if (ReferenceEquals(ParentStateMachine.CurrentNode, previousNode))
                {
                    _navigating = false;
                }
            }
            // After a successful step this is the new node; after a refused one it is still this
            // screen.
            return ParentStateMachine.CurrentNode;
        }

        public override Task<bool> OnEnteringNode(WizardDirection direction)
        {
            _navigating = false;
            // Clearing the cache makes Items rebuild from Tabs and the current pins, so the
            // favorites tile appears or disappears to match.
            _items = null;

            foreach (var module in Items)
            {
                if (module is TabItemViewModel tabItem)
                {
                    // The tile's current Index is passed as the fallback used when no value is
                    // stored.
                    module.Index = AppContext.Settings.GetSettingValue(tabItem.IndexSetting, module.Index);
                }
            }

            return base.OnEnteringNode(direction);
        }

        public override void OnNodeExit(WizardDirection direction)
        {
            foreach (var module in Items)
            {
                if (module is TabItemViewModel tabItem)
                {
                    AppContext.Settings.AddOrUpdateSetting(tabItem.IndexSetting, module.Index.ToString());
                }
            }

            base.OnNodeExit(direction);
        }

        public IList<TabItemViewModel> Tabs { get; set; }

        public IList<IModuleTile> Items
        {
            get
            {
                if (_items == null)
                {
                    _items = Tabs.Cast<IModuleTile>().ToList();

                    if (_pinService.Pins.Any())
                    {
                        // Favorites starts with Index equal to the number of tabs, e.g. 3 when
                        // there are three tabs.
                        var favorites = new FavoritesViewModel(_pinService) { Index = _items.Count };
                        ((INotifyCollectionChanged)favorites.Pins).CollectionChanged += (sender, args) =>
                        {
                            // When the last pin is removed, the cache is dropped and Items is
                            // raised, so the next read rebuilds the list without the favorites
                            // tile.
                            if (favorites.Pins.Count == 0)
                            {
                                _items = null;
                                OnPropertyChanged(nameof(Items));
                            }
                        };

                        _items.Add(favorites);
                    }
                }

                // Each read returns a new sorted list, so changes to the returned list leave the
                // cache untouched.
                return _items.OrderBy(i => i.Index).ToList();
            }
        }

        public IAsyncCommand<TabItemViewModel> NavigationCommand => _navigationCommand ?? (_navigationCommand = new AsyncRelayCommand<TabItemViewModel>(Navigate));

        public override bool RequireStartOverOnSignIn => false;

        public override string Header => Localization.Labels_Welcome;

        public override string Instruction => Localization.Instructions_Welcome;
    }
}
