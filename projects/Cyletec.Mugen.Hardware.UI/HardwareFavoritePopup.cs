/*
 * Dialog for picking a device to add as a favorite. Constructing it starts an NX discovery on the
 * shared HardwareState, and IsScanning stays true until that discovery finishes. OK and Cancel
 * both stop a discovery still running before closing. Devices is a lazily built view over the same
 * selectable hardware list that discovery fills, filtered to three device types and sorted by
 * name. Validation fails until SelectedDevice is set.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Dynamic;
using System.Linq.Expressions;
using System.Windows.Data;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
    public class HardwareFavoritePopup : TextPopup
    {
        private readonly HardwareState _hardwareState;
        private DeviceFound _selectedDevice;
        private ICollectionView _devices;
        private bool _isScanning;
        public HardwareFavoritePopup(HardwareState hardwareState)
        {
            Argument.ValidateNotNull(() => hardwareState);

            _hardwareState = hardwareState;
            Title = Localization.Titles_AddFavorite;

            // The constructor returns at once while the scan continues; exceptions from discovery
            // are not passed back to the constructor.
            BeginScan();
        }

        private async void BeginScan()
        {
            IsScanning = true;
            await _hardwareState.DiscoverNXDevicesAsync();
            // Reached only when discovery completes without throwing.
            IsScanning = false;
        }

        public override void Cancel()
        {
            // Cancellation is requested only while a scan is active.
            if (IsScanning)
            {
                _hardwareState.CancelNXDiscovery();
            }
            base.Cancel();
        }

        public override void OK()
        {
            if (IsScanning)
            {
                _hardwareState.CancelNXDiscovery();
            }
            base.OK();
        }

        protected override System.Collections.Generic.IDictionary<string, string> OnValidate()
        {
            var baseResults = base.OnValidate();

            // The base may return null when it found no errors, so a dictionary is created before
            // the Required error is added under the property's name.
            if (SelectedDevice == null)
            {
                if (baseResults == null)
                {
                    baseResults = new System.Collections.Generic.Dictionary<string, string>();
                }
                baseResults[nameof(SelectedDevice)] = Localization.Labels_Required;
            }
            return baseResults;
        }

        private class DeviceComparer : IComparer
        {
            /// <summary>
            /// Null or non-DeviceFound items sort before devices and compare equal to each other;
            /// e.g. x null and y a device gives -1.
            /// </summary>
            public int Compare(object x, object y)
            {
                var devFoundX = x as DeviceFound;
                var devFoundY = y as DeviceFound;

                if (devFoundX == null && devFoundY == null)
                {
                    return 0;
                }
                if (devFoundY == null)
                {
                    return 1;
                }
                if (devFoundX == null)
                {
                    return -1;
                }

                // Devices are ordered by Name using the current culture's string comparison.
                return devFoundX.Device.Name.CompareTo(devFoundY.Device.Name);
            }
        }

        public ICollectionView Devices
        {
            get
            {
                if (_devices == null)
                {
                    // Created on first access and cached, so the filter and sort are set up only
                    // once. The filter casts every item to DeviceFound.
                    _devices = new ListCollectionView(_hardwareState.SelectableHardwareList)
                    {
                        Filter = d => (((DeviceFound)d).Device.Type == "Cyletec Switch" || 
                                       ((DeviceFound)d).Device.Type == "Switch" ||
                                       ((DeviceFound)d).Device.Type == "CyletecSdkDebugger"),
                        CustomSort = new DeviceComparer()
                    };
                }
                return _devices;
            }
        }

        public DeviceFound SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                SetProperty(ref _selectedDevice, value);
                // Validating on every set makes the Required error appear or clear as soon as the
                // selection changes.
                Validate();
            }
        }

        public bool IsScanning
        {
            get { return _isScanning; }
            set { SetProperty(ref _isScanning, value); }
        }
    }
}
