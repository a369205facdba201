/*
 * Wires the hardware tab into the application: the constructor registers hardware services and
 * launchers in the Unity container and builds a named wizard flow. That flow starts with hardware
 * selection, then has one configuration step for each UI-enabled plugin, then an update step.
 * PlatformServices must be initialized before the plugin list is read, and the engine and state
 * are container singletons, so plugins receive the same state instance that Dispose later hands to
 * the engine. DeviceDashboardLauncher finds the same flow by name and jumps to its first step.
 */
#region Using Directives

using System;
using System.Linq;
using System.Windows;
using Cyletec.NDI.Core;
using Cyletec.DevInterface.CommandLineApp;
using Cyletec.NDI.Core.AddIns.Dashboard;
using Cyletec.NDI.PluginInterfaces;
using Cyletec.NDI.Modules.Hardware.Hardware;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Behaviors;
using Cyletec.NDI.UI.Pinning;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;
using Unity;
using Unity.Lifetime;
using Cyletec.Mugen.Views;

#endregion

namespace Cyletec.Mugen
{
	public class HardwareTabModule : IMugenTabModule, IDisposable
	{
		public string Description => Localization.InstallerDesktopView_HardwareTabDescripton;
		public string Header => Localization.InstallerDesktopView_HardwareTabHeader;

		/// <summary>
		/// The constructor registers the flow under this name, and DeviceDashboardLauncher looks it
		/// up with the same name, so the two must stay identical.
		/// </summary>
		internal const string HARDWARE_FLOW = "HardwareFlow";

        public string TabIconPath => "m 163.28125,7.34375 c 0,0 -0.9374,2.8813 -4.53125,6.4375 -3.59385,3.5562 -9.58136,7.45012 -20.125,8.21875 -20.72655,1.51097 -30.68389,10.36118 -33.96875,19.34375 -0.71047,1.9428 -1.11844,3.859061 -1.34375,5.65625 L 31,47 c -1.108,0 -2,0.892 -2,2 l 0,113 c 0,1.108 0.892,2 2,2 l 256,0 c 1.108,0 2,-0.892 2,-2 l 0,-113 c 0,-1.108 -0.892,-2 -2,-2 l -173.5625,0 c 0.14471,-0.723531 0.32414,-1.481489 0.59375,-2.21875 1.93993,-5.30482 6.96947,-11.47302 25.34375,-12.8125 12.7946,-0.93273 21.33466,-6.04404 26.40625,-11.0625 5.07159,-5.01846 6.9375,-10.28125 6.9375,-10.28125 z M 40,68 l 82,0 0,2 c 0,2.77 2.23,5 5,5 l 62,0 c 2.77,0 5,-2.23 5,-5 l 0,-2 83,0 c 1.108,0 2,0.892 2,2 l 0,83 c 0,1.108 -0.892,2 -2,2 l -83.4375,0 C 193.83218,154.38451 194,153.71723 194,153 l 0,-4 c 0,-2.77 -2.23,-5 -5,-5 l -62,0 c -2.77,0 -5,2.23 -5,5 l 0,4 c 0,0.71723 0.16782,1.38451 0.4375,2 L 40,155 c -1.108,0 -2,-0.892 -2,-2 l 0,-83 c 0,-1.108 0.892,-2 2,-2 z m 87,11 c -2.77,0 -5,2.23 -5,5 l 0,4 c 0,2.77 2.23,5 5,5 l 62,0 c 2.77,0 5,-2.23 5,-5 l 0,-4 c 0,-2.77 -2.23,-5 -5,-5 z M 74,94 c -1.108,0 -2,0.892 -2,2 l 0,14 -13,0 c -1.108,0 -2,0.892 -2,2 l 0,9 c 0,1.108 0.892,2 2,2 l 13,0 0,13 c 0,1.108 0.892,2 2,2 l 9,0 c 1.108,0 2,-0.892 2,-2 l 0,-13 14,0 c 1.108,0 2,-0.892 2,-2 l 0,-9 c 0,-1.108 -0.892,-2 -2,-2 l -14,0 0,-14 c 0,-1.108 -0.892,-2 -2,-2 z m 53,3 c -2.77,0 -5,2.23 -5,5 l 0,4 c 0,2.77 2.23,5 5,5 l 62,0 c 2.77,0 5,-2.23 5,-5 l 0,-4 c 0,-2.77 -2.23,-5 -5,-5 z m 0,18 c -2.77,0 -5,2.23 -5,5 l 0,15 c 0,2.77 2.23,5 5,5 l 62,0 c 2.77,0 5,-2.23 5,-5 l 0,-15 c 0,-2.77 -2.23,-5 -5,-5 z m 90,2 c -6.07513,0 -11,4.92487 -11,11 0,6.07513 4.92487,11 11,11 6.07513,0 11,-4.92487 11,-11 0,-6.07513 -4.92487,-11 -11,-11 z m 32,0 c -6.07513,0 -11,4.92487 -11,11 0,6.07513 4.92487,11 11,11 6.07513,0 11,-4.92487 11,-11 0,-6.07513 -4.92487,-11 -11,-11 z m -115,8 14,0 c 1.662,0 3,1.338 3,3 0,1.662 -1.338,3 -3,3 l -14,0 c -1.662,0 -3,-1.338 -3,-3 0,-1.662 1.338,-3 3,-3 z m 32,0 14,0 c 1.662,0 3,1.338 3,3 0,1.662 -1.338,3 -3,3 l -14,0 c -1.662,0 -3,-1.338 -3,-3 0,-1.662 1.338,-3 3,-3 z";
        public uint TabPreferredOrder => 3;

