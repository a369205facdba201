namespace Cyletec.Mugen {
    public partial class Localization {
        
        public static string WiiUPlugin_MenuChangerUnpairedDRCDuringCmd {
            get {
                return ResourceManager.GetString("WiiUPlugin_MenuChangerUnpairedDRCDuringCmd", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_MenuChangerWarning {
            get {
                return ResourceManager.GetString("WiiUPlugin_MenuChangerWarning", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_MionPSError {
            get {
                return ResourceManager.GetString("WiiUPlugin_MionPSError", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_Name {
            get {
                return ResourceManager.GetString("WiiUPlugin_Name", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_NoCafeXexe {
            get {
                return ResourceManager.GetString("WiiUPlugin_NoCafeXexe", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_NoResponse {
            get {
                return ResourceManager.GetString("WiiUPlugin_NoResponse", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_PairingDRC {
            get {
                return ResourceManager.GetString("WiiUPlugin_PairingDRC", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_PrepareFailure {
            get {
                return ResourceManager.GetString("WiiUPlugin_PrepareFailure", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_PrepareSuccess {
            get {
                return ResourceManager.GetString("WiiUPlugin_PrepareSuccess", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_PreparingDevice {
            get {
                return ResourceManager.GetString("WiiUPlugin_PreparingDevice", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_Recovering {
            get {
                return ResourceManager.GetString("WiiUPlugin_Recovering", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_RecoveryNoTools {
            get {
                return ResourceManager.GetString("WiiUPlugin_RecoveryNoTools", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_Reset {
            get {
                return ResourceManager.GetString("WiiUPlugin_Reset", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_ResetFailed {
            get {
                return ResourceManager.GetString("WiiUPlugin_ResetFailed", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_ResetIncomplete {
            get {
                return ResourceManager.GetString("WiiUPlugin_ResetIncomplete", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_ResetingSettings {
            get {
                return ResourceManager.GetString("WiiUPlugin_ResetingSettings", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_Resetting {
            get {
                return ResourceManager.GetString("WiiUPlugin_Resetting", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_ResettingDevice {
            get {
                return ResourceManager.GetString("WiiUPlugin_ResettingDevice", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_SDKPreparing {
            get {
                return ResourceManager.GetString("WiiUPlugin_SDKPreparing", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_SDKUpdating {
            get {
                return ResourceManager.GetString("WiiUPlugin_SDKUpdating", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_SettingMenuChangerRegion {
            get {
                return ResourceManager.GetString("WiiUPlugin_SettingMenuChangerRegion", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_SettingState {
            get {
                return ResourceManager.GetString("WiiUPlugin_SettingState", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_SettingToNAND {
            get {
                return ResourceManager.GetString("WiiUPlugin_SettingToNAND", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_StoppingDevice {
            get {
                return ResourceManager.GetString("WiiUPlugin_StoppingDevice", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_UIDescription {
            get {
                return ResourceManager.GetString("WiiUPlugin_UIDescription", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_UIHeader {
            get {
                return ResourceManager.GetString("WiiUPlugin_UIHeader", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_UnableToFindHBTools {
            get {
                return ResourceManager.GetString("WiiUPlugin_UnableToFindHBTools", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_UnableToFindUploadedWumad {
            get {
                return ResourceManager.GetString("WiiUPlugin_UnableToFindUploadedWumad", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_UnableToFindWumad {
            get {
                return ResourceManager.GetString("WiiUPlugin_UnableToFindWumad", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_UnableToReadDeviceBankList {
            get {
                return ResourceManager.GetString("WiiUPlugin_UnableToReadDeviceBankList", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_UnableToRefreshDeviceMode {
            get {
                return ResourceManager.GetString("WiiUPlugin_UnableToRefreshDeviceMode", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_UnableToResetDevice {
            get {
                return ResourceManager.GetString("WiiUPlugin_UnableToResetDevice", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_UnableToSetNAND {
            get {
                return ResourceManager.GetString("WiiUPlugin_UnableToSetNAND", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_UnableToUploadMenuChangerWumad {
            get {
                return ResourceManager.GetString("WiiUPlugin_UnableToUploadMenuChangerWumad", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_UnknownSDKVersion {
            get {
                return ResourceManager.GetString("WiiUPlugin_UnknownSDKVersion", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_UnreachableIPAddress {
            get {
                return ResourceManager.GetString("WiiUPlugin_UnreachableIPAddress", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_Updated {
            get {
                return ResourceManager.GetString("WiiUPlugin_Updated", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_UpdateFailed {
            get {
                return ResourceManager.GetString("WiiUPlugin_UpdateFailed", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_Updating {
            get {
                return ResourceManager.GetString("WiiUPlugin_Updating", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_UpdatingImage {
            get {
                return ResourceManager.GetString("WiiUPlugin_UpdatingImage", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_Uploaded {
            get {
                return ResourceManager.GetString("WiiUPlugin_Uploaded", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_UploadFailed {
            get {
                return ResourceManager.GetString("WiiUPlugin_UploadFailed", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_Uploading {
            get {
                return ResourceManager.GetString("WiiUPlugin_Uploading", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_UploadingMenuChangerWumad {
            get {
                return ResourceManager.GetString("WiiUPlugin_UploadingMenuChangerWumad", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_UseFreeBankText {
            get {
                return ResourceManager.GetString("WiiUPlugin_UseFreeBankText", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_VersionUnknown {
            get {
                return ResourceManager.GetString("WiiUPlugin_VersionUnknown", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_Waiting {
            get {
                return ResourceManager.GetString("WiiUPlugin_Waiting", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_Warning {
            get {
                return ResourceManager.GetString("WiiUPlugin_Warning", resourceCulture);
            }
        }
        
        public static string WiiUPlugin_WarningTitle {
            get {
                return ResourceManager.GetString("WiiUPlugin_WarningTitle", resourceCulture);
            }
        }
    }
}
