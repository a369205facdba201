/*
 * Runs the first step of the hardware update wizard. On each entry it allows Next only when the
 * hardware engine reports at least one environment, and Back is never offered. The next step is
 * one HardwareSelectionControlViewModel sharing the same HardwareState. It is created on first
 * request and reused afterwards, so moving forward always enters that same instance.
 */
using Cyletec.NDI.UI;
using System;

namespace Cyletec.Mugen
{
    public class HardwareWelcomeViewModel : WizardControlViewModelBase
    {
        private HardwareState _HWState { get; set; }
        private bool _CanProceedToHardwareUpdate;

        public HardwareWelcomeViewModel(HardwareState HWState)
        {
            if (HWState == null)
            {
                throw new ArgumentNullException();
            }
            _HWState = HWState;
        }

        public bool CanProceedToHardwareUpdate
        {
            get
            {
                return _CanProceedToHardwareUpdate;
            }
            set
            {
                // The early return skips the notification and the command refresh when the value
                // is unchanged. Otherwise commands are refreshed so the Next button follows
                // CanGoNext.
                if (_CanProceedToHardwareUpdate == value)
                {
                    return;
                }
                _CanProceedToHardwareUpdate = value;
                OnPropertyChanged("CanProceedToHardwareUpdate");
                RefreshCommands();
            }
        }

        public override string ViewTypeName
        {
            get { return "Cyletec.Mugen.HardwareWelcomeControl"; }
        }

        public override bool CanGoPrevious
        {
            get { return false; }
        }

        public override bool CanGoNext
        {
            get { return CanProceedToHardwareUpdate; }
        }

        private IMugenStateMachineNode NextStep { get; set; }

        public override IMugenStateMachineNode GetNextStep()
        {
            if (NextStep == null)
            {
                NextStep = new HardwareSelectionControlViewModel(_HWState);
            }
            return NextStep;
        }

        public override void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);
            // Re-checked on every entry, so environments added while the user was elsewhere are
            // counted when the user returns.
            CanProceedToHardwareUpdate = _HWState.HardwareEngine.Environments.Count > 0;
        }

        public override void OnNodeExit(WizardDirection direction)
        {
            base.OnNodeExit(direction);
        }
    }
}