		private readonly IViewModelFactory _viewModelFactory;
        /// <summary>
        /// Kept so Dispose can shut the engine down with the same state object the wizard steps
        /// used.
        /// </summary>
        private HardwareEngine _hardwareEngine;
        private HardwareState _hardwareState;

        public HardwareTabModule(IUnityContainer unityContainer)
        {
            DataTemplateManager.RegisterTemplate<HardwareFavoritePopup, HardwareFavoriteView>();
            // ContainerControlledLifetimeManager makes the engine a singleton within this
            // container, so the Resolve below and any other consumer get one shared instance.
            UnityContainerExtensions.RegisterType<IHardwareEngine, HardwareEngine>(unityContainer,
                (ITypeLifetimeManager) new ContainerControlledLifetimeManager(), Array.Empty<Unity.Injection.InjectionMember>());

            UnityContainerExtensions.RegisterType<HardwareState>(unityContainer, (ITypeLifetimeManager) new ContainerControlledLifetimeManager(), Array.Empty<Unity.Injection.InjectionMember>());
            UnityContainerExtensions.RegisterType<HardwareSelectionControlViewModel>(unityContainer, Array.Empty<Unity.Injection.InjectionMember>());

			// PlatformServices is initialized here because UiEnabledPlugins is enumerated further
			// down.
			var appState = UnityContainerExtensions.Resolve<IApplicationContext>(unityContainer);
            PlatformServices.Initialize(appState);

            // Registered under a name so that several IDashboardLauncher implementations can sit
            // in the container side by side.
            UnityContainerExtensions.RegisterType<IDashboardLauncher, DeviceDashboardLauncher>(unityContainer, "RegisterDashboardUpdateDevice",
                Array.Empty<Unity.Injection.InjectionMember>());

            UnityContainerExtensions.RegisterType<IPinLauncher, DevicePinLauncher>(unityContainer, "Device", Array.Empty<Unity.Injection.InjectionMember>());

            // The cast to the concrete HardwareEngine fails with an InvalidCastException if
            // IHardwareEngine is ever mapped to another type.
            _hardwareEngine = (HardwareEngine)UnityContainerExtensions.Resolve<IHardwareEngine>(unityContainer);
            _hardwareState = UnityContainerExtensions.Resolve<HardwareState>(unityContainer);

            UnityContainerExtensions.RegisterType<IPinCreator, DevicePinCreator>(unityContainer, "RegisterDashboardUpdateDevice", Array.Empty<Unity.Injection.InjectionMember>());
            _viewModelFactory = UnityContainerExtensions.Resolve<IViewModelFactory>(unityContainer);

            var wizardFlows = UnityContainerExtensions.Resolve<WizardFlows>(unityContainer);
            // The selection step is deliberately first, because DeviceDashboardLauncher navigates
            // to First() of this flow.
            var hardwareFlow = new WizardFlow
            {
                Tuple.Create("Labels_SelectHardware", typeof(HardwareSelectionControlViewModel)),
            };

            hardwareFlow.Name = HARDWARE_FLOW;

            // Cast throws if any enabled plugin does not implement IMugenUIPlugin. Each plugin
            // appends exactly one step, so the flow has plugin count plus two entries; with two
            // plugins it has four.
            PlatformServices.UiEnabledPlugins.Cast<IMugenUIPlugin>().ForEach(p =>
            {
                // Because HardwareState is a container singleton, this resolves the same instance
                // held in _hardwareState.
                var hardwareState = UnityContainerExtensions.Resolve<HardwareState>(unityContainer);
                var wizardControlViewModelBase = p.ConfigureForGraphicalInterface(hardwareState, appState);
                // The step type is taken from the runtime type of the view model the plugin
                // returns, not from a declared type.
                hardwareFlow.Add(Tuple.Create("Labels_ConfigureHardware", wizardControlViewModelBase.GetType()));
            });

            // Appended after the plugin loop so that updating always comes after every
            // configuration step.
            hardwareFlow.Add(Tuple.Create("Labels_UpdateHardware", typeof(MultipleProgressViewModel)));

            wizardFlows.AddFlow(hardwareFlow);
        }

        public void Dispose()
        {
            _hardwareEngine?.Shutdown(_hardwareState);
        }

        public StateMachineViewModelBase CreateTabContent()
        {
            // The tab opens on the hardware selection node, which is also the first step of the
            // flow.
            return _viewModelFactory.GetWizardNode<HardwareSelectionControlViewModel>();
        }

        public StateMachineViewModelBase StartOnNode()
        {
            return null;
        }
	}

    /// <summary>
    /// Handles dashboard launches for devices by sending the state machine into the hardware flow.
    /// </summary>
    public class DeviceDashboardLauncher : IDashboardLauncher
    {
        private readonly IMugenStateMachine _stateMachine;
        private readonly WizardFlows _wizardFlows;

        public DeviceDashboardLauncher(IMugenStateMachine stateMachine, WizardFlows wizardFlows)
        {
            _stateMachine = stateMachine;
            _wizardFlows = wizardFlows;
        }

        public async System.Threading.Tasks.Task LaunchAsync(DashboardItem item, IEnvironmentInfo environment)
        {
            // Item2 of the first tuple is the selection view model type, so the state machine
            // moves to the start of the hardware wizard.
            await _stateMachine.TryGoNextAsync(_wizardFlows[HardwareTabModule.HARDWARE_FLOW].First().Item2);
        }
    }
}
