/*
 * Base view model for a progress screen that runs the version updates chosen in HardwareState on
 * one device in a background task. ExecuteAsync subscribes to the engine's status events and
 * starts OnExecute. OnExecute installs each version in turn, waits for each, and maps the outcome
 * to Status, IsCancelled or ErrorEncountered. Status events for this device feed Progress and the
 * Log text, and Cancel asks the engine to stop and sets IsCancelling.
 */
using Cyletec.Mugen;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Cyletec.NDI.UI;
using Cyletec.NDI.Plugins.Shared;
using Cyletec.NDI.Utilities;
using Localization = Cyletec.Mugen.Localization;

namespace Cyletec.NDI.UI.vms
{
    public abstract class ProgressViewModelBase<TDevice> : ViewModelBase, IProgressViewModel
        where TDevice : IDevice
    {
        //This variable was added to gate the abort button appropriately
        private bool _isCancelling = false;
        private bool _isCancelled;

        private Exception _exception;

        private ICommand _cancelCommand;

        public ICommand CancelCommand
        {
            get
            {
                // The command is enabled only while a started task is still running and no cancel
                // has been requested. The RefreshCanExecuteChanged calls in ExecuteAsync, Cancel
                // and OnExecute re-evaluate this condition.
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(Cancel, () => _task != null && !_task.IsCompleted && !_isCancelling));
            }
        }

        public bool IsCancelled
        {
            get
            {
                return _isCancelled;
            }
            set
            {
                SetProperty(ref _isCancelled, value);
                OnPropertyChanged("WasErrorEncountered");
            }
        }

        public bool IsCancelling
        {
            get
            {
                return _isCancelling;
            }
            private set
            {
                SetProperty(ref _isCancelling, value);
            }
        }

        private readonly StringBuilder _log = new StringBuilder();

        public string Log
        {
            get { return _log.ToString(); }
        }

        private int _progress = 0;

        public int Progress
        {
            get { return _progress; }
            set
            {
                SetProperty(ref _progress, value);
                // IsIndeterminate is computed from Progress and other state, so it is announced
                // here. Changes to IsCancelled, Status or ErrorEncountered alone do not raise it.
                OnPropertyChanged("IsIndeterminate");
            }
        }

        private string _status = Localization.InstallerViewModel_ProgressWaiting;

        public String Status
        {
            get { return _status; }
            set
            {
                SetProperty(ref _status, value);
            }
        }

        public bool IsIndeterminate
        {
            get
            {
                // Indeterminate only before any progress has been reported and while no cancel,
                // error or completion has been recorded. The Progress = 100 in OnExecute's finally
                // ends it.
                return Progress == 0 && !IsCancelling && !IsCancelled && !WasErrorEncountered && (Status != Localization.InstallerViewModel_ProgressCompleted);
            }
        }

        public string Title
        {
            get { return DeviceFound.Device.Name; }
        }

        public bool WasErrorEncountered
        {
            get
            {
                return ErrorEncountered != null;
            }
        }

        public HardwareState HardwareState { get; private set; }
        public DeviceFound DeviceFound { get; private set; }

        public ProgressViewModelBase(HardwareState hardwareState, DeviceFound deviceFound)
        {
            Argument.ValidateNotNull(() => hardwareState);
            Argument.ValidateNotNull(() => deviceFound);

            // A device whose type is not TDevice is rejected here with HardwareException.
            if (!(deviceFound.Device is TDevice))
                throw new HardwareException("deviceFound");

            this.HardwareState = hardwareState;
            this.DeviceFound = deviceFound;
        }

        private Task _task;
        public Exception ErrorEncountered
        {
            get { return _exception; }
            set
            {
                _exception = value;
                OnPropertyChanged("ErrorEncountered");
                OnPropertyChanged("WasErrorEncountered");
            }
        }

        // Fire on a separate thread for UI responsiveness
        public Task ExecuteAsync()
        {
            // Subscribing before the task starts means status events from the first update are not
            // missed.
            HardwareState.HardwareEngine.UpdateDeviceStatus += OnDeviceStatusUpdated;
            _task = Task.Run(() =>
            {
                OnExecute();
            });
            RelayCommand.RefreshCanExecuteChanged();
            return _task;
        }

