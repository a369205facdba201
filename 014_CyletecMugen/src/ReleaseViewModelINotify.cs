/*
 * Wraps one release for data binding and exposes its fields, progress and status as observable
 * properties. Setting IRelease copies the release's fields into backing properties and maps a
 * failed or cancelled status to localized progress text with Progress reset to 0. It then raises
 * change notices for the properties computed from the release. ProgressIndicator is set on its own
 * by the caller and maps each indicator value to localized text; HasPendingActions and
 * InstallationDir are derived from it. IRelease must be set before ProgressIndicator is set to
 * StartedDownload and before StatusMessage is read, because both read the wrapped release.
 */
namespace Cyletec.Mugen
{
    using System;
    using Cyletec.NDI.Utilities;

    /// <summary>
    /// Data context for Installer UI to display installable packages via the PackageControl.
    /// </summary>
    public class ReleaseViewModelINotify : ViewModelBase
    {
        #region Private Members and Accessors
        /// <summary>
        /// The wrapped release, assigned only at the end of the IRelease setter. Until then,
        /// members that read it see the previous release, or null before the first assignment.
        /// </summary>
        private IRelease _originalPkg;

        /// <summary>
        /// Prints the object as a string.
        /// </summary>
        /// <returns>A string representing the object.</returns>
        public override string ToString()
        {
            // String concatenation treats a null DisplayName as empty, so an unset instance prints
            // as ":" followed by the action name.
            return DisplayName + ":" + Action.ToString();
        }

        /// <summary>
        /// Gets the actual Mugen object the view model encapsulates.
        /// </summary>
        /// <value>The actual Mugen object the view model encapsulates.</value>
        public IRelease IRelease
        {
            // Stays null until the setter runs, so StatusMessage and HasStatusMessage throw a
            // NullReferenceException if read first.
            get { return _originalPkg; }

            // Copies fields first, then stores the release, then raises notices for the computed
            // properties. Each copied property raises its own change notice through its setter.
            set
            {
                // A null value throws a NullReferenceException here, before any property or the
                // stored release changes.
                ReleaseId = value.Id;
                // Falls back to the release's own name when it has no family, so Family is only
                // null if both are null.
                Family = value.Family != null ? value.Family.Name : value.Name;

                DisplayVersion = value.DisplayVersion;
                DisplayName = value.DisplayName;
                Software = value.Name;

                Version = value.Version;
                Description = value.Description;
                EULA = value.EULA;
                Size = value.Size;
                Action = value.Action;
                // Starts from a fixed default address and uses the release's DetailsUrl only when
                // Utils.IsUrlValid accepts it, so the Uri constructor below is not handed a string
                // that check rejects.
                Uri details = new Uri("http://www.vendor.example");
                if (Utils.IsUrlValid(value.DetailsUrl))
                {
                    details = new Uri(value.DetailsUrl);
                }

                // Uri.ToString returns the canonical form, so a host-only address comes back with
                // a trailing slash.
                Details = details.ToString();

                // The four failure or cancel statuses each set their own localized text and force
                // Progress to 0. Any other status copies value.Progress and leaves ProgressText as
                // it was. ProgressIndicator is not changed here, so HasPendingActions may still
                // reflect an earlier indicator.
                if (value.Status == ReleaseInstallationStatus.DownloadingFailed)
                {
                    ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ProgressDownloadFailed;
                    Progress = 0;
                }
                else if (value.Status == ReleaseInstallationStatus.InstallingFailed)
                {
                    ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ProgressInstallFailed;
                    Progress = 0;
                }
                else if (value.Status == ReleaseInstallationStatus.Cancelled)
                {
                    ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ProgressCancelled;
                    Progress = 0;
                }
                else if (value.Status == ReleaseInstallationStatus.PrecheckFailed)
                {
                    ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ProgressPrecheckFailed;
                    Progress = 0;
                }
                else
                    Progress = value.Progress;

                // Must come before the notices below, because StatusMessage reads through the
                // IRelease getter, which returns this field.
                _originalPkg = value;

                // These three are computed rather than stored, so no setter raises them. Listeners
                // re-read them only because of these explicit calls.
                OnPropertyChanged("HasStatusMessage");
                OnPropertyChanged("StatusMessage");

                OnPropertyChanged("HasPendingActions");
            }
        }
        #endregion

