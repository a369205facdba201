/*
 * Backs a full-screen OK/Cancel dialog where the user picks an HDD bank and a region for a menu
 * changer. The constructor reads banks and regions from the WiiUMenuChanger into the bound lists
 * and, for a single devkit, sets up automatic bank choice. The bank, auto-selection and enable
 * setters feed one another. IsConfigured turns true once both a bank and a region are set. With
 * more than one devkit, the bank checks against the menu changer are skipped.
 */
using System;
using System.NDI.Use.SDKAccess;
using System.Windows;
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
	public class MenuChangerConfigurationViewModel : WizardDialogViewModelBase
	{
		#region Constructors
		/// <summary>
		/// Both plugin and its HWState must be non-null; the menu changer's HDD banks are read
		/// before the bank and region lists are built from it.
		/// </summary>
		public MenuChangerConfigurationViewModel(WiiUMenuChanger menuChanger, WiiUMugenPlugin plugin, bool singleDevKit)
		{
			if (plugin == null)
			{
				throw new ArgumentNullException("plugin");
			}

			if (plugin.HWState == null)
				throw new ArgumentNullException("HWState");
			
			_singleDevKit = singleDevKit;
			FullScreen = true;
			//Default Configuration
			Button1Visibility = Visibility.Visible;
			Button1Text = "Cancel";
			Button1Default = false;
			Button0Visibility = Visibility.Visible;
			Button0Default = true;
			Button0Text = "OK";
			MenuChanger = menuChanger;
			WiiUPlugin = plugin;
			_appState = WiiUPlugin.AppState;
			_HWState = WiiUPlugin.HWState;
			menuChanger.ReadHDDBanks(false);
			menuChanger.GetRegionList();
			HDDBankList = new NDIObservableCollection<string>(menuChanger.GetBankList());
			RegionList = new NDIObservableCollection<string>(menuChanger.GetRegionList());
			// Single devkit only. When no bank is free (-1), turning auto-selection off also
			// selects the max bank, through the AutoSelectHDDBank setter. When a bank is free,
			// auto-selection is switched on and that bank is selected.
			if (_singleDevKit)
			{
				if (menuChanger.GetFreeBank() == -1)
				{
					EnableAutoSelection = false;
				}
				else
				{
					EnableAutoSelection = true;
					AutoSelectHDDBank = true;
				}
			}
		}
		#endregion

		private HardwareState _HWState { get; set; }
		
		#region Private Fileds
		private bool _autoSelectHDDBank;
		private bool _enableAutoSelection;
		private bool _isBankSelectedInUse;
		private string _HDDBankSelected = string.Empty;
		private object completedEventLock = new object();
		private string _RegionSelected = string.Empty;

		private IApplicationContext _appState;
		private bool _IsConfigured = false;
		private string _freeBankText;
		private NDIObservableCollection<string> _hddBanks;
		private bool _singleDevKit;
		#endregion

		#region Public Properties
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

		public bool EnableAutoSelection
		{
			get
			{
				// With more than one devkit the stored flag is ignored and true is returned.
				return _singleDevKit ? _enableAutoSelection : true;
			}
			set
			{
				_enableAutoSelection = value;
				// Disabling auto-selection also switches AutoSelectHDDBank off, which can select a
				// bank as described in its setter.
				if (!_enableAutoSelection)
				{
					AutoSelectHDDBank = false;
				}
				OnPropertyChanged("EnableAutoSelection");
			}
		}

		public bool AutoSelectHDDBank
		{
			get
			{
				return _autoSelectHDDBank;
			}
			set
			{
				_autoSelectHDDBank = value;
				// Bank choice happens only for a single devkit. On: the free bank is selected, or
				// GetMaxBank's value if none is free. Off: the selection is kept unless no bank is
				// free, in which case GetMaxBank's value is selected. Example: free bank -1 and
				// max bank 3 give HDDBankSelected "3" in both cases.
				if (_singleDevKit)
				{
					if (_autoSelectHDDBank)
					{
						int bank = MenuChanger.GetFreeBank();
                        if (bank == -1)
                        {
                            bank = MenuChanger.GetMaxBank();
                        }
						HDDBankSelected = bank.ToString();
					}
					else
					{
						int bank = MenuChanger.GetFreeBank();
						if (bank == -1)
						{
							bank = MenuChanger.GetMaxBank(); ;
							HDDBankSelected = bank.ToString();
						}
					}
				}
				base.OnPropertyChanged("AutoSelectHDDBank");
                // CanSelectHDDBank is derived from this flag, so its change is raised as well.
                base.OnPropertyChanged("CanSelectHDDBank");
			}
		}

        public bool CanSelectHDDBank
        {
            get
            {
                return !_singleDevKit || !AutoSelectHDDBank;
            }
        }

		public bool AllBanksFull
		{
			get
			{
				// Asks the menu changer on every read; with more than one devkit the result is
				// false.
				if (_singleDevKit && MenuChanger.GetFreeBank() == -1)
				{
					return true;
				}
				return false;
			}
		}

		public NDIObservableCollection<string> HDDBankList
		{
			get
			{
				return _hddBanks;
			}
			set
			{
				_hddBanks = value;
				OnPropertyChanged("HDDBankList");
			}
		}

		public NDIObservableCollection<string> RegionList
		{
			get;
			private set;
		}

		public string HDDBankSelected
		{
			get
			{
				return _HDDBankSelected;
			}
			set
			{
				// Null or empty input is ignored, so a chosen bank cannot be cleared through this
				// setter. For a single devkit the value must parse as an int, or int.Parse throws.
				if (string.IsNullOrEmpty(value))
				{
					return;
				}
				_HDDBankSelected = value;
				if (_singleDevKit)
				{
					IsBankSelectedInUse = MenuChanger.IsBankInUse(int.Parse(value));
				}
				checkIfConfigurationCompleted();
				OnPropertyChanged("HDDBankSelected");
			}
		}

		public string RegionSelected
		{
			get
			{
				return _RegionSelected;
			}
			set
			{
				// Unlike the bank, an empty or null region is stored, and it makes IsConfigured
				// false.
				_RegionSelected = value;
				checkIfConfigurationCompleted();
				OnPropertyChanged("RegionSelected");
			}
		}



		public bool IsBankSelectedInUse
		{
			get
			{
				return _isBankSelectedInUse;
			}
			set
			{
				_isBankSelectedInUse = value;
				OnPropertyChanged("IsBankSelectedInUse");
			}
		}

		public string FreeBankText
		{
			get { return _freeBankText; }
			set
			{ 
				_freeBankText = value; 
				OnPropertyChanged("FreeBankText");
			}
		}


		#endregion



		#region Private Methods
		private void checkIfConfigurationCompleted()
		{
			IsConfigured = ((!string.IsNullOrEmpty(_RegionSelected)) &&
							(!string.IsNullOrEmpty(_HDDBankSelected)));
		}

		#endregion


		public override string ViewTypeName
		{
			get
			{
				return "Cyletec.Mugen.MenuChangerConfigurationControl";
			}
		}

        private void CultureManager_UICultureChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("UpdateStatusMessage");
        }

        public delegate void MessageAppendHandler(string Message);
    }
}
