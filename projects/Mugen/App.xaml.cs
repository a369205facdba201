using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows.Threading;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.IO;

using Newtonsoft.Json;
using Prism.Events;
using Unity;

using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
	/// <summary>
	/// Interaction logic for the Application.
	/// </summary>
	public partial class App : System.Windows.Application
	{
		private bool restartAfterUpdate;

		private static readonly string BIN_RESOURCE_DIR = "Resources";
		private static readonly string EMBEDDED_CAFEX_NAME = "cafex.exe";
		private static readonly string EMBEDDED_IMGUP_NAME = "imageuploader.exe";
		
		private readonly System.Windows.Threading.Dispatcher _UIDispatcher;
		private IApplicationContext _state;

		private InstallerDesktopWindow installerWindow;
		IList<TabItemViewModel> TabsToMake = null;
		List<string> tempCmndLineParams = new List<string>();
		IUnityContainer _services;

		private int SPLASH_TIMEOUT_MS = 1000;
		private readonly string SPLASH_FILENAME = "MugenWhiteSplash.png";

		public App()
		{
			_UIDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
			_UIDispatcher.UnhandledException += OnDispatcherUnhandledException;

			AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;
		}

		/// <summary>
		/// Startup event handler.
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="e">Event data.</param>
		protected override void OnStartup(StartupEventArgs e)
		{
			// Set this before anything can spawn a new process, which should be any call to FileCopy.
			// This fixes a bug where some sandboxed environments always return an empty string for the windows directory which was causing errors on launch.
			Environment.SetEnvironmentVariable("windir", Environment.GetEnvironmentVariable("SystemRoot"));

			// This is used by windows with MJ.  It is required for MF signatures to validate properly under the MJ stack.
			Environment.SetEnvironmentVariable("NDIGUIMODE", "TRUE");

			// Runs after the environment variables are set, so anything the base startup spawns
			// sees the corrected values.
			base.OnStartup(e);

			// Arguments are buffered here because the application context does not exist until
			// InitializeAppState resolves it.
			if (e.Args?.Length > 0)
			{
				tempCmndLineParams.AddRange(e.Args);
			}
			RunApplication();
		}

		protected override void OnExit(ExitEventArgs e)
		{
			// Flush any remaining log messages.
			Logger.Instance.Log("Application closing...", ErrorLevel.Warning, false);
			ShutDownAppState();
			Logger.Instance.Flush();

			// Gives the flushed log writes a moment to land before a restart process or shutdown
			// follows.
			System.Threading.Thread.Sleep(1000);

			// The relaunch goes through cmd with a two second timeout so this process can exit and
			// release its files before the new instance starts.
			if (restartAfterUpdate)
			{
				string path = System.Reflection.Assembly.GetEntryAssembly().Location;

				ProcessStartInfo startInfo = new ProcessStartInfo
				{
					Arguments = "/C timeout /t 2 && \"" + path + "\"",
					WindowStyle = ProcessWindowStyle.Hidden,
					CreateNoWindow = false,
					FileName = "cmd.exe"
				};
				Process.Start(startInfo);
			}

			Logger.Instance.Log("Shutdown started...", ErrorLevel.Warning);

			// A null context means startup never got past the self-update step, so there is no
			// stored return code to use.
			if (_state != null)
			{
				// Exit with the application code.
				Shutdown(_state.ApplicationReturnCode);
			}
			else
			{
				// Exit with a normal successful code.
				Shutdown(0);
			}

			base.OnExit(e);
		}

		/// <summary>
		/// Close can throw Win32Exception while the splash window is still settling; each failure
		/// uses up one of the attempts, so at most five tries are made by default.
		/// </summary>
		void CloseSpash(SplashScreen screen, TimeSpan fadeOutDuration, int attempts = 5)
		{
			if (screen == null) return;
			
			while (attempts > 0)
			{
				try
				{
					screen.Close(fadeOutDuration);
				}
				catch(System.ComponentModel.Win32Exception wEx)
				{
					attempts--;
					continue;
				}

				break; 
			}

			// Attempts only reaches zero when every try threw, so the log entry marks a splash
			// window that was never closed.
			if(attempts <= 0)
			{
				Logger.Instance.Log("Unable to close splash screen.", ErrorLevel.Error);
			}
		}

		private void InitializeAppState()
		{
			// Settings are upgraded before the container is built so services read values carried
			// over from a previous install.
			Cyletec.Mugen.Properties.SettingsExtensions.UpgradeSettings();

			_services = Cyletec.NDI.Runtime.Bootstrapper.ConfigureUnity();
			
			_services.RegisterType<IDiagnostics, ApplicationDiagnostics>("ApplicationDiagnostics")
				.RegisterType<Servers.IOAuthSignInProvider, Servers.AppOAuthSignInProvider>()
				.RegisterType<Cyletec.NDI.UI.Dialogs.IMessageDispatcher, Cyletec.NDI.UI.Dialogs.DefaultMessageDispatcher>();

			// The context must be resolved before the modules load, because the tool lookups and
			// argument handling below write into its settings.
			_state = _services.Resolve<IApplicationContext>();

			_services.UseModules();

			LoadCafeX(_state);
			LoadImageUploader(_state);

			// Assigned before OverrideWithArguments, which reads the count from this list.
			_state.CommandLineParameters = tempCmndLineParams;
			OverrideWithArguments();

			// Not awaited; cleanup runs alongside the rest of startup.
			_services.Resolve<ICleanupService>().RunCleanupTasksAsync(System.Threading.CancellationToken.None);

			TabMaker tabFactory = _services.Resolve<TabMaker>();
			TabsToMake = tabFactory.CreateTabs();
			IMugenStateMachineNode startNode = null;
			// With a single tab its entry step becomes the root and the tabbed main view model is
			// skipped entirely.
			if (TabsToMake.Count == 1)
			{
				startNode = TabsToMake[0].EntryStep;
			}
			else
			{
				var rootmodel = _services.Resolve<MainWindowViewModel>();
				rootmodel.Tabs = TabsToMake;
				startNode = rootmodel;
			}

			MugenStateMachine machine = (MugenStateMachine)_services.Resolve<IMugenStateMachine>();
			machine.Initialize(startNode);

			ApplicationViewModel appVM = _services.Resolve<ApplicationViewModel>();
			// The first module that names a start node wins; later modules are ignored, and with
			// none the machine stays on the root.
			var startingnode = TabsToMake.Select(t => t.Module.StartOnNode()).FirstOrDefault(n => n != null);
			if (startingnode != null)
			{
				appVM.StateMachine.TryGoNextAsync(startingnode);
			}
			installerWindow = _services.Resolve<InstallerDesktopWindow>();
			// The window shows the dialogs the wizard's pages ask for (e.g. the Wii U menu changer's).
			machine.ContainingView = installerWindow;
			installerWindow.DataContext = appVM;

			_state.UICultureChanged += state_UICultureChanged;

			// The handler is async void in effect, so exceptions thrown in it surface through the
			// unhandled exception handlers.
			_services.Resolve<IEventAggregator>().GetEvent<Cyletec.NDI.Installer.Events.ManifestChangedEvent>().Subscribe(async m =>
			{
				await OnManifestChangedAsync(m, _services.Resolve<IAuthenticationService>());
			});
		}

		void state_UICultureChanged(object sender, EventArgs e)
		{
			foreach (TabItemViewModel tab in TabsToMake)
			{
				tab.Refresh();
			}
		}

		async Task OnManifestChangedAsync(IManifest manifest, IAuthenticationService authentication)
		{
			// Only a manifest that demands a client update interrupts the user.
			if (!manifest.ClientUpdateRequired)
			{
				return;
			}

			var result = await _services.Resolve<IPopupManager>().ShowMessage(Localization.InstallerViewModel_UpdateRequiredTitle,
			Localization.InstallerViewModel_ClientUnsuported, PopupButtons.OkCancel);

			// Declining the required update signs the user out, since the client cannot continue
			// against that manifest.
			if (result == PopupResult.Cancel)
			{
				await authentication.SignOut(true);
				return;
			}

			var viewModel = _services.Resolve<ProgressUpdateClientViewModel>();
			// Starting over at the progress view discards the wizard history, so the user cannot
			// navigate back into the unsupported flow.
			await _services.Resolve<IMugenStateMachine>().StartOverAtAsync(viewModel);
		}

		void ShutDownAppState()
		{
			_services?.Dispose();
		}

		private void RunApplication()
		{
			FileSystemUtils.SafeDirectoryCreate(Utils.NDIApplicationTempFolder);
			// Update files must be applied before any service loads assemblies or tools from the
			// install folder.
			ExecuteComponentSelfUpdate();
			// When the update asked for a restart, the window is never built and OnExit starts the
			// relaunch.
			if (restartAfterUpdate)
			{
				// Self update indicated we should restart.
				Shutdown(0);
				return;
			}

			Internet.SuppressWininetBehavior();

			// OS doesnt use ISO639 language code. It uses several formats but full culture string is preferred.
			// Due to some strange legacy issues, the CurrentUICulture is stored in the registry as an iso 639 two character abbreviation.
			// Java seems to use language-locale, ex: fr-FR.
			// This causes us to lose the ability to identify locality. Doesnt matter to us since the language would always be written in the common language.
			// but it may cause problems in the future.  .Net on windows currently doesnt have a concept of a common culture as it is just some shared resources
			// that has the latest concensus for language pluralization and number, date, time and currency formatting.
			// set current UI culture to a full language-locale so this doesnt happen.  Note, this is inted to the thread, so any concurrent processes will not be aware.
			Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;

			// Splash code
			DateTime start = DateTime.Now;
			SplashScreen screen = new SplashScreen(SPLASH_FILENAME);
			screen.Show(false);			
			InitializeAppState();
			TimeSpan timeTaken = DateTime.Now - start;
			// Keeps the splash visible for at least SPLASH_TIMEOUT_MS; if initialization took 300
			// ms, the thread sleeps a further 700 ms.
			if (timeTaken.TotalMilliseconds < SPLASH_TIMEOUT_MS)
			{
				System.Threading.Thread.Sleep(new TimeSpan(0, 0, 0, 0, SPLASH_TIMEOUT_MS - (int)timeTaken.TotalMilliseconds));
			}
			CloseSpash(screen, TimeSpan.FromSeconds(.5));
						
			Application.Current.MainWindow = installerWindow;

			// This is the main application window.
			installerWindow.Show();
		}

		/// <summary>
		/// Empty or whitespace paths become an empty string, which the command handlers treat as
		/// "path not given".
		/// </summary>
		private string ProcessTokens(string input)
		{
			if (string.IsNullOrWhiteSpace(input)) return string.Empty;

			return input.TokenReplacement(Utils.NDIInstallDirToken, Utils.NDIEntryAssemblyLocation)
				.TokenReplacement(Utils.NDITempDirToken, Utils.NDIApplicationTempFolderLongPath)
				.TokenReplacement(Utils.NDIUpdateDirToken, Utils.NDIApplicationUpdateFolder);
		}

		private void ProcessUpdateFile(FileSystemInfo fileInfo)
		{
			SelfUpdateInstructions instructions = SelfUpdateInstructions.DeserializeFromFile(fileInfo.FullName);
			// Serialized before processing so the failure log can show the full file contents.
			string json = instructions?.ToString();

			if (instructions != null)
			{
				try
				{
					// An unsigned file is rejected and, through the finally block, still deleted.
					if (string.IsNullOrEmpty(instructions.Signature))
					{
						throw new MugenException("Signature not provided.");
					}
					// The signature covers the re-serialized, indented command list rather than
					// the raw file text, so signer and reader must serialize the commands
					// identically.
					var jsonData = Encoding.UTF8.GetBytes(instructions.GetCommandsJSON());
					var signature = Convert.FromBase64String(instructions.Signature);

					// Verify the signature is valid with the hard-coded key.
					RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
					rsa.FromXmlString("<RSAKeyValue><Modulus>zHsgV4bgB2Zr240Dp2AqJujuollsXCVVeNSIcfL/k8VX+OjtfDISRVR8aA3l5iimt1CE9OakDtZ0yzj1Znv6m7vgrVX17VufgAFm5YSbjH9dnnJlqSeYx12/A7LuBDr/TtPjakdPPpGVvoLwrZ034vLiRXfIMauUJtm7pzvbcAU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");

					if (!Cyletec.NDI.Utilities.EncryptionUtils.CheckDigitalSignature(signature, jsonData, rsa))
					{
						throw new MugenException("Invalid signature found in command list.");
					}

					// Commands run in file order; a throw stops the remaining commands, while
					// those already applied stay applied.
					for (int i = 0; i < instructions.Commands.Count; i++)
					{
						UpdateCommand command = instructions.Commands[i];
						FileAttributes ndiFileEntryAttributes = FileAttributes.Normal;
						FileAttributes updateFileEntryAttributes = FileAttributes.Normal;

						string processNDIFile = ProcessTokens(command.NDIFileOrDirectoryFullPath);
						string processNewFile = ProcessTokens(command.NewFileOrDirectoryFullPath);

						if (!string.IsNullOrEmpty(processNDIFile))
						{
							// Attributes stay Normal when the path is missing or unreadable, so
							// such paths are handled as files below.
							if (File.Exists(processNDIFile) || FileSystemUtils.DirectoryExists(processNDIFile))
							{
								try
								{
									ndiFileEntryAttributes = File.GetAttributes(processNDIFile);
								}
								catch
								{
								}
							}
						}
						if (!string.IsNullOrEmpty(processNewFile))
						{
							if (File.Exists(processNewFile) || FileSystemUtils.DirectoryExists(processNewFile))
							{
								try
								{
									updateFileEntryAttributes = File.GetAttributes(processNewFile);
								}
								catch
								{
								}
							}
						}

						switch (command.CommandType)
						{
							case UpdateCommandType.Restart:
								// A restart request counts only as the final command, so later
								// commands can never be skipped by it.
								if (i == instructions.Commands.Count - 1)
								{
									restartAfterUpdate = true;
								}
								break;
							case UpdateCommandType.Remove:
							case UpdateCommandType.TryRemove:
								if (!string.IsNullOrEmpty(processNDIFile))
								{
									// A directory equal to or beside the running executable's
									// folder is skipped silently, even for Remove.
									if ((ndiFileEntryAttributes & FileAttributes.Directory) == FileAttributes.Directory)
									{
										// never remove the directory the application is running in.
										bool directoryNotInUse = System.IO.Path.GetDirectoryName(Utils.NDIEntryAssemblyLocation) != System.IO.Path.GetDirectoryName(processNDIFile);
										// Remove throws when deletion fails, while TryRemove
										// tolerates the failure and moves on.
										if (directoryNotInUse && !FileSystemUtils.SafeDirectoryDelete(processNDIFile) && command.CommandType == UpdateCommandType.Remove)
										{
											throw new MugenException(string.Format("Unable to delete directory {0}", command.NDIFileOrDirectoryFullPath));
										}
									}
									else if (!FileSystemUtils.SafeFileDelete(processNDIFile, 1))
									{
										if (command.CommandType == UpdateCommandType.Remove)
										{
											throw new MugenException(string.Format("Unable to delete file {0}", command.NDIFileOrDirectoryFullPath));
										}
									}
								}
								break;
							case UpdateCommandType.Replace:
								if (string.IsNullOrEmpty(processNewFile))
								{
									throw new MugenException("Unable to replace file since NewFileOrDirectoryFullPath was not specified.");
								}

								if ((updateFileEntryAttributes & FileAttributes.Directory) == FileAttributes.Directory)
								{
									// overwrite everything in the dir including sub directories because directory was indicated for replacement.
									FileSystemUtils.SafeDirectoryCopy(processNewFile, processNDIFile, true, true);
								}
								else
								{
									// A missing source file is skipped without error; only a
									// failed copy of an existing file throws.
									if (File.Exists(processNewFile) && !FileSystemUtils.SafeFileCopy(processNewFile, processNDIFile, true))
									{
										throw new MugenException(string.Format("Unable to replace file {0}.", command.NDIFileOrDirectoryFullPath));
									}
								}
								break;
						}
					}
				}
				catch (Exception ex)
				{
					Guid errorId = Guid.NewGuid();
					Logger.Instance.Log(string.Format("Failure executing update file {0}.", fileInfo.FullName), errorId, null, ErrorLevel.Warning);
					Logger.Instance.Log(ex, errorId);
					Logger.Instance.Log("Update file contents :" + json, errorId, null, ErrorLevel.Warning);
				}
				finally
				{
					// The file is deleted whether it succeeded or failed, so a bad update is never
					// retried on the next start.
					fileInfo.Delete();
				}
			}
		}

		private void ExecuteComponentSelfUpdate()
		{
			string updatesDirectory = Utils.NDIApplicationUpdateFolder;
			if (!FileSystemUtils.DirectoryExists(updatesDirectory))
			{
				FileSystemUtils.SafeDirectoryCreate(updatesDirectory);
			}

			try
			{
				DirectoryInfo dirInfo = new DirectoryInfo(updatesDirectory);
				// Sorted by creation time so update files apply in the order they were written.
				var commaFiles = dirInfo.GetFileSystemInfos().OrderBy(f => f.CreationTimeUtc);

				if (commaFiles.Any())
				{
					foreach (var fileEntry in commaFiles.ToList())
					{
						// Only regular files with the exact, case-sensitive ".upd" extension are
						// processed.
						if (!(fileEntry.Exists && (fileEntry.Attributes & FileAttributes.Directory) != FileAttributes.Directory
						  && fileEntry.Extension == ".upd"))
						{
							continue;
						}

						// Process the updates .
						ProcessUpdateFile(fileEntry);
					}
				}
			}
			catch (Exception ex)
			{
				Guid errorId = Guid.NewGuid();
				Logger.Instance.Log("NDI Component Update error.", errorId);
				Logger.Instance.Log(ex, errorId);
			}
		}

		private static void LoadImageUploader(IApplicationContext applicationState)
		{
			string fullName = string.Empty;
			// When the tool is absent, empty path and version are stored so stale values from an
			// earlier run are overwritten.
			fullName = System.IO.Path.Combine(Utils.NDIEntryAssemblyLocation, BIN_RESOURCE_DIR, EMBEDDED_IMGUP_NAME);

			string version = string.Empty;
			if (System.IO.File.Exists(fullName))
			{
				version = FileVersionInfo.GetVersionInfo(fullName).FileVersion;
			}
			else
			{
				fullName = string.Empty;
				version = string.Empty;
			}

			applicationState.Settings.AddOrUpdateSetting(ConfigurationHelpers.DEFAULT_IMGUP_LOCATION_SETTING, fullName);
			applicationState.Settings.AddOrUpdateSetting(ConfigurationHelpers.DEFAULT_IMGUP_VERSION_SETTING, version);
		}

		private static void LoadCafeX(IApplicationContext applicationState)
		{
			string fullName = string.Empty;
			// Same pattern as the image uploader: an absent executable records empty location and
			// version.
			fullName = System.IO.Path.Combine(Utils.NDIEntryAssemblyLocation, BIN_RESOURCE_DIR, EMBEDDED_CAFEX_NAME);

			string version = string.Empty;
			if (System.IO.File.Exists(fullName))
			{
				version = FileVersionInfo.GetVersionInfo(fullName).FileVersion;
			}
			else
			{
				fullName = string.Empty;
				version = string.Empty;
			}

			applicationState.Settings.AddOrUpdateSetting(ConfigurationHelpers.DEFAULT_CAFEX_LOCATION_SETTING, fullName);
			applicationState.Settings.AddOrUpdateSetting(ConfigurationHelpers.DEFAULT_CAFEX_VERSION_SETTING, version);
		}

		void OverrideWithArguments()
		{
			var cmdarg = tempCmndLineParams;

			// With no arguments the login mode is reset and any previous package path is cleared.
			if (cmdarg == null || cmdarg.Count == 0)
			{
				_state.Settings.AddOrUpdateSetting(ConfigurationHelpers.LOGINMODE_SETTINGNAME, false.ToString().ToLowerInvariant());
				_state.Settings.RemoveSetting(ConfigurationHelpers.LOGINMODE_MEGAZARFINSTALL);
				return;
			}
			int argument_count = _state.CommandLineParameters.Count;

			for (int i = 0; i < argument_count; i++)
			{
				string lowcaseargs = tempCmndLineParams[i].ToLowerInvariant();

				// The argument is lowered before the existence check, so the stored path is the
				// lowercase form.
				if (lowcaseargs.EndsWith(".megazarf") && File.Exists(lowcaseargs))
				{
					_state.Settings.AddOrUpdateSetting(ConfigurationHelpers.LOGINMODE_MEGAZARFINSTALL, lowcaseargs);
					continue;
				}
			}
		}

		/// <summary>
		/// Handler that handles all unhandled exceptions.
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="e">Event data.</param>
		void OnAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			if (e == null || e.ExceptionObject == null)
			{
				return;
			}

			Exception exception = e.ExceptionObject as Exception;
			if (exception == null)
			{
				return;
			}

			// User has already been informed
			if (HandlingException) return;

			Guid exceptionID = Guid.NewGuid();
			Logger.Instance.Log(Localization.App_UnhandledExceptionTitle, exceptionID);
			Logger.Instance.Log(exception, exceptionID);

			// Set before shutdown so exceptions raised during cleanup do not trigger a second
			// report.
			HandlingException = true;

			// The popup manager is taken from the container before it is disposed.
			dispatchException(exception);
			// Application has already crashed.  Make sure everything cleans up.
			ShutDownAppState();
			dispatchShutdown(-1);
		}

		void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			if (e == null || e.Exception == null)
			{
				return;
			}

			Guid exceptionID = Guid.NewGuid();
			Logger.Instance.Log(Localization.App_UnhandledExceptionTitle, exceptionID);
			Logger.Instance.Log(e.Exception, exceptionID);

			// Later dispatcher exceptions are still logged but marked handled so they do not tear
			// down the process again.
			if (HandlingException)
			{
				e.Handled = true;
				return;
			}

			HandlingException = true;

			// The popup manager is taken from the container before it is disposed.
			dispatchException(e.Exception);
			// Application has already crashed.  Make sure everything cleans up.
			ShutDownAppState();

			// Then propegate shutdown command.
			dispatchShutdown(-1);
			// Marked handled so WPF does not terminate the process before the shutdown just
			// requested runs.
			e.Handled = true;
		}

		/// <summary>
		/// Async void: the popup is shown without waiting, so the shutdown that follows can run
		/// before the user closes it.
		/// </summary>
		async void dispatchException(Exception e)
		{
			await _services.Resolve<IPopupManager>().ShowError(
					string.Format(Localization.App_UnhandledExceptionText, Logger.Instance.LogFilePath) + "\n\n" + e.Message);
		}

		void dispatchShutdown(int exitCode = 0)
		{
			Action shutdown = new Action(() =>
			{
				this.Shutdown(exitCode);
			});

			// Wait until close
			_UIDispatcher.Invoke(DispatcherPriority.DataBind, shutdown);
		}

		public static bool HandlingException { get; private set; }
	}
}
