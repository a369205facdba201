namespace Cyletec.Mugen {
    using System;
    
    
    public partial class Localization {

        /// <summary>
        ///   Looks up a localized string similar to Path too long or too short..
        /// </summary>
        public static string InstallerModel_PathTooLongOrTooShort {
            // Every read calls the ResourceManager again and nothing is cached here. A change of
            // UI culture is therefore picked up on the next read of any property in this class.
            get {
                // The key passed to GetString must match the resource entry name exactly,
                // independent of the property name. Renaming the property leaves lookups working,
                // but editing this literal without renaming the entry makes GetString return null.
                // A null result would then reach every caller that shows or formats this text.
                return ResourceManager.GetString("InstallerModel_PathTooLongOrTooShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Errors found during execution.
        /// </summary>
        public static string InstallerModel_PostInstallErrorHeader {
            get {
                // The value is a short header line. Any list of individual errors is shown with it
                // separately and is not part of this resource.
                return ResourceManager.GetString("InstallerModel_PostInstallErrorHeader", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Update completed..
        /// </summary>
        public static string InstallerModel_PrecheckCompleted {
            get {
                // This key is looked up by its own name, not by its text. Its text matches other
                // keys, such as the hardware update one, but they remain separate resources and
                // can be translated differently.
                return ResourceManager.GetString("InstallerModel_PrecheckCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pre-check error occured.
        /// </summary>
        public static string InstallerModel_PreCheckErrorHeader {
            get {
                return ResourceManager.GetString("InstallerModel_PreCheckErrorHeader", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cache location is read-only..
        /// </summary>
        public static string InstallerModel_ReadOnlyCacheLocation {
            get {
                // This is a plain sentence with no placeholders, so callers append the failing
                // path themselves if they want it shown.
                return ResourceManager.GetString("InstallerModel_ReadOnlyCacheLocation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install Directory read-only..
        /// </summary>
        public static string InstallerModel_ReadOnlyInstallDir {
            get {
                // This is a plain sentence with no placeholders, like the cache variant above.
                return ResourceManager.GetString("InstallerModel_ReadOnlyInstallDir", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Execution cancelled..
        /// </summary>
        public static string InstallerModel_RecorderCancelled {
            get {
                return ResourceManager.GetString("InstallerModel_RecorderCancelled", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Execution completed..
        /// </summary>
        public static string InstallerModel_RecorderCompleted {
            get {
                return ResourceManager.GetString("InstallerModel_RecorderCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File access in use. .
        /// </summary>
        public static string InstallerModel_RecorderInUse {
            get {
                // The text ends with a trailing space before the full stop. Callers that
                // concatenate a path or detail after it rely on the text as it stands, so trimming
                // the resource changes the joined output.
                return ResourceManager.GetString("InstallerModel_RecorderInUse", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Recorder files not found. .
        /// </summary>
        public static string InstallerModel_RecorderNotFound {
            get {
                // The text has the same trailing space as the in-use message, so concatenated
                // details line up in the same way.
                return ResourceManager.GetString("InstallerModel_RecorderNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to recover environment..
        /// </summary>
        public static string InstallerModel_RecoveryFailedText {
            get {
                return ResourceManager.GetString("InstallerModel_RecoveryFailedText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recover Operation Failed.
        /// </summary>
        public static string InstallerModel_RecoveryFailedTitle {
            get {
                return ResourceManager.GetString("InstallerModel_RecoveryFailedTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cyletec Mugen has encountered an error during the last operation and the affected environment probably has corrupted files. Apply the local cached package again to restore it back to its original form.
        ///Make sure there are no programs accessing the environment files when running the Recover.
        ///.
        /// </summary>
        public static string InstallerModel_RecoveryNotification {
            get {
                // This multi-line text contains embedded line breaks that are part of the resource
                // value. Dialogs that display it must allow wrapping, or the second instruction
                // line is cut off.
                return ResourceManager.GetString("InstallerModel_RecoveryNotification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recovering Environment.
        /// </summary>
        public static string InstallerModel_RecoveryNotificationTitle {
            get {
                // This title goes with the recovery notification text. Both are separate keys, so
                // translating one does not update the other.
                return ResourceManager.GetString("InstallerModel_RecoveryNotificationTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Directory is busy..
        /// </summary>
        public static string InstallerModel_RenameBusyHeader {
            get {
                return ResourceManager.GetString("InstallerModel_RenameBusyHeader", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rename complete.
        /// </summary>
        public static string InstallerModel_RenameCompleteHeader {
            get {
                return ResourceManager.GetString("InstallerModel_RenameCompleteHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rename failed.
        /// </summary>
        public static string InstallerModel_RenameFailedHeader {
            get {
                return ResourceManager.GetString("InstallerModel_RenameFailedHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Path is too long..
        /// </summary>
        public static string InstallerModel_RenamePathOverflow {
            get {
                // This is the rename-specific overflow text. The install-path length message
                // elsewhere takes a {0} limit, but this one has no placeholder.
                return ResourceManager.GetString("InstallerModel_RenamePathOverflow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rollback operation: newer versions dependency broken..
        /// </summary>
        public static string InstallerModel_RollbackDependencyBroken {
            get {
                return ResourceManager.GetString("InstallerModel_RollbackDependencyBroken", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The server in the manifest URL is not in LocationUriMap. Server: {0}.
        /// </summary>
        public static string InstallerModel_ServerNotInLocationUriMapConfig {
            get {
                // This is a composite format string, and {0} receives the server taken from the
                // manifest URL. It needs at least one argument when passed to string.Format; with
                // none, string.Format throws FormatException.
                return ResourceManager.GetString("InstallerModel_ServerNotInLocationUriMapConfig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Source and destination environments cannot be the same..
        /// </summary>
        public static string InstallerModel_SourceAndDestinationEnvsCannotBeTheSame {
            get {
                // This is a plain sentence without placeholders.
                return ResourceManager.GetString("InstallerModel_SourceAndDestinationEnvsCannotBeTheSame", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to connect to the server..
        /// </summary>
        public static string InstallerModel_UnableToConnectToServer {
            get {
                return ResourceManager.GetString("InstallerModel_UnableToConnectToServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Megazarf fails to export environment:.
        /// </summary>
        public static string InstallerModel_UnableToExportMegaZarf {
            get {
                // The text ends with a colon and no placeholder, so callers are expected to append
                // the export error detail after it.
                return ResourceManager.GetString("InstallerModel_UnableToExportMegaZarf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to find experience for update..
        /// </summary>
        public static string InstallerModel_UnableToFindExperience {
            get {
                return ResourceManager.GetString("InstallerModel_UnableToFindExperience", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to find experience ID from Version..
        /// </summary>
        public static string InstallerModel_UnableToFindExperienceIdFromVersion {
            get {
                return ResourceManager.GetString("InstallerModel_UnableToFindExperienceIdFromVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to find manifest URL in serverInfo..
        /// </summary>
        public static string InstallerModel_UnableToFindManifestUrlInServerInfo {
            get {
                return ResourceManager.GetString("InstallerModel_UnableToFindManifestUrlInServerInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to find installation sequence from backup export file..
        /// </summary>
        public static string InstallerModel_UnableToGetInstallationSeqFromMegaZarf {
            get {
                return ResourceManager.GetString("InstallerModel_UnableToGetInstallationSeqFromMegaZarf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to find manifest from backup export file..
        /// </summary>
        public static string InstallerModel_UnableToGetManifestFromMegaZarf {
            get {
                return ResourceManager.GetString("InstallerModel_UnableToGetManifestFromMegaZarf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Megazarf fails to import environment:.
        /// </summary>
        public static string InstallerModel_UnableToImportMegaZarf {
            get {
                // The text ends with a colon like the export variant, and the import error detail
                // is appended by the caller.
                return ResourceManager.GetString("InstallerModel_UnableToImportMegaZarf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to login..
        /// </summary>
        public static string InstallerModel_UnableToLogin {
            get {
                return ResourceManager.GetString("InstallerModel_UnableToLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to login: 
        ///StatusCode: {0}
        ///Description: {1}.
        /// </summary>
        public static string InstallerModel_UnableToLoginWithStatusAndDescription {
            get {
                // {0} receives the status code and {1} receives the description, on separate
                // lines. string.Format needs at least two arguments, or it throws FormatException.
                // For example, arguments 401 and "Unauthorized" give three lines, starting with
                // "Unable to login:".
                return ResourceManager.GetString("InstallerModel_UnableToLoginWithStatusAndDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The selected environment has not yet been created..
        /// </summary>
        public static string InstallerModel_UnableToSetNotCreatedEnvironment {
            get {
                return ResourceManager.GetString("InstallerModel_UnableToSetNotCreatedEnvironment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to bytes.
        /// </summary>
        public static string InstallerModel_UnitsBytes {
            get {
                // This is the smallest size unit and the first in the series bytes, KB, MB, GB,
                // TB, PB, EB, ZB, YB. Each unit is a separate key, so a formatter that walks the
                // series must fetch them in that order.
                return ResourceManager.GetString("InstallerModel_UnitsBytes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to EB.
        /// </summary>
        public static string InstallerModel_UnitsExa {
            get {
                // This is the exa unit, the seventh entry in the bytes-to-yotta series.
                return ResourceManager.GetString("InstallerModel_UnitsExa", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to GB.
        /// </summary>
        public static string InstallerModel_UnitsGiga {
            get {
                // This is the giga unit, the fourth entry in the bytes-to-yotta series.
                return ResourceManager.GetString("InstallerModel_UnitsGiga", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to KB.
        /// </summary>
        public static string InstallerModel_UnitsKilo {
            get {
                // This is the kilo unit, the second entry in the bytes-to-yotta series.
                return ResourceManager.GetString("InstallerModel_UnitsKilo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MB.
        /// </summary>
        public static string InstallerModel_UnitsMega {
            get {
                // This is the mega unit, the third entry in the bytes-to-yotta series.
                return ResourceManager.GetString("InstallerModel_UnitsMega", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PB.
        /// </summary>
        public static string InstallerModel_UnitsPeta {
            get {
                // This is the peta unit, the sixth entry in the bytes-to-yotta series.
                return ResourceManager.GetString("InstallerModel_UnitsPeta", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TB.
        /// </summary>
        public static string InstallerModel_UnitsTera {
            get {
                // This is the tera unit, the fifth entry in the bytes-to-yotta series.
                return ResourceManager.GetString("InstallerModel_UnitsTera", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to YB.
        /// </summary>
        public static string InstallerModel_UnitsYotta {
            get {
                // This is the yotta unit, the last entry in the bytes-to-yotta series. These
                // properties are declared alphabetically, not in size order, so any ordering must
                // come from the caller.
                return ResourceManager.GetString("InstallerModel_UnitsYotta", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ZB.
        /// </summary>
        public static string InstallerModel_UnitsZetta {
            get {
                // This is the zetta unit, the eighth entry in the bytes-to-yotta series.
                return ResourceManager.GetString("InstallerModel_UnitsZetta", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Package {0} specify a dependency not found in the manifest ({1}).
        /// </summary>
        public static string InstallerModel_UnknownDependency {
            get {
                // {0} receives the package and {1} receives the missing dependency. string.Format
                // needs two arguments.
                return ResourceManager.GetString("InstallerModel_UnknownDependency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown Error..
        /// </summary>
        public static string InstallerModel_UnknownError {
            get {
                return ResourceManager.GetString("InstallerModel_UnknownError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} has a dependency that it is not satisfied ({1})..
        /// </summary>
        public static string InstallerModel_UnmetDependency {
            get {
                // {0} receives the dependent item and {1} receives the dependency. string.Format
                // needs two arguments.
                return ResourceManager.GetString("InstallerModel_UnmetDependency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} has a dependency that it is not satisfied (Required {1} {2} but found {3})..
        /// </summary>
        public static string InstallerModel_UnmetDependencyWithVersion {
            get {
                // This format needs four arguments: the dependent item, the required name, the
                // required version and the version found. For example, arguments "A", "B", "2.0"
                // and "1.5" yield "A has a dependency that it is not satisfied (Required B 2.0 but
                // found 1.5).". Passing fewer than four arguments throws FormatException.
                return ResourceManager.GetString("InstallerModel_UnmetDependencyWithVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Empty Username or Password.
        /// </summary>
        public static string InstallerModel_UnsetCredentials {
            get {
                // This is the short form of the credentials message. The longer sentence under
                // UserOrPasswordEmpty is a separate key.
                return ResourceManager.GetString("InstallerModel_UnsetCredentials", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to One or more required fields are empty. Please fill in the Username and Password to proceed..
        /// </summary>
        public static string InstallerModel_UserOrPasswordEmpty {
            get {
                return ResourceManager.GetString("InstallerModel_UserOrPasswordEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Welcome.
        /// </summary>
        public static string InstallerModel_Welcome {
            get {
                return ResourceManager.GetString("InstallerModel_Welcome", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operation complete..
        /// </summary>
        public static string InstallerModelRenameCompleteDescription {
            get {
                // This key has no underscore between the prefix and the rest, unlike its
                // neighbours. The literal must stay as it is to match the resource entry.
                return ResourceManager.GetString("InstallerModelRenameCompleteDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The environment has been successfully re-indexed. Mugen is currently reset..
        /// </summary>
        public static string InstallerViewModel__IndexSuccessDescription {
            get {
                // The key contains a double underscore. It must be kept verbatim, because
                // GetString matches names exactly.
                return ResourceManager.GetString("InstallerViewModel__IndexSuccessDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All Products.
        /// </summary>
        public static string InstallerViewModel_AllProducts {
            get {
                return ResourceManager.GetString("InstallerViewModel_AllProducts", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cyletec Mugen.
        /// </summary>
        public static string InstallerViewModel_ApplicationTitle {
            get {
                // This text is identical to ApplicationTitle2, but it is a separate key and can
                // diverge per language.
                return ResourceManager.GetString("InstallerViewModel_ApplicationTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cyletec Mugen.
        /// </summary>
        public static string InstallerViewModel_ApplicationTitle2 {
            get {
                // This text duplicates ApplicationTitle under its own key. Changing one entry does
                // not change the other.
                return ResourceManager.GetString("InstallerViewModel_ApplicationTitle2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Apply.
        /// </summary>
        public static string InstallerViewModel_ApplyChanges {
            get {
                return ResourceManager.GetString("InstallerViewModel_ApplyChanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure.
        /// </summary>
        public static string InstallerViewModel_AreYouSure {
            get {
                return ResourceManager.GetString("InstallerViewModel_AreYouSure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Authorization Error.
        /// </summary>
        public static string InstallerViewModel_AuthErrorTitle {
            get {
                return ResourceManager.GetString("InstallerViewModel_AuthErrorTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Back.
        /// </summary>
        public static string InstallerViewModel_Back {
            get {
                return ResourceManager.GetString("InstallerViewModel_Back", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This is the last SDK environment on your system (with the selected architecture 32-bit / 64-bit), which includes installers, and therefore MUST be backed up..
        /// </summary>
        public static string InstallerViewModel_BackupEnvWithPackageInstallers {
            get {
                // This is a plain sentence. The mention of 32-bit and 64-bit is fixed text and is
                // not filled from arguments.
                return ResourceManager.GetString("InstallerViewModel_BackupEnvWithPackageInstallers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Couldn&apos;t find step with name &apos;{0}&apos; in &apos;{1}&apos;..
        /// </summary>
        public static string InstallerViewModel_BadStepException {
            get {
                // {0} receives the step name and {1} receives the container it was searched in.
                // string.Format needs two arguments. The XML comment shows &apos;, but the stored
                // value holds plain apostrophes.
                return ResourceManager.GetString("InstallerViewModel_BadStepException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cache Location is invalid or was not provided..
        /// </summary>
        public static string InstallerViewModel_CacheInvalidOrNotProvided {
            get {
                return ResourceManager.GetString("InstallerViewModel_CacheInvalidOrNotProvided", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The cache exceeds the defined shared limit: {0} of {1} used..
        /// </summary>
        public static string InstallerViewModel_CacheRestrictionSizeMessage {
            get {
                // {0} receives the amount used and {1} receives the limit. Both are inserted as
                // already-formatted text, so unit selection happens before the call.
                return ResourceManager.GetString("InstallerViewModel_CacheRestrictionSizeMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calculating disk requirements.
        /// </summary>
        public static string InstallerViewModel_Calculating {
            get {
                return ResourceManager.GetString("InstallerViewModel_Calculating", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string InstallerViewModel_Cancel {
            get {
                return ResourceManager.GetString("InstallerViewModel_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Canceled.
        /// </summary>
        public static string InstallerViewModel_Canceled {
            get {
                return ResourceManager.GetString("InstallerViewModel_Canceled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancellation completed.
        /// </summary>
        public static string InstallerViewModel_CancellationCompleted {
            get {
                return ResourceManager.GetString("InstallerViewModel_CancellationCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancellation started.
        /// </summary>
        public static string InstallerViewModel_CancellationStarted {
            get {
                return ResourceManager.GetString("InstallerViewModel_CancellationStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancelled.
        /// </summary>
        public static string InstallerViewModel_CancelledDeviceUpdate {
            get {
                return ResourceManager.GetString("InstallerViewModel_CancelledDeviceUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancelling.
        /// </summary>
        public static string InstallerViewModel_Cancelling {
            get {
                return ResourceManager.GetString("InstallerViewModel_Cancelling", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Can&apos;t send feedback at the moment.
        /// </summary>
        public static string InstallerViewModel_CantSendFeedback {
            get {
                // The summary shows &apos; as XML escaping only. The resource value contains a
                // normal apostrophe.
                return ResourceManager.GetString("InstallerViewModel_CantSendFeedback", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change the current cache path to a writable directory, and click OK to download the packages..
        /// </summary>
        public static string InstallerViewModel_CheckCacheLocationAtFirstRun {
            get {
                return ResourceManager.GetString("InstallerViewModel_CheckCacheLocationAtFirstRun", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clear Cache.
        /// </summary>
        public static string InstallerViewModel_ClearCache {
            get {
                return ResourceManager.GetString("InstallerViewModel_ClearCache", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cyletec Mugen is unsupported in the currently registered location.
        ///Please reinstall the client..
        /// </summary>
        public static string InstallerViewModel_ClientUnsuported {
            get {
                // This two-line message relies on the embedded line break in the resource value.
                return ResourceManager.GetString("InstallerViewModel_ClientUnsuported", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Client update required.
        /// </summary>
        public static string InstallerViewModel_ClientUpdateHeader {
            get {
                return ResourceManager.GetString("InstallerViewModel_ClientUpdateHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please close all files, programs, or accounts accessing the environment along with Mugen.
        ///Retry to delete the environment again..
        /// </summary>
        public static string InstallerViewModel_CloseFilesBeforeDeleteEnvironment {
            get {
                // This two-line message relies on the embedded line break in the resource value.
                return ResourceManager.GetString("InstallerViewModel_CloseFilesBeforeDeleteEnvironment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to close the update without executing updates?.
        /// </summary>
        public static string InstallerViewModel_CloseWithoutUpdatesQuestion {
            get {
                return ResourceManager.GetString("InstallerViewModel_CloseWithoutUpdatesQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update completed. Please exit the application.
        ///If you attempt to continue using this program without reopening it, please be aware that you may get an error when attempting to install additional packages or restoring a backup..
        /// </summary>
        public static string InstallerViewModel_Completed {
            get {
                // This two-line text has its warning on the second line. Displays that show only
                // the first line lose that warning.
                return ResourceManager.GetString("InstallerViewModel_Completed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This browse will delete the cache and free up memory. Are you sure you want to proceed?.
        /// </summary>
        public static string InstallerViewModel_ConfirmClearCache {
            get {
                return ResourceManager.GetString("InstallerViewModel_ConfirmClearCache", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The pre-check has failed. Are you sure you want to continue with the update?.
        /// </summary>
        public static string InstallerViewModel_ContinueIfPrecheckFailedDialog {
            get {
                return ResourceManager.GetString("InstallerViewModel_ContinueIfPrecheckFailedDialog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You can the try to copy it again..
        /// </summary>
        public static string InstallerViewModel_CopyEnvironmentCancelled {
            get {
                return ResourceManager.GetString("InstallerViewModel_CopyEnvironmentCancelled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy Completed.
        /// </summary>
        public static string InstallerViewModel_CopyEnvironmentCompleted {
            get {
                return ResourceManager.GetString("InstallerViewModel_CopyEnvironmentCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to copy the environment..
        /// </summary>
        public static string InstallerViewModel_CopyEnvironmentFailed {
            get {
                return ResourceManager.GetString("InstallerViewModel_CopyEnvironmentFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copying environment {0}. 
        ///Copying the environment may take several minutes to complete depending on your environment size. .
        /// </summary>
        public static string InstallerViewModel_CopyingEnvironmentName {
            get {
                // {0} receives the environment name. The value spans two lines and ends with a
                // trailing space before the final full stop.
                return ResourceManager.GetString("InstallerViewModel_CopyingEnvironmentName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manifest was not copied..
        /// </summary>
        public static string InstallerViewModel_CopyManifestCompleted {
            get {
                return ResourceManager.GetString("InstallerViewModel_CopyManifestCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deletion cancelled.
        /// </summary>
        public static string InstallerViewModel_DeleteEnvironmentCancelled {
            get {
                return ResourceManager.GetString("InstallerViewModel_DeleteEnvironmentCancelled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deletion complete.
        /// </summary>
        public static string InstallerViewModel_DeleteEnvironmentCompleted {
            get {
                return ResourceManager.GetString("InstallerViewModel_DeleteEnvironmentCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Operation Failed..
        /// </summary>
        public static string InstallerViewModel_DeleteEnvironmentFailed {
            get {
                return ResourceManager.GetString("InstallerViewModel_DeleteEnvironmentFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deleting environment {0}. 
        ///Deleting the environment may take several minutes to complete. .
        /// </summary>
        public static string InstallerViewModel_DeletingEnvironmentName {
            get {
                // {0} receives the environment name and the value spans two lines, matching the
                // copying text.
                return ResourceManager.GetString("InstallerViewModel_DeletingEnvironmentName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Detecting packages. This may take a while..
        /// </summary>
        public static string InstallerViewModel_DetectingPackages {
            get {
                return ResourceManager.GetString("InstallerViewModel_DetectingPackages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Telemetry data can&apos;t be send, client in Diagnose mode and this action is disabled.
        ///See Installer_PrivacyPolicy.txt.
        /// </summary>
        public static string InstallerViewModel_DisabledTelemetryTooltip {
            get {
                // This two-line text names a file on its second line. That file name is fixed
                // text, not a placeholder.
                return ResourceManager.GetString("InstallerViewModel_DisabledTelemetryTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download started ({0}).
        /// </summary>
        public static string InstallerViewModel_DownloadBegin {
            get {
                // {0} receives the item being downloaded. There is exactly one argument.
                return ResourceManager.GetString("InstallerViewModel_DownloadBegin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download ended ({0}).
        /// </summary>
        public static string InstallerViewModel_DownloadEnd {
            get {
                // {0} receives the item whose download ended, matching the download-started text.
                return ResourceManager.GetString("InstallerViewModel_DownloadEnd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download Failed..
        /// </summary>
        public static string InstallerViewModel_DownloadFailed {
            get {
                return ResourceManager.GetString("InstallerViewModel_DownloadFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Downloading Client Update.
        /// </summary>
        public static string InstallerViewModel_DownloadingClientUpdate {
            get {
                return ResourceManager.GetString("InstallerViewModel_DownloadingClientUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to download a package from a distinct server for this environment index. Please change the serverKey on the manifest URL. Check the &lt;a&gt;setup guide.&lt;/a&gt;.
        /// </summary>
        public static string InstallerViewModel_DownloadUrlsFromDifferentServer {
            get {
                // The value contains literal <a> and </a> tags. The summary shows them as &lt; and
                // &gt; only because of XML comment escaping. The caller must render or strip these
                // tags, or they appear verbatim. Any string.Format on this text is safe because it
                // has no braces.
                return ResourceManager.GetString("InstallerViewModel_DownloadUrlsFromDifferentServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Drive was removed while exporting..
        /// </summary>
        public static string InstallerViewModel_DriveRemoved {
            get {
                return ResourceManager.GetString("InstallerViewModel_DriveRemoved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cache Location cannot be empty..
        /// </summary>
        public static string InstallerViewModel_EmptyCacheLocation {
            get {
                return ResourceManager.GetString("InstallerViewModel_EmptyCacheLocation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install Location cannot be empty..
        /// </summary>
        public static string InstallerViewModel_EmptyInstallLocation {
            get {
                return ResourceManager.GetString("InstallerViewModel_EmptyInstallLocation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password is empty;.
        /// </summary>
        public static string InstallerViewModel_EmptyPassword {
            get {
                // The text ends with a semicolon. This fits joining several empty-field messages
                // one after another.
                return ResourceManager.GetString("InstallerViewModel_EmptyPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server is empty;.
        /// </summary>
        public static string InstallerViewModel_EmptyServer {
            get {
                // This ends with a semicolon like the other empty-field messages, so concatenating
                // them gives a run such as "Password is empty;Server is empty;".
                return ResourceManager.GetString("InstallerViewModel_EmptyServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Username is empty;.
        /// </summary>
        public static string InstallerViewModel_EmptyUsername {
            get {
                // This ends with a semicolon like the other empty-field messages.
                return ResourceManager.GetString("InstallerViewModel_EmptyUsername", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to UNSAFE SELECTION OPTION ENABLED ON THIS CLIENT!
        ///Unofficial or unnecessary (or causing conflicts) previous version packages may be installed if you select them from the packages list (instead of selecting experiences directly)..
        /// </summary>
        public static string InstallerViewModel_EnablingUsafeSelectionWarning {
            get {
                // The first line is upper case in the resource itself. Casing is part of the
                // value, not applied by the caller.
                return ResourceManager.GetString("InstallerViewModel_EnablingUsafeSelectionWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Changing the environment will lose the hardware selected, do you want to continue?.
        /// </summary>
        public static string InstallerViewModel_EnvironmentChangeHardwareSelectionLostConfirm {
            get {
                return ResourceManager.GetString("InstallerViewModel_EnvironmentChangeHardwareSelectionLostConfirm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy Environment.
        /// </summary>
        public static string InstallerViewModel_EnvironmentCopy {
            get {
                return ResourceManager.GetString("InstallerViewModel_EnvironmentCopy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy {0} environment.
        ///Copying to {1}.
        /// </summary>
        public static string InstallerViewModel_EnvironmentCopyFromTo {
            get {
                // {0} receives the source environment and {1} receives the destination, on
                // separate lines.
                return ResourceManager.GetString("InstallerViewModel_EnvironmentCopyFromTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Environment.
        /// </summary>
        public static string InstallerViewModel_EnvironmentDelete {
            get {
                return ResourceManager.GetString("InstallerViewModel_EnvironmentDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to delete environment. This attempt will unlist the environment from Cyletec Mugen anyway..
        /// </summary>
        public static string InstallerViewModel_EnvironmentDeleteFailed {
            get {
                return ResourceManager.GetString("InstallerViewModel_EnvironmentDeleteFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The {0} environment has been unlisted from Cyletec Mugen, but environment files could not be deleted. If you want to delete the environment manually, please do it after this client is closed..
        /// </summary>
        public static string InstallerViewModel_EnvironmentDeleteFailedDescription {
            get {
                // {0} receives the environment name. This text follows the delete-failed message,
                // which states that the environment is unlisted even when deletion fails.
                return ResourceManager.GetString("InstallerViewModel_EnvironmentDeleteFailedDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Process.
        /// </summary>
        public static string InstallerViewModel_EnvironmentDeleteInProgress {
            get {
                return ResourceManager.GetString("InstallerViewModel_EnvironmentDeleteInProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Successful.
        /// </summary>
        public static string InstallerViewModel_EnvironmentDeleteSuccess {
            get {
                return ResourceManager.GetString("InstallerViewModel_EnvironmentDeleteSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Environment {0} was successfully deleted..
        /// </summary>
        public static string InstallerViewModel_EnvironmentDeleteSuccessDescription {
            get {
                // {0} receives the environment name.
                return ResourceManager.GetString("InstallerViewModel_EnvironmentDeleteSuccessDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} doesn&apos;t have any index variation.
        ///{1} can&apos;t be installed using this selection..
        /// </summary>
        public static string InstallerViewModel_EnvironmentHasNoIndex {
            get {
                // {0} receives the environment and {1} receives what cannot be installed, on
                // separate lines. The value also contains apostrophes that the summary shows
                // escaped.
                return ResourceManager.GetString("InstallerViewModel_EnvironmentHasNoIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} environment not found. 
        ///Installing using the preferred one. .
        /// </summary>
        public static string InstallerViewModel_EnvironmentNotFound {
            get {
                // {0} receives the requested environment name. The first line ends with a trailing
                // space before the break.
                return ResourceManager.GetString("InstallerViewModel_EnvironmentNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Environment {0} is now ready to use For more information, please refer to the Troubleshooting Guide to manually restore your environment..
        /// </summary>
        public static string InstallerViewModel_EnvironmentRecoverySuccessDescription {
            get {
                // {0} receives the environment name.
                return ResourceManager.GetString("InstallerViewModel_EnvironmentRecoverySuccessDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operation in progress, please wait for this to finish.
        ///Processes can take several minutes..
        /// </summary>
        public static string InstallerViewModel_ErrorOpInProgress {
            get {
                return ResourceManager.GetString("InstallerViewModel_ErrorOpInProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Previous selection includes software from a different family than the selected environment, those packages were deselected..
        /// </summary>
        public static string InstallerViewModel_EULADialogConfirmSoftwareMissing {
            get {
                return ResourceManager.GetString("InstallerViewModel_EULADialogConfirmSoftwareMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The selection for install contains packages that are separately licensed and/or for use only by NX-licensed game developers in research and development.  Please ensure you are properly licensed to use the software before continuing..
        /// </summary>
        public static string InstallerViewModel_EULADialogForRelease {
            get {
                return ResourceManager.GetString("InstallerViewModel_EULADialogForRelease", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There are no selected packages or experiences..
        /// </summary>
        public static string InstallerViewModel_EULADialogNothingToInstall {
            get {
                return ResourceManager.GetString("InstallerViewModel_EULADialogNothingToInstall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to execute these updates?.
        /// </summary>
        public static string InstallerViewModel_ExecuteUpdatesQuestion {
            get {
                return ResourceManager.GetString("InstallerViewModel_ExecuteUpdatesQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Close the window?.
        /// </summary>
        public static string InstallerViewModel_ExitWarning {
            get {
                return ResourceManager.GetString("InstallerViewModel_ExitWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup.
        /// </summary>
        public static string InstallerViewModel_Export {
            get {
                return ResourceManager.GetString("InstallerViewModel_Export", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup Completed.
        /// </summary>
        public static string InstallerViewModel_ExportCompleted {
            get {
                return ResourceManager.GetString("InstallerViewModel_ExportCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export Failed..
        /// </summary>
        public static string InstallerViewModel_ExportFailed {
            get {
                return ResourceManager.GetString("InstallerViewModel_ExportFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The backup file generated was {0}.
        ///.
        /// </summary>
        public static string InstallerViewModel_ExportFinalSize {
            get {
                // {0} receives the backup size as already-formatted text. The value ends with a
                // line break and then a full stop.
                return ResourceManager.GetString("InstallerViewModel_ExportFinalSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exporting environment.
        ///This may take several minutes to complete depending on your environment size. .
        /// </summary>
        public static string InstallerViewModel_ExportingEnvironment {
            get {
                return ResourceManager.GetString("InstallerViewModel_ExportingEnvironment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed.
        /// </summary>
        public static string InstallerViewModel_FailedDeviceUpdate {
            get {
                return ResourceManager.GetString("InstallerViewModel_FailedDeviceUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failure.
        /// </summary>
        public static string InstallerViewModel_Failure {
            get {
                return ResourceManager.GetString("InstallerViewModel_Failure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File {0} already exists Do you want to overwrite?.
        /// </summary>
        public static string InstallerViewModel_FileExistPopup {
            get {
                // {0} receives the file name.
                return ResourceManager.GetString("InstallerViewModel_FileExistPopup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed because of incompatible CTR/RVL Versions. You can try installing only one family at a time, or installing an environment that includes all the CTR or RVL versions you want to install..
        /// </summary>
        public static string InstallerViewModel_GenericFailureDueToIncompatibleFamilies {
            get {
                return ResourceManager.GetString("InstallerViewModel_GenericFailureDueToIncompatibleFamilies", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check for updates.
        /// </summary>
        public static string InstallerViewModel_GettingManifest {
            get {
                return ResourceManager.GetString("InstallerViewModel_GettingManifest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The global .dlls {0} can&apos;t be changed without breaking environments created with older SDKs..
        /// </summary>
        public static string InstallerViewModel_GlobalsThatCannotBeUpgradedWithoutBreakingEnvs {
            get {
                // {0} receives the list of global DLLs as one string. Callers join multiple names
                // before formatting.
                return ResourceManager.GetString("InstallerViewModel_GlobalsThatCannotBeUpgradedWithoutBreakingEnvs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Abort.
        /// </summary>
        public static string InstallerViewModel_HardwareUpdate_AbortButton {
            get {
                return ResourceManager.GetString("InstallerViewModel_HardwareUpdate_AbortButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancelled.
        /// </summary>
        public static string InstallerViewModel_HardwareUpdate_Cancelled {
            get {
                return ResourceManager.GetString("InstallerViewModel_HardwareUpdate_Cancelled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update completed..
        /// </summary>
        public static string InstallerViewModel_HardwareUpdate_Completed {
            get {
                return ResourceManager.GetString("InstallerViewModel_HardwareUpdate_Completed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed.
        /// </summary>
        public static string InstallerViewModel_HardwareUpdate_Failed {
            get {
                return ResourceManager.GetString("InstallerViewModel_HardwareUpdate_Failed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update can take several minutes to complete depending on your hardware and environments size..
        /// </summary>
        public static string InstallerViewModel_HardwareUpdate_InProgress {
            get {
                return ResourceManager.GetString("InstallerViewModel_HardwareUpdate_InProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Whenever you use this option you will share PII to Cyletec: {0} Particular piece of data will be sent to Cyletec: {0} &lt;font color=&apos;#636363&apos;&gt;All hardware information: &lt;/font&gt; {0} -Device ISN (Information Serial Number) {0} -Device SerialN (the same number printed in the boxes) {0} -Device MLC ID (Multimedia MLC #ID) {0} -MAC Address {0} &lt;font color=&apos;#636363&apos;&gt; Additional Information in case of error: &lt;/font&gt; {0} -Path of each package Megazarf try to expand {0} -Specific Information of any devices found {0} -Process stack trace..
        /// </summary>
        public static string InstallerViewModel_ImprovementProgram {
            get {
                // Every {0} in this value is filled with the same argument. It is used as a
                // separator between items. For example, passing a newline puts each item on its
                // own line, and passing "" runs them together. The value also contains <font> tags
                // that the summary shows escaped, and the display must be able to render them.
                return ResourceManager.GetString("InstallerViewModel_ImprovementProgram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Participate in Customer Experience Improvement Program.
        /// </summary>
        public static string InstallerViewModel_ImprovementProgramTitle {
            get {
                return ResourceManager.GetString("InstallerViewModel_ImprovementProgramTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A non-officially supported update was detected. Check if you have selected packages from previous versions, or deselect the unsafe selection options, then refresh..
        /// </summary>
        public static string InstallerViewModel_IncompatibleReleaseAlreadyInstalledOnUpdate {
            get {
                return ResourceManager.GetString("InstallerViewModel_IncompatibleReleaseAlreadyInstalledOnUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You should upgrade the environments using that version before trying to upgrade {0} environment..
        /// </summary>
        public static string InstallerViewModel_IncompatibleVersionInstalledInOtherEnvs {
            get {
                // {0} receives the environment name.
                return ResourceManager.GetString("InstallerViewModel_IncompatibleVersionInstalledInOtherEnvs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Files detected for {0}, starting installation.
        /// </summary>
        public static string InstallerViewModel_InstallBegin {
            get {
                // {0} receives the package or item whose files were detected.
                return ResourceManager.GetString("InstallerViewModel_InstallBegin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installing.
        /// </summary>
        public static string InstallerViewModel_InstallControlText {
            get {
                return ResourceManager.GetString("InstallerViewModel_InstallControlText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Package {0} installed.
        /// </summary>
        public static string InstallerViewModel_InstallEnd {
            get {
                // {0} receives the package name.
                return ResourceManager.GetString("InstallerViewModel_InstallEnd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error on {0} (Try again)((Error: {1}).
        /// </summary>
        public static string InstallerViewModel_InstallerFailed {
            get {
                // {0} receives the item and {1} receives the error detail. The parentheses are
                // fixed text, so string.Format needs two arguments.
                return ResourceManager.GetString("InstallerViewModel_InstallerFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installing 1 of 1.
        /// </summary>
        public static string InstallerViewModel_Installing1of1 {
            get {
                // This is the fixed single-item text. It needs no arguments, unlike
                // InstallingNofM.
                return ResourceManager.GetString("InstallerViewModel_Installing1of1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installing {0} of {1}.
        /// </summary>
        public static string InstallerViewModel_InstallingNofM {
            get {
                // {0} receives the current position and {1} receives the total. For example, 3 and
                // 7 give "Installing 3 of 7".
                return ResourceManager.GetString("InstallerViewModel_InstallingNofM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install path should not be more than {0} characters..
        /// </summary>
        public static string InstallerViewModel_InstallPathTooLong {
            get {
                // {0} receives the character limit. The limit is supplied by the caller, not
                // stored in the resource.
                return ResourceManager.GetString("InstallerViewModel_InstallPathTooLong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installation Root can&apos;t be hosted on a Network Drive.
        ///Select a local path..
        /// </summary>
        public static string InstallerViewModel_InstallRootCannotBeNetworkDrive {
            get {
                // This two-line message relies on the embedded line break in the resource value.
                return ResourceManager.GetString("InstallerViewModel_InstallRootCannotBeNetworkDrive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installation Root can&apos;t be found at {0}.
        ///Select another local path to proceed..
        /// </summary>
        public static string InstallerViewModel_InstallRootNotFound {
            get {
                // {0} receives the path that was not found.
                return ResourceManager.GetString("InstallerViewModel_InstallRootNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Full file name is not provided..
        /// </summary>
        public static string InstallerViewModel_InvalidExportFullFileName {
            get {
                return ResourceManager.GetString("InstallerViewModel_InvalidExportFullFileName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please set a valid full file name. .
        /// </summary>
        public static string InstallerViewModel_InvalidExportFullFileNameValidation {
            get {
                return ResourceManager.GetString("InstallerViewModel_InvalidExportFullFileNameValidation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The configuration file has at least one invalid locale..
        /// </summary>
        public static string InstallerViewModel_InvalidLocale {
            get {
                return ResourceManager.GetString("InstallerViewModel_InvalidLocale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cache Location is invalid / not accessible / empty..
        /// </summary>
        public static string InstallerViewModel_InvalidOrEmptyCache {
            get {
                return ResourceManager.GetString("InstallerViewModel_InvalidOrEmptyCache", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install directory is invalid or unable to create!.
        /// </summary>
        public static string InstallerViewModel_InvalidOrUnableToCreateDirectory {
            get {
                return ResourceManager.GetString("InstallerViewModel_InvalidOrUnableToCreateDirectory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Product header version invalid.
        /// </summary>
        public static string InstallerViewModel_InvalidProduct {
            get {
                return ResourceManager.GetString("InstallerViewModel_InvalidProduct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Product header version can&apos;t be understood, please check spelling.
        ///         ARTetris = ar, agbtetris, TYC = thecards, TYC=tyc, .
        /// </summary>
        public static string InstallerViewModel_InvalidProductHelp {
            get {
                // The second line of the value begins with spaces that are part of the resource.
                // It also contains literal '=' mapping text with no placeholders.
                return ResourceManager.GetString("InstallerViewModel_InvalidProductHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to State machine JSON root is invalid..
        /// </summary>
        public static string InstallerViewModel_InvalidStateMachineRoot {
            get {
                return ResourceManager.GetString("InstallerViewModel_InvalidStateMachineRoot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Language changed..
        /// </summary>
        public static string InstallerViewModel_LanguageChangedWarning {
            get {
                return ResourceManager.GetString("InstallerViewModel_LanguageChangedWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install path exceeds 100 characters, this may cause issues with Windows Long Path Restrictions..
        /// </summary>
        public static string InstallerViewModel_LongPathWarning {
            get {
                // The value 100 is fixed inside the text. It is not a placeholder, so changing any
                // limit in code does not change this message.
                return ResourceManager.GetString("InstallerViewModel_LongPathWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Megazarf not found to export backup..
        /// </summary>
        public static string InstallerViewModel_MegazarfNotFound {
            get {
                return ResourceManager.GetString("InstallerViewModel_MegazarfNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The {0} environment will be deleted, including any packages installed, are you sure you want to proceed?.
        /// </summary>
        public static string InstallerViewModel_MsgBoxDeleteEnvironmentConfirmation {
            get {
                // {0} receives the environment name.
                return ResourceManager.GetString("InstallerViewModel_MsgBoxDeleteEnvironmentConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Updating global packages may break environments created with older versions of the environment..
        /// </summary>
        public static string InstallerViewModel_MsgBoxDeleteGlobalPackages {
            get {
                return ResourceManager.GetString("InstallerViewModel_MsgBoxDeleteGlobalPackages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The {0} environment will be unlisted but files will remain, are you sure you want to continue?.
        /// </summary>
        public static string InstallerViewModel_MsgBoxUnlistEnvironmentConfirmation {
            get {
                // {0} receives the environment name. This text describes unlisting, which keeps
                // the files, as opposed to the delete confirmation.
                return ResourceManager.GetString("InstallerViewModel_MsgBoxUnlistEnvironmentConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attention.
        /// </summary>
        public static string InstallerViewModel_MugenAttention {
            get {
                return ResourceManager.GetString("InstallerViewModel_MugenAttention", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        public static string InstallerViewModel_MugenError {
            get {
                return ResourceManager.GetString("InstallerViewModel_MugenError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Question.
        /// </summary>
        public static string InstallerViewModel_MugenQuestion {
            get {
                return ResourceManager.GetString("InstallerViewModel_MugenQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You must accept the EULA to proceed..
        /// </summary>
        public static string InstallerViewModel_MustAcceptEula {
            get {
                return ResourceManager.GetString("InstallerViewModel_MustAcceptEula", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Directory  was not provided..
        /// </summary>
        public static string InstallerViewModel_NewDirectoryNotProvided {
            get {
                // The resource text contains two spaces between "Directory" and "was", and display
                // shows it as stored.
                return ResourceManager.GetString("InstallerViewModel_NewDirectoryNotProvided", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to NEW.
        /// </summary>
        public static string InstallerViewModel_NewEnvironmentComboBoxEntry {
            get {
                return ResourceManager.GetString("InstallerViewModel_NewEnvironmentComboBoxEntry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The New Environment Name doesn&apos;t support Spaces or Slashes..
        /// </summary>
        public static string InstallerViewModel_NewEnvironmentNameContainSpaces {
            get {
                // The value contains an apostrophe that the summary shows as &apos;.
                return ResourceManager.GetString("InstallerViewModel_NewEnvironmentNameContainSpaces", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The New Installation Name already exists..
        /// </summary>
        public static string InstallerViewModel_NewInstallEnvAlreadyExist {
            get {
                return ResourceManager.GetString("InstallerViewModel_NewInstallEnvAlreadyExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The New Installation Name was not provided..
        /// </summary>
        public static string InstallerViewModel_NewInstallNameNotProvided {
            get {
                return ResourceManager.GetString("InstallerViewModel_NewInstallNameNotProvided", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The New Installation Name doesn&apos;t match the requirements..
        /// </summary>
        public static string InstallerViewModel_NewInstallNamingNotValid {
            get {
                return ResourceManager.GetString("InstallerViewModel_NewInstallNamingNotValid", resourceCulture);
            }
        }
    }
}
