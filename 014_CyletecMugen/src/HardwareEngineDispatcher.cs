/*
 * Wraps another IHardwareEngine and re-raises each of its eight events on a given WPF Dispatcher,
 * so subscribers run on that dispatcher's thread rather than on the thread where the engine raised
 * them. The constructor subscribes once to every engine event. Each handler captures the event
 * argument in a closure and queues it with BeginInvoke, so the engine's thread never waits for
 * subscribers. Every method and property passes straight through to the wrapped engine on the
 * caller's thread, and returned tasks and lists come back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Cyletec.Mugen
{
	/// <summary>
	/// A wrapper class that sits between the model and the view and dispatches calls between it.
	/// </summary>
	/// <remarks>
	/// Reasoning: The problem we have here is threading. A lot of the work done on the model happens on a background
	/// thread. The rest of the UI likes to run on a single thread (the UI thread). A neat trick WPF gives us is the 
	/// ability to create these dispatcher objects that help us control specific work being done in a specific thread.
	/// While this class may not directly inherit from the dispatcher object, it is equally set up to call into the model
	/// class that it is to interact with.
	/// </remarks>
	public class HardwareEngineDispatcher : IHardwareEngine
	{
		/// <summary>
		/// Target for every forwarded event. Neither constructor argument is checked for null: a
		/// null engine fails inside setupListeners during construction, and a null dispatcher fails
		/// only when the first event is forwarded.
		/// </summary>
		private readonly Dispatcher _currentDispatcher;
		/// <summary>
		/// Does all the real work; every member below either delegates to it or relays one of its
		/// events.
		/// </summary>
		private readonly IHardwareEngine _underlyingModel;

		public HardwareEngineDispatcher(IHardwareEngine underlyingModel, Dispatcher dispatcher)
		{
			_currentDispatcher = dispatcher;
			_underlyingModel = underlyingModel;
			// Must run after both fields are set, because the handlers use _currentDispatcher as
			// soon as the engine raises anything. The engine then holds delegates to this wrapper,
			// so the wrapper stays reachable as long as the engine does.
			setupListeners();
		}

		/// <summary>
		/// All events (listeners and the actions that get raised) get wrapped in an action and 
		/// safely forwarded to the window's dispatcher.
		/// </summary>
		private void setupListeners()
		{
			_underlyingModel.DiscoverDevicesCompleted += _underlyingModel_DiscoverDevicesCompleted;
			_underlyingModel.DiscoverDevicesUpdate += _underlyingModel_DiscoverDevicesUpdate;
			_underlyingModel.DiscoverPotentialVersionCompleted += _underlyingModel_DiscoverPotentialVersionCompleted;
			_underlyingModel.DiscoverPotentialVersionsUpdate += _underlyingModel_DiscoverPotentialVersionsUpdate;
			_underlyingModel.DiscoverVersionsCompleted += _underlyingModel_DiscoverVersionsCompleted;
			_underlyingModel.DiscoverVersionsUpdate += _underlyingModel_DiscoverVersionsUpdate;
			_underlyingModel.UpdateDeviceCompleted += _underlyingModel_UpdateDeviceCompleted;
			_underlyingModel.UpdateDeviceStatus += _underlyingModel_UpdateDeviceStatus;
		}

		/// <summary>
		/// Runs on whatever thread the engine uses. The subscriber check sits inside the lambda, so
		/// the subscriber list is read only when the dispatcher runs the action; if nobody is
		/// subscribed by then, the argument is dropped. An exception thrown by a subscriber
		/// surfaces on the dispatcher thread, not on the engine's thread.
		/// </summary>
		private void _underlyingModel_DiscoverDevicesCompleted(EngineDiscoverDeviceResult obj)
		{
			Action resultAction = () =>
				{
					if (DiscoverDevicesCompleted != null)
					{
						DiscoverDevicesCompleted(obj);
					}
				};
            // In WPF, DataBind is a lower priority than Normal, so a pending status update from
            // UpdateDeviceStatus runs ahead of this queued result.
            _currentDispatcher.BeginInvoke(DispatcherPriority.DataBind, resultAction);
		}

		/// <summary>
		/// Each update becomes its own dispatcher item; items at equal priority run in queue order,
		/// so five updates reach subscribers as five separate calls in the order raised.
		/// </summary>
		private void _underlyingModel_DiscoverDevicesUpdate(SingleDevkitDescriptor obj)
		{
			Action resultAction = () =>
			{
				if (DiscoverDevicesUpdate != null)
				{
					DiscoverDevicesUpdate(obj);
				}
			};
			_currentDispatcher.BeginInvoke(DispatcherPriority.DataBind, resultAction);
		}
		
		/// <summary>
		/// The event name is singular while the update event is plural; both keep their names
		/// unchanged on this wrapper.
		/// </summary>
		private void _underlyingModel_DiscoverPotentialVersionCompleted(EngineDiscoverPotentialVersionResult obj)
		{
			Action resultAction = () =>
			{
				if (DiscoverPotentialVersionCompleted != null)
				{
					DiscoverPotentialVersionCompleted(obj);
				}
			};
			_currentDispatcher.BeginInvoke(DispatcherPriority.DataBind, resultAction);
		}

		private void _underlyingModel_DiscoverPotentialVersionsUpdate(DevicePotentialVersion obj)
		{
			Action resultAction = () =>
			{
				if (DiscoverPotentialVersionsUpdate != null)
				{
					DiscoverPotentialVersionsUpdate(obj);
				}
			};
			_currentDispatcher.BeginInvoke(DispatcherPriority.DataBind, resultAction);
		}
		
		/// <summary>
		/// Completion and update events share DataBind priority, so a completion queued after its
		/// updates is delivered after them.
		/// </summary>
		private void _underlyingModel_DiscoverVersionsCompleted(EngineDiscoverVersionResult obj)
		{
			Action resultAction = () =>
			{
				if (DiscoverVersionsCompleted != null)
				{
					DiscoverVersionsCompleted(obj);
				}
			};
			_currentDispatcher.BeginInvoke(DispatcherPriority.DataBind, resultAction);
		}
		
		/// <summary>
		/// Carries the same SingleDevkitDescriptor type as DiscoverDevicesUpdate, but is relayed
		/// only to DiscoverVersionsUpdate subscribers.
		/// </summary>
		private void _underlyingModel_DiscoverVersionsUpdate(SingleDevkitDescriptor obj)
		{
			Action resultAction = () =>
			{
				if (DiscoverVersionsUpdate != null)
				{
					DiscoverVersionsUpdate(obj);
				}
			};
			_currentDispatcher.BeginInvoke(DispatcherPriority.DataBind, resultAction);
		}
		
		private void _underlyingModel_UpdateDeviceCompleted(RequestResult obj)
		{
			Action resultAction = () =>
			{
				if (UpdateDeviceCompleted != null)
				{
					UpdateDeviceCompleted(obj);
				}
			};
			_currentDispatcher.BeginInvoke(DispatcherPriority.DataBind, resultAction);
		}
		
		/// <summary>
		/// Progress is the only event queued at Normal rather than DataBind, so it is delivered
		/// ahead of any DataBind items still waiting.
		/// </summary>
		private void _underlyingModel_UpdateDeviceStatus(NDIHardwareUpdateProgressEventArgs obj)
		{
			Action resultAction = () =>
			{
				if (UpdateDeviceStatus != null)
				{
					UpdateDeviceStatus(obj);
				}
			};
			_currentDispatcher.BeginInvoke(DispatcherPriority.Normal, resultAction);
		}

		#region IHardwareEngine interface
		/// <summary>
		/// Read on the caller's thread and returned as the engine's own list, not a copy made here.
		/// </summary>
		public IList<IEnvironmentInfo> Environments
		{
			get
			{
				return _underlyingModel.Environments;
			}
		}

		public IDictionary<String, Guid> SupportedPlatforms
		{
			get
			{
				return _underlyingModel.SupportedPlatforms;
			}
		}

        /// <summary>
        /// The callback is handed over unwrapped, so it runs on whatever thread the engine calls it
        /// from, not on _currentDispatcher.
        /// </summary>
        public void PrepareUpdateConfigurationUI(DeviceFound deviceData, HardwareState hwState, IUIApplicationState appState, IMugenStateMachineNode previousNode, Action<IMugenStateMachineNode> callback = null)
        {
            _underlyingModel.PrepareUpdateConfigurationUI(deviceData, hwState, appState, previousNode, callback);
        }

		/// <summary>
		/// Returns the engine's own task; its completion is not routed through _currentDispatcher,
		/// unlike the events.
		/// </summary>
		public Task<DiscoverDeviceResult> DiscoverDevicesAsync(DeviceSelector selector, PluginMode mode = PluginMode.GENERIC)
		{
			return _underlyingModel.DiscoverDevicesAsync(selector, mode);
		}
        
		public Task<DeviceVersion> DiscoverVersionsAsync(DeviceFound deviceData, PluginMode mode = PluginMode.GENERIC)
		{
			return _underlyingModel.DiscoverVersionsAsync(deviceData, mode);
		}

		public IList<Task<DevicePotentialVersion>> DiscoverPotentialVersionsAsync(DeviceFound deviceData, PluginMode mode = PluginMode.GENERIC)
		{
			return _underlyingModel.DiscoverPotentialVersionsAsync(deviceData, mode);
		}

		public Task UpdateDeviceAsync(DeviceFound deviceData, DevicePotentialVersion versionData, Boolean optimizeForSerializedUpdates, PluginMode mode = PluginMode.GENERIC)
		{
            return _underlyingModel.UpdateDeviceAsync(deviceData, versionData, optimizeForSerializedUpdates, mode);
		}

		/// <summary>
		/// Cancellation requests go straight to the engine; any events already queued on the
		/// dispatcher are still delivered.
		/// </summary>
		public void CancelDiscoverDevice(DeviceSelector search)
		{
			_underlyingModel.CancelDiscoverDevice(search);
		}

		public void CancelDiscoverVersions(DeviceFound device)
		{
			_underlyingModel.CancelDiscoverVersions(device);
		}

		public void CancelDiscoverPotentialVersions(DeviceFound device)
		{
			_underlyingModel.CancelDiscoverPotentialVersions(device);
		}

		public void CancelDiscoverDevicesAll(IList<DeviceSelector> selectors)
		{
			_underlyingModel.CancelDiscoverDevicesAll(selectors);
		}

		public void CancelDiscoverVersionsAll(IList<DeviceFound> devices)
		{
			_underlyingModel.CancelDiscoverVersionsAll(devices);
		}

		public void CancelDiscoverPotentialVersionsAll(IList<DeviceFound> devices)
		{
			_underlyingModel.CancelDiscoverPotentialVersionsAll(devices);
		}

		public void CancelUpdateDevice(DeviceFound deviceData)
		{
			_underlyingModel.CancelUpdateDevice(deviceData);
		}
        #endregion

        #region Events

        /// <summary>
        /// Raised only from actions queued on _currentDispatcher by the handlers above.
        /// </summary>
        public event Action<SingleDevkitDescriptor> DiscoverDevicesUpdate;
		public event Action<SingleDevkitDescriptor> DiscoverVersionsUpdate;
		public event Action<DevicePotentialVersion> DiscoverPotentialVersionsUpdate;
		
		public event Action<EngineDiscoverDeviceResult> DiscoverDevicesCompleted;
		public event Action<EngineDiscoverVersionResult> DiscoverVersionsCompleted;
		public event Action<EngineDiscoverPotentialVersionResult> DiscoverPotentialVersionCompleted;
		
		public event Action<RequestResult> UpdateDeviceCompleted;
		public event Action<NDIHardwareUpdateProgressEventArgs> UpdateDeviceStatus;

		#endregion
		
		/// <summary>
		/// Only forwards; events the engine raised before shutting down may still be waiting in the
		/// dispatcher queue and will be delivered afterwards.
		/// </summary>
		public void Shutdown()
		{
			_underlyingModel.Shutdown();
		}

		public void RefreshAllVersions(IList<DeviceFound> devices)
		{
			_underlyingModel.RefreshAllVersions(devices);
		}

		public Task<IMugenStateMachineNode> PrepareUpdateConfigurationUIAsync(DeviceFound deviceData, HardwareState hwState, IUIApplicationState appState)
		{
		    return _underlyingModel.PrepareUpdateConfigurationUIAsync(deviceData, hwState, appState);
		}
    }
}
