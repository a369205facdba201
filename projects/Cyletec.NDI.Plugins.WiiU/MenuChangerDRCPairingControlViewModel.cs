/*
 * Wizard dialog view model that shows a handheld pairing code as four symbol images. The
 * constructor checks the plugin and its hardware state, sets up the default button with the abort
 * text, and builds the title from the device name. SetDRCPairingArguments maps each of the first
 * four code digits to an image path and, on the UI thread, sets the four symbol properties and
 * then IsConfigured. Each setter raises PropertyChanged so bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.NDI.Use.SDKAccess;
using System.Windows;
using System.Windows.Threading;
using Cyletec.Common.Extensions;
using Cyletec.Mugen.Properties;
using Cyletec.NDI.Modules.Hardware;
using Cyletec.NDI.Diagnostics;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Services;
using Cyletec.NDI.UI.vms;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.UI.Localized.Resources;

namespace Cyletec.Mugen
{
	/// <summary>
	/// Dialog that shows the four symbols the user enters on the handheld controller to pair it.
	/// </summary>
	public class MenuChangerDRCPairingControlViewModel : WizardDialogViewModelBase
	{
        /// <summary>
        /// Indexed by the pair code digits: 0 is spades, 1 hearts, 2 diamonds, 3 clubs.
        /// </summary>
        private readonly List<string> SYMBOLS_RESOURCE = new List<string>() { "pack://application:,,,/WiiUMugenPlugin;component/Resources/spades.png", "pack://application:,,,/WiiUMugenPlugin;component/Resources/hearts.png", "pack://application:,,,/WiiUMugenPlugin;component/Resources/diamonds.png", "pack://application:,,,/WiiUMugenPlugin;component/Resources/clubs.png" };

		#region Constructors
		public MenuChangerDRCPairingControlViewModel(WiiUMenuChanger menuChanger, WiiUMugenPlugin plugin)
		{
			// The plugin is checked first so that reading plugin.HWState in the next check cannot
			// throw a NullReferenceException.
			if (plugin == null)
			{
				throw new ArgumentNullException("plugin");
			}

			if (plugin.HWState == null)
				throw new ArgumentNullException("HWState");
			
            // Only button 0 is set up here; it is the default button and carries the abort text.
            Button0Visibility = Visibility.Visible;
			Button0Default = true;
			Button0Text = Localization.InstallerViewModel_HardwareUpdate_AbortButton;
			
            FullScreen = true;
			
            MenuChanger = menuChanger;
			WiiUPlugin = plugin;
			_appState = WiiUPlugin.AppState;
			_HWState = WiiUPlugin.HWState;
			
            

			// Throws InvalidCastException if the plugin's device is not a WiiUDevice.
			MenuChangerDRCPairingTitle = string.Format(Localization.WiiUPlugin_MenuChangerDRCPairingTitle, ((WiiUDevice)plugin.Device.Device).Name);
		}
        #endregion


        #region Instance CTOR variables
        private HardwareState _HWState { get; set; }

        #endregion


        #region Private Fileds
		private string _HDDBankSelected = string.Empty;
		private object completedEventLock = new object();

		private IApplicationContext _appState;
		private bool _IsConfigured = false;
        #endregion

        #region Symbol Bitmaps
        private string _Symbol1;
        /// <summary>
        /// Each symbol property holds a pack URI string taken from SYMBOLS_RESOURCE, and its setter
        /// raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public string Symbol1
        {
            get
            {
                return _Symbol1;
            }
            set
            {
                this._Symbol1 = value;
                OnPropertyChanged("Symbol1");
            }
        }

        private string _Symbol2;
        public string Symbol2
        {
            get
            {
                return _Symbol2;
            }
            set
            {
                _Symbol2 = value;
                OnPropertyChanged("Symbol2");
            }
        }

        private string _Symbol3;
        public string Symbol3
        {
            get
            {
                return _Symbol3;
            }
            set
            {
                _Symbol3 = value;
                OnPropertyChanged("Symbol3");
            }
        }

        private string _Symbol4;
        public string Symbol4
        {
            get
            {
                return _Symbol4;
            }
            set
            {
                _Symbol4 = value;
                OnPropertyChanged("Symbol4");
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// IsConfigured is set to true only by the dispatched action in SetDRCPairingArguments,
        /// after all four symbols are in place.
        /// </summary>
        public bool IsConfigured
		{
			get { return _IsConfigured; }
			private set
			{
				_IsConfigured = value;
				OnPropertyChanged("IsConfigured");
			}
		}

		public WiiUMenuChanger MenuChanger
		{
			get;
			private set;
		}

		public WiiUMugenPlugin WiiUPlugin
		{
			get;
			private set;
		}

        public string MenuChangerDRCPairingTitle
        {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// Needs at least four code entries, each from 0 to 3, or the indexing throws. Symbols are
        /// set on the UI thread, so this may be called from any thread.
        /// </summary>
        public void SetDRCPairingArguments(PairDRCEventArgs arguments)
        {
            // A null argument object and a null paircode are both reported under the parameter
            // name "arguments".
            if (arguments == null || arguments.paircode == null)
            {
                throw new ArgumentNullException("arguments");
            }
            // The dispatcher comes from Application.Current, so this needs a running WPF
            // application.
            Dispatcher dispatcher = Application.Current.Dispatcher;
            Action setSymbolsAction = () =>
            {
                // For example, a paircode of {2, 0, 3, 1} gives diamonds, spades, clubs and hearts
                // for Symbol1 to Symbol4.
                this.Symbol1 = SYMBOLS_RESOURCE[arguments.paircode[0]];
                this.Symbol2 = SYMBOLS_RESOURCE[arguments.paircode[1]];
                this.Symbol3 = SYMBOLS_RESOURCE[arguments.paircode[2]];
                this.Symbol4 = SYMBOLS_RESOURCE[arguments.paircode[3]];
                // IsConfigured is set last, so anything reacting to it sees all four symbols
                // already set.
                this.IsConfigured = true;
            };
            // BeginInvoke queues the action and returns at once, so the symbols change after this
            // method returns. A digit outside 0 to 3 throws on the UI thread, not to the caller.
            dispatcher.BeginInvoke(setSymbolsAction);
        }

        public override string ViewTypeName
		{
			get
			{
				return "Cyletec.Mugen.MenuChangerDRCPairingControl";
			}
		}

		private IMugenStateMachineNode NextStep
		{
			get;
			set;
		}

		private void CultureManager_UICultureChanged(object sender, EventArgs e)
		{
			OnPropertyChanged("UpdateStatusMessage");
		}
	}
}