        #region Accessors
        private ReleaseProgressIndicator _ProgressIndicator;
        /// <summary>
        /// Gets or sets the setup status.  Informs the user of the current installation status.
        /// </summary>
        /// <value>The setup status.</value>
        public ReleaseProgressIndicator ProgressIndicator
        {
            get
            {
                return _ProgressIndicator;
            }
            set
            {
                // Stored before the switch and the notices, so HasPendingActions and
                // InstallationDir read the new value when the view re-queries them.
                _ProgressIndicator = value;

                // Each listed indicator maps to exactly one localized string. A value with no case
                // here leaves ProgressText unchanged.
                switch (value)
                {
                    case ReleaseProgressIndicator.Cancelled:
                        ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ProgressCancelled;
                        break;
                    case ReleaseProgressIndicator.CompletedPostInstall:
                        ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ProgressPostInstallCompleted;
                        break;
                    case ReleaseProgressIndicator.CompletedInstall:
                        ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ProgressInstallCompleted;
                        break;
                    case ReleaseProgressIndicator.CompletionUninstall:
                        ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ProgressUninstallCompleted;
                        break;
                    case ReleaseProgressIndicator.DownloadingFailed:
                        ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ProgressDownloadFailed;
                        break;
                    case ReleaseProgressIndicator.DownloadingCompleted:
                        ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ProgressDownloadCompleted;
                        break;
                    case ReleaseProgressIndicator.StartedDownload:
                        // Reads byte counts from the wrapped release, so the release must already
                        // be set. The text is built once per assignment, so the shown counts only
                        // advance when the indicator is assigned again, even with the same value.
                        // For example, the downloading prefix is followed by the converted
                        // transferred count, a slash and the converted total.
                        string dl = Utils.SizeConverter(_originalPkg.BytesTransferred, false);
                        string total = Utils.SizeConverter(_originalPkg.TotalSizeInBytesToDownload, false);
                        ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ProgressDownloading + dl + "/" + total;
                        break;
                    case ReleaseProgressIndicator.InstallingFailed:
                        ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ProgressInstallFailed;
                        break;
                    case ReleaseProgressIndicator.StartedInstall:
                        ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ProgressInstalling;
                        break;
                    case ReleaseProgressIndicator.UninstallFailed:
                        ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ProgressUninstallFailed;
                        break;
                    case ReleaseProgressIndicator.StartedUninstall:
                        ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ProgressUninstalling;
                        break;
                    case ReleaseProgressIndicator.RunningPostInstall:
                        ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ProgressPostInstall;
                        break;
                    case ReleaseProgressIndicator.PostInstallFailed:
                        ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ProgressPostInstallFailed;
                        break;
                    case ReleaseProgressIndicator.PrecheckFailed:
                        ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ProgressPrecheckFailed;
                        break;
                    case ReleaseProgressIndicator.StartedRollback:
                        ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ProgressRollingBack;
                        break;
                    case ReleaseProgressIndicator.None:
                        ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ProgressWaiting;
                        break;
                    case ReleaseProgressIndicator.Exported:
                        ProgressText = Cyletec.Mugen.Localization.InstallerViewModel_ExportCompleted;
                        break;
                }

                // Raised here because HasPendingActions depends only on the indicator. The
                // IRelease setter raises it too.
                OnPropertyChanged("ProgressIndicator");
                OnPropertyChanged("HasPendingActions");
            }
        }

        /// <summary>
        /// Determines whether this release has pending actions.
        /// </summary>
        /// <value><c>true</c> if this instance has pending actions; otherwise, <c>false</c>.</value>
        public bool HasPendingActions
        {
            get
            {
                // Pending means not in a finished or failed state. None, StartedDownload,
                // DownloadingCompleted, StartedInstall, RunningPostInstall, StartedUninstall,
                // StartedRollback and Exported all count as pending. For example, an indicator of
                // DownloadingFailed yields false, while Exported yields true.
                return ProgressIndicator != ReleaseProgressIndicator.CompletedInstall &&
                    ProgressIndicator != ReleaseProgressIndicator.CompletionUninstall &&
                    ProgressIndicator != ReleaseProgressIndicator.InstallingFailed && 
                    ProgressIndicator != ReleaseProgressIndicator.DownloadingFailed &&
                    ProgressIndicator != ReleaseProgressIndicator.UninstallFailed &&
                    ProgressIndicator != ReleaseProgressIndicator.Cancelled  && 
                    ProgressIndicator != ReleaseProgressIndicator.PrecheckFailed &&
                    ProgressIndicator != ReleaseProgressIndicator.CompletedPostInstall &&
                    ProgressIndicator != ReleaseProgressIndicator.PostInstallFailed;
            }
        }

        /// <summary>
        /// Gets the release's MessageStatus.
        /// </summary>
        /// <value>The release's MessageStatus.</value>
        public string StatusMessage
        {
            get
            {
                // Goes through the IRelease property rather than the field, so it fails with a
                // NullReferenceException if no release has been assigned.
                return IRelease.StatusMessage;
            }
        }

