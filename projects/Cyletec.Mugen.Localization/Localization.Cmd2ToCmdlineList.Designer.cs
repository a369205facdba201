namespace Cyletec.Mugen {
    public partial class Localization {
        
        public static string Cmd2_Simple_Environment_Not_Archived {
            get {
                return ResourceManager.GetString("Cmd2_Simple_Environment_Not_Archived", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_Environment_Recovery_Not_Possible {
            get {
                return ResourceManager.GetString("Cmd2_Simple_Environment_Recovery_Not_Possible", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_EnvironmentExported {
            get {
                return ResourceManager.GetString("Cmd2_Simple_EnvironmentExported", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_ErrorSelectingInstallAll {
            get {
                return ResourceManager.GetString("Cmd2_Simple_ErrorSelectingInstallAll", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_FamilyAlreadyInstalled {
            get {
                return ResourceManager.GetString("Cmd2_Simple_FamilyAlreadyInstalled", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_FamilyNotAvailable {
            get {
                return ResourceManager.GetString("Cmd2_Simple_FamilyNotAvailable", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_FamilyNotInstalled {
            get {
                return ResourceManager.GetString("Cmd2_Simple_FamilyNotInstalled", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_Installing {
            get {
                return ResourceManager.GetString("Cmd2_Simple_Installing", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_Manifest_Miss {
            get {
                return ResourceManager.GetString("Cmd2_Simple_Manifest_Miss", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_NoEnvInfo {
            get {
                return ResourceManager.GetString("Cmd2_Simple_NoEnvInfo", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_NoLoginInfo {
            get {
                return ResourceManager.GetString("Cmd2_Simple_NoLoginInfo", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_NoReleasesAvailable {
            get {
                return ResourceManager.GetString("Cmd2_Simple_NoReleasesAvailable", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_NothingToRollBackTo {
            get {
                return ResourceManager.GetString("Cmd2_Simple_NothingToRollBackTo", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_NoUpdateAvailable {
            get {
                return ResourceManager.GetString("Cmd2_Simple_NoUpdateAvailable", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_Origin_Local {
            get {
                return ResourceManager.GetString("Cmd2_Simple_Origin_Local", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_Origin_NotRecognized_Error {
            get {
                return ResourceManager.GetString("Cmd2_Simple_Origin_NotRecognized_Error", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_Origin_NotRecognized_Help {
            get {
                return ResourceManager.GetString("Cmd2_Simple_Origin_NotRecognized_Help", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_Origin_Server {
            get {
                return ResourceManager.GetString("Cmd2_Simple_Origin_Server", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_RollbackNeedsZarf {
            get {
                return ResourceManager.GetString("Cmd2_Simple_RollbackNeedsZarf", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_TermsNotAccepted {
            get {
                return ResourceManager.GetString("Cmd2_Simple_TermsNotAccepted", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_Uninstalling {
            get {
                return ResourceManager.GetString("Cmd2_Simple_Uninstalling", resourceCulture);
            }
        }
        
        public static string Cmd2_Simple_UpdatingTo {
            get {
                return ResourceManager.GetString("Cmd2_Simple_UpdatingTo", resourceCulture);
            }
        }
        
        public static string Cmd2_SimpleEnvironment_Already_Archived {
            get {
                return ResourceManager.GetString("Cmd2_SimpleEnvironment_Already_Archived", resourceCulture);
            }
        }
        
        public static string Cmd2_SwitchAlias {
            get {
                return ResourceManager.GetString("Cmd2_SwitchAlias", resourceCulture);
            }
        }
        
        public static string Cmd2_SwitchesAlternates {
            get {
                return ResourceManager.GetString("Cmd2_SwitchesAlternates", resourceCulture);
            }
        }
        
        public static string Cmd2_SwitchesAreAvailable {
            get {
                return ResourceManager.GetString("Cmd2_SwitchesAreAvailable", resourceCulture);
            }
        }
        
        public static string Cmd2_Usage1 {
            get {
                return ResourceManager.GetString("Cmd2_Usage1", resourceCulture);
            }
        }
        
        public static string Cmd2_Usage2 {
            get {
                return ResourceManager.GetString("Cmd2_Usage2", resourceCulture);
            }
        }
        
        public static string Cmdline_AddingFilter {
            get {
                return ResourceManager.GetString("Cmdline_AddingFilter", resourceCulture);
            }
        }
        
        public static string Cmdline_AddingFilter2 {
            get {
                return ResourceManager.GetString("Cmdline_AddingFilter2", resourceCulture);
            }
        }
        
        public static string Cmdline_Aliases {
            get {
                return ResourceManager.GetString("Cmdline_Aliases", resourceCulture);
            }
        }
        
        public static string Cmdline_Argsfile_IgnoringArgsfile {
            get {
                return ResourceManager.GetString("Cmdline_Argsfile_IgnoringArgsfile", resourceCulture);
            }
        }
        
        public static string Cmdline_Argsfile_OpeningFile {
            get {
                return ResourceManager.GetString("Cmdline_Argsfile_OpeningFile", resourceCulture);
            }
        }
        
        public static string Cmdline_Argsfile_OpeningFileFail {
            get {
                return ResourceManager.GetString("Cmdline_Argsfile_OpeningFileFail", resourceCulture);
            }
        }
        
        public static string Cmdline_Argsfile_ParsingFileFinish {
            get {
                return ResourceManager.GetString("Cmdline_Argsfile_ParsingFileFinish", resourceCulture);
            }
        }
        
        public static string Cmdline_Argsfile_ParsingFileStart {
            get {
                return ResourceManager.GetString("Cmdline_Argsfile_ParsingFileStart", resourceCulture);
            }
        }
        
        public static string Cmdline_AuthenticationModeMismatch {
            get {
                return ResourceManager.GetString("Cmdline_AuthenticationModeMismatch", resourceCulture);
            }
        }
        
        public static string Cmdline_Authmode_Set {
            get {
                return ResourceManager.GetString("Cmdline_Authmode_Set", resourceCulture);
            }
        }
        
        public static string Cmdline_CachedManifest_ProcessingFail {
            get {
                return ResourceManager.GetString("Cmdline_CachedManifest_ProcessingFail", resourceCulture);
            }
        }
        
        public static string Cmdline_CachedManifest_ProcessingFinish {
            get {
                return ResourceManager.GetString("Cmdline_CachedManifest_ProcessingFinish", resourceCulture);
            }
        }
        
        public static string Cmdline_CachedManifest_ProcessingStart {
            get {
                return ResourceManager.GetString("Cmdline_CachedManifest_ProcessingStart", resourceCulture);
            }
        }
        
        public static string Cmdline_Cachepath_Set {
            get {
                return ResourceManager.GetString("Cmdline_Cachepath_Set", resourceCulture);
            }
        }
        
        public static string Cmdline_CannotUnderstand {
            get {
                return ResourceManager.GetString("Cmdline_CannotUnderstand", resourceCulture);
            }
        }
        
        public static string Cmdline_CannotUninstallNonglobalPackageError {
            get {
                return ResourceManager.GetString("Cmdline_CannotUninstallNonglobalPackageError", resourceCulture);
            }
        }
        
        public static string Cmdline_CmdHelp_Long {
            get {
                return ResourceManager.GetString("Cmdline_CmdHelp_Long", resourceCulture);
            }
        }
        
        public static string Cmdline_CmdHelp_Short {
            get {
                return ResourceManager.GetString("Cmdline_CmdHelp_Short", resourceCulture);
            }
        }
        
        public static string Cmdline_CmdInstall_Long {
            get {
                return ResourceManager.GetString("Cmdline_CmdInstall_Long", resourceCulture);
            }
        }
        
        public static string Cmdline_CmdInstall_Short {
            get {
                return ResourceManager.GetString("Cmdline_CmdInstall_Short", resourceCulture);
            }
        }
        
        public static string Cmdline_CmdList_Long {
            get {
                return ResourceManager.GetString("Cmdline_CmdList_Long", resourceCulture);
            }
        }
        
        public static string Cmdline_CmdList_ParamListType {
            get {
                return ResourceManager.GetString("Cmdline_CmdList_ParamListType", resourceCulture);
            }
        }
        
        public static string Cmdline_CmdList_Short {
            get {
                return ResourceManager.GetString("Cmdline_CmdList_Short", resourceCulture);
            }
        }
        
        public static string Cmdline_CmdUninstall_Long {
            get {
                return ResourceManager.GetString("Cmdline_CmdUninstall_Long", resourceCulture);
            }
        }
        
        public static string Cmdline_CmdUninstall_Short {
            get {
                return ResourceManager.GetString("Cmdline_CmdUninstall_Short", resourceCulture);
            }
        }
        
        public static string Cmdline_CmdUpdate_Long {
            get {
                return ResourceManager.GetString("Cmdline_CmdUpdate_Long", resourceCulture);
            }
        }
        
        public static string Cmdline_CmdUpdate_Short {
            get {
                return ResourceManager.GetString("Cmdline_CmdUpdate_Short", resourceCulture);
            }
        }
        
        public static string Cmdline_CmdUsage {
            get {
                return ResourceManager.GetString("Cmdline_CmdUsage", resourceCulture);
            }
        }
        
        public static string Cmdline_Commands {
            get {
                return ResourceManager.GetString("Cmdline_Commands", resourceCulture);
            }
        }
        
        public static string Cmdline_ConsoleReadKeyFail {
            get {
                return ResourceManager.GetString("Cmdline_ConsoleReadKeyFail", resourceCulture);
            }
        }
        
        public static string Cmdline_Description {
            get {
                return ResourceManager.GetString("Cmdline_Description", resourceCulture);
            }
        }
        
        public static string Cmdline_DeviceDiscoveryComplete {
            get {
                return ResourceManager.GetString("Cmdline_DeviceDiscoveryComplete", resourceCulture);
            }
        }
        
        public static string Cmdline_DeviceDiscoveryFailed {
            get {
                return ResourceManager.GetString("Cmdline_DeviceDiscoveryFailed", resourceCulture);
            }
        }
        
        public static string Cmdline_DeviceFound {
            get {
                return ResourceManager.GetString("Cmdline_DeviceFound", resourceCulture);
            }
        }
        
        public static string Cmdline_DownloadManifest_AuthenticateServer {
            get {
                return ResourceManager.GetString("Cmdline_DownloadManifest_AuthenticateServer", resourceCulture);
            }
        }
        
        public static string Cmdline_DownloadManifest_ConnectionCheckFail {
            get {
                return ResourceManager.GetString("Cmdline_DownloadManifest_ConnectionCheckFail", resourceCulture);
            }
        }
        
        public static string Cmdline_DownloadManifest_ConnectionCheckFinish {
            get {
                return ResourceManager.GetString("Cmdline_DownloadManifest_ConnectionCheckFinish", resourceCulture);
            }
        }
        
        public static string Cmdline_DownloadManifest_ConnectionCheckStart {
            get {
                return ResourceManager.GetString("Cmdline_DownloadManifest_ConnectionCheckStart", resourceCulture);
            }
        }
        
        public static string Cmdline_DownloadManifest_DownloadFail {
            get {
                return ResourceManager.GetString("Cmdline_DownloadManifest_DownloadFail", resourceCulture);
            }
        }
        
        public static string Cmdline_DownloadManifest_DownloadFinish {
            get {
                return ResourceManager.GetString("Cmdline_DownloadManifest_DownloadFinish", resourceCulture);
            }
        }
        
        public static string Cmdline_DownloadManifest_DownloadStart {
            get {
                return ResourceManager.GetString("Cmdline_DownloadManifest_DownloadStart", resourceCulture);
            }
        }
        
        public static string Cmdline_DownloadManifest_MissingParameter {
            get {
                return ResourceManager.GetString("Cmdline_DownloadManifest_MissingParameter", resourceCulture);
            }
        }
        
        public static string Cmdline_DownloadManifest_ParseFail {
            get {
                return ResourceManager.GetString("Cmdline_DownloadManifest_ParseFail", resourceCulture);
            }
        }
        
        public static string Cmdline_DownloadManifest_ParseFinish {
            get {
                return ResourceManager.GetString("Cmdline_DownloadManifest_ParseFinish", resourceCulture);
            }
        }
        
        public static string Cmdline_DownloadManifest_ParseStart {
            get {
                return ResourceManager.GetString("Cmdline_DownloadManifest_ParseStart", resourceCulture);
            }
        }
        
        public static string Cmdline_DownloadManifest_SetCredentials {
            get {
                return ResourceManager.GetString("Cmdline_DownloadManifest_SetCredentials", resourceCulture);
            }
        }
        
        public static string Cmdline_Environment_Set {
            get {
                return ResourceManager.GetString("Cmdline_Environment_Set", resourceCulture);
            }
        }
        
        public static string Cmdline_EnvironmentFound {
            get {
                return ResourceManager.GetString("Cmdline_EnvironmentFound", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleHeader {
            get {
                return ResourceManager.GetString("Cmdline_ExampleHeader", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleHelpCmd {
            get {
                return ResourceManager.GetString("Cmdline_ExampleHelpCmd", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleHelpCmd_Description {
            get {
                return ResourceManager.GetString("Cmdline_ExampleHelpCmd_Description", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleInstallCmd {
            get {
                return ResourceManager.GetString("Cmdline_ExampleInstallCmd", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleInstallCmd_Description {
            get {
                return ResourceManager.GetString("Cmdline_ExampleInstallCmd_Description", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleListDevicesCmd {
            get {
                return ResourceManager.GetString("Cmdline_ExampleListDevicesCmd", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleListDevicesCmd_Description {
            get {
                return ResourceManager.GetString("Cmdline_ExampleListDevicesCmd_Description", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleListDeviceVersionsCmd {
            get {
                return ResourceManager.GetString("Cmdline_ExampleListDeviceVersionsCmd", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleListDeviceVersionsCmd_Description {
            get {
                return ResourceManager.GetString("Cmdline_ExampleListDeviceVersionsCmd_Description", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleListEnvironmentsCmd {
            get {
                return ResourceManager.GetString("Cmdline_ExampleListEnvironmentsCmd", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleListEnvironmentsCmd_Description {
            get {
                return ResourceManager.GetString("Cmdline_ExampleListEnvironmentsCmd_Description", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleListExperiencesCmd {
            get {
                return ResourceManager.GetString("Cmdline_ExampleListExperiencesCmd", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleListExperiencesCmd_Description {
            get {
                return ResourceManager.GetString("Cmdline_ExampleListExperiencesCmd_Description", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleListPackagesCmd {
            get {
                return ResourceManager.GetString("Cmdline_ExampleListPackagesCmd", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleListPackagesCmd_Description {
            get {
                return ResourceManager.GetString("Cmdline_ExampleListPackagesCmd_Description", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleUninstallCmd {
            get {
                return ResourceManager.GetString("Cmdline_ExampleUninstallCmd", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleUninstallCmd_Description {
            get {
                return ResourceManager.GetString("Cmdline_ExampleUninstallCmd_Description", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleUninstallPackageCmd {
            get {
                return ResourceManager.GetString("Cmdline_ExampleUninstallPackageCmd", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleUninstallPackageCmd_Description {
            get {
                return ResourceManager.GetString("Cmdline_ExampleUninstallPackageCmd_Description", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleUpdateCmd {
            get {
                return ResourceManager.GetString("Cmdline_ExampleUpdateCmd", resourceCulture);
            }
        }
        
        public static string Cmdline_ExampleUpdateCmd_Description {
            get {
                return ResourceManager.GetString("Cmdline_ExampleUpdateCmd_Description", resourceCulture);
            }
        }
        
        public static string Cmdline_ExitEngine_Finish {
            get {
                return ResourceManager.GetString("Cmdline_ExitEngine_Finish", resourceCulture);
            }
        }
        
        public static string Cmdline_ExitEngine_Start {
            get {
                return ResourceManager.GetString("Cmdline_ExitEngine_Start", resourceCulture);
            }
        }
        
        public static string Cmdline_ExitHardwareEngine_Finish {
            get {
                return ResourceManager.GetString("Cmdline_ExitHardwareEngine_Finish", resourceCulture);
            }
        }
        
        public static string Cmdline_ExitHardwareEngine_Start {
            get {
                return ResourceManager.GetString("Cmdline_ExitHardwareEngine_Start", resourceCulture);
            }
        }
        
        public static string Cmdline_FindInstalledPackagesFail {
            get {
                return ResourceManager.GetString("Cmdline_FindInstalledPackagesFail", resourceCulture);
            }
        }
        
        public static string Cmdline_FindInstalledPackagesFinish {
            get {
                return ResourceManager.GetString("Cmdline_FindInstalledPackagesFinish", resourceCulture);
            }
        }
        
        public static string Cmdline_FindInstalledPackagesStart {
            get {
                return ResourceManager.GetString("Cmdline_FindInstalledPackagesStart", resourceCulture);
            }
        }
        
        public static string Cmdline_FriendlyNameNotFound {
            get {
                return ResourceManager.GetString("Cmdline_FriendlyNameNotFound", resourceCulture);
            }
        }
        
        public static string Cmdline_GlobalOptions {
            get {
                return ResourceManager.GetString("Cmdline_GlobalOptions", resourceCulture);
            }
        }
        
        public static string Cmdline_GroupSelectFinish {
            get {
                return ResourceManager.GetString("Cmdline_GroupSelectFinish", resourceCulture);
            }
        }
        
        public static string Cmdline_GroupSelectIgnore {
            get {
                return ResourceManager.GetString("Cmdline_GroupSelectIgnore", resourceCulture);
            }
        }
        
        public static string Cmdline_GroupSelectStart {
            get {
                return ResourceManager.GetString("Cmdline_GroupSelectStart", resourceCulture);
            }
        }
        
        public static string Cmdline_GroupSelectWarn {
            get {
                return ResourceManager.GetString("Cmdline_GroupSelectWarn", resourceCulture);
            }
        }
        
        public static string Cmdline_Ignoring {
            get {
                return ResourceManager.GetString("Cmdline_Ignoring", resourceCulture);
            }
        }
        
        public static string Cmdline_Info {
            get {
                return ResourceManager.GetString("Cmdline_Info", resourceCulture);
            }
        }
        
        public static string Cmdline_InitEngine_Finish {
            get {
                return ResourceManager.GetString("Cmdline_InitEngine_Finish", resourceCulture);
            }
        }
        
        public static string Cmdline_InitEngine_Start {
            get {
                return ResourceManager.GetString("Cmdline_InitEngine_Start", resourceCulture);
            }
        }
        
        public static string Cmdline_InitHardwareEngine_Finish {
            get {
                return ResourceManager.GetString("Cmdline_InitHardwareEngine_Finish", resourceCulture);
            }
        }
        
        public static string Cmdline_InitHardwareEngine_Start {
            get {
                return ResourceManager.GetString("Cmdline_InitHardwareEngine_Start", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_CacheCleanupFinish {
            get {
                return ResourceManager.GetString("Cmdline_Install_CacheCleanupFinish", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_CacheCleanupStart {
            get {
                return ResourceManager.GetString("Cmdline_Install_CacheCleanupStart", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_CachePath {
            get {
                return ResourceManager.GetString("Cmdline_Install_CachePath", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_CachePathTemp {
            get {
                return ResourceManager.GetString("Cmdline_Install_CachePathTemp", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_CreateEnvironmentDirFinish {
            get {
                return ResourceManager.GetString("Cmdline_Install_CreateEnvironmentDirFinish", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_CreateEnvironmentDirStart {
            get {
                return ResourceManager.GetString("Cmdline_Install_CreateEnvironmentDirStart", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_CreateEnvironmentFail {
            get {
                return ResourceManager.GetString("Cmdline_Install_CreateEnvironmentFail", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_CreateEnvironmentFinish {
            get {
                return ResourceManager.GetString("Cmdline_Install_CreateEnvironmentFinish", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_CreateEnvironmentStart {
            get {
                return ResourceManager.GetString("Cmdline_Install_CreateEnvironmentStart", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_DependencyCheckFinish {
            get {
                return ResourceManager.GetString("Cmdline_Install_DependencyCheckFinish", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_DependencyCheckOptions {
            get {
                return ResourceManager.GetString("Cmdline_Install_DependencyCheckOptions", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_DependencyCheckStart {
            get {
                return ResourceManager.GetString("Cmdline_Install_DependencyCheckStart", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_DownloadFail {
            get {
                return ResourceManager.GetString("Cmdline_Install_DownloadFail", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_DownloadFinish {
            get {
                return ResourceManager.GetString("Cmdline_Install_DownloadFinish", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_DownloadStart {
            get {
                return ResourceManager.GetString("Cmdline_Install_DownloadStart", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_ExperiencePackageCheck {
            get {
                return ResourceManager.GetString("Cmdline_Install_ExperiencePackageCheck", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_ExperiencePackageFound {
            get {
                return ResourceManager.GetString("Cmdline_Install_ExperiencePackageFound", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_ExperiencePackageOptions {
            get {
                return ResourceManager.GetString("Cmdline_Install_ExperiencePackageOptions", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_InstallFail {
            get {
                return ResourceManager.GetString("Cmdline_Install_InstallFail", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_InstallFinish {
            get {
                return ResourceManager.GetString("Cmdline_Install_InstallFinish", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_InstallStart {
            get {
                return ResourceManager.GetString("Cmdline_Install_InstallStart", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_MissingExperienceOrEnvironment {
            get {
                return ResourceManager.GetString("Cmdline_Install_MissingExperienceOrEnvironment", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_MultipleInstalledFromGroup {
            get {
                return ResourceManager.GetString("Cmdline_Install_MultipleInstalledFromGroup", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_NoPackages {
            get {
                return ResourceManager.GetString("Cmdline_Install_NoPackages", resourceCulture);
            }
        }
        
        public static string Cmdline_Install_NumPackages {
            get {
                return ResourceManager.GetString("Cmdline_Install_NumPackages", resourceCulture);
            }
        }
        
        public static string Cmdline_InstallOnlyOneCorePackage {
            get {
                return ResourceManager.GetString("Cmdline_InstallOnlyOneCorePackage", resourceCulture);
            }
        }
        
        public static string Cmdline_InstallOnlyOneExperience {
            get {
                return ResourceManager.GetString("Cmdline_InstallOnlyOneExperience", resourceCulture);
            }
        }
        
        public static string Cmdline_Installroot_Set {
            get {
                return ResourceManager.GetString("Cmdline_Installroot_Set", resourceCulture);
            }
        }
        
        public static string Cmdline_InvalidAuthMode {
            get {
                return ResourceManager.GetString("Cmdline_InvalidAuthMode", resourceCulture);
            }
        }
        
        public static string Cmdline_InvalidCacheDir {
            get {
                return ResourceManager.GetString("Cmdline_InvalidCacheDir", resourceCulture);
            }
        }
        
        public static string Cmdline_InvalidEnvironment {
            get {
                return ResourceManager.GetString("Cmdline_InvalidEnvironment", resourceCulture);
            }
        }
        
        public static string Cmdline_InvalidParameter {
            get {
                return ResourceManager.GetString("Cmdline_InvalidParameter", resourceCulture);
            }
        }
        
        public static string Cmdline_InvalidPathForClientGUI {
            get {
                return ResourceManager.GetString("Cmdline_InvalidPathForClientGUI", resourceCulture);
            }
        }
        
        public static string Cmdline_InvalidRootAndEnvName {
            get {
                return ResourceManager.GetString("Cmdline_InvalidRootAndEnvName", resourceCulture);
            }
        }
        
        public static string Cmdline_KnownServersAre {
            get {
                return ResourceManager.GetString("Cmdline_KnownServersAre", resourceCulture);
            }
        }
        
        public static string Cmdline_List_DeviceNotFound {
            get {
                return ResourceManager.GetString("Cmdline_List_DeviceNotFound", resourceCulture);
            }
        }
        
        public static string Cmdline_List_DevicePotentialVersionsNotFound {
            get {
                return ResourceManager.GetString("Cmdline_List_DevicePotentialVersionsNotFound", resourceCulture);
            }
        }
        
        public static string Cmdline_List_DevicesDiscoveringPlatform {
            get {
                return ResourceManager.GetString("Cmdline_List_DevicesDiscoveringPlatform", resourceCulture);
            }
        }
        
        public static string Cmdline_List_DevicesNone {
            get {
                return ResourceManager.GetString("Cmdline_List_DevicesNone", resourceCulture);
            }
        }
        
        public static string Cmdline_List_DevicesProcessing {
            get {
                return ResourceManager.GetString("Cmdline_List_DevicesProcessing", resourceCulture);
            }
        }
        
        public static string Cmdline_List_DevicesResult {
            get {
                return ResourceManager.GetString("Cmdline_List_DevicesResult", resourceCulture);
            }
        }
        
        public static string Cmdline_List_DeviceversionDiscoveringFinish {
            get {
                return ResourceManager.GetString("Cmdline_List_DeviceversionDiscoveringFinish", resourceCulture);
            }
        }
        
        public static string Cmdline_List_DeviceversionsDiscoveringFail {
            get {
                return ResourceManager.GetString("Cmdline_List_DeviceversionsDiscoveringFail", resourceCulture);
            }
        }
        
        public static string Cmdline_List_DeviceversionsDiscoveringStart {
            get {
                return ResourceManager.GetString("Cmdline_List_DeviceversionsDiscoveringStart", resourceCulture);
            }
        }
        
        public static string Cmdline_List_DeviceVersionsInvalidDevice {
            get {
                return ResourceManager.GetString("Cmdline_List_DeviceVersionsInvalidDevice", resourceCulture);
            }
        }
        
        public static string Cmdline_List_DeviceversionsNotFound {
            get {
                return ResourceManager.GetString("Cmdline_List_DeviceversionsNotFound", resourceCulture);
            }
        }
        
        public static string Cmdline_List_EnvironmentsIgnoringStatus {
            get {
                return ResourceManager.GetString("Cmdline_List_EnvironmentsIgnoringStatus", resourceCulture);
            }
        }
        
        public static string Cmdline_List_EnvironmentsProcessingInstalled {
            get {
                return ResourceManager.GetString("Cmdline_List_EnvironmentsProcessingInstalled", resourceCulture);
            }
        }
        
        public static string Cmdline_List_EnvironmentsResult {
            get {
                return ResourceManager.GetString("Cmdline_List_EnvironmentsResult", resourceCulture);
            }
        }
        
        public static string Cmdline_List_ExperiencesProcessingAvailable {
            get {
                return ResourceManager.GetString("Cmdline_List_ExperiencesProcessingAvailable", resourceCulture);
            }
        }
        
        public static string Cmdline_List_ExperiencesProcessingInstalled {
            get {
                return ResourceManager.GetString("Cmdline_List_ExperiencesProcessingInstalled", resourceCulture);
            }
        }
        
        public static string Cmdline_List_ExperiencesResult {
            get {
                return ResourceManager.GetString("Cmdline_List_ExperiencesResult", resourceCulture);
            }
        }
        
        public static string Cmdline_List_ExperiencesResultEnvironment {
            get {
                return ResourceManager.GetString("Cmdline_List_ExperiencesResultEnvironment", resourceCulture);
            }
        }
        
        public static string Cmdline_List_ExperiencesResultPackage {
            get {
                return ResourceManager.GetString("Cmdline_List_ExperiencesResultPackage", resourceCulture);
            }
        }
        
        public static string Cmdline_List_ExperiencesSkipInstalled {
            get {
                return ResourceManager.GetString("Cmdline_List_ExperiencesSkipInstalled", resourceCulture);
            }
        }
        
        public static string Cmdline_List_PackagesProcessingAvailable {
            get {
                return ResourceManager.GetString("Cmdline_List_PackagesProcessingAvailable", resourceCulture);
            }
        }
        
        public static string Cmdline_List_PackagesProcessingInstalled {
            get {
                return ResourceManager.GetString("Cmdline_List_PackagesProcessingInstalled", resourceCulture);
            }
        }
        
        public static string Cmdline_List_PackagesResult {
            get {
                return ResourceManager.GetString("Cmdline_List_PackagesResult", resourceCulture);
            }
        }
        
        public static string Cmdline_List_PackagesResultEnvironment {
            get {
                return ResourceManager.GetString("Cmdline_List_PackagesResultEnvironment", resourceCulture);
            }
        }
        
        public static string Cmdline_List_PackagesResultExperience {
            get {
                return ResourceManager.GetString("Cmdline_List_PackagesResultExperience", resourceCulture);
            }
        }
        
        public static string Cmdline_List_PackagesSkipInstalled {
            get {
                return ResourceManager.GetString("Cmdline_List_PackagesSkipInstalled", resourceCulture);
            }
        }
        
        public static string Cmdline_List_PotentialVersionsInvalidDevice {
            get {
                return ResourceManager.GetString("Cmdline_List_PotentialVersionsInvalidDevice", resourceCulture);
            }
        }
    }
}
