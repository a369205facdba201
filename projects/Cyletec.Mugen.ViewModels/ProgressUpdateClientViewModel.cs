/*
 * Runs the client update as a wizard page and shows its progress. Entering the page resets the
 * progress display and calls the current session's update service with a new cancellation token.
 * The view model passes itself as the progress sink. On success it shuts the application down with
 * code 0. On failure it shows an error and exits with -1. The cancel button and the page's own run
 * share the cancellation token source, and Completed gates both navigation and the Button0
 * command.
 */
using Cyletec.NDI.Infrastructure.Downloads;
using Cyletec.NDI.UI.Dialogs;
using System;
using System.Threading;
using System.Windows;

namespace Cyletec.Mugen
{
	/// <summary>
	/// View model for showing progress of the client update operation.
	/// </summary>
	public class ProgressUpdateClientViewModel : ProgressControlViewModel, System.IProgress<DownloadProgress>
	{
		/// <summary>
		/// Exit codes passed to QuitApp: 0 after the update returns, -1 after it throws.
		/// </summary>
		private const int SUCCESS_CODE = 0;
		private const int ERROR_CODE = -1;
		private readonly ISessionManager _sessionManager;
#pragma warning disable CS8618
		/// <summary>
		/// Stays null until OnNodeEntered starts an update, which keeps the cancel command
		/// disabled.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource;
#pragma warning restore CS8618

		/// <summary>
		/// Create the view model.
		/// </summary>
		public ProgressUpdateClientViewModel(ISessionManager sessionManager)
		{
			_sessionManager = sessionManager;

			Button2Text = Localization.InstallerViewModel_Cancel;

			Button0Visibility = Visibility.Hidden;
			Button1Visibility = Visibility.Hidden;
			Button2Visibility = Visibility.Visible;

			// Cancel sets Cancelled, signals the token and navigates back; the command is enabled
			// only while an update is running and not yet cancelled.
			Button2Command = new RelayCommand(() =>
			{
				Cancelled = true;
				cancelUpdateProcess();
				ParentStateMachine.TryGoPreviousAsync();
			}, canCancelDeleteProcess);

			// The constructor hides Button0, and its command is enabled only once Completed is
			// true.
			Button0Command = new RelayCommand(() =>
			{
				Cancelled = false;
				ParentStateMachine.TryGoPreviousAsync();
			}, () => Completed);
		}

		/// <summary>
		/// Can navigate backward.
		/// </summary>
		public override bool CanGoPrevious
		{
			get { return Completed; }
		}

		/// <summary>
		/// Can navigate forward.
		/// </summary>
		public override bool CanGoNext
		{
			get { return Completed; }
		}

		public override string ViewTypeName => "Cyletec.Mugen.ProgressControl";

		public override async void OnNodeEntered(WizardDirection direction)
		{
			base.OnNodeEntered(direction);
			// Cleared first so a re-entered page does not enable cancel with an earlier run's
			// token.
			_cancellationTokenSource = null;
			ProgressControlDescription = string.Empty;
			ProgressControlBarValue = 0;
			ProgressControlBarVisible = true;
			Completed = false;

			ProgressControlHeader = Localization.InstallerViewModel_ClientUpdateHeader;
			ProgressControlDescription = string.Format(Localization.InstallerViewModel_DownloadingClientUpdate);

			try
			{
				_cancellationTokenSource = new CancellationTokenSource();
				// Passing this as the IProgress sink routes download updates to
				// Report(DownloadProgress).
				await _sessionManager.Current.Get<IAppUpdateServices>().UpdateAppAsync(_cancellationTokenSource.Token, this);

				Completed = true;
				QuitApp(SUCCESS_CODE);
			}
			catch (OperationCanceledException) when (_cancellationTokenSource?.IsCancellationRequested == true)
			{
				// The cancel button has already navigated back.
				Completed = true;
			}
			catch (Exception)
			{
				// Covers any failure other than a cancellation this token requested; the message
				// includes the manifest's UpdateUrl.
				ShowError();
				Completed = true;
				QuitApp(ERROR_CODE);
			}
		}

		private void ShowError()
		{
			var url = _sessionManager.Current.GetManifest().UpdateUrl;
			PopupManager.ShowError(string.Format(Localization.InstallerViewModel_UnableToUpdateClient,url));
		}

		private void QuitApp(int returnCode)
		{
			// Recorded on AppContext and flagged as shutting down before WPF shutdown is
			// requested.
			AppContext.ApplicationReturnCode = returnCode;
			AppContext.IsShuttingDown = true;
			Application.Current.Shutdown(returnCode);
		}

		private void cancelUpdateProcess()
		{
			_cancellationTokenSource?.Cancel();
			Completed = true;
		}

		private bool canCancelDeleteProcess()
		{
			// True only between creating the token and cancelling it.
			return ((_cancellationTokenSource != null) && (!_cancellationTokenSource.IsCancellationRequested));
		}

		public void Report(long value)
		{
			ProgressControlBarValue = value; ;
		}

		public void Report(DownloadProgress progress)
		{
			// Assigns only on change; for example, repeated 42% reports leave the bound value
			// untouched.
			if (ProgressControlBarValue != progress.PercentComplete)
				ProgressControlBarValue = progress.PercentComplete;
		}
	}
}
