/*
 * Lists error codes as uint values with explicit numbers in two bands: small hex codes from 0x01
 * to 0x23 for general, zarf spec and file structure failures, and decimal codes from 10_001 to
 * 10_067 for JSON, file inventory, command, metadata and dashboard checks.
 */
namespace Cyletec.Zarf.v1
{
    public enum ErrorCode : uint
    {
        /// <summary>
        /// Zero is the default of any uninitialized ErrorCode, so None is also what a field that
        /// was never set reads as.
        /// </summary>
        None = 0x00,

        ExceptionFromBelow = 0x01,
        ObjectWasNull = 0x02,
        StringWasEmpty = 0x03,
        UnknownEnumValue = 0x04,
        /// <summary>
        /// Declared before AdditionalInfo but numbered 0x09; values come from the explicit numbers,
        /// not from declaration order, so members can be moved in source without changing any
        /// value.
        /// </summary>
        JsonConverterCouldntFindRequiredProperty = 0x09,
        AdditionalInfo = 0x05,

        /// <summary>
        /// The 10_000 value sits just below the decimal band, while the members after it in source
        /// return to the hex band from 0x14 onward.
        /// </summary>
        _not_yet_cleaned_up = 10_000,
        // Zarf Spec Stuff
        ZarfSpec_NoGood = 0x14,
        ZarfSpec_FileExtensionIsIncorrect = 0x15,
        // File Structure Stuff
        FileStructure_NotAZipArchive = 0x1e,
        FileStructure_ZipArchiveIsCompressed = 0x1f,
        FileStructure_MissingRequiredFiles = 0x20,
        FileStructure_MissingRequiredDirectories = 0x21,
        FileStructure_HasUnexpectedFiles = 0x22,
        FileStructure_HasUnexpectedDirectories = 0x23,

    
        // Json Stuff
        Json_FailureDuringReadAndConvert = 10_001,
        Json_FailureDuringConvertAndWrite = 10_002,
        DualText_IsEmpty = 10_003,
        DualText_MissingBothEnAndJa = 10_004,
        StringCollection_ContainsEmptyString = 10_005,

        // file inventory
        FileInventroty_FileEncodingNotUTF8 = 10_006,
        FileInventory_FileNameNullOrEmpty = 10_007,
        FileInventory_FileNameHasInvalidCharacters = 10_008,
        FileInventory_FileNameHasInvalidMacro = 10_009,
        FileInventory_FileNameHasInvalidMacroInRollback = 10_010,

        FileInventory_FileSignatureNullOrEmpty = 10_011,
        FileInventory_FileSignatureMissingSeparator = 10_012,
        FileInventory_Sha1PortionIsWrongLength = 10_013,
        FileInventory_Sha1PortionHasInvalidCharacters = 10_014,

        FileInventory_SizeNotConvertableToULong = 10_015,

        FileInventory_FileHasZipExtensionButNotAZip = 10_016,

        FileInventory_FileInDeployLogicCompressed = 10_017,

        File_ProblemWithRollbackFile = 10_018,
        Family_MissingEverything = 10_019,
        Family_MissingKey = 10_020,
        Family_MissingDepartment = 10_021,
        Family_DontWantKeyOrDepartment = 10_022,
        ExternalDependency_PoorlyFormedUrl = 10_023,
        ExternalDependency_NotFoundInMetaDataButPrereqFoundInInstructions = 10_024,
        ExternalDependency_EmptyInMetaDataButPrereqFoundInInstructions = 10_025,
        PreRequisites_EmptyInInstructionsButExtDepFoundInMetadata = 10_026,
        PreRequisites_NotFoundInInstructionsButExtDepFoundInMetadata = 10_027,
        SemVer_SemverStringNotConformant = 10_028,
        SemVer_RangeMatcherStringNotConformant = 10_029,

        Cmd_BadInternalCommandSpecified = 10_030,
        Cmd_CmdSpecifierNotValidHere = 10_031,
        Cmd_SuccessReturnCodesNotValidHere = 10_032,
        Cmd_SuccessReturnCodesIsEmpty = 10_033,
        Cmd_FieldOnlyValidForPreReqs = 10_034,
        Cmd_BuiltInCommandOnlyValidForPreReqsAndUninstall = 10_035,
        Cmd_BadMacroReplacement = 10_036,
        Cmd_ArgCountDifferentThanExpected = 10_037,
        Cmd_ArgIsWonky = 10_038,
        Cmd_MissingUninstallCopiedFilesCmd = 10_039,
        Cmd_DeployBinNotSpecifiedInUnzip = 10_040,
        Cmd_UnzipCommandArgNotAZipFile = 10_041,
        Cmd_UnzipCommandArgNotFoundInMeta = 10_042,
        Cmd_DestinationInvalidForCopy = 10_043,
        Cmd_UninstallCommandInWrongCommandList = 10_044,
        Cmd_WhichExternalDependencyInWrongCommandList = 10_045,
        Cmd_InvalidArgumentForDeleteCommand = 10_046,
        Cmd_PostInstallPostremovalFoundInWrongCommand = 10_047,
        Cmd_EnvironmentVariableHasInvalidCharacters = 10_048,
        Cmd_BadPredicate = 10_049,

        Property_MisspelledPropertyNameInJson = 10_050,
        Property_MissingQuotesInJson = 10_051,
        Type_IncorrectTypeValueInJson = 10_052,
        File_CommonFilesBetweenListsInRollbackJson  = 10_053,

        EnvironmentVariable_InvalidValueInRollback = 10_054,
        EnvironmentVariable_InvalidValueInInstructions = 10_055,

        

        InstallBlock_EmptyCommandList = 10_056,

        Xref_MultipleXrefsInMetadata = 10_057,
        Xref_NotFound = 10_058,

        UninstallBlock_EmptyCommandList = 10_059,

        WrongValue_LogicRequiresContentsFromBinFolder = 10_060,

        Release_CommonDependencyBetweenInstallerAndRuntime =  10_061,

        FileInventory_Sha1Incorrect = 10_062,

        FileInventory_FileSizeIncorrect = 10_063,

        FileInventory_FileMissing = 10_064,

        // Optional dashboard details
        DashboardDetails_FamilyMissing = 10_065,
        DashboardDetails_VersionMissing = 10_066,
        /// <summary>
        /// Any new code needs an unused number: C# accepts duplicate enum values without complaint,
        /// and two names sharing a number compare equal and cannot be told apart at runtime.
        /// </summary>
        DashboardDetails_DoNotApply = 10_067
    }
}
