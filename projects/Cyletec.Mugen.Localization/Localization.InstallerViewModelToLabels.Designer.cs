namespace Cyletec.Mugen {
    public partial class Localization {
        
        public static string InstallerViewModel_NewInstallRootContainSpaces {
            get {
                return ResourceManager.GetString("InstallerViewModel_NewInstallRootContainSpaces", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_NewInstallRootDoesNotExit {
            get {
                return ResourceManager.GetString("InstallerViewModel_NewInstallRootDoesNotExit", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_NewInstallRootIsReadOnly {
            get {
                return ResourceManager.GetString("InstallerViewModel_NewInstallRootIsReadOnly", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_NewInstallRootNotProvided {
            get {
                return ResourceManager.GetString("InstallerViewModel_NewInstallRootNotProvided", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_Next {
            get {
                return ResourceManager.GetString("InstallerViewModel_Next", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_NO {
            get {
                return ResourceManager.GetString("InstallerViewModel_NO", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_NoEnvironmentsToUpdateHardware {
            get {
                return ResourceManager.GetString("InstallerViewModel_NoEnvironmentsToUpdateHardware", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_NoExperiencesInManifest {
            get {
                return ResourceManager.GetString("InstallerViewModel_NoExperiencesInManifest", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_NoManifest {
            get {
                return ResourceManager.GetString("InstallerViewModel_NoManifest", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_NoManifestLocally {
            get {
                return ResourceManager.GetString("InstallerViewModel_NoManifestLocally", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_NoPackagesInManifest {
            get {
                return ResourceManager.GetString("InstallerViewModel_NoPackagesInManifest", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_NoPermissionsToDownloadNetzarfReleases {
            get {
                return ResourceManager.GetString("InstallerViewModel_NoPermissionsToDownloadNetzarfReleases", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_NoProductsOption {
            get {
                return ResourceManager.GetString("InstallerViewModel_NoProductsOption", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_NoSpaceError {
            get {
                return ResourceManager.GetString("InstallerViewModel_NoSpaceError", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_NoSpaceErrorWithCache {
            get {
                return ResourceManager.GetString("InstallerViewModel_NoSpaceErrorWithCache", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_NoSupportedHWPlatformFound {
            get {
                return ResourceManager.GetString("InstallerViewModel_NoSupportedHWPlatformFound", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_NoUpdatesSelected {
            get {
                return ResourceManager.GetString("InstallerViewModel_NoUpdatesSelected", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_NoUserSelection {
            get {
                return ResourceManager.GetString("InstallerViewModel_NoUserSelection", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_NoUserTempSpaceError {
            get {
                return ResourceManager.GetString("InstallerViewModel_NoUserTempSpaceError", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_OK {
            get {
                return ResourceManager.GetString("InstallerViewModel_OK", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_PackageDownloadError {
            get {
                return ResourceManager.GetString("InstallerViewModel_PackageDownloadError", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_PackageInstalling {
            get {
                return ResourceManager.GetString("InstallerViewModel_PackageInstalling", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_PackagesDownloading {
            get {
                return ResourceManager.GetString("InstallerViewModel_PackagesDownloading", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_PackagesNotFoundInCacheInOfflineMode {
            get {
                return ResourceManager.GetString("InstallerViewModel_PackagesNotFoundInCacheInOfflineMode", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_PackageUpdating {
            get {
                return ResourceManager.GetString("InstallerViewModel_PackageUpdating", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ParseManifestError {
            get {
                return ResourceManager.GetString("InstallerViewModel_ParseManifestError", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ParsingManifest {
            get {
                return ResourceManager.GetString("InstallerViewModel_ParsingManifest", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_PathValidationTimedOut {
            get {
                return ResourceManager.GetString("InstallerViewModel_PathValidationTimedOut", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_PostInstallBegin {
            get {
                return ResourceManager.GetString("InstallerViewModel_PostInstallBegin", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_PostInstallEnd {
            get {
                return ResourceManager.GetString("InstallerViewModel_PostInstallEnd", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_PostInstallReleaseInstructionDialogMsg {
            get {
                return ResourceManager.GetString("InstallerViewModel_PostInstallReleaseInstructionDialogMsg", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_PrecheckBegin {
            get {
                return ResourceManager.GetString("InstallerViewModel_PrecheckBegin", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_PrecheckEnd {
            get {
                return ResourceManager.GetString("InstallerViewModel_PrecheckEnd", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_PreInstallReleaseInstructionDialogMsg {
            get {
                return ResourceManager.GetString("InstallerViewModel_PreInstallReleaseInstructionDialogMsg", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_Previous {
            get {
                return ResourceManager.GetString("InstallerViewModel_Previous", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressCancelled {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressCancelled", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressCompleted {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressCompleted", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressDownloadCompleted {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressDownloadCompleted", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressDownloadFailed {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressDownloadFailed", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressDownloading {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressDownloading", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressDownloadPending {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressDownloadPending", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressInstallCompleted {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressInstallCompleted", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressInstallCompletedWithDir {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressInstallCompletedWithDir", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressInstallFailed {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressInstallFailed", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressInstalling {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressInstalling", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressPending {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressPending", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressPostInstall {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressPostInstall", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressPostInstallCompleted {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressPostInstallCompleted", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressPostInstallFailed {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressPostInstallFailed", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressPrecheck {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressPrecheck", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressPrechecked {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressPrechecked", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressPrecheckFailed {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressPrecheckFailed", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressRollingBack {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressRollingBack", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressUninstallCompleted {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressUninstallCompleted", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressUninstallFailed {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressUninstallFailed", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressUninstalling {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressUninstalling", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ProgressWaiting {
            get {
                return ResourceManager.GetString("InstallerViewModel_ProgressWaiting", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ReadOnlyCacheFolder {
            get {
                return ResourceManager.GetString("InstallerViewModel_ReadOnlyCacheFolder", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ReadOnlyInstallFolder {
            get {
                return ResourceManager.GetString("InstallerViewModel_ReadOnlyInstallFolder", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ReleaseRequiredWasUninstalled {
            get {
                return ResourceManager.GetString("InstallerViewModel_ReleaseRequiredWasUninstalled", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_RetryDeleteEnvironment {
            get {
                return ResourceManager.GetString("InstallerViewModel_RetryDeleteEnvironment", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_Save {
            get {
                return ResourceManager.GetString("InstallerViewModel_Save", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_SdkOnlyOption {
            get {
                return ResourceManager.GetString("InstallerViewModel_SdkOnlyOption", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ServerInfoNotFound {
            get {
                return ResourceManager.GetString("InstallerViewModel_ServerInfoNotFound", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ShouldAbortHardwareUpdate {
            get {
                return ResourceManager.GetString("InstallerViewModel_ShouldAbortHardwareUpdate", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_ShouldCancel {
            get {
                return ResourceManager.GetString("InstallerViewModel_ShouldCancel", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_Start {
            get {
                return ResourceManager.GetString("InstallerViewModel_Start", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_StartAcctManagerException {
            get {
                return ResourceManager.GetString("InstallerViewModel_StartAcctManagerException", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_StartDownloaderException {
            get {
                return ResourceManager.GetString("InstallerViewModel_StartDownloaderException", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_StartParserException {
            get {
                return ResourceManager.GetString("InstallerViewModel_StartParserException", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_StartRecorderException {
            get {
                return ResourceManager.GetString("InstallerViewModel_StartRecorderException", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_SuccessfulDeviceUpdate {
            get {
                return ResourceManager.GetString("InstallerViewModel_SuccessfulDeviceUpdate", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToAuthenticate {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToAuthenticate", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToContinueWithoutAuth {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToContinueWithoutAuth", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToCopyEnvWithPackageInstallers {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToCopyEnvWithPackageInstallers", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToCopyManifestToCache {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToCopyManifestToCache", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToCreateAppSettings {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToCreateAppSettings", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToCreateEnvironmentTemp {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToCreateEnvironmentTemp", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToCreateGlobalTemp {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToCreateGlobalTemp", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToCreateNewEnvironment {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToCreateNewEnvironment", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToCreateServerInfo {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToCreateServerInfo", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToExportMegaZarfWithoutAllFilesInCache {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToExportMegaZarfWithoutAllFilesInCache", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToGetDriveInfo {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToGetDriveInfo", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToGetSizeOrNetworkDrive {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToGetSizeOrNetworkDrive", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToGetUriInServerInfo {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToGetUriInServerInfo", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToLoadControl {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToLoadControl", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToLoginTryServerOrNewUser {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToLoginTryServerOrNewUser", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToReAuthAndResume {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToReAuthAndResume", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToRecoverCmdInfoWithoutSave {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToRecoverCmdInfoWithoutSave", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToStartCopy {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToStartCopy", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToStartDelete {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToStartDelete", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToUpdateClient {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToUpdateClient", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnableToUseEmptyDirectory {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnableToUseEmptyDirectory", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UnpackingMegaZarf {
            get {
                return ResourceManager.GetString("InstallerViewModel_UnpackingMegaZarf", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UpdateRequiredTitle {
            get {
                return ResourceManager.GetString("InstallerViewModel_UpdateRequiredTitle", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UpdatingNDIComponents {
            get {
                return ResourceManager.GetString("InstallerViewModel_UpdatingNDIComponents", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UpgradeAvailable {
            get {
                return ResourceManager.GetString("InstallerViewModel_UpgradeAvailable", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_UserModifiedFilesDetectedBeforeInstallation {
            get {
                return ResourceManager.GetString("InstallerViewModel_UserModifiedFilesDetectedBeforeInstallation", resourceCulture);
            }
        }
        
        public static string InstallerViewModel_YES {
            get {
                return ResourceManager.GetString("InstallerViewModel_YES", resourceCulture);
            }
        }
        
        public static string Instructions_BundlesView {
            get {
                return ResourceManager.GetString("Instructions_BundlesView", resourceCulture);
            }
        }
        
        public static string Instructions_CreateFromArchive {
            get {
                return ResourceManager.GetString("Instructions_CreateFromArchive", resourceCulture);
            }
        }
        
        public static string Instructions_DeselectConflictingBundles {
            get {
                return ResourceManager.GetString("Instructions_DeselectConflictingBundles", resourceCulture);
            }
        }
        
        public static string Instructions_DevelopmentEnvironments {
            get {
                return ResourceManager.GetString("Instructions_DevelopmentEnvironments", resourceCulture);
            }
        }
        
        public static string Instructions_DocumentationLanguage {
            get {
                return ResourceManager.GetString("Instructions_DocumentationLanguage", resourceCulture);
            }
        }
        
        public static string Instructions_EnvironmentIndexImport {
            get {
                return ResourceManager.GetString("Instructions_EnvironmentIndexImport", resourceCulture);
            }
        }
        
        public static string Instructions_EnvironmentName {
            get {
                return ResourceManager.GetString("Instructions_EnvironmentName", resourceCulture);
            }
        }
        
        public static string Instructions_EnvironmentRecoveryOptions {
            get {
                return ResourceManager.GetString("Instructions_EnvironmentRecoveryOptions", resourceCulture);
            }
        }
        
        public static string Instructions_EnvironmentRecoveryRebuildLocate {
            get {
                return ResourceManager.GetString("Instructions_EnvironmentRecoveryRebuildLocate", resourceCulture);
            }
        }
        
        public static string Instructions_EnvironmentRecoveryRebuildSummary {
            get {
                return ResourceManager.GetString("Instructions_EnvironmentRecoveryRebuildSummary", resourceCulture);
            }
        }
        
        public static string Instructions_EnvironmentRecoverySearch {
            get {
                return ResourceManager.GetString("Instructions_EnvironmentRecoverySearch", resourceCulture);
            }
        }
        
        public static string Instructions_EnvironmentRecoverySearchMultipleFound {
            get {
                return ResourceManager.GetString("Instructions_EnvironmentRecoverySearchMultipleFound", resourceCulture);
            }
        }
        
        public static string Instructions_EnvironmentRecoverySearchNotFound {
            get {
                return ResourceManager.GetString("Instructions_EnvironmentRecoverySearchNotFound", resourceCulture);
            }
        }
        
        public static string Instructions_EnvironmentRecoverySearchOneFound {
            get {
                return ResourceManager.GetString("Instructions_EnvironmentRecoverySearchOneFound", resourceCulture);
            }
        }
        
        public static string Instructions_EnvironmentRename {
            get {
                return ResourceManager.GetString("Instructions_EnvironmentRename", resourceCulture);
            }
        }
        
        public static string Instructions_ExportEnvironment {
            get {
                return ResourceManager.GetString("Instructions_ExportEnvironment", resourceCulture);
            }
        }
        
        public static string Instructions_ExportEnvironmentFromSelection {
            get {
                return ResourceManager.GetString("Instructions_ExportEnvironmentFromSelection", resourceCulture);
            }
        }
        
        public static string Instructions_HardwareSelection {
            get {
                return ResourceManager.GetString("Instructions_HardwareSelection", resourceCulture);
            }
        }
        
        public static string Instructions_ManageEnvironments {
            get {
                return ResourceManager.GetString("Instructions_ManageEnvironments", resourceCulture);
            }
        }
        
        public static string Instructions_NewEnvironment {
            get {
                return ResourceManager.GetString("Instructions_NewEnvironment", resourceCulture);
            }
        }
        
        public static string Instructions_NoBundlesVerbose {
            get {
                return ResourceManager.GetString("Instructions_NoBundlesVerbose", resourceCulture);
            }
        }
        
        public static string Instructions_RoleSelection {
            get {
                return ResourceManager.GetString("Instructions_RoleSelection", resourceCulture);
            }
        }
        
        public static string Instructions_SDKVersion {
            get {
                return ResourceManager.GetString("Instructions_SDKVersion", resourceCulture);
            }
        }
        
        public static string Instructions_SDKVersionAlt {
            get {
                return ResourceManager.GetString("Instructions_SDKVersionAlt", resourceCulture);
            }
        }
        
        public static string Instructions_Summary {
            get {
                return ResourceManager.GetString("Instructions_Summary", resourceCulture);
            }
        }
        
        public static string Instructions_Welcome {
            get {
                return ResourceManager.GetString("Instructions_Welcome", resourceCulture);
            }
        }
        
        public static string InternalModule_InitializationMessage {
            get {
                return ResourceManager.GetString("InternalModule_InitializationMessage", resourceCulture);
            }
        }
        
        public static string Labels_AddOnContent {
            get {
                return ResourceManager.GetString("Labels_AddOnContent", resourceCulture);
            }
        }
        
        public static string Labels_BackupEnvironmentHeader {
            get {
                return ResourceManager.GetString("Labels_BackupEnvironmentHeader", resourceCulture);
            }
        }
        
        public static string Labels_BaseBundlesDownloadSize {
            get {
                return ResourceManager.GetString("Labels_BaseBundlesDownloadSize", resourceCulture);
            }
        }
        
        public static string Labels_BaseBundlesInstallSize {
            get {
                return ResourceManager.GetString("Labels_BaseBundlesInstallSize", resourceCulture);
            }
        }
        
        public static string Labels_Bundle {
            get {
                return ResourceManager.GetString("Labels_Bundle", resourceCulture);
            }
        }
        
        public static string Labels_ChooseLocation {
            get {
                return ResourceManager.GetString("Labels_ChooseLocation", resourceCulture);
            }
        }
        
        public static string Labels_CompareRoles {
            get {
                return ResourceManager.GetString("Labels_CompareRoles", resourceCulture);
            }
        }
        
        public static string Labels_ConfigureEnvironment {
            get {
                return ResourceManager.GetString("Labels_ConfigureEnvironment", resourceCulture);
            }
        }
        
        public static string Labels_ConfigureHardware {
            get {
                return ResourceManager.GetString("Labels_ConfigureHardware", resourceCulture);
            }
        }
        
        public static string Labels_Conflicts {
            get {
                return ResourceManager.GetString("Labels_Conflicts", resourceCulture);
            }
        }
        
        public static string Labels_Connect {
            get {
                return ResourceManager.GetString("Labels_Connect", resourceCulture);
            }
        }
        
        public static string Labels_Content {
            get {
                return ResourceManager.GetString("Labels_Content", resourceCulture);
            }
        }
        
        public static string Labels_Continue {
            get {
                return ResourceManager.GetString("Labels_Continue", resourceCulture);
            }
        }
        
        public static string Labels_DefineNewEnvironment {
            get {
                return ResourceManager.GetString("Labels_DefineNewEnvironment", resourceCulture);
            }
        }
        
        public static string Labels_Description {
            get {
                return ResourceManager.GetString("Labels_Description", resourceCulture);
            }
        }
        
        public static string Labels_Details {
            get {
                return ResourceManager.GetString("Labels_Details", resourceCulture);
            }
        }
        
        public static string Labels_DevelopmentEnvironments {
            get {
                return ResourceManager.GetString("Labels_DevelopmentEnvironments", resourceCulture);
            }
        }
        
        public static string Labels_Device {
            get {
                return ResourceManager.GetString("Labels_Device", resourceCulture);
            }
        }
        
        public static string Labels_Done {
            get {
                return ResourceManager.GetString("Labels_Done", resourceCulture);
            }
        }
        
        public static string Labels_DownloadOnlyTitles {
            get {
                return ResourceManager.GetString("Labels_DownloadOnlyTitles", resourceCulture);
            }
        }
        
        public static string Labels_DownloadSize {
            get {
                return ResourceManager.GetString("Labels_DownloadSize", resourceCulture);
            }
        }
        
        public static string Labels_DualDistributionTitles {
            get {
                return ResourceManager.GetString("Labels_DualDistributionTitles", resourceCulture);
            }
        }
        
        public static string Labels_English {
            get {
                return ResourceManager.GetString("Labels_English", resourceCulture);
            }
        }
        
        public static string Labels_EnglishAndJapanese {
            get {
                return ResourceManager.GetString("Labels_EnglishAndJapanese", resourceCulture);
            }
        }
        
        public static string Labels_EnvironmentIndexImport {
            get {
                return ResourceManager.GetString("Labels_EnvironmentIndexImport", resourceCulture);
            }
        }
        
        public static string Labels_EnvironmentRecovery {
            get {
                return ResourceManager.GetString("Labels_EnvironmentRecovery", resourceCulture);
            }
        }
        
        public static string Labels_EnvironmentRecoveryRebuild {
            get {
                return ResourceManager.GetString("Labels_EnvironmentRecoveryRebuild", resourceCulture);
            }
        }
        
        public static string Labels_EnvironmentRecoverySearch {
            get {
                return ResourceManager.GetString("Labels_EnvironmentRecoverySearch", resourceCulture);
            }
        }
        
        public static string Labels_Favorites {
            get {
                return ResourceManager.GetString("Labels_Favorites", resourceCulture);
            }
        }
        
        public static string Labels_FilterMasterable {
            get {
                return ResourceManager.GetString("Labels_FilterMasterable", resourceCulture);
            }
        }
        
        public static string Labels_FilterNativeLanguage {
            get {
                return ResourceManager.GetString("Labels_FilterNativeLanguage", resourceCulture);
            }
        }
        
        public static string Labels_FromX {
            get {
                return ResourceManager.GetString("Labels_FromX", resourceCulture);
            }
        }
        
        public static string Labels_GameCard {
            get {
                return ResourceManager.GetString("Labels_GameCard", resourceCulture);
            }
        }
        
        public static string Labels_GoToDetailedPackagedManagementInstead {
            get {
                return ResourceManager.GetString("Labels_GoToDetailedPackagedManagementInstead", resourceCulture);
            }
        }
        
        public static string Labels_HostBridgeVersion {
            get {
                return ResourceManager.GetString("Labels_HostBridgeVersion", resourceCulture);
            }
        }
        
        public static string Labels_Hyperlink {
            get {
                return ResourceManager.GetString("Labels_Hyperlink", resourceCulture);
            }
        }
        
        public static string Labels_ImportEnvironment {
            get {
                return ResourceManager.GetString("Labels_ImportEnvironment", resourceCulture);
            }
        }
        
        public static string Labels_Information {
            get {
                return ResourceManager.GetString("Labels_Information", resourceCulture);
            }
        }
        
        public static string Labels_InstallationCompleted {
            get {
                return ResourceManager.GetString("Labels_InstallationCompleted", resourceCulture);
            }
        }
        
        public static string Labels_InstalledReleases {
            get {
                return ResourceManager.GetString("Labels_InstalledReleases", resourceCulture);
            }
        }
        
        public static string Labels_InstallNewEnvironment {
            get {
                return ResourceManager.GetString("Labels_InstallNewEnvironment", resourceCulture);
            }
        }
        
        public static string Labels_InstallPackages {
            get {
                return ResourceManager.GetString("Labels_InstallPackages", resourceCulture);
            }
        }
        
        public static string Labels_InstallSize {
            get {
                return ResourceManager.GetString("Labels_InstallSize", resourceCulture);
            }
        }
        
        public static string Labels_Japanese {
            get {
                return ResourceManager.GetString("Labels_Japanese", resourceCulture);
            }
        }
        
        public static string Labels_LatestCompatible {
            get {
                return ResourceManager.GetString("Labels_LatestCompatible", resourceCulture);
            }
        }
        
        public static string Labels_Location {
            get {
                return ResourceManager.GetString("Labels_Location", resourceCulture);
            }
        }
        
        public static string Labels_Manage {
            get {
                return ResourceManager.GetString("Labels_Manage", resourceCulture);
            }
        }
        
        public static string Labels_ManageEnvironments {
            get {
                return ResourceManager.GetString("Labels_ManageEnvironments", resourceCulture);
            }
        }
        
        public static string Labels_Message {
            get {
                return ResourceManager.GetString("Labels_Message", resourceCulture);
            }
        }
        
        public static string Labels_Name {
            get {
                return ResourceManager.GetString("Labels_Name", resourceCulture);
            }
        }
        
        public static string Labels_NewEnvironment {
            get {
                return ResourceManager.GetString("Labels_NewEnvironment", resourceCulture);
            }
        }
        
        public static string Labels_Notes {
            get {
                return ResourceManager.GetString("Labels_Notes", resourceCulture);
            }
        }
        
        public static string Labels_NotIncluded {
            get {
                return ResourceManager.GetString("Labels_NotIncluded", resourceCulture);
            }
        }
        
        public static string Labels_OtherPackageSubmissionTiming {
            get {
                return ResourceManager.GetString("Labels_OtherPackageSubmissionTiming", resourceCulture);
            }
        }
        
        public static string Labels_PackageName {
            get {
                return ResourceManager.GetString("Labels_PackageName", resourceCulture);
            }
        }
        
        public static string Labels_Password {
            get {
                return ResourceManager.GetString("Labels_Password", resourceCulture);
            }
        }
        
        public static string Labels_Patches {
            get {
                return ResourceManager.GetString("Labels_Patches", resourceCulture);
            }
        }
        
        public static string Labels_Product {
            get {
                return ResourceManager.GetString("Labels_Product", resourceCulture);
            }
        }
        
        public static string Labels_Recover {
            get {
                return ResourceManager.GetString("Labels_Recover", resourceCulture);
            }
        }
        
        public static string Labels_RenameEnvironment {
            get {
                return ResourceManager.GetString("Labels_RenameEnvironment", resourceCulture);
            }
        }
        
        public static string Labels_RenameEnvironmentSuccess {
            get {
                return ResourceManager.GetString("Labels_RenameEnvironmentSuccess", resourceCulture);
            }
        }
    }
}
