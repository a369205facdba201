namespace Cyletec.Mugen
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public partial class Localization
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Localization()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Localization.Localization", typeof(Localization).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string About_Copyright
        {
            get
            {
                return ResourceManager.GetString("About_Copyright", resourceCulture);
            }
        }

        public static string About_Title
        {
            get
            {
                return ResourceManager.GetString("About_Title", resourceCulture);
            }
        }

        public static string About_Version
        {
            get
            {
                return ResourceManager.GetString("About_Version", resourceCulture);
            }
        }

        public static string AccountManager_NewAndOldTokensAreTheSame
        {
            get
            {
                return ResourceManager.GetString("AccountManager_NewAndOldTokensAreTheSame", resourceCulture);
            }
        }

        public static string AccountManager_NullCredentialsObj
        {
            get
            {
                return ResourceManager.GetString("AccountManager_NullCredentialsObj", resourceCulture);
            }
        }

        public static string AccountManager_NullUserProvidedName
        {
            get
            {
                return ResourceManager.GetString("AccountManager_NullUserProvidedName", resourceCulture);
            }
        }

        public static string AccountManager_NullUserProvidedPosition
        {
            get
            {
                return ResourceManager.GetString("AccountManager_NullUserProvidedPosition", resourceCulture);
            }
        }

        public static string AccountManager_XML_Parse_Error
        {
            get
            {
                return ResourceManager.GetString("AccountManager_XML_Parse_Error", resourceCulture);
            }
        }

        public static string App_UnhandledExceptionText
        {
            get
            {
                return ResourceManager.GetString("App_UnhandledExceptionText", resourceCulture);
            }
        }

        public static string App_UnhandledExceptionTitle
        {
            get
            {
                return ResourceManager.GetString("App_UnhandledExceptionTitle", resourceCulture);
            }
        }

        public static string Cm2_Simple_Environment_Reinstall_Missing
        {
            get
            {
                return ResourceManager.GetString("Cm2_Simple_Environment_Reinstall_Missing", resourceCulture);
            }
        }

        public static string Cm2_Simple_TermsAccepted
        {
            get
            {
                return ResourceManager.GetString("Cm2_Simple_TermsAccepted", resourceCulture);
            }
        }

        public static string Cmd2_CleaningUp
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CleaningUp", resourceCulture);
            }
        }

        public static string Cmd2_CLP_Cmd_BadParam_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_Cmd_BadParam_Error", resourceCulture);
            }
        }

        public static string Cmd2_CLP_Cmd_BadParam_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_Cmd_BadParam_Help", resourceCulture);
            }
        }

        public static string Cmd2_CLP_Cmd_MissingParam_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_Cmd_MissingParam_Error", resourceCulture);
            }
        }

        public static string Cmd2_CLP_Cmd_MissingParam_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_Cmd_MissingParam_Help", resourceCulture);
            }
        }

        public static string Cmd2_CLP_Cmd_NoMethods_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_Cmd_NoMethods_Error", resourceCulture);
            }
        }

        public static string Cmd2_CLP_Cmd_NoMethods_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_Cmd_NoMethods_Help", resourceCulture);
            }
        }

        public static string Cmd2_CLP_Cmd_Unknown_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_Cmd_Unknown_Error", resourceCulture);
            }
        }

        public static string Cmd2_CLP_Cmd_Unknown_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_Cmd_Unknown_Help", resourceCulture);
            }
        }

        public static string Cmd2_CLP_Cmd_UnknownParam_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_Cmd_UnknownParam_Error", resourceCulture);
            }
        }

        public static string Cmd2_CLP_Cmd_UnknownParam_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_Cmd_UnknownParam_Help", resourceCulture);
            }
        }

        public static string Cmd2_CLP_EmptyInput_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_EmptyInput_Error", resourceCulture);
            }
        }

        public static string Cmd2_CLP_EmptyInput_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_EmptyInput_Help", resourceCulture);
            }
        }

        public static string Cmd2_CLP_ProblemSource
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_ProblemSource", resourceCulture);
            }
        }

        public static string Cmd2_CLP_ProblemSourceFile
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_ProblemSourceFile", resourceCulture);
            }
        }

        public static string Cmd2_CLP_Switch_Decoration_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_Switch_Decoration_Error", resourceCulture);
            }
        }

        public static string Cmd2_CLP_Switch_Generic_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_Switch_Generic_Help", resourceCulture);
            }
        }

        public static string Cmd2_CLP_Switch_Multipart_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_Switch_Multipart_Error", resourceCulture);
            }
        }

        public static string Cmd2_CLP_Switch_NoMatch_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_Switch_NoMatch_Error", resourceCulture);
            }
        }

        public static string Cmd2_CLP_Switch_NoMatch_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_Switch_NoMatch_Help", resourceCulture);
            }
        }

        public static string Cmd2_CLP_Switch_Unexpected_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_Switch_Unexpected_Error", resourceCulture);
            }
        }

        public static string Cmd2_CLP_Switch_Unexpected_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CLP_Switch_Unexpected_Help", resourceCulture);
            }
        }

        public static string Cmd2_CommandAlias
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CommandAlias", resourceCulture);
            }
        }

        public static string Cmd2_CommandsAlternates
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CommandsAlternates", resourceCulture);
            }
        }

        public static string Cmd2_CommandsAreAvailable
        {
            get
            {
                return ResourceManager.GetString("Cmd2_CommandsAreAvailable", resourceCulture);
            }
        }

        public static string Cmd2_Devkit_Aspect_EmptyKey_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Devkit_Aspect_EmptyKey_Help", resourceCulture);
            }
        }

        public static string Cmd2_Devkit_Aspect_EmptyValue_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Devkit_Aspect_EmptyValue_Help", resourceCulture);
            }
        }

        public static string Cmd2_Devkit_Aspect_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Devkit_Aspect_Error", resourceCulture);
            }
        }

        public static string Cmd2_Devkit_Aspect_Label
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Devkit_Aspect_Label", resourceCulture);
            }
        }

        public static string Cmd2_Devkit_Aspect_Update
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Devkit_Aspect_Update", resourceCulture);
            }
        }

        public static string Cmd2_Devkit_Bad_Aspect
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Devkit_Bad_Aspect", resourceCulture);
            }
        }

        public static string Cmd2_Devkit_CantFindUpdates_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Devkit_CantFindUpdates_Error", resourceCulture);
            }
        }

        public static string Cmd2_Devkit_CantFindUpdates_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Devkit_CantFindUpdates_Help", resourceCulture);
            }
        }

        public static string Cmd2_Devkit_EnvEmpty_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Devkit_EnvEmpty_Error", resourceCulture);
            }
        }

        public static string Cmd2_Devkit_EnvEmpty_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Devkit_EnvEmpty_Help", resourceCulture);
            }
        }

        public static string Cmd2_Devkit_Failed
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Devkit_Failed", resourceCulture);
            }
        }

        public static string Cmd2_Devkit_NoUpdatesFound
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Devkit_NoUpdatesFound", resourceCulture);
            }
        }

        public static string Cmd2_Devkit_PairMissing_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Devkit_PairMissing_Error", resourceCulture);
            }
        }

        public static string Cmd2_Devkit_PairMissing_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Devkit_PairMissing_Help", resourceCulture);
            }
        }

        public static string Cmd2_Devkit_Success
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Devkit_Success", resourceCulture);
            }
        }

        public static string Cmd2_Devkit_Update_Applying
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Devkit_Update_Applying", resourceCulture);
            }
        }

        public static string Cmd2_Devkit_Update_Complete
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Devkit_Update_Complete", resourceCulture);
            }
        }

        public static string Cmd2_Devkit_Update_PleaseWait
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Devkit_Update_PleaseWait", resourceCulture);
            }
        }

        public static string Cmd2_Devkit_Update_Searching
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Devkit_Update_Searching", resourceCulture);
            }
        }

        public static string Cmd2_Env_CantUninstall_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Env_CantUninstall_Error", resourceCulture);
            }
        }

        public static string Cmd2_Env_CantUninstall_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Env_CantUninstall_Help", resourceCulture);
            }
        }

        public static string Cmd2_Env_Invalid_State
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Env_Invalid_State", resourceCulture);
            }
        }

        public static string Cmd2_Env_NoReleasesSelected
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Env_NoReleasesSelected", resourceCulture);
            }
        }

        public static string Cmd2_Env_NoUpdatesAvailable
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Env_NoUpdatesAvailable", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_AboutToInstall
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_AboutToInstall", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_AlreadyEnvironment_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_AlreadyEnvironment_Error", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_AlreadyEnvironment_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_AlreadyEnvironment_Help", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_BadPlatform_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_BadPlatform_Error", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_BadPlatform_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_BadPlatform_Help", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_BadSdkOption_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_BadSdkOption_Error", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_BadSdkOption_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_BadSdkOption_Help", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_BadToolOption_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_BadToolOption_Error", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_BadToolOption_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_BadToolOption_Help", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_CantCreateEnv_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_CantCreateEnv_Error", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_CantCreateEnv_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_CantCreateEnv_Help", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_CantFindEnv_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_CantFindEnv_Error", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_CantFindEnv_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_CantFindEnv_Help", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_ContactCyletec
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_ContactCyletec", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_CreatedEnv
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_CreatedEnv", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_NoCompatSDKs_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_NoCompatSDKs_Error", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_NoCompatSDKs_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_NoCompatSDKs_Help", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_NoEnvironmentsAvailable
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_NoEnvironmentsAvailable", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_NoSDKs_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_NoSDKs_Error", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_NoToolset_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_NoToolset_Error", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_NoUpdatesAvailable
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_NoUpdatesAvailable", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_Preparing1
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_Preparing1", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_Preparing2
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_Preparing2", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_RequirePlatform_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_RequirePlatform_Error", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_RequirePlatform_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_RequirePlatform_Help", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_RequireSDK_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_RequireSDK_Error", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_RequireSDK_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_RequireSDK_Help", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_RequireToolset_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_RequireToolset_Error", resourceCulture);
            }
        }

        public static string Cmd2_EnvMgr_RequireToolset_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvMgr_RequireToolset_Help", resourceCulture);
            }
        }

        public static string Cmd2_EnvState_BadSDK
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvState_BadSDK", resourceCulture);
            }
        }

        public static string Cmd2_EnvState_FailedInstall
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvState_FailedInstall", resourceCulture);
            }
        }

        public static string Cmd2_EnvState_Missing
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvState_Missing", resourceCulture);
            }
        }

        public static string Cmd2_EnvState_Valid
        {
            get
            {
                return ResourceManager.GetString("Cmd2_EnvState_Valid", resourceCulture);
            }
        }

        public static string Cmd2_Etah_NoResults_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Etah_NoResults_Error", resourceCulture);
            }
        }

        public static string Cmd2_Etah_NoResults_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Etah_NoResults_Help", resourceCulture);
            }
        }

        public static string Cmd2_GS_BadDefaultEnv_EmptyName
        {
            get
            {
                return ResourceManager.GetString("Cmd2_GS_BadDefaultEnv_EmptyName", resourceCulture);
            }
        }

        public static string Cmd2_GS_BadDefaultEnv_EmptyRoot
        {
            get
            {
                return ResourceManager.GetString("Cmd2_GS_BadDefaultEnv_EmptyRoot", resourceCulture);
            }
        }

        public static string Cmd2_GS_BadDefaultEnv_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_GS_BadDefaultEnv_Error", resourceCulture);
            }
        }

        public static string Cmd2_GS_BadDefaultEnv_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_GS_BadDefaultEnv_Help", resourceCulture);
            }
        }

        public static string Cmd2_GS_FileLoaded_Ok
        {
            get
            {
                return ResourceManager.GetString("Cmd2_GS_FileLoaded_Ok", resourceCulture);
            }
        }

        public static string Cmd2_GS_FileNotFound_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_GS_FileNotFound_Help", resourceCulture);
            }
        }

        public static string Cmd2_GS_FileSaved_Ok
        {
            get
            {
                return ResourceManager.GetString("Cmd2_GS_FileSaved_Ok", resourceCulture);
            }
        }

        public static string Cmd2_GS_FileSaveException_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_GS_FileSaveException_Help", resourceCulture);
            }
        }

        public static string Cmd2_GS_LoginPass_Bad
        {
            get
            {
                return ResourceManager.GetString("Cmd2_GS_LoginPass_Bad", resourceCulture);
            }
        }

        public static string Cmd2_GS_LoginPass_NeedAuth
        {
            get
            {
                return ResourceManager.GetString("Cmd2_GS_LoginPass_NeedAuth", resourceCulture);
            }
        }

        public static string Cmd2_GS_LoginServerID_Empty
        {
            get
            {
                return ResourceManager.GetString("Cmd2_GS_LoginServerID_Empty", resourceCulture);
            }
        }

        public static string Cmd2_GS_LoginServerID_Unknown
        {
            get
            {
                return ResourceManager.GetString("Cmd2_GS_LoginServerID_Unknown", resourceCulture);
            }
        }

        public static string Cmd2_GS_LoginUsername_Empty
        {
            get
            {
                return ResourceManager.GetString("Cmd2_GS_LoginUsername_Empty", resourceCulture);
            }
        }

        public static string Cmd2_GS_NoDirectoryExistsThere
        {
            get
            {
                return ResourceManager.GetString("Cmd2_GS_NoDirectoryExistsThere", resourceCulture);
            }
        }

        public static string Cmd2_GS_NoNdiInstalledEnvThere
        {
            get
            {
                return ResourceManager.GetString("Cmd2_GS_NoNdiInstalledEnvThere", resourceCulture);
            }
        }

        public static string Cmd2_InvalidQuery_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_InvalidQuery_Error", resourceCulture);
            }
        }

        public static string Cmd2_InvalidQuery_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_InvalidQuery_Help", resourceCulture);
            }
        }

        public static string Cmd2_InvalidTarget_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_InvalidTarget_Error", resourceCulture);
            }
        }

        public static string Cmd2_InvalidTarget_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_InvalidTarget_Help", resourceCulture);
            }
        }

        public static string Cmd2_Main_AlreadyRunningCmd
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Main_AlreadyRunningCmd", resourceCulture);
            }
        }

        public static string Cmd2_Main_AlreadyRunningUI
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Main_AlreadyRunningUI", resourceCulture);
            }
        }

        public static string Cmd2_Main_ExceptionBegin
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Main_ExceptionBegin", resourceCulture);
            }
        }

        public static string Cmd2_Main_ExceptionEnd
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Main_ExceptionEnd", resourceCulture);
            }
        }

        public static string Cmd2_Main_InteractiveMode
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Main_InteractiveMode", resourceCulture);
            }
        }

        public static string Cmd2_Main_NeedAdmin
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Main_NeedAdmin", resourceCulture);
            }
        }

        public static string Cmd2_Main_NoArgs_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Main_NoArgs_Error", resourceCulture);
            }
        }

        public static string Cmd2_Main_NoArgs_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Main_NoArgs_Help", resourceCulture);
            }
        }

        public static string Cmd2_MZ_AlreadyEnvironment_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_MZ_AlreadyEnvironment_Error", resourceCulture);
            }
        }

        public static string Cmd2_MZ_AlreadyEnvironment_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_MZ_AlreadyEnvironment_Help", resourceCulture);
            }
        }

        public static string Cmd2_MZ_CanOverride_No
        {
            get
            {
                return ResourceManager.GetString("Cmd2_MZ_CanOverride_No", resourceCulture);
            }
        }

        public static string Cmd2_MZ_CanOverride_Yes
        {
            get
            {
                return ResourceManager.GetString("Cmd2_MZ_CanOverride_Yes", resourceCulture);
            }
        }

        public static string Cmd2_MZ_Description
        {
            get
            {
                return ResourceManager.GetString("Cmd2_MZ_Description", resourceCulture);
            }
        }

        public static string Cmd2_MZ_FileNotFound_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_MZ_FileNotFound_Error", resourceCulture);
            }
        }

        public static string Cmd2_MZ_FileNotFound_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_MZ_FileNotFound_Help", resourceCulture);
            }
        }

        public static string Cmd2_MZ_InfoHeader
        {
            get
            {
                return ResourceManager.GetString("Cmd2_MZ_InfoHeader", resourceCulture);
            }
        }

        public static string Cmd2_MZ_InfoName
        {
            get
            {
                return ResourceManager.GetString("Cmd2_MZ_InfoName", resourceCulture);
            }
        }

        public static string Cmd2_MZ_InfoRootDir
        {
            get
            {
                return ResourceManager.GetString("Cmd2_MZ_InfoRootDir", resourceCulture);
            }
        }

        public static string Cmd2_MZ_InstallTarget_Info
        {
            get
            {
                return ResourceManager.GetString("Cmd2_MZ_InstallTarget_Info", resourceCulture);
            }
        }

        public static string Cmd2_MZ_NoEnvName_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_MZ_NoEnvName_Error", resourceCulture);
            }
        }

        public static string Cmd2_MZ_NoEnvName_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_MZ_NoEnvName_Help", resourceCulture);
            }
        }

        public static string Cmd2_MZ_NoEnvRoot_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_MZ_NoEnvRoot_Error", resourceCulture);
            }
        }

        public static string Cmd2_MZ_NoEnvRoot_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_MZ_NoEnvRoot_Help", resourceCulture);
            }
        }

        public static string Cmd2_MZ_NumberOfEmbeddedReleases
        {
            get
            {
                return ResourceManager.GetString("Cmd2_MZ_NumberOfEmbeddedReleases", resourceCulture);
            }
        }

        public static string Cmd2_MZ_OverrideName
        {
            get
            {
                return ResourceManager.GetString("Cmd2_MZ_OverrideName", resourceCulture);
            }
        }

        public static string Cmd2_MZ_OverrideRootDir
        {
            get
            {
                return ResourceManager.GetString("Cmd2_MZ_OverrideRootDir", resourceCulture);
            }
        }

        public static string Cmd2_NoFilter_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_NoFilter_Error", resourceCulture);
            }
        }

        public static string Cmd2_NoFilter_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_NoFilter_Help", resourceCulture);
            }
        }

        public static string Cmd2_Q_NoResults
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Q_NoResults", resourceCulture);
            }
        }

        public static string Cmd2_QE_FilterReset
        {
            get
            {
                return ResourceManager.GetString("Cmd2_QE_FilterReset", resourceCulture);
            }
        }

        public static string Cmd2_QE_FilterValue_Added
        {
            get
            {
                return ResourceManager.GetString("Cmd2_QE_FilterValue_Added", resourceCulture);
            }
        }

        public static string Cmd2_QE_FilterValue_NotList_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_QE_FilterValue_NotList_Error", resourceCulture);
            }
        }

        public static string Cmd2_QE_FilterValue_Reset
        {
            get
            {
                return ResourceManager.GetString("Cmd2_QE_FilterValue_Reset", resourceCulture);
            }
        }

        public static string Cmd2_QE_FilterValue_Set
        {
            get
            {
                return ResourceManager.GetString("Cmd2_QE_FilterValue_Set", resourceCulture);
            }
        }

        public static string Cmd2_QE_FilterValues_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_QE_FilterValues_Help", resourceCulture);
            }
        }

        public static string Cmd2_QHelp_Info1
        {
            get
            {
                return ResourceManager.GetString("Cmd2_QHelp_Info1", resourceCulture);
            }
        }

        public static string Cmd2_QHelp_Info2
        {
            get
            {
                return ResourceManager.GetString("Cmd2_QHelp_Info2", resourceCulture);
            }
        }

        public static string Cmd2_QHelp_Info3
        {
            get
            {
                return ResourceManager.GetString("Cmd2_QHelp_Info3", resourceCulture);
            }
        }

        public static string Cmd2_QHelp_Info4
        {
            get
            {
                return ResourceManager.GetString("Cmd2_QHelp_Info4", resourceCulture);
            }
        }

        public static string Cmd2_QueryHelp1
        {
            get
            {
                return ResourceManager.GetString("Cmd2_QueryHelp1", resourceCulture);
            }
        }

        public static string Cmd2_QueryHelp2
        {
            get
            {
                return ResourceManager.GetString("Cmd2_QueryHelp2", resourceCulture);
            }
        }

        public static string Cmd2_QueryHelp3
        {
            get
            {
                return ResourceManager.GetString("Cmd2_QueryHelp3", resourceCulture);
            }
        }

        public static string Cmd2_SetGS_BadPropName_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_SetGS_BadPropName_Error", resourceCulture);
            }
        }

        public static string Cmd2_SetGS_BadPropName_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_SetGS_BadPropName_Help", resourceCulture);
            }
        }

        public static string Cmd2_SetGS_CantCoerce_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_SetGS_CantCoerce_Error", resourceCulture);
            }
        }

        public static string Cmd2_SetGS_CantCoerce_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_SetGS_CantCoerce_Help", resourceCulture);
            }
        }

        public static string Cmd2_SetGS_Pair_Error
        {
            get
            {
                return ResourceManager.GetString("Cmd2_SetGS_Pair_Error", resourceCulture);
            }
        }

        public static string Cmd2_SetGS_Pair_Help
        {
            get
            {
                return ResourceManager.GetString("Cmd2_SetGS_Pair_Help", resourceCulture);
            }
        }

        public static string Cmd2_SetGS_TryingToSet
        {
            get
            {
                return ResourceManager.GetString("Cmd2_SetGS_TryingToSet", resourceCulture);
            }
        }

        public static string Cmd2_Simple_CantDeleteEnvFromInside
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Simple_CantDeleteEnvFromInside", resourceCulture);
            }
        }

        public static string Cmd2_Simple_CantFindEnv
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Simple_CantFindEnv", resourceCulture);
            }
        }

        public static string Cmd2_Simple_CantFindRelease
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Simple_CantFindRelease", resourceCulture);
            }
        }

        public static string Cmd2_Simple_DeleteFinalization
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Simple_DeleteFinalization", resourceCulture);
            }
        }

        public static string Cmd2_Simple_Environment_Default_Not_Found
        {
            get
            {
                return ResourceManager.GetString("Cmd2_Simple_Environment_Default_Not_Found", resourceCulture);
            }
        }
    }
}
