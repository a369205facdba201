/*
 * Drives hardware plugins for device discovery, installed-version queries, potential-version
 * searches and device updates, turning plugin callbacks into the engine's own events. Each
 * operation takes the plugin already on the selector or device, or asks PlatformServices for one,
 * then starts the plugin's async call with private handlers that translate plugin event args into
 * RequestResult-based events. Searches over several environments go through
 * PotentialVersionAggregator instances, held in a list under _syncLock until each finishes.
 * Shutdown raises a flag that stops new aggregators and cancels work for the hardware in the given
 * HardwareState.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using Cyletec.NDI.Installer;
using Cyletec.NDI.PluginInterfaces;
using Cyletec.NDI.UI;
using Cyletec.NDI.Utilities;
using System.Resources;

namespace Cyletec.Mugen
{
	public class HardwareEngine : IHardwareEngine
	{
		/// <summary>
		/// Set once by Shutdown and read under _syncLock, so no aggregator is added after shutdown
		/// starts and late cleanup callbacks leave the list alone.
		/// </summary>
		private volatile bool _shuttingDown;
		/// <summary>
		/// Guards _aggregatorList and the _shuttingDown checks that decide whether it may change.
		/// </summary>
		private object _syncLock = new object();
		/// <summary>
		/// Keeps each multi-environment aggregator referenced while its plugin searches run; the
		/// aggregator's completion callback removes it.
		/// </summary>
		private List<PotentialVersionAggregator> _aggregatorList = new List<PotentialVersionAggregator>();
		private IRecorder _recorder;
		/// <summary>
		/// Worker thread of the callback-based PrepareUpdateConfigurationUI; each new call waits
		/// for or aborts the previous one before starting another.
		/// </summary>
		private Thread prepareConfigThread;
		private IDictionary<string, Guid> _supportedPlatforms;
		/// <summary>
		/// Milliseconds a new PrepareUpdateConfigurationUI call waits for the previous worker
		/// before aborting it.
		/// </summary>
		private readonly int THREAD_TIMEOUT = 1000;

		public HardwareEngine()
		{
		}

		/// <summary>
		/// The injected recorder must also implement IMugenContext, because Environments and
		/// DiscoverPotentialVersionsAsync cast it to read environments.
		/// </summary>
		[Dependency]
		public IRecorder MugenRecorder
		{
			set { _recorder = value; }
		}

		public IList<IEnvironmentInfo> Environments
		{
			// ToList returns a new list, so later changes to the context's environments are not
			// seen through the returned value.
			get { return (((IMugenContext) _recorder).Environments).ToList(); }
		}

		public IDictionary<string, Guid> SupportedPlatforms
		{
			get
			{
				// Re-read from PlatformServices on every access; a null result becomes an empty
				// dictionary so callers can enumerate without a null check.
				_supportedPlatforms = Cyletec.NDI.PluginInterfaces.PlatformServices.Platforms;

				if (_supportedPlatforms == null)
				{
					_supportedPlatforms = new Dictionary<string, Guid>();
				}

				return _supportedPlatforms;
			}
		}

		public Task<IMugenStateMachineNode> PrepareUpdateConfigurationUIAsync(DeviceFound deviceData, HardwareState hwState, IApplicationContext appState)
		{
			// Task-based form: a missing input or a plugin without the UI interface yields a null
			// node, and unlike the thread form it does not stop an earlier call.
			return Task.Run<IMugenStateMachineNode>(() =>
			{
				if (deviceData == null || hwState == null || appState == null)
					return null;

				// A plugin in another mode is replaced with the flash plugin on deviceData itself,
				// so later calls for this device reuse it.
				if (deviceData.plugin == null || deviceData.plugin.Mode != PluginMode.Flash)
					deviceData.plugin = PlatformServices.GetPlugin(PluginMode.Flash, deviceData.platformId);

				IMugenUIPlugin ui = deviceData.plugin as IMugenUIPlugin;
				if (ui != null)
				{
					return ui.ConfigureForGraphicalInterface(hwState, appState);
				}
				return null;
			});
		}

		/**
		 * This method asynchronously prepares a flashing configuration UI for a device, using the device data, the current HardwareState, and the current UIApplicationState as input. 
		 * It notifies the UI when it is finished via a callback. It may be used to prepare a flashing configuration UI for any flashing device as long as the device data, HardwareState,
		 * and UIApplicationState function correctly as inputs.
		 * 
		 * @param deviceData The device data of the device to be flashed.
		 * @param hwState The current hardware state.
		 * @param appState The current UIApplicationState, which stores manifest, zip, and other data.
		 * @param previousNode The previous configuration.
		 * @param callback A callback which runs when the flashing configuration UI is complete, passing in the config.
		 */
		public void PrepareUpdateConfigurationUI(DeviceFound deviceData, HardwareState hwState, 
			IApplicationContext appState, IMugenStateMachineNode previousNode, Action<IMugenStateMachineNode> callback = null)
		{
			// Missing input returns without starting a thread, so the callback is never invoked.
			if (deviceData == null || hwState == null || appState == null)
				return;
			// Waits up to THREAD_TIMEOUT for the previous worker; if it is still alive it is
			// aborted, and abort exceptions are ignored so the new request still starts.
			if (prepareConfigThread != null && prepareConfigThread.IsAlive)
			{
				prepareConfigThread.Join(this.THREAD_TIMEOUT);
				if (prepareConfigThread.IsAlive)
				{
					try
					{
						prepareConfigThread.Abort();
					}
					catch (SecurityException)
					{

					}
					catch (ThreadStateException)
					{

					}
				}
			}

			if (deviceData.plugin == null || deviceData.plugin.Mode != PluginMode.Flash)
				deviceData.plugin = PlatformServices.GetPlugin(PluginMode.Flash, deviceData.platformId);

			// The callback runs on this worker thread, not the caller's, and is not invoked when
			// the plugin has no UI interface.
			prepareConfigThread = new Thread(() =>
			{
				IMugenUIPlugin ui = deviceData.plugin as IMugenUIPlugin;
				if (ui != null)
				{
					callback?.Invoke(ui.ConfigureForGraphicalInterface(hwState, appState));
				}
			});

			prepareConfigThread.Start();
		} // end prepareflashingUI

		/**
		 * Asynchronously discover devices
		 * @param device - device search criteria
		 * @return Discovery state object
		 */
		public Task<DiscoverDeviceResult> DiscoverDevicesAsync(DeviceSelector selector, PluginMode mode = PluginMode.Flash)
		{
			// A null selector is reported twice: a ParameterNotValid event and a completed task
			// whose result is null.
			if (selector == null)
			{
				if (DiscoverDevicesCompleted != null)
				{
					DiscoverDevicesCompleted(new EngineDiscoverDeviceResult()
					{
						pluginResult = null,
						result = new RequestResult(RequestResult.Result.ParameterNotValid)
					});
				}
				return Task.FromResult<DiscoverDeviceResult>(null);
			}

			// The plugin is cached on the selector so CancelDiscoverDevice later reaches the same
			// plugin instance.
			if (selector.DiscoveryPlugin == null)
			{
				IMugenPlugin plugin = PlatformServices.GetPlugin(mode, selector.platform);
				selector.DiscoveryPlugin = plugin;
			}

			// Results arrive both through the returned task and through Discover_ProgressChanged
			// and Discover_Completed, which raise the engine's device events.
			return selector.DiscoveryPlugin.DiscoverAsync(selector,
														  new NDIHardwareDiscoverProgressEventHandler(Discover_ProgressChanged),
														  new NDIHardwareDiscoverCompletedEventHandler(Discover_Completed));

		} // end DiscoverDevicesAsync

		/**
		 * Asynchronously discover versions on a device that can be flashed.
		 * 
		 * @param device - Device search criteria
		 * @return Discovery state object
		 */
		public Task<DeviceVersion> DiscoverVersionsAsync(DeviceFound deviceData, PluginMode mode = PluginMode.Flash)
		{
			// Same null handling as device discovery: a ParameterNotValid event plus a completed
			// task with a null result.
			if (deviceData == null)
			{
				if (DiscoverVersionsCompleted != null)
				{
					DiscoverVersionsCompleted(new EngineDiscoverVersionResult()
					{
						version = null,
						result = new RequestResult(RequestResult.Result.ParameterNotValid)
					});
				}
				return Task.FromResult<DeviceVersion>(null);
			}

			if (deviceData.plugin == null)
			{
				IMugenPlugin plugin = PlatformServices.GetPlugin(mode, deviceData.platformId);
				plugin.SetDevice(deviceData);
			}

			return deviceData.plugin.VersionsAsync(new NDIHardwareVersionProgressEventHandler(Versions_ProgressChanged),
													new NDIHardwareVersionCompletedEventHandler(Versions_Completed));
		}

		/// <summary>
		/// The returned tasks are discarded, so results from this loop reach callers only through
		/// the version events.
		/// </summary>
		public void RefreshAllVersions(IList<DeviceFound> devices)
		{
			if (devices == null || devices.Count == 0)
				return;

			foreach (DeviceFound dev in devices)
				DiscoverVersionsAsync(dev);
		}

		public IList<Task<DevicePotentialVersion>> DiscoverPotentialVersionsAsync(DeviceFound deviceData, PluginMode mode = PluginMode.Flash)
		{
			List<Task<DevicePotentialVersion>> pot = new List<Task<DevicePotentialVersion>>();

			// A null device raises ParameterNotValid and returns the empty list rather than null.
			if (deviceData == null)
			{
				if (DiscoverPotentialVersionCompleted != null)
				{
					DiscoverPotentialVersionCompleted(new EngineDiscoverPotentialVersionResult()
					{
						potentialVersions=null,
						result = new RequestResult(RequestResult.Result.ParameterNotValid)
					});
				}
				return pot;
			}

			List<IEnvironmentInfo> environments = ((IMugenContext)_recorder).Environments.ToList();
			if (environments != null && environments.Count > 0)
			{
				// With a single environment the plugin is called directly and its completion goes
				// straight to PotentialVersions_Complete, with no aggregator.
				if (environments.Count == 1)
				{
					EnvironmentSearchCriteria envsc = new EnvironmentSearchCriteria();
					IEnvironmentInfo envInfo = environments[0];
					envsc.Name = envInfo.Name;
					// The search root joins the environment root and name, for example root
					// "C:\envs" and name "dev" give "C:\envs\dev".
					envsc.Root = Path.Combine(envInfo.Root, envInfo.Name);
					if (deviceData.plugin == null)
					{
						IMugenPlugin plugin = Cyletec.NDI.PluginInterfaces.PlatformServices.GetPlugin(mode, deviceData.platformId);
						plugin.SetDevice(deviceData);
					}

					pot.Add(deviceData.plugin.PotentialVersionsAsync(envsc,
						new NDIHardwarePotentialVersionProgressEventHandler(PotentialVersions_ProgressChanged),
						new NDIHardwarePotentialVersionCompletedEventHandler(PotentialVersions_Complete)));
					return pot;
				}
				else
				{
					// Checking the shutdown flag and adding the aggregator under one lock keeps
					// Shutdown from clearing the list between the two steps.
					lock (_syncLock)
					{
						if (_shuttingDown)
						{
							// During shutdown this returns null, not an empty list, so callers
							// must handle both.
							return null;
						}

						var aggregator = new PotentialVersionAggregator(deviceData, new NDIHardwarePotentialVersionProgressEventHandler(PotentialVersions_ProgressChanged),
																		new NDIHardwarePotentialVersionCompletedEventHandler(PotentialVersions_Complete),
																		PotentialVersionAggregatorCleanup);
						
						if (_aggregatorList == null)
							_aggregatorList = new List<PotentialVersionAggregator>();

						_aggregatorList.Add(aggregator);
						// Run starts one plugin search per environment; its completion raises
						// PotentialVersions_Complete once for the whole set.
						return aggregator.Run(deviceData.platformId, environments, mode);
					}
				}
			}

			// Reached when the context has no environments: the event carries the localized
			// no-environments message with Error, and the empty list is returned.
			if (DiscoverPotentialVersionCompleted != null) {
				DiscoverPotentialVersionCompleted(new EngineDiscoverPotentialVersionResult() {
					potentialVersions = null, 
					result = new RequestResult(Localization.HardwareEngine_NoEnvironments, 
					RequestResult.Result.Error) });
			}

			return pot;
		} // end DiscoverPotentialVersions

		/**
		 * Flash the device - deviceData.platformId determines the Platform handler to use
		 * Asynchronous
		 * @param deviceData - device to flash
		 * @param versionData - version to flash
		 * @return Returns a hardware status
		 */
		public Task UpdateDeviceAsync(DeviceFound deviceData, DevicePotentialVersion versionData, bool optimizeForSerializedUpdates, PluginMode mode = PluginMode.Flash)
		{
			// Missing device or version raises ParameterNotValid and returns a completed task
			// instead of calling a plugin.
			if (deviceData == null || versionData == null)
			{
				if (UpdateDeviceCompleted != null)
				{
					UpdateDeviceCompleted(new RequestResult(RequestResult.Result.ParameterNotValid));
				}
				return Task.FromResult<object>(null);
			}

			if (deviceData.plugin == null)
			{
				IMugenPlugin plugin = PlatformServices.GetPlugin(mode, deviceData.platformId);
				plugin.SetDevice(deviceData);
			}

			// The outcome is raised through Update_ProgressChanged and Update_Completed as
			// UpdateDeviceStatus and UpdateDeviceCompleted events.
			return deviceData.plugin.UpdateAsync(versionData,
												optimizeForSerializedUpdates,
												new NDIHardwareUpdateProgressEventHandler(Update_ProgressChanged),
												new NDIHardwareUpdateCompletedEventHandler(Update_Completed));

		} // end UpdateDeviceAsync

		/// <summary>
		/// Each cancel does nothing when no plugin has been assigned, since no operation could have
		/// been started through one.
		/// </summary>
		public void CancelDiscoverDevice(DeviceSelector search)
		{
			if (search != null && search.DiscoveryPlugin != null)
			{
				search.DiscoveryPlugin.CancelDiscover(search);
			}
		}

		public void CancelDiscoverVersions(DeviceFound device)
		{
			if (device != null && device.plugin != null)
			{
				device.plugin.CancelVersions(device);
			}
		}

		public void CancelDiscoverPotentialVersions(DeviceFound device)
		{
			if (device != null && device.plugin != null)
			{
				device.plugin.CancelPotentialVersions(device);
			}
		}

		public void CancelDiscoverDevicesAll(IList<DeviceSelector> selectors)
		{
			if (selectors == null || selectors.Count == 0)
				return;

			foreach (DeviceSelector sel in selectors)
			{
				CancelDiscoverDevice(sel);
			}
		}

		public void CancelDiscoverVersionsAll(IList<DeviceFound> devices)
		{
			if (devices == null || devices.Count == 0)
				return;

			foreach (DeviceFound df in devices)
			{
				CancelDiscoverVersions(df);
			}
		}

		public void CancelDiscoverPotentialVersionsAll(IList<DeviceFound> devices)
		{
			if (devices == null || devices.Count == 0)
				return;

			foreach (DeviceFound dev in devices)
			{
				CancelDiscoverPotentialVersions(dev);
			}
		}

		public void CancelUpdateDevice(DeviceFound deviceData)
		{
			if (deviceData != null && deviceData.plugin != null)
			{
				deviceData.plugin.CancelUpdate(deviceData);
			}
		}

		/// <summary>
		/// Cancellation failures are swallowed one by one so a failing device does not stop the
		/// rest; version and potential-version cancels for the selectable list only run when
		/// HardwareToConfigure has at least one entry.
		/// </summary>
		public void Shutdown(HardwareState state)
		{
			lock (_syncLock)
			{
				_shuttingDown = true;
				// Clearing the list under the lock drops all running aggregators; their later
				// cleanup callbacks see the shutdown flag and return.
				_aggregatorList.Clear();

				if (state != null)
				{
					if (state.HardwareToConfigure.Any() == true)
					{
						List<DeviceFound> deviceList = state.HardwareToConfigure.ToList();

						foreach (DeviceFound dev in deviceList)
						{
							try
							{
								CancelUpdateDevice(dev);
							}
							catch {}
						}

						if (state.SelectableHardwareList != null)
						{
							List<DeviceFound> selectableList = state.SelectableHardwareList.ToList();

							try
							{
								CancelDiscoverVersionsAll(selectableList);
							}
							catch { }

							try
							{
								CancelDiscoverPotentialVersionsAll(selectableList);
							}
							catch { }
						}
					}
				}
			}

		}

		// Device Discovery
		public event Action<DeviceFound> DiscoverDevicesUpdate;
		// Version discovery
		public event Action<SingleDevkitDescriptor> DiscoverVersionsUpdate;
		// Potential version discovery
		public event Action<DevicePotentialVersion> DiscoverPotentialVersionsUpdate;
		// Device Discovery
		public event Action<EngineDiscoverDeviceResult> DiscoverDevicesCompleted;
		// Version discovery
		public event Action<EngineDiscoverVersionResult> DiscoverVersionsCompleted;
		// Potential version discovery
		public event Action<EngineDiscoverPotentialVersionResult> DiscoverPotentialVersionCompleted;
		// Update Device
		public event Action<RequestResult> UpdateDeviceCompleted;
		public event Action<NDIHardwareUpdateProgressEventArgs> UpdateDeviceStatus;

		/// <summary>
		/// Called by an aggregator once it has raised its completion, to drop it from the running
		/// list.
		/// </summary>
		private void PotentialVersionAggregatorCleanup(PotentialVersionAggregator aggregatorToClean)
		{
			if (aggregatorToClean == null || _aggregatorList == null)
			{
				return;
			}

			lock (_syncLock)
			{
				if (_shuttingDown == true)
				{
					return;
				}

				// Contains guards against an aggregator calling back twice or after the list was
				// cleared.
				if (_aggregatorList != null && _aggregatorList.Contains(aggregatorToClean))
				{
					_aggregatorList.Remove(aggregatorToClean);
				}
			}
		}

		/// <summary>
		/// Fans one device's potential-version search out over every environment, forwards each
		/// progress report, and raises a single completion either when as many results as
		/// environments have arrived or on the first cancellation or error.
		/// </summary>
		internal class PotentialVersionAggregator
		{
			DeviceFound _device;
			int _numberOfEnvironments;
			int _numberOfVersionsFound;
			/// <summary>
			/// Hash kept from construction, used as a fallback match when the plugin reports a
			/// different DeviceFound instance for the same device.
			/// </summary>
			int _deviceFoundHash = -1;
			Action<PotentialVersionAggregator> _aggregatorCompletion;
			object _syncLock = new object();
			/// <summary>
			/// Run works once per instance; a second call returns null.
			/// </summary>
			bool running;
			/// <summary>
			/// Ensures the completion handler and cleanup callback run at most once, whichever path
			/// finishes first.
			/// </summary>
			bool _completed;
			List<DevicePotentialVersion> _potVersionsFound = new List<DevicePotentialVersion>();
			NDIHardwarePotentialVersionProgressEventHandler _progress;
			NDIHardwarePotentialVersionCompletedEventHandler _completion;

			public PotentialVersionAggregator(DeviceFound device, NDIHardwarePotentialVersionProgressEventHandler pluginProgress,
				NDIHardwarePotentialVersionCompletedEventHandler pluginCompletion, Action<PotentialVersionAggregator> aggregatorCompletion)
			{
				if(aggregatorCompletion == null)
					throw new ArgumentNullException("aggregatorCompletion");
				if (device == null || device.Device == null)
					throw new ArgumentNullException("device");
				if(pluginProgress == null)
					throw new ArgumentNullException("progress");
				if(pluginCompletion == null)
					throw new ArgumentNullException("completion");

				_aggregatorCompletion = aggregatorCompletion;
				_device = device;
				_deviceFoundHash = device.GetHashCode();
				_progress = pluginProgress;
				_completion = pluginCompletion;
			}

			public IList<Task<DevicePotentialVersion>> Run(Guid platformId, List<IEnvironmentInfo> environments, PluginMode mode)
			{
				if(environments == null)
					throw new ArgumentNullException("environments");
				// running is checked and set without the lock, so Run is expected to be called
				// once from one thread.
				if(this.running)
				{
					return null;
				}

				this.running = true;

				var tasks = new List<Task<DevicePotentialVersion>>();
				// Expected result count, for example three environments mean completion on the
				// third matching progress report.
				_numberOfEnvironments = environments.Count;

				foreach (IEnvironmentInfo envInfo in environments)
				{
					EnvironmentSearchCriteria envsc = new EnvironmentSearchCriteria();
					envsc.Name = envInfo.Name;
					envsc.Root = Path.Combine(envInfo.Root, envInfo.Name);
					if (_device.plugin == null)
					{
						IMugenPlugin plugin = PlatformServices.GetPlugin(mode, platformId);
						plugin.SetDevice(_device);
					}

					// The aggregator's own handlers are passed, not the engine's, so results are
					// counted here before being forwarded.
					tasks.Add(_device.plugin.PotentialVersionsAsync(envsc,
						new NDIHardwarePotentialVersionProgressEventHandler(PotentialVersions_ProgressChanged),
						new NDIHardwarePotentialVersionCompletedEventHandler(PotentialVersions_Completed)));

				}

				return tasks;
			}

			#region plugin callback methods for PotVersion
			private void PotentialVersions_ProgressChanged(object sender, NDIHardwarePotentialVersionProgressEventArgs e)
			{
				if (e == null || e.PotentialVersion == null)
				{
					return;
				}

				// Every report is forwarded before the device match, so the engine sees progress
				// even for reports it does not count.
				this._progress(sender, e);

				DevicePotentialVersion pot = e.PotentialVersion;
				if (pot != null && pot.device != null)
				{
					var dev = pot.device;
					// Results are counted here, in the progress handler, because the plugin
					// completion handler below only reports cancellation and errors.
					if (object.Equals(_device, dev) || dev.GetHashCode().Equals(this._deviceFoundHash))
					{
						lock (_syncLock)
						{
							_numberOfVersionsFound++;
							_potVersionsFound.Add(pot);
							// Extra matching results after completion are still stored, but the
							// completed flag keeps a second completion from being raised.
							if (_numberOfVersionsFound >= _numberOfEnvironments && !_completed)
							{
								_completed = true;
								// The handler gets a copy so results added later do not change the
								// list already handed out.
								var copy = new List<DevicePotentialVersion>(_potVersionsFound);
								this._completion(sender, new NDIHardwarePotentialVersionCompletedEventArgs(copy, false, null));
								this._aggregatorCompletion(this);
							}
						}
					}
				}
			}

			private void PotentialVersions_Completed(object sender, NDIHardwarePotentialVersionCompletedEventArgs e)
			{
				// A plain successful plugin completion is ignored, since the progress count
				// decides success; only a null, cancelled or failed completion ends the aggregate
				// early.
				if (e != null && !e.Cancelled && e.Exception == null)
					return;

				lock (_syncLock)
				{
					if (_completed)
						return;
					_completed = true;
				}

				// A null args object is passed on as is, and the engine's handler reports it as
				// Error with an empty list.
				this._completion(sender, e);
				this._aggregatorCompletion(this);
			}
			#endregion

		}

		#region plugin callback methods for device discovery
		/// <summary>
		/// Each found device raises its own DiscoverDevicesUpdate event.
		/// </summary>
		void Discover_ProgressChanged(object sender, NDIHardwareDiscoverProgressEventArgs e)
		{
			if (e == null || e.Devices == null)
			{ return; }

			IList<DeviceFound> devs = e.Devices;
			if (devs != null)
			{
				foreach (DeviceFound df in devs)
				{
					if (DiscoverDevicesUpdate != null)
						DiscoverDevicesUpdate(df);
				}
			}
		}
		#endregion

		#region plugin callback methods for version discovery
		void Versions_ProgressChanged(object sender, NDIHardwareVersionProgressEventArgs e)
		{
			if (e == null)
			{
				return;
			}

			DeviceVersion deviceVer = e.Version;
			if (deviceVer == null)
			{
				return;
			}

			// The plugin's version is converted to a SingleDevkitDescriptor before being raised.
			SingleDevkitDescriptor descriptor = HardwarePluginResultReflectionHelper.GetDevkitDescriptor(deviceVer.device, deviceVer);
			if (DiscoverVersionsUpdate != null)
				DiscoverVersionsUpdate(descriptor);
		}

		void Versions_Completed(object sender, NDIHardwareVersionCompletedEventArgs e)
		{
			// A null args object is reported as Error and a cancelled one as Cancelled, both with
			// no version.
			if (e == null || e.Cancelled)
			{
				if (DiscoverVersionsCompleted != null)
				{
					if (e == null)
					{
						DiscoverVersionsCompleted(new EngineDiscoverVersionResult()
						{
							version = null,
							result = new RequestResult(RequestResult.Result.Error)
						});
					}
					else if (e.Cancelled == true)
					{
						DiscoverVersionsCompleted(new EngineDiscoverVersionResult()
						{
							version = null,
							result = new RequestResult(RequestResult.Result.Cancelled)
						});
					}
				}
				return;
			}

			if (e.Version == null)
			{
				if (DiscoverVersionsCompleted != null)
				{
					DiscoverVersionsCompleted(new EngineDiscoverVersionResult()
					{
						version = null,
						result = new RequestResult(RequestResult.Result.Error)
					});
				}
				return;
			}

			DeviceVersion deviceVer = e.Version;
			if (DiscoverVersionsCompleted != null)
			{
				var result = RequestResult.Result.Success;
				string errorMessage = string.Empty;
				// An exception alongside a version gives Error with the exception's message, but
				// the version is still delivered.
				if (e.Exception != null)
				{
					errorMessage = e.Exception.Message;
					result = RequestResult.Result.Error;
				}
				DiscoverVersionsCompleted(new EngineDiscoverVersionResult()
				{
					version = deviceVer,
					result = new RequestResult(errorMessage, result)
				});
			}


		} // end DiscoverVersionComplete
		#endregion plugin callback methods for version discovery

		#region delegates
		void Discover_Completed(object sender, NDIHardwareDiscoverCompletedEventArgs e)
		{
			// Same split as version completion: a null args object gives Error, a cancelled one
			// gives Cancelled.
			if (e == null || e.Cancelled)
			{
				if (DiscoverDevicesCompleted != null)
				{
					if (e == null)
					{
						DiscoverDevicesCompleted(new EngineDiscoverDeviceResult()
						{
							pluginResult = null,
							result = new RequestResult(RequestResult.Result.Error)
						});
					}
					else if (e.Cancelled == true)
					{
						DiscoverDevicesCompleted(new EngineDiscoverDeviceResult()
						{
							pluginResult = null,
							result = new RequestResult(RequestResult.Result.Cancelled)
						});
					}
				}
				return;
			}

			// With no subscriber this falls through, and the later subscriber check then raises
			// nothing.
			if (e.DiscoverResult == null && DiscoverDevicesCompleted != null)
			{
				DiscoverDevicesCompleted(new EngineDiscoverDeviceResult() {
					pluginResult = null,
					result = new RequestResult(RequestResult.Result.Error)
				});
				return;
			}

			DiscoverDeviceResult discover = e.DiscoverResult;
			if (DiscoverDevicesCompleted != null)
			{
				var result = RequestResult.Result.Success;
				string errorMessage = string.Empty;
				// An exception alongside a result gives Error, but the plugin's result is still
				// passed on.
				if (e.Exception != null)
				{
					errorMessage = e.Exception.Message;
					result = RequestResult.Result.Error;
				}
				DiscoverDevicesCompleted(new EngineDiscoverDeviceResult() {
					pluginResult = discover,
					result = new RequestResult(errorMessage, result)
				});
			}
		}// end discover_completed

		void PotentialVersions_ProgressChanged(object sender, NDIHardwarePotentialVersionProgressEventArgs e)
		{
			// Nothing is raised without a subscriber or a potential version.
			if (e == null || e.PotentialVersion == null || DiscoverPotentialVersionsUpdate == null)
				return;

			DevicePotentialVersion pv = e.PotentialVersion;
			if (pv != null)
				DiscoverPotentialVersionsUpdate(pv);
		}

		void PotentialVersions_Complete(object sender, NDIHardwarePotentialVersionCompletedEventArgs e)
		{
			// A null args object is reported as Error with an empty list, unlike the null list
			// used for the other failures.
			if (e == null)
			{
				if (DiscoverPotentialVersionCompleted != null)
				{
					DiscoverPotentialVersionCompleted(new EngineDiscoverPotentialVersionResult()
					{
						potentialVersions = new List<DevicePotentialVersion>(),
						result = new RequestResult(string.Empty, RequestResult.Result.Error)
					});
				}
				return;
			}

			if (e.Cancelled)
			{
				if (DiscoverPotentialVersionCompleted != null)
				{
					DiscoverPotentialVersionCompleted(new EngineDiscoverPotentialVersionResult()
					{
						potentialVersions = null,
						result = new RequestResult(RequestResult.Result.Cancelled)
					});
				}
				return;
			}

			IList<DevicePotentialVersion> versions = null;

			// When the plugin gives no versions, versions stays null and the completion event
			// reports Error.
			if (e != null && e.Versions != null)
			{
				versions = e.Versions;
			}

			if (DiscoverPotentialVersionCompleted != null)
			{
				if (versions == null)
				{
					DiscoverPotentialVersionCompleted(new EngineDiscoverPotentialVersionResult()
					{
						potentialVersions = versions,
						result = new RequestResult(string.Empty, RequestResult.Result.Error)
					});
					return;
				}
				else if (e.Exception != null)
				{
					DiscoverPotentialVersionCompleted(new EngineDiscoverPotentialVersionResult()
					{
						potentialVersions = versions,
						result = new RequestResult(e.Exception.Message, RequestResult.Result.Error)
					});
					return;
				}
				DiscoverPotentialVersionCompleted(new EngineDiscoverPotentialVersionResult()
				{
					potentialVersions = versions,
					result = new RequestResult(RequestResult.Result.Success)
				});
			}


		}

		void Update_ProgressChanged(object sender, NDIHardwareUpdateProgressEventArgs e)
		{
			// Progress reports that name no device are dropped.
			if (e == null || e.Device == null)
			{
				return;
			}
			if (UpdateDeviceStatus != null)
				this.UpdateDeviceStatus(e);
		}

		void Update_Completed(object sender, NDIHardwareUpdateCompletedEventArgs e)
		{
			// A null args object raises nothing here, unlike the other completion handlers, which
			// report Error.
			if (e == null)
			{
				return;
			}

			if (UpdateDeviceCompleted != null)
			{
				// Cancellation takes precedence, so a cancelled update that also carries an
				// exception is reported as Cancelled.
				if (e.Cancelled)
				{
					UpdateDeviceCompleted(new RequestResult(RequestResult.Result.Cancelled));
				}
				else if (e.Exception != null)
				{
					UpdateDeviceCompleted(new RequestResult(e.Exception.Message, RequestResult.Result.Error));
				}
				else
				{
					UpdateDeviceCompleted(new RequestResult(RequestResult.Result.Success));
				}
			}
		} // end Update_Completed
		#endregion delegates
	}
}
