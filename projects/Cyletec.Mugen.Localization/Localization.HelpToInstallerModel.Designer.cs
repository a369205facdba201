namespace Cyletec.Mugen {
    public partial class Localization {

        /// <summary>
        ///   Gets a help document
        /// </summary>
        public static string HelpAboutCommandBlocks {
            get {
                return ResourceManager.GetString("HelpAboutCommandBlocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets a help document
        /// </summary>
        public static string HelpAboutGS {
            get {
                return ResourceManager.GetString("HelpAboutGS", resourceCulture);
            }
        }

        /// <summary>
        ///   Gets a help document
        /// </summary>
        public static string HelpAboutInteractiveMode {
            get {
                return ResourceManager.GetString("HelpAboutInteractiveMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets a help document
        /// </summary>
        public static string HelpAboutManifest {
            get {
                return ResourceManager.GetString("HelpAboutManifest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets a help document
        /// </summary>
        public static string HelpAboutOutput {
            get {
                return ResourceManager.GetString("HelpAboutOutput", resourceCulture);
            }
        }

        /// <summary>
        ///   Gets a help document
        /// </summary>
        public static string HelpAboutQE {
            get {
                return ResourceManager.GetString("HelpAboutQE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets a help document
        /// </summary>
        public static string HelpAboutQTS {
            get {
                return ResourceManager.GetString("HelpAboutQTS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets a help document
        /// </summary>
        public static string HelpGlossary {
            get {
                return ResourceManager.GetString("HelpGlossary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets a help document
        /// </summary>
        public static string HelpIntro {
            get {
                return ResourceManager.GetString("HelpIntro", resourceCulture);
            }
        }
        
        public static string HWPlugins_DeviceAlreadyHasPlugin {
            get {
                return ResourceManager.GetString("HWPlugins_DeviceAlreadyHasPlugin", resourceCulture);
            }
        }

        public static string HWPlugins_UINotReceived {
            get {
                return ResourceManager.GetString("HWPlugins_UINotReceived", resourceCulture);
            }
        }
        
        public static string InsatllerModel_RenameBusyDescription {
            get {
                return ResourceManager.GetString("InsatllerModel_RenameBusyDescription", resourceCulture);
            }
        }
        
        public static string InstallationSequence_InstallError {
            get {
                return ResourceManager.GetString("InstallationSequence_InstallError", resourceCulture);
            }
        }
        
        public static string InstallationSequence_ManifestError {
            get {
                return ResourceManager.GetString("InstallationSequence_ManifestError", resourceCulture);
            }
        }

        public static string InstallationSequence_SerializationError {
            get {
                return ResourceManager.GetString("InstallationSequence_SerializationError", resourceCulture);
            }
        }
        
        public static string Installer_CantUninstallWithoutRollbackOrTracking {
            get {
                return ResourceManager.GetString("Installer_CantUninstallWithoutRollbackOrTracking", resourceCulture);
            }
        }
        
        public static string Installer_Delete_Calculating_Files {
            get {
                return ResourceManager.GetString("Installer_Delete_Calculating_Files", resourceCulture);
            }
        }

        public static string Installer_EnvironmentSynchronized {
            get {
                return ResourceManager.GetString("Installer_EnvironmentSynchronized", resourceCulture);
            }
        }
        
        public static string Installer_ErrorExtractingCorruptZarf {
            get {
                return ResourceManager.GetString("Installer_ErrorExtractingCorruptZarf", resourceCulture);
            }
        }
        
        public static string Installer_ErrorOpInProgress {
            get {
                return ResourceManager.GetString("Installer_ErrorOpInProgress", resourceCulture);
            }
        }
        
        public static string Installer_InstallerFailed {
            get {
                return ResourceManager.GetString("Installer_InstallerFailed", resourceCulture);
            }
        }

        public static string Installer_InstallPathTooLong {
            get {
                return ResourceManager.GetString("Installer_InstallPathTooLong", resourceCulture);
            }
        }

        public static string Installer_InvalidEnvironmentsDescription {
            get {
                return ResourceManager.GetString("Installer_InvalidEnvironmentsDescription", resourceCulture);
            }
        }

        public static string Installer_InvalidEnvironmentsTitle {
            get {
                return ResourceManager.GetString("Installer_InvalidEnvironmentsTitle", resourceCulture);
            }
        }
        
        public static string Installer_InvalidZarf {
            get {
                return ResourceManager.GetString("Installer_InvalidZarf", resourceCulture);
            }
        }
        
        public static string Installer_LegacyDirException {
            get {
                return ResourceManager.GetString("Installer_LegacyDirException", resourceCulture);
            }
        }
        
        public static string Installer_LegacyException {
            get {
                return ResourceManager.GetString("Installer_LegacyException", resourceCulture);
            }
        }
        
        public static string Installer_NoInstallRoot {
            get {
                return ResourceManager.GetString("Installer_NoInstallRoot", resourceCulture);
            }
        }
        
        public static string Installer_NoPiecePackage {
            get {
                return ResourceManager.GetString("Installer_NoPiecePackage", resourceCulture);
            }
        }

        public static string Installer_NoSourceLocation {
            get {
                return ResourceManager.GetString("Installer_NoSourceLocation", resourceCulture);
            }
        }

        public static string Installer_NoTempStorage {
            get {
                return ResourceManager.GetString("Installer_NoTempStorage", resourceCulture);
            }
        }

        public static string Installer_PostInstallFailed {
            get {
                return ResourceManager.GetString("Installer_PostInstallFailed", resourceCulture);
            }
        }

        public static string Installer_PreCheckFailed {
            get {
                return ResourceManager.GetString("Installer_PreCheckFailed", resourceCulture);
            }
        }

        public static string Installer_RollbackFailedFiles {
            get {
                return ResourceManager.GetString("Installer_RollbackFailedFiles", resourceCulture);
            }
        }

        public static string Installer_SourceDirDoesNotExist {
            get {
                return ResourceManager.GetString("Installer_SourceDirDoesNotExist", resourceCulture);
            }
        }
        
        public static string Installer_SourceDirNotFound {
            get {
                return ResourceManager.GetString("Installer_SourceDirNotFound", resourceCulture);
            }
        }
        
        public static string Installer_TrackerDoesNotExist {
            get {
                return ResourceManager.GetString("Installer_TrackerDoesNotExist", resourceCulture);
            }
        }
        
        public static string Installer_TrackerFileCorrupted {
            get {
                return ResourceManager.GetString("Installer_TrackerFileCorrupted", resourceCulture);
            }
        }
        
        public static string Installer_TrackerMigrationBusyDescription {
            get {
                return ResourceManager.GetString("Installer_TrackerMigrationBusyDescription", resourceCulture);
            }
        }
        
        public static string Installer_TrackerMigrationBusyTitle {
            get {
                return ResourceManager.GetString("Installer_TrackerMigrationBusyTitle", resourceCulture);
            }
        }
        
        public static string Installer_TrackerMigrationFailed {
            get {
                return ResourceManager.GetString("Installer_TrackerMigrationFailed", resourceCulture);
            }
        }
        
        public static string Installer_TrackerMigrationWarningMessage {
            get {
                return ResourceManager.GetString("Installer_TrackerMigrationWarningMessage", resourceCulture);
            }
        }
        
        public static string Installer_UnableToBackupPackageFile {
            get {
                return ResourceManager.GetString("Installer_UnableToBackupPackageFile", resourceCulture);
            }
        }
        
        public static string Installer_UnableToCreateNDIFolder {
            get {
                return ResourceManager.GetString("Installer_UnableToCreateNDIFolder", resourceCulture);
            }
        }
        
        public static string Installer_UnableToFindExtractedZarf {
            get {
                return ResourceManager.GetString("Installer_UnableToFindExtractedZarf", resourceCulture);
            }
        }
        
        public static string Installer_ZarfException {
            get {
                return ResourceManager.GetString("Installer_ZarfException", resourceCulture);
            }
        }
        
        public static string Installer_ZarfNotCachedForUninstall {
            get {
                return ResourceManager.GetString("Installer_ZarfNotCachedForUninstall", resourceCulture);
            }
        }
        
        public static string InstallerAction_All_Install {
            get {
                return ResourceManager.GetString("InstallerAction_All_Install", resourceCulture);
            }
        }
        
        public static string InstallerAction_All_MixedActions {
            get {
                return ResourceManager.GetString("InstallerAction_All_MixedActions", resourceCulture);
            }
        }
        
        public static string InstallerAction_All_NoAction {
            get {
                return ResourceManager.GetString("InstallerAction_All_NoAction", resourceCulture);
            }
        }
        
        public static string InstallerAction_All_Reinstall {
            get {
                return ResourceManager.GetString("InstallerAction_All_Reinstall", resourceCulture);
            }
        }
        
        public static string InstallerAction_All_Uninstall {
            get {
                return ResourceManager.GetString("InstallerAction_All_Uninstall", resourceCulture);
            }
        }
        
        public static string InstallerAction_All_Update {
            get {
                return ResourceManager.GetString("InstallerAction_All_Update", resourceCulture);
            }
        }
        
        public static string InstallerAction_CompatibilityOptions {
            get {
                return ResourceManager.GetString("InstallerAction_CompatibilityOptions", resourceCulture);
            }
        }
        
        public static string InstallerAction_Copy_Info {
            get {
                return ResourceManager.GetString("InstallerAction_Copy_Info", resourceCulture);
            }
        }
        
        public static string InstallerAction_Dependency {
            get {
                return ResourceManager.GetString("InstallerAction_Dependency", resourceCulture);
            }
        }
        
        public static string InstallerAction_Error {
            get {
                return ResourceManager.GetString("InstallerAction_Error", resourceCulture);
            }
        }
        
        public static string InstallerAction_Install {
            get {
                return ResourceManager.GetString("InstallerAction_Install", resourceCulture);
            }
        }
        
        public static string InstallerAction_NoAction {
            get {
                return ResourceManager.GetString("InstallerAction_NoAction", resourceCulture);
            }
        }
        
        public static string InstallerAction_Reinstall {
            get {
                return ResourceManager.GetString("InstallerAction_Reinstall", resourceCulture);
            }
        }
        
        public static string InstallerAction_Uninstall {
            get {
                return ResourceManager.GetString("InstallerAction_Uninstall", resourceCulture);
            }
        }
        
        public static string InstallerAction_Unknown {
            get {
                return ResourceManager.GetString("InstallerAction_Unknown", resourceCulture);
            }
        }
        
        public static string InstallerAction_Update {
            get {
                return ResourceManager.GetString("InstallerAction_Update", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_ApplicationTabHeader {
            get {
                return ResourceManager.GetString("InstallerDesktopView_ApplicationTabHeader", resourceCulture);
            }
        }

        public static string InstallerDesktopView_ColumnHeader_VersionSuffix {
            get {
                return ResourceManager.GetString("InstallerDesktopView_ColumnHeader_VersionSuffix", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_ConfirmExit {
            get {
                return ResourceManager.GetString("InstallerDesktopView_ConfirmExit", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_CouldNotOpenFileLocation {
            get {
                return ResourceManager.GetString("InstallerDesktopView_CouldNotOpenFileLocation", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_DefaultInstallDir {
            get {
                return ResourceManager.GetString("InstallerDesktopView_DefaultInstallDir", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_DependenciesDescription {
            get {
                return ResourceManager.GetString("InstallerDesktopView_DependenciesDescription", resourceCulture);
            }
        }

        public static string InstallerDesktopView_DescriptionUnavailable {
            get {
                return ResourceManager.GetString("InstallerDesktopView_DescriptionUnavailable", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_Error {
            get {
                return ResourceManager.GetString("InstallerDesktopView_Error", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_ExitBadEnvironmentWarning {
            get {
                return ResourceManager.GetString("InstallerDesktopView_ExitBadEnvironmentWarning", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_ExitDeleteEnvironmentWarning {
            get {
                return ResourceManager.GetString("InstallerDesktopView_ExitDeleteEnvironmentWarning", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_ExitFromTray {
            get {
                return ResourceManager.GetString("InstallerDesktopView_ExitFromTray", resourceCulture);
            }
        }

        public static string InstallerDesktopView_HardwareTabDescripton {
            get {
                return ResourceManager.GetString("InstallerDesktopView_HardwareTabDescripton", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_HardwareTabHeader {
            get {
                return ResourceManager.GetString("InstallerDesktopView_HardwareTabHeader", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_IncompatibleVersion {
            get {
                return ResourceManager.GetString("InstallerDesktopView_IncompatibleVersion", resourceCulture);
            }
        }

        public static string InstallerDesktopView_Install {
            get {
                return ResourceManager.GetString("InstallerDesktopView_Install", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_InstallerTabDescription {
            get {
                return ResourceManager.GetString("InstallerDesktopView_InstallerTabDescription", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_InstallerTabHeader {
            get {
                return ResourceManager.GetString("InstallerDesktopView_InstallerTabHeader", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_InvalidCreds {
            get {
                return ResourceManager.GetString("InstallerDesktopView_InvalidCreds", resourceCulture);
            }
        }

        public static string InstallerDesktopView_ManageNDIFromTray {
            get {
                return ResourceManager.GetString("InstallerDesktopView_ManageNDIFromTray", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_NDIStillRunning {
            get {
                return ResourceManager.GetString("InstallerDesktopView_NDIStillRunning", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_NoAction {
            get {
                return ResourceManager.GetString("InstallerDesktopView_NoAction", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_NoModulesToLoad {
            get {
                return ResourceManager.GetString("InstallerDesktopView_NoModulesToLoad", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_NoNetwork {
            get {
                return ResourceManager.GetString("InstallerDesktopView_NoNetwork", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_NoPackagesCompatibleWithExperienceAndVersion {
            get {
                return ResourceManager.GetString("InstallerDesktopView_NoPackagesCompatibleWithExperienceAndVersion", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_NoPackagesToSelect {
            get {
                return ResourceManager.GetString("InstallerDesktopView_NoPackagesToSelect", resourceCulture);
            }
        }

        public static string InstallerDesktopView_OpenFromTray {
            get {
                return ResourceManager.GetString("InstallerDesktopView_OpenFromTray", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_OpenSettings {
            get {
                return ResourceManager.GetString("InstallerDesktopView_OpenSettings", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_Reinstall {
            get {
                return ResourceManager.GetString("InstallerDesktopView_Reinstall", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_Repair {
            get {
                return ResourceManager.GetString("InstallerDesktopView_Repair", resourceCulture);
            }
        }

        public static string InstallerDesktopView_Rollback {
            get {
                return ResourceManager.GetString("InstallerDesktopView_Rollback", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_RollbackEx {
            get {
                return ResourceManager.GetString("InstallerDesktopView_RollbackEx", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_Save {
            get {
                return ResourceManager.GetString("InstallerDesktopView_Save", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_ServerFailed {
            get {
                return ResourceManager.GetString("InstallerDesktopView_ServerFailed", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_SettingsScreenIsDisabled {
            get {
                return ResourceManager.GetString("InstallerDesktopView_SettingsScreenIsDisabled", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_UnableToOpenDocs {
            get {
                return ResourceManager.GetString("InstallerDesktopView_UnableToOpenDocs", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_UnableToSetCookieSandbox {
            get {
                return ResourceManager.GetString("InstallerDesktopView_UnableToSetCookieSandbox", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_UnavailablePackage {
            get {
                return ResourceManager.GetString("InstallerDesktopView_UnavailablePackage", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_Uninstall {
            get {
                return ResourceManager.GetString("InstallerDesktopView_Uninstall", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_Unknown {
            get {
                return ResourceManager.GetString("InstallerDesktopView_Unknown", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_UpdateTabHeader {
            get {
                return ResourceManager.GetString("InstallerDesktopView_UpdateTabHeader", resourceCulture);
            }
        }
        
        public static string InstallerDesktopView_UseCachedManifest {
            get {
                return ResourceManager.GetString("InstallerDesktopView_UseCachedManifest", resourceCulture);
            }
        }
        
        public static string InstallerModel_AcctMgrNotFound {
            get {
                return ResourceManager.GetString("InstallerModel_AcctMgrNotFound", resourceCulture);
            }
        }
        
        public static string InstallerModel_AnotherRequestInProgress {
            get {
                return ResourceManager.GetString("InstallerModel_AnotherRequestInProgress", resourceCulture);
            }
        }
        
        public static string InstallerModel_BadAppDir {
            get {
                return ResourceManager.GetString("InstallerModel_BadAppDir", resourceCulture);
            }
        }
        
        public static string InstallerModel_BadDependencyType {
            get {
                return ResourceManager.GetString("InstallerModel_BadDependencyType", resourceCulture);
            }
        }
        
        public static string InstallerModel_CancelledBadDependencies {
            get {
                return ResourceManager.GetString("InstallerModel_CancelledBadDependencies", resourceCulture);
            }
        }

        public static string InstallerModel_CancellingOperation {
            get {
                return ResourceManager.GetString("InstallerModel_CancellingOperation", resourceCulture);
            }
        }
        
        public static string InstallerModel_CantValidateManifest {
            get {
                return ResourceManager.GetString("InstallerModel_CantValidateManifest", resourceCulture);
            }
        }
        
        public static string InstallerModel_CopyEnvironmentDefaultMessage {
            get {
                return ResourceManager.GetString("InstallerModel_CopyEnvironmentDefaultMessage", resourceCulture);
            }
        }
        
        public static string InstallerModel_CorruptedMegaZarf {
            get {
                return ResourceManager.GetString("InstallerModel_CorruptedMegaZarf", resourceCulture);
            }
        }
        
        public static string InstallerModel_CouldNotDetermineADependency {
            get {
                return ResourceManager.GetString("InstallerModel_CouldNotDetermineADependency", resourceCulture);
            }
        }
        
        public static string InstallerModel_CouldNotRecord {
            get {
                return ResourceManager.GetString("InstallerModel_CouldNotRecord", resourceCulture);
            }
        }
        
        public static string InstallerModel_DataErrorException {
            get {
                return ResourceManager.GetString("InstallerModel_DataErrorException", resourceCulture);
            }
        }

        public static string InstallerModel_DeleteEnvironmentDefaultMessage {
            get {
                return ResourceManager.GetString("InstallerModel_DeleteEnvironmentDefaultMessage", resourceCulture);
            }
        }
        
        public static string InstallerModel_DownloaderCancelled {
            get {
                return ResourceManager.GetString("InstallerModel_DownloaderCancelled", resourceCulture);
            }
        }
        
        public static string InstallerModel_DownloaderCancelledAuthRequired {
            get {
                return ResourceManager.GetString("InstallerModel_DownloaderCancelledAuthRequired", resourceCulture);
            }
        }
        
        public static string InstallerModel_DownloaderCompleted {
            get {
                return ResourceManager.GetString("InstallerModel_DownloaderCompleted", resourceCulture);
            }
        }
        
        public static string InstallerModel_DownloaderErrors {
            get {
                return ResourceManager.GetString("InstallerModel_DownloaderErrors", resourceCulture);
            }
        }
        
        public static string InstallerModel_DownloaderFileNotFound {
            get {
                return ResourceManager.GetString("InstallerModel_DownloaderFileNotFound", resourceCulture);
            }
        }
        
        public static string InstallerModel_DownloaderNotFound {
            get {
                return ResourceManager.GetString("InstallerModel_DownloaderNotFound", resourceCulture);
            }
        }
        
        public static string InstallerModel_DownloaderSizeMismatch {
            get {
                return ResourceManager.GetString("InstallerModel_DownloaderSizeMismatch", resourceCulture);
            }
        }
        
        public static string InstallerModel_EnvironmentMissingDeletePrompt {
            get {
                return ResourceManager.GetString("InstallerModel_EnvironmentMissingDeletePrompt", resourceCulture);
            }
        }
        
        public static string InstallerModel_EnvironmentMissingRecoveryPrompt {
            get {
                return ResourceManager.GetString("InstallerModel_EnvironmentMissingRecoveryPrompt", resourceCulture);
            }
        }
        
        public static string InstallerModel_EnvironmentMissingTitle {
            get {
                return ResourceManager.GetString("InstallerModel_EnvironmentMissingTitle", resourceCulture);
            }
        }
        
        public static string InstallerModel_EnvironmentNotFound {
            get {
                return ResourceManager.GetString("InstallerModel_EnvironmentNotFound", resourceCulture);
            }
        }
        
        public static string InstallerModel_EnvironmentNotSet {
            get {
                return ResourceManager.GetString("InstallerModel_EnvironmentNotSet", resourceCulture);
            }
        }
        
        public static string InstallerModel_ErrorUpgradingClient {
            get {
                return ResourceManager.GetString("InstallerModel_ErrorUpgradingClient", resourceCulture);
            }
        }

        public static string InstallerModel_FailedGetLocalManifest {
            get {
                return ResourceManager.GetString("InstallerModel_FailedGetLocalManifest", resourceCulture);
            }
        }
        
        public static string InstallerModel_GetManifestAuthError {
            get {
                return ResourceManager.GetString("InstallerModel_GetManifestAuthError", resourceCulture);
            }
        }
        
        public static string InstallerModel_GetManifestCancelled {
            get {
                return ResourceManager.GetString("InstallerModel_GetManifestCancelled", resourceCulture);
            }
        }
        
        public static string InstallerModel_GetManifestCompleted {
            get {
                return ResourceManager.GetString("InstallerModel_GetManifestCompleted", resourceCulture);
            }
        }
        
        public static string InstallerModel_GetManifestError {
            get {
                return ResourceManager.GetString("InstallerModel_GetManifestError", resourceCulture);
            }
        }
        
        public static string InstallerModel_InstallerCancelled {
            get {
                return ResourceManager.GetString("InstallerModel_InstallerCancelled", resourceCulture);
            }
        }
        
        public static string InstallerModel_InstallerCompleted {
            get {
                return ResourceManager.GetString("InstallerModel_InstallerCompleted", resourceCulture);
            }
        }
        
        public static string InstallerModel_InstallerError {
            get {
                return ResourceManager.GetString("InstallerModel_InstallerError", resourceCulture);
            }
        }
        
        public static string InstallerModel_InstallerNotFound {
            get {
                return ResourceManager.GetString("InstallerModel_InstallerNotFound", resourceCulture);
            }
        }
        
        public static string InstallerModel_InternetCheckDone {
            get {
                return ResourceManager.GetString("InstallerModel_InternetCheckDone", resourceCulture);
            }
        }
        
        public static string InstallerModel_InvalidAuthMode {
            get {
                return ResourceManager.GetString("InstallerModel_InvalidAuthMode", resourceCulture);
            }
        }
        
        public static string InstallerModel_InvalidAuthModeInConfig {
            get {
                return ResourceManager.GetString("InstallerModel_InvalidAuthModeInConfig", resourceCulture);
            }
        }
        
        public static string InstallerModel_InvalidCacheLocation {
            get {
                return ResourceManager.GetString("InstallerModel_InvalidCacheLocation", resourceCulture);
            }
        }

        public static string InstallerModel_InvalidCopyDestDir {
            get {
                return ResourceManager.GetString("InstallerModel_InvalidCopyDestDir", resourceCulture);
            }
        }
        
        public static string InstallerModel_InvalidCopySourceDir {
            get {
                return ResourceManager.GetString("InstallerModel_InvalidCopySourceDir", resourceCulture);
            }
        }
        
        public static string InstallerModel_InvalidCredentialParameters {
            get {
                return ResourceManager.GetString("InstallerModel_InvalidCredentialParameters", resourceCulture);
            }
        }
        
        public static string InstallerModel_InvalidDirectoryOrFileName {
            get {
                return ResourceManager.GetString("InstallerModel_InvalidDirectoryOrFileName", resourceCulture);
            }
        }

        public static string InstallerModel_InvalidEnvironmentInstance {
            get {
                return ResourceManager.GetString("InstallerModel_InvalidEnvironmentInstance", resourceCulture);
            }
        }
        
        public static string InstallerModel_InvalidEnvironmentName {
            get {
                return ResourceManager.GetString("InstallerModel_InvalidEnvironmentName", resourceCulture);
            }
        }
        
        public static string InstallerModel_InvalidExperiencePkgRefInManifest {
            get {
                return ResourceManager.GetString("InstallerModel_InvalidExperiencePkgRefInManifest", resourceCulture);
            }
        }
        
        public static string InstallerModel_InvalidFileName {
            get {
                return ResourceManager.GetString("InstallerModel_InvalidFileName", resourceCulture);
            }
        }
        
        public static string InstallerModel_InvalidFriendlyName {
            get {
                return ResourceManager.GetString("InstallerModel_InvalidFriendlyName", resourceCulture);
            }
        }
        
        public static string InstallerModel_InvalidInstallDir {
            get {
                return ResourceManager.GetString("InstallerModel_InvalidInstallDir", resourceCulture);
            }
        }
        
        public static string InstallerModel_InvalidName {
            get {
                return ResourceManager.GetString("InstallerModel_InvalidName", resourceCulture);
            }
        }

        public static string InstallerModel_InvalidOrEmpyEnvironmentName {
            get {
                return ResourceManager.GetString("InstallerModel_InvalidOrEmpyEnvironmentName", resourceCulture);
            }
        }

        public static string InstallerModel_InvalidOrInexistentEnvironmentInstallRoot {
            get {
                return ResourceManager.GetString("InstallerModel_InvalidOrInexistentEnvironmentInstallRoot", resourceCulture);
            }
        }
        
        public static string InstallerModel_InvalidRootOrEnvName {
            get {
                return ResourceManager.GetString("InstallerModel_InvalidRootOrEnvName", resourceCulture);
            }
        }
        
        public static string InstallerModel_InvalidRootSubDirOfExistingEnv {
            get {
                return ResourceManager.GetString("InstallerModel_InvalidRootSubDirOfExistingEnv", resourceCulture);
            }
        }
        
        public static string InstallerModel_InvalidURL {
            get {
                return ResourceManager.GetString("InstallerModel_InvalidURL", resourceCulture);
            }
        }
        
        public static string InstallerModel_InvalidVersionInPackage {
            get {
                return ResourceManager.GetString("InstallerModel_InvalidVersionInPackage", resourceCulture);
            }
        }

        public static string InstallerModel_LocaleRequiredForEnvironmentExport {
            get {
                return ResourceManager.GetString("InstallerModel_LocaleRequiredForEnvironmentExport", resourceCulture);
            }
        }
        
        public static string InstallerModel_ManifestAccessError {
            get {
                return ResourceManager.GetString("InstallerModel_ManifestAccessError", resourceCulture);
            }
        }
        
        public static string InstallerModel_ManifestGeneralError {
            get {
                return ResourceManager.GetString("InstallerModel_ManifestGeneralError", resourceCulture);
            }
        }
        
        public static string InstallerModel_ManifestInternalError {
            get {
                return ResourceManager.GetString("InstallerModel_ManifestInternalError", resourceCulture);
            }
        }
        
        public static string InstallerModel_ManifestNotLoadedOrParsed {
            get {
                return ResourceManager.GetString("InstallerModel_ManifestNotLoadedOrParsed", resourceCulture);
            }
        }
        
        public static string InstallerModel_ManifestParserNotFound {
            get {
                return ResourceManager.GetString("InstallerModel_ManifestParserNotFound", resourceCulture);
            }
        }
        
        public static string InstallerModel_ManifestParsingCancelled {
            get {
                return ResourceManager.GetString("InstallerModel_ManifestParsingCancelled", resourceCulture);
            }
        }
        
        public static string InstallerModel_ManifestParsingCorrupt {
            get {
                return ResourceManager.GetString("InstallerModel_ManifestParsingCorrupt", resourceCulture);
            }
        }

        public static string InstallerModel_ManifestParsingDone {
            get {
                return ResourceManager.GetString("InstallerModel_ManifestParsingDone", resourceCulture);
            }
        }

        public static string InstallerModel_ManifestParsingFailed {
            get {
                return ResourceManager.GetString("InstallerModel_ManifestParsingFailed", resourceCulture);
            }
        }
        
        public static string InstallerModel_MigrationBusyDescription {
            get {
                return ResourceManager.GetString("InstallerModel_MigrationBusyDescription", resourceCulture);
            }
        }

        public static string InstallerModel_MigrationBusyHeader {
            get {
                return ResourceManager.GetString("InstallerModel_MigrationBusyHeader", resourceCulture);
            }
        }

        public static string InstallerModel_MigrationCompleteDescription {
            get {
                return ResourceManager.GetString("InstallerModel_MigrationCompleteDescription", resourceCulture);
            }
        }

        public static string InstallerModel_MigrationCompleteHeader {
            get {
                return ResourceManager.GetString("InstallerModel_MigrationCompleteHeader", resourceCulture);
            }
        }
        
        public static string InstallerModel_MigrationTitle {
            get {
                return ResourceManager.GetString("InstallerModel_MigrationTitle", resourceCulture);
            }
        }
        
        public static string InstallerModel_MissingFilesInCacheForMegaZarf {
            get {
                return ResourceManager.GetString("InstallerModel_MissingFilesInCacheForMegaZarf", resourceCulture);
            }
        }
        
        public static string InstallerModel_NoCacheLocation {
            get {
                return ResourceManager.GetString("InstallerModel_NoCacheLocation", resourceCulture);
            }
        }
        
        public static string InstallerModel_NoCredentials {
            get {
                return ResourceManager.GetString("InstallerModel_NoCredentials", resourceCulture);
            }
        }

        public static string InstallerModel_NoEnvironmentSet {
            get {
                return ResourceManager.GetString("InstallerModel_NoEnvironmentSet", resourceCulture);
            }
        }
        
        public static string InstallerModel_NoEulaDocument {
            get {
                return ResourceManager.GetString("InstallerModel_NoEulaDocument", resourceCulture);
            }
        }
        
        public static string InstallerModel_NoPackageDependencyIsCompatibleWithCurrentEnvironment {
            get {
                return ResourceManager.GetString("InstallerModel_NoPackageDependencyIsCompatibleWithCurrentEnvironment", resourceCulture);
            }
        }
        
        public static string InstallerModel_NothingSelectedToInstall {
            get {
                return ResourceManager.GetString("InstallerModel_NothingSelectedToInstall", resourceCulture);
            }
        }
        
        public static string InstallerModel_NoUpdate {
            get {
                return ResourceManager.GetString("InstallerModel_NoUpdate", resourceCulture);
            }
        }
        
        public static string InstallerModel_NullManifest {
            get {
                return ResourceManager.GetString("InstallerModel_NullManifest", resourceCulture);
            }
        }
        
        public static string InstallerModel_PathLenOverflowForNewEnvironment {
            get {
                return ResourceManager.GetString("InstallerModel_PathLenOverflowForNewEnvironment", resourceCulture);
            }
        }
        
        public static string InstallerModel_PathOverflowInInstallationList {
            get {
                return ResourceManager.GetString("InstallerModel_PathOverflowInInstallationList", resourceCulture);
            }
        }
    }
}
