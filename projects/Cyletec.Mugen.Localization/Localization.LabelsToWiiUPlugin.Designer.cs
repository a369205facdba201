namespace Cyletec.Mugen {
    public partial class Localization {
        
        public static string Labels_RenameEnvironmentSuccessHeader {
            get {
                return ResourceManager.GetString("Labels_RenameEnvironmentSuccessHeader", resourceCulture);
            }
        }
        
        public static string Labels_RenamingEnvironment {
            get {
                return ResourceManager.GetString("Labels_RenamingEnvironment", resourceCulture);
            }
        }
        
        public static string Labels_Required {
            get {
                return ResourceManager.GetString("Labels_Required", resourceCulture);
            }
        }
        
        public static string Labels_RequiredDependencies {
            get {
                return ResourceManager.GetString("Labels_RequiredDependencies", resourceCulture);
            }
        }
        
        public static string Labels_RomSubmissionTiming {
            get {
                return ResourceManager.GetString("Labels_RomSubmissionTiming", resourceCulture);
            }
        }
        
        public static string Labels_SDKVersion {
            get {
                return ResourceManager.GetString("Labels_SDKVersion", resourceCulture);
            }
        }
        
        public static string Labels_SDKVersionEx {
            get {
                return ResourceManager.GetString("Labels_SDKVersionEx", resourceCulture);
            }
        }
        
        public static string Labels_Search {
            get {
                return ResourceManager.GetString("Labels_Search", resourceCulture);
            }
        }
        
        public static string Labels_SelectAddOn {
            get {
                return ResourceManager.GetString("Labels_SelectAddOn", resourceCulture);
            }
        }
        
        public static string Labels_SelectAll {
            get {
                return ResourceManager.GetString("Labels_SelectAll", resourceCulture);
            }
        }
        
        public static string Labels_SelectHardware {
            get {
                return ResourceManager.GetString("Labels_SelectHardware", resourceCulture);
            }
        }
        
        public static string Labels_Send {
            get {
                return ResourceManager.GetString("Labels_Send", resourceCulture);
            }
        }
        
        public static string Labels_Settings {
            get {
                return ResourceManager.GetString("Labels_Settings", resourceCulture);
            }
        }
        
        public static string Labels_Size {
            get {
                return ResourceManager.GetString("Labels_Size", resourceCulture);
            }
        }
        
        public static string Labels_Stable {
            get {
                return ResourceManager.GetString("Labels_Stable", resourceCulture);
            }
        }
        
        public static string Labels_StayOffline {
            get {
                return ResourceManager.GetString("Labels_StayOffline", resourceCulture);
            }
        }
        
        public static string Labels_SubmissionsNotAccepted {
            get {
                return ResourceManager.GetString("Labels_SubmissionsNotAccepted", resourceCulture);
            }
        }
        
        public static string Labels_TotalSize {
            get {
                return ResourceManager.GetString("Labels_TotalSize", resourceCulture);
            }
        }
        
        public static string Labels_Type {
            get {
                return ResourceManager.GetString("Labels_Type", resourceCulture);
            }
        }
        
        public static string Labels_Unavailable {
            get {
                return ResourceManager.GetString("Labels_Unavailable", resourceCulture);
            }
        }
        
        public static string Labels_Unstable {
            get {
                return ResourceManager.GetString("Labels_Unstable", resourceCulture);
            }
        }
        
        public static string Labels_Update {
            get {
                return ResourceManager.GetString("Labels_Update", resourceCulture);
            }
        }
        
        public static string Labels_UpdateHardware {
            get {
                return ResourceManager.GetString("Labels_UpdateHardware", resourceCulture);
            }
        }
        
        public static string Labels_UserName {
            get {
                return ResourceManager.GetString("Labels_UserName", resourceCulture);
            }
        }
        
        public static string Labels_Version {
            get {
                return ResourceManager.GetString("Labels_Version", resourceCulture);
            }
        }
        
        public static string Labels_Welcome {
            get {
                return ResourceManager.GetString("Labels_Welcome", resourceCulture);
            }
        }
        
        public static string Labels_WhatAbout {
            get {
                return ResourceManager.GetString("Labels_WhatAbout", resourceCulture);
            }
        }
        
        public static string Labels_XtoY {
            get {
                return ResourceManager.GetString("Labels_XtoY", resourceCulture);
            }
        }
        
        public static string Manifest_DuplicatedPlatform {
            get {
                return ResourceManager.GetString("Manifest_DuplicatedPlatform", resourceCulture);
            }
        }
        
        public static string Manifest_IdCannotBeEmpty {
            get {
                return ResourceManager.GetString("Manifest_IdCannotBeEmpty", resourceCulture);
            }
        }
        
        public static string ManifestParser_BadRootElement {
            get {
                return ResourceManager.GetString("ManifestParser_BadRootElement", resourceCulture);
            }
        }
        
        public static string ManifestParser_CantOpenManifest {
            get {
                return ResourceManager.GetString("ManifestParser_CantOpenManifest", resourceCulture);
            }
        }
        
        public static string ManifestParser_ExpectedAttribute {
            get {
                return ResourceManager.GetString("ManifestParser_ExpectedAttribute", resourceCulture);
            }
        }
        
        public static string ManifestParser_FormatError {
            get {
                return ResourceManager.GetString("ManifestParser_FormatError", resourceCulture);
            }
        }
        
        public static string ManifestParser_ParseError {
            get {
                return ResourceManager.GetString("ManifestParser_ParseError", resourceCulture);
            }
        }
        
        public static string ManifestParser_TooManyChildren {
            get {
                return ResourceManager.GetString("ManifestParser_TooManyChildren", resourceCulture);
            }
        }
        
        public static string ManifestParser_UnrecognizedAttribute {
            get {
                return ResourceManager.GetString("ManifestParser_UnrecognizedAttribute", resourceCulture);
            }
        }
        
        public static string ManifestParser_UnrecognizedChild {
            get {
                return ResourceManager.GetString("ManifestParser_UnrecognizedChild", resourceCulture);
            }
        }
        
        public static string ManifestParser_UnrecognizedValue {
            get {
                return ResourceManager.GetString("ManifestParser_UnrecognizedValue", resourceCulture);
            }
        }
        
        public static string ManifestParser_VersionMismatchError {
            get {
                return ResourceManager.GetString("ManifestParser_VersionMismatchError", resourceCulture);
            }
        }
        
        public static string ManifestParser_XMLError {
            get {
                return ResourceManager.GetString("ManifestParser_XMLError", resourceCulture);
            }
        }
        
        public static string Message_IncludeUnsafePackage {
            get {
                return ResourceManager.GetString("Message_IncludeUnsafePackage", resourceCulture);
            }
        }
        
        public static string Messages_AreYouSureWantCloseApp {
            get {
                return ResourceManager.GetString("Messages_AreYouSureWantCloseApp", resourceCulture);
            }
        }
        
        public static string Messages_BundleContents {
            get {
                return ResourceManager.GetString("Messages_BundleContents", resourceCulture);
            }
        }
        
        public static string Messages_BundleSelected {
            get {
                return ResourceManager.GetString("Messages_BundleSelected", resourceCulture);
            }
        }
        
        public static string Messages_BundlesSelected {
            get {
                return ResourceManager.GetString("Messages_BundlesSelected", resourceCulture);
            }
        }
        
        public static string Messages_CannotNavigateViaHyperlink {
            get {
                return ResourceManager.GetString("Messages_CannotNavigateViaHyperlink", resourceCulture);
            }
        }
        
        public static string Messages_CannotUpdateTryTurningSafetiesOff {
            get {
                return ResourceManager.GetString("Messages_CannotUpdateTryTurningSafetiesOff", resourceCulture);
            }
        }
        
        public static string Messages_ChangeManifestLanguage {
            get {
                return ResourceManager.GetString("Messages_ChangeManifestLanguage", resourceCulture);
            }
        }
        
        public static string Messages_ChangeSignin {
            get {
                return ResourceManager.GetString("Messages_ChangeSignin", resourceCulture);
            }
        }
        
        public static string Messages_CouldNotFindASelection {
            get {
                return ResourceManager.GetString("Messages_CouldNotFindASelection", resourceCulture);
            }
        }
        
        public static string Messages_Diagnostics {
            get {
                return ResourceManager.GetString("Messages_Diagnostics", resourceCulture);
            }
        }
        
        public static string Messages_EnvironmentRecoveryFailed {
            get {
                return ResourceManager.GetString("Messages_EnvironmentRecoveryFailed", resourceCulture);
            }
        }
        
        public static string Messages_EnvironmentSetAsDefault {
            get {
                return ResourceManager.GetString("Messages_EnvironmentSetAsDefault", resourceCulture);
            }
        }
        
        public static string Messages_EnvironmentUpgradeAvailable {
            get {
                return ResourceManager.GetString("Messages_EnvironmentUpgradeAvailable", resourceCulture);
            }
        }
        
        public static string Messages_EULANoSDKToInstall {
            get {
                return ResourceManager.GetString("Messages_EULANoSDKToInstall", resourceCulture);
            }
        }
        
        public static string Messages_EulaNotAcceptedMultiple {
            get {
                return ResourceManager.GetString("Messages_EulaNotAcceptedMultiple", resourceCulture);
            }
        }
        
        public static string Messages_EulaNotAcceptedSingle {
            get {
                return ResourceManager.GetString("Messages_EulaNotAcceptedSingle", resourceCulture);
            }
        }
        
        public static string Messages_FeedbackNotAccepted {
            get {
                return ResourceManager.GetString("Messages_FeedbackNotAccepted", resourceCulture);
            }
        }
        
        public static string Messages_FeedbackSent {
            get {
                return ResourceManager.GetString("Messages_FeedbackSent", resourceCulture);
            }
        }
        
        public static string Messages_IENavigationError {
            get {
                return ResourceManager.GetString("Messages_IENavigationError", resourceCulture);
            }
        }
        
        public static string Messages_IndicatesMasterableInformation {
            get {
                return ResourceManager.GetString("Messages_IndicatesMasterableInformation", resourceCulture);
            }
        }
        
        public static string Messages_InstallationBundleConflict {
            get {
                return ResourceManager.GetString("Messages_InstallationBundleConflict", resourceCulture);
            }
        }
        
        public static string Messages_InstalledZarfPathSuccessfully {
            get {
                return ResourceManager.GetString("Messages_InstalledZarfPathSuccessfully", resourceCulture);
            }
        }
        
        public static string Messages_LeaveUsFeedback {
            get {
                return ResourceManager.GetString("Messages_LeaveUsFeedback", resourceCulture);
            }
        }
        
        public static string Messages_ManifestLanguageChanged {
            get {
                return ResourceManager.GetString("Messages_ManifestLanguageChanged", resourceCulture);
            }
        }
        
        public static string Messages_NoCompatibleMasterablePackages {
            get {
                return ResourceManager.GetString("Messages_NoCompatibleMasterablePackages", resourceCulture);
            }
        }
        
        public static string Messages_NoDocumentation {
            get {
                return ResourceManager.GetString("Messages_NoDocumentation", resourceCulture);
            }
        }
        
        public static string Messages_NotAvailable {
            get {
                return ResourceManager.GetString("Messages_NotAvailable", resourceCulture);
            }
        }
        
        public static string Messages_PleaseLogInFeedback {
            get {
                return ResourceManager.GetString("Messages_PleaseLogInFeedback", resourceCulture);
            }
        }
        
        public static string Messages_PleaseSelectALanguage {
            get {
                return ResourceManager.GetString("Messages_PleaseSelectALanguage", resourceCulture);
            }
        }
        
        public static string Messages_ReleaseStatus {
            get {
                return ResourceManager.GetString("Messages_ReleaseStatus", resourceCulture);
            }
        }
        
        public static string Messages_SelectBezelEngineBundle {
            get {
                return ResourceManager.GetString("Messages_SelectBezelEngineBundle", resourceCulture);
            }
        }
        
        public static string Messages_SelectUnityBundle {
            get {
                return ResourceManager.GetString("Messages_SelectUnityBundle", resourceCulture);
            }
        }
        
        public static string Messages_SendInAnEmail {
            get {
                return ResourceManager.GetString("Messages_SendInAnEmail", resourceCulture);
            }
        }
        
        public static string Messages_SignIn {
            get {
                return ResourceManager.GetString("Messages_SignIn", resourceCulture);
            }
        }
        
        public static string Messages_SignOut {
            get {
                return ResourceManager.GetString("Messages_SignOut", resourceCulture);
            }
        }
        
        public static string Messages_UpdateMessageWithMasterableIssue {
            get {
                return ResourceManager.GetString("Messages_UpdateMessageWithMasterableIssue", resourceCulture);
            }
        }
        
        public static string Messages_ValidatingZarf {
            get {
                return ResourceManager.GetString("Messages_ValidatingZarf", resourceCulture);
            }
        }
        
        public static string NXPluginDisclaimer {
            get {
                return ResourceManager.GetString("NXPluginDisclaimer", resourceCulture);
            }
        }
        
        public static string PlatformService_InvalidPluginDir {
            get {
                return ResourceManager.GetString("PlatformService_InvalidPluginDir", resourceCulture);
            }
        }
        
        public static string PlatformServices_NoPluginFound {
            get {
                return ResourceManager.GetString("PlatformServices_NoPluginFound", resourceCulture);
            }
        }
        
        public static string Recorder_AutomaticallyForgetting {
            get {
                return ResourceManager.GetString("Recorder_AutomaticallyForgetting", resourceCulture);
            }
        }
        
        public static string Recorder_CantGetVersion {
            get {
                return ResourceManager.GetString("Recorder_CantGetVersion", resourceCulture);
            }
        }
        
        public static string Recorder_EnvironmentNotFound {
            get {
                return ResourceManager.GetString("Recorder_EnvironmentNotFound", resourceCulture);
            }
        }
        
        public static string Recorder_NoSuchPackage {
            get {
                return ResourceManager.GetString("Recorder_NoSuchPackage", resourceCulture);
            }
        }
        
        public static string Recorder_PackageNotInstalled {
            get {
                return ResourceManager.GetString("Recorder_PackageNotInstalled", resourceCulture);
            }
        }
        
        public static string Recorder_VersionNotSupported {
            get {
                return ResourceManager.GetString("Recorder_VersionNotSupported", resourceCulture);
            }
        }
        
        public static string RecorderFailedToLoad {
            get {
                return ResourceManager.GetString("RecorderFailedToLoad", resourceCulture);
            }
        }
        
        public static string RecorderFailedToLoadNoBackup {
            get {
                return ResourceManager.GetString("RecorderFailedToLoadNoBackup", resourceCulture);
            }
        }
        
        public static string StandardToolsetDescription {
            get {
                return ResourceManager.GetString("StandardToolsetDescription", resourceCulture);
            }
        }
        
        public static string StandardToolsetNXDescription {
            get {
                return ResourceManager.GetString("StandardToolsetNXDescription", resourceCulture);
            }
        }
        
        public static string Titles_AddFavorite {
            get {
                return ResourceManager.GetString("Titles_AddFavorite", resourceCulture);
            }
        }
        
        public static string Titles_BackingUpEnvironment {
            get {
                return ResourceManager.GetString("Titles_BackingUpEnvironment", resourceCulture);
            }
        }
        
        public static string Titles_BundleConflict {
            get {
                return ResourceManager.GetString("Titles_BundleConflict", resourceCulture);
            }
        }
        
        public static string Titles_BundleContents {
            get {
                return ResourceManager.GetString("Titles_BundleContents", resourceCulture);
            }
        }
        
        public static string Titles_BundleReleaseSkip {
            get {
                return ResourceManager.GetString("Titles_BundleReleaseSkip", resourceCulture);
            }
        }
        
        public static string Titles_BundlesSelected {
            get {
                return ResourceManager.GetString("Titles_BundlesSelected", resourceCulture);
            }
        }
        
        public static string Titles_ChangeSignin {
            get {
                return ResourceManager.GetString("Titles_ChangeSignin", resourceCulture);
            }
        }
        
        public static string Titles_ConfirmExit {
            get {
                return ResourceManager.GetString("Titles_ConfirmExit", resourceCulture);
            }
        }
        
        public static string Titles_CreateFromArchive {
            get {
                return ResourceManager.GetString("Titles_CreateFromArchive", resourceCulture);
            }
        }
        
        public static string Titles_DevEnvironments {
            get {
                return ResourceManager.GetString("Titles_DevEnvironments", resourceCulture);
            }
        }
        
        public static string Titles_EnvironmentDestination {
            get {
                return ResourceManager.GetString("Titles_EnvironmentDestination", resourceCulture);
            }
        }
        
        public static string Titles_ExportEnvironment {
            get {
                return ResourceManager.GetString("Titles_ExportEnvironment", resourceCulture);
            }
        }
        
        public static string Titles_FamilyDetails {
            get {
                return ResourceManager.GetString("Titles_FamilyDetails", resourceCulture);
            }
        }
        
        public static string Titles_FeedbackSent {
            get {
                return ResourceManager.GetString("Titles_FeedbackSent", resourceCulture);
            }
        }
        
        public static string Titles_LeaveFeedback {
            get {
                return ResourceManager.GetString("Titles_LeaveFeedback", resourceCulture);
            }
        }
        
        public static string Titles_MasterSubmissionInformation {
            get {
                return ResourceManager.GetString("Titles_MasterSubmissionInformation", resourceCulture);
            }
        }
        
        public static string Titles_MasterSubmissionTiming {
            get {
                return ResourceManager.GetString("Titles_MasterSubmissionTiming", resourceCulture);
            }
        }
        
        public static string Titles_ProxyAuthRequired {
            get {
                return ResourceManager.GetString("Titles_ProxyAuthRequired", resourceCulture);
            }
        }
        
        public static string Titles_ReleaseNotes {
            get {
                return ResourceManager.GetString("Titles_ReleaseNotes", resourceCulture);
            }
        }
        
        public static string Titles_SelectIcon {
            get {
                return ResourceManager.GetString("Titles_SelectIcon", resourceCulture);
            }
        }
        
        public static string Titles_SelectUnityBundle {
            get {
                return ResourceManager.GetString("Titles_SelectUnityBundle", resourceCulture);
            }
        }
        
        public static string Titles_SignIn {
            get {
                return ResourceManager.GetString("Titles_SignIn", resourceCulture);
            }
        }
        
        public static string Titles_SignOut {
            get {
                return ResourceManager.GetString("Titles_SignOut", resourceCulture);
            }
        }
        
        public static string Titles_UpdateEnvironment {
            get {
                return ResourceManager.GetString("Titles_UpdateEnvironment", resourceCulture);
            }
        }
        
        public static string Titles_UpdateEnvironmentEx {
            get {
                return ResourceManager.GetString("Titles_UpdateEnvironmentEx", resourceCulture);
            }
        }
        
        public static string ToolTips_AddFavorite {
            get {
                return ResourceManager.GetString("ToolTips_AddFavorite", resourceCulture);
            }
        }
        
        public static string ToolTips_BundleVersion {
            get {
                return ResourceManager.GetString("ToolTips_BundleVersion", resourceCulture);
            }
        }
        
        public static string ToolTips_ClickReleaseInformation {
            get {
                return ResourceManager.GetString("ToolTips_ClickReleaseInformation", resourceCulture);
            }
        }
        
        public static string ToolTips_ComponentsModuleDisabled {
            get {
                return ResourceManager.GetString("ToolTips_ComponentsModuleDisabled", resourceCulture);
            }
        }
        
        public static string ToolTips_Dependency {
            get {
                return ResourceManager.GetString("ToolTips_Dependency", resourceCulture);
            }
        }
        
        public static string ToolTips_DeprecatedOrRemoved {
            get {
                return ResourceManager.GetString("ToolTips_DeprecatedOrRemoved", resourceCulture);
            }
        }
        
        public static string ToolTips_DownloadSize {
            get {
                return ResourceManager.GetString("ToolTips_DownloadSize", resourceCulture);
            }
        }
        
        public static string ToolTips_FilterNativeLanguage {
            get {
                return ResourceManager.GetString("ToolTips_FilterNativeLanguage", resourceCulture);
            }
        }
        
        public static string ToolTips_FiterMasterable {
            get {
                return ResourceManager.GetString("ToolTips_FiterMasterable", resourceCulture);
            }
        }
        
        public static string ToolTips_ReleaseIsMasterable {
            get {
                return ResourceManager.GetString("ToolTips_ReleaseIsMasterable", resourceCulture);
            }
        }
        
        public static string ToolTips_RemoveFavorite {
            get {
                return ResourceManager.GetString("ToolTips_RemoveFavorite", resourceCulture);
            }
        }
        
        public static string ToolTips_ScanningForDevices {
            get {
                return ResourceManager.GetString("ToolTips_ScanningForDevices", resourceCulture);
            }
        }
        
        public static string ToolTips_SkippingInstallation {
            get {
                return ResourceManager.GetString("ToolTips_SkippingInstallation", resourceCulture);
            }
        }
        
        public static string ToolTips_VersionSubstitution {
            get {
                return ResourceManager.GetString("ToolTips_VersionSubstitution", resourceCulture);
            }
        }
        
        public static string UpDownloader_BadStatusCode {
            get {
                return ResourceManager.GetString("UpDownloader_BadStatusCode", resourceCulture);
            }
        }
        
        public static string UpDownloader_BaseUriError {
            get {
                return ResourceManager.GetString("UpDownloader_BaseUriError", resourceCulture);
            }
        }
        
        public static string UpDownloader_CacheError {
            get {
                return ResourceManager.GetString("UpDownloader_CacheError", resourceCulture);
            }
        }
        
        public static string UpDownloader_CacheInvalid {
            get {
                return ResourceManager.GetString("UpDownloader_CacheInvalid", resourceCulture);
            }
        }
        
        public static string UpDownloader_CachePermissions {
            get {
                return ResourceManager.GetString("UpDownloader_CachePermissions", resourceCulture);
            }
        }
        
        public static string UpDownloader_HashError {
            get {
                return ResourceManager.GetString("UpDownloader_HashError", resourceCulture);
            }
        }
        
        public static string UpDownloader_HashFail {
            get {
                return ResourceManager.GetString("UpDownloader_HashFail", resourceCulture);
            }
        }
        
        public static string UpDownloader_NoDownloadUrl {
            get {
                return ResourceManager.GetString("UpDownloader_NoDownloadUrl", resourceCulture);
            }
        }
        
        public static string UpDownloader_NoUploadUrl {
            get {
                return ResourceManager.GetString("UpDownloader_NoUploadUrl", resourceCulture);
            }
        }
        
        public static string UpDownloader_TransferError {
            get {
                return ResourceManager.GetString("UpDownloader_TransferError", resourceCulture);
            }
        }
        
        public static string Utilities_InstallationCorrupted {
            get {
                return ResourceManager.GetString("Utilities_InstallationCorrupted", resourceCulture);
            }
        }
        
        public static string WebCredentialsControlTitle {
            get {
                return ResourceManager.GetString("WebCredentialsControlTitle", resourceCulture);
            }
        }
        
        public static string WiiUPligin_MenuChangerAborted {
            get {
                return ResourceManager.GetString("WiiUPligin_MenuChangerAborted", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_Aborted {
            get {
                return ResourceManager.GetString("WiiUPlugin_Aborted", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_AutoSelectHDDText {
            get {
                return ResourceManager.GetString("WiiUPlugin_AutoSelectHDDText", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_BankUploadCompleted {
            get {
                return ResourceManager.GetString("WiiUPlugin_BankUploadCompleted", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_BinaryUpdated {
            get {
                return ResourceManager.GetString("WiiUPlugin_BinaryUpdated", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_BridgeUnreachable {
            get {
                return ResourceManager.GetString("WiiUPlugin_BridgeUnreachable", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_CafeUpdateArgPrecedence {
            get {
                return ResourceManager.GetString("WiiUPlugin_CafeUpdateArgPrecedence", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_CafeXAborted {
            get {
                return ResourceManager.GetString("WiiUPlugin_CafeXAborted", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_CafeXError {
            get {
                return ResourceManager.GetString("WiiUPlugin_CafeXError", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_CafeXException {
            get {
                return ResourceManager.GetString("WiiUPlugin_CafeXException", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_CafeXReturnCode {
            get {
                return ResourceManager.GetString("WiiUPlugin_CafeXReturnCode", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_CantStartCafeX {
            get {
                return ResourceManager.GetString("WiiUPlugin_CantStartCafeX", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_CantUpdateWiiUMenuMode {
            get {
                return ResourceManager.GetString("WiiUPlugin_CantUpdateWiiUMenuMode", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_CheckingMenuChangerUpload {
            get {
                return ResourceManager.GetString("WiiUPlugin_CheckingMenuChangerUpload", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_CheckingWumadImage {
            get {
                return ResourceManager.GetString("WiiUPlugin_CheckingWumadImage", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_DeviceBankNowConfigured {
            get {
                return ResourceManager.GetString("WiiUPlugin_DeviceBankNowConfigured", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_DeviceInNAND {
            get {
                return ResourceManager.GetString("WiiUPlugin_DeviceInNAND", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_DeviceIsNotWiiU {
            get {
                return ResourceManager.GetString("WiiUPlugin_DeviceIsNotWiiU", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_DeviceNotDiscovered {
            get {
                return ResourceManager.GetString("WiiUPlugin_DeviceNotDiscovered", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_DeviceType {
            get {
                return ResourceManager.GetString("WiiUPlugin_DeviceType", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_DeviceUpdateAborted {
            get {
                return ResourceManager.GetString("WiiUPlugin_DeviceUpdateAborted", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_DeviceUpdateFailed {
            get {
                return ResourceManager.GetString("WiiUPlugin_DeviceUpdateFailed", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_DeviceUpdateFinished {
            get {
                return ResourceManager.GetString("WiiUPlugin_DeviceUpdateFinished", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_DevkitmsgUnresponsive {
            get {
                return ResourceManager.GetString("WiiUPlugin_DevkitmsgUnresponsive", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_DRCPairingCompleted {
            get {
                return ResourceManager.GetString("WiiUPlugin_DRCPairingCompleted", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_DRCPairingFailed {
            get {
                return ResourceManager.GetString("WiiUPlugin_DRCPairingFailed", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_ERROR {
            get {
                return ResourceManager.GetString("WiiUPlugin_ERROR", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_ErrorCafeStopping {
            get {
                return ResourceManager.GetString("WiiUPlugin_ErrorCafeStopping", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_ErrorEndOfStream {
            get {
                return ResourceManager.GetString("WiiUPlugin_ErrorEndOfStream", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_ErrorLocatingFirmware {
            get {
                return ResourceManager.GetString("WiiUPlugin_ErrorLocatingFirmware", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_ExpectingCafeXrc {
            get {
                return ResourceManager.GetString("WiiUPlugin_ExpectingCafeXrc", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_FileReadException {
            get {
                return ResourceManager.GetString("WiiUPlugin_FileReadException", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_First {
            get {
                return ResourceManager.GetString("WiiUPlugin_First", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_HostbridgeUpdated {
            get {
                return ResourceManager.GetString("WiiUPlugin_HostbridgeUpdated", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_HostbridgeUpdateFailed {
            get {
                return ResourceManager.GetString("WiiUPlugin_HostbridgeUpdateFailed", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_InvalidIPAddress {
            get {
                return ResourceManager.GetString("WiiUPlugin_InvalidIPAddress", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_InvalidPotentialVersionResult {
            get {
                return ResourceManager.GetString("WiiUPlugin_InvalidPotentialVersionResult", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_InvalidVersionProvided {
            get {
                return ResourceManager.GetString("WiiUPlugin_InvalidVersionProvided", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_Last {
            get {
                return ResourceManager.GetString("WiiUPlugin_Last", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_MenuChangerCancelled {
            get {
                return ResourceManager.GetString("WiiUPlugin_MenuChangerCancelled", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_MenuChangerDRCPairingTitle {
            get {
                return ResourceManager.GetString("WiiUPlugin_MenuChangerDRCPairingTitle", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_MenuChangerFailed {
            get {
                return ResourceManager.GetString("WiiUPlugin_MenuChangerFailed", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_MenuChangerFilesCorrupted {
            get {
                return ResourceManager.GetString("WiiUPlugin_MenuChangerFilesCorrupted", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_MenuChangerFinished {
            get {
                return ResourceManager.GetString("WiiUPlugin_MenuChangerFinished", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_MenuChangerInstallationAborted {
            get {
                return ResourceManager.GetString("WiiUPlugin_MenuChangerInstallationAborted", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_MenuChangerInstallationCompleted {
            get {
                return ResourceManager.GetString("WiiUPlugin_MenuChangerInstallationCompleted", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_MenuChangerInstallationStart {
            get {
                return ResourceManager.GetString("WiiUPlugin_MenuChangerInstallationStart", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_MenuChangerInstallerPresent {
            get {
                return ResourceManager.GetString("WiiUPlugin_MenuChangerInstallerPresent", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_MenuChangerNANDFailed {
            get {
                return ResourceManager.GetString("WiiUPlugin_MenuChangerNANDFailed", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_MenuChangerPairingCodes {
            get {
                return ResourceManager.GetString("WiiUPlugin_MenuChangerPairingCodes", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_MenuChangerRegionCompleted {
            get {
                return ResourceManager.GetString("WiiUPlugin_MenuChangerRegionCompleted", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_MenuChangerRegionFailed {
            get {
                return ResourceManager.GetString("WiiUPlugin_MenuChangerRegionFailed", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_MenuChangerRemovingWumad {
            get {
                return ResourceManager.GetString("WiiUPlugin_MenuChangerRemovingWumad", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_MenuChangerTitle {
            get {
                return ResourceManager.GetString("WiiUPlugin_MenuChangerTitle", resourceCulture);
            }
        }
    }
}