        /// <summary>
        /// Provides an additional fallback override for progress UI view models so they can add additional operations in-house.
        /// </summary>
        protected virtual void OnExecute()
        {
            // With no versions to configure, the task ends at once and leaves Status and Progress
            // unchanged.
            if (HardwareState.VersionsToConfigure != null)
            {
                int currentIteration = 1;

                // When the device has a Wizard Dialog it should show
                ((IMugenUIPlugin)DeviceFound.plugin).DialogUIEvent += OnShowWizardDialog;
                try
                {                    
                    // Versions run one after another, and Wait blocks this background thread until
                    // each update finishes. A failure or cancellation in one update ends the loop.
                    foreach (var version in HardwareState.VersionsToConfigure)
                    {
                        // For three versions, the second pass shows "2 of 3", since
                        // currentIteration starts at 1 and is incremented after each use.
                        if (HardwareState.VersionsToConfigure.Count == 1)
                            Status = string.Format(Localization.InstallerViewModel_Installing1of1, GetStatusText(version));
                        else
                            Status = string.Format(Localization.InstallerViewModel_InstallingNofM, GetStatusText(version), currentIteration++, HardwareState.VersionsToConfigure.Count);

                        HardwareState.HardwareEngine.UpdateDeviceAsync(DeviceFound, 
                                                                       version,
                                                                       optimizeForSerializedUpdates: HardwareState.HardwareToConfigure.Count == 1, // Only clean when the progress ui is configuring a single device.
                                                                       mode: PluginMode.Service).Wait();
                    }

                    // If Cancel was called but no update threw, the run is still reported as
                    // cancelled rather than completed.
                    if (IsCancelling)
                        throw new OperationCanceledException();

                    Status = Localization.InstallerViewModel_ProgressCompleted;
                }
                catch (OperationCanceledException)
                {
                    IsCancelled = true;
                    Status = Localization.InstallerViewModel_ProgressCancelled;
                }
                catch (AggregateException ex)
                {
                    // decomposes the exception InnerExceptions, since an OperationCanceledException
                    //  may be wrapped inside of an Aggregate exception.
                    if (ex.InnerExceptions.Any((e) => e is OperationCanceledException))
                    {
                        IsCancelled = true;
                        Status = Localization.InstallerViewModel_ProgressCancelled;
                    }
                    else
                    {
                        // Joins the inner messages with commas, so two failures "A" and "B" give
                        // "A, B".
                        var message = ex.InnerExceptions.Aggregate(string.Empty, (m, e) => m += (string.IsNullOrEmpty(m) ? string.Empty : ", ") + e.Message);

                        ErrorEncountered = ex;
                        Status = message;
                    }
                }
                catch (Exception ex)
                {
                    ErrorEncountered = ex;
                    Status = ex.Message;
                }
                finally
                {
                    // Progress is set to 100 on every outcome, which clears IsIndeterminate, and
                    // the commands are re-evaluated.
                    Progress = 100;
                    RelayCommand.RefreshCanExecuteChanged();
                }
            }
        }

        private string _lastMessage = null;
        /// <summary>
        /// Ignores events for other devices and repeats of the previous message, so the log records
        /// each run of identical messages once. InvalidProgressValue marks an event that carries no
        /// progress.
        /// </summary>
        private void OnDeviceStatusUpdated(NDIHardwareUpdateProgressEventArgs obj)
        {
            // Verify the device firing.
            if (obj.Device == DeviceFound)
            {

                string msg  = obj.Message;
                if (!String.IsNullOrEmpty(msg) && String.Compare(msg, _lastMessage) != 0)
                {
                    _lastMessage = msg;
                    _log.AppendLine(msg);
                    if (LogMessageReceived != null)
                        LogMessageReceived(msg);
                }
  
                if (obj.Progress != NDIHardwareUpdateProgressEventArgs.InvalidProgressValue)
                    Progress = obj.Progress;
            }
        }

        public event Action<string> LogMessageReceived;

        /// <summary>
        /// Requires ExecuteAsync to have run first, because _task is dereferenced. CancelCommand's
        /// guard keeps the UI from calling it earlier.
        /// </summary>
        public void Cancel()        
        {
            if (!_task.IsCompleted)
            {
                IsCancelling = true;
                HardwareState.HardwareEngine.CancelUpdateDevice(DeviceFound);
                Status = Localization.InstallerViewModel_Cancelling;
                RelayCommand.RefreshCanExecuteChanged();
            }
        }

        protected abstract string GetStatusText(DevicePotentialVersion version);

        #region wizarddialog
        /// <summary>
        /// Forwards dialogs that the plugin raises during OnExecute to the ShowWizardDialog
        /// subscribers.
        /// </summary>
        protected void OnShowWizardDialog(IWizardDialogNode dialog)
        {
            if (ShowWizardDialog != null)
                ShowWizardDialog(dialog);
        }

        public event Action<IWizardDialogNode> ShowWizardDialog;
        #endregion
    }
}