        /// <summary>
        /// true if StatusMessage is not empty.
        /// </summary>
        public bool HasStatusMessage
        {
            get
            {
                // Both a null and an empty message count as having no message.
                return !string.IsNullOrEmpty(StatusMessage);
            }
        }
        #endregion

        #region Status Text Strings For Binding
        /// <summary>
        /// Unlike most properties here, Order is not copied from the release in the IRelease
        /// setter. It only changes when a caller sets it.
        /// </summary>
        private int _Order;
        /// <summary>
        /// Gets or sets the order.
        /// </summary>
        /// <value>The order.</value>
        public int Order
        {
            get
            {
                return _Order;
            }
            set
            {
                _Order = value;
                OnPropertyChanged("Order");
            }
        }

        /// <summary>
        /// Gets the install dir.
        /// </summary>
        /// <value>The install dir.</value>
        public string InstallationDir
        {
            get
            {
                // Short-circuits, so IsGlobal is read only after a completed install. Any other
                // indicator, or a global release, yields an empty string rather than null.
                if (ProgressIndicator == ReleaseProgressIndicator.CompletedInstall && !_originalPkg.IsGlobal)
                {
                    return _originalPkg.InstallDirectory;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        private string _ProgressText;
        /// <summary>
        /// Gets or sets the progress text.
        /// </summary>
        /// <value>The progress text.</value>
        public string ProgressText
        {
            get
            {
                return _ProgressText;
            }
            // Raises a notice on every assignment, even when the text is unchanged, as every
            // setter in this class does.
            set
            {
                _ProgressText = value;
                OnPropertyChanged("ProgressText");
            }
        }

        private string _Description;
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
                OnPropertyChanged("Description");
            }
        }

        private string _EULA;
        /// <summary>
        /// Gets or sets the eula.
        /// </summary>
        /// <value>The eula.</value>
        public string EULA
        {
            get
            {
                return _EULA;
            }
            set
            {
                _EULA = value;
                OnPropertyChanged("EULA");
            }
        }

        /// <summary>
        /// Unsigned, so it cannot go negative. The IRelease setter writes 0 for failed or cancelled
        /// statuses and otherwise copies the release's own progress value.
        /// </summary>
        private uint _Progress;
        /// <summary>
        /// The percentage of the package's installation. Use for download progress bar.
        /// </summary>
        /// <value>The progress.</value>
        public uint Progress
        {
            get
            {
                return _Progress;
            }
            set
            {
                _Progress = value;
                OnPropertyChanged("Progress");
            }
        }

        private System.Guid _PackageId;
        /// <summary>
        /// Gets or sets the package id.
        /// </summary>
        /// <value>The package id.</value>
        public System.Guid ReleaseId
        {
            get
            {
                return _PackageId;
            }
            set
            {
                _PackageId = value;
                OnPropertyChanged("PackageId");
            }
        }

        private string _PackageGroup;
        /// <summary>
        /// Gets or sets the package group.
        /// </summary>
        /// <value>The package group.</value>
        public string Family
        {
            get
            {
                return _PackageGroup;
            }
            set
            {
                _PackageGroup = value;
                OnPropertyChanged("PackageGroup");
            }
        }

        private string _Details;
        /// <summary>
        /// Gets or sets the details.
        /// </summary>
        /// <value>The details.</value>
        public string Details
        {
            get
            {
                return _Details;
            }
            set
            {
                _Details = value;
                OnPropertyChanged("Details");
            }
        }

        private InstallerAction _Action;
        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        /// <value>The action.</value>
        public InstallerAction Action
        {
            get
            {
                return _Action;
            }
            set
            {
                _Action = value;
                OnPropertyChanged("Action");
            }
        }

        private string _Software;
        /// <summary>
        /// Gets or sets the software.
        /// </summary>
        /// <value>The software.</value>
        public string Software
        {
            get
            {
                return _Software;
            }
            set
            {
                _Software = value;
                OnPropertyChanged("Software");
            }
        }

        private string _Version;
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version
        {
            get
            {
                return _Version;
            }
            set
            {
                _Version = value;
                OnPropertyChanged("Version");
            }
        }
        private string _DisplayVersion;
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public string DisplayVersion
        {
            get
            {
                return _DisplayVersion;
            }
            set
            {
                _DisplayVersion = value;
                OnPropertyChanged("DisplayVersion");
            }
        }

        private string _Size;
        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        public string Size
        {
            get
            {
                return _Size;
            }
            set
            {
                _Size = value;
                OnPropertyChanged("Size");
            }
        }


        #endregion
    }
}
