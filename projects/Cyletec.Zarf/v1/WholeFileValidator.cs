using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ionic.Zip;
using Cyletec.NDI.Utilities;
using SHA1Util = Cyletec.DevInterface.DirScanner.SHA1Util;

namespace Cyletec.Zarf.v1
{
    /// <summary>
    /// Holds methods that validate the entire zarf.
    /// Each type of validation is in its own method
    /// using several helper methods
    /// </summary>
    static class WholeFileValidator
    {
        /// <summary>
        /// Validates the entire zarf. 
        /// Errors found added to the problem list
        /// </summary>
        /// <param name="zarf">The zarf against which to validate.</param>
        /// <param name="problems">The collection of problems for which to append.</param>
        /// <param name="metadataJson">Metadata in Json String format</param>
        /// <param name="instnsJson">Instructions in Json string format</param>
        /// <param name="rollbackJson">Rollback in Json string format</param>
        internal static void Validate(Zarf zarf, ErrorTreeNode problems, string metadataJson, string instnsJson, string rollbackJson)
        {   
            // Guard from zarf validate being called with null zarf
            if (zarf == null)
            {
                // Every check below dereferences the zarf, so validation stops here with a single
                // unrecoverable problem.
                problems.AddProblem(new Problem(ErrorCode.ObjectWasNull, ImpedimentKind.UnrecoverableViolation | ImpedimentKind.CurrentComponentProblem, "Zarf object was null. Can't proceed."));
                return;
            }
            // The checks are independent and all of them run. Problems add up instead of stopping
            // validation at the first failure.
            CheckRollback(zarf, problems);
            CheckUnzipCommandsInInstructions(zarf, problems);
            CheckXrefStrings(zarf, problems);
            CheckMacros(zarf, problems);
            CheckCommandRules(zarf, problems);

            // functions are operating on the string json, not on the NDI* objects
            CheckForInvalidOptionalProperties(problems, metadataJson, instnsJson, rollbackJson);
            CheckForMissinQuotesOnPropertiesInAllJsons(problems, metadataJson, instnsJson, rollbackJson);
            CheckForCorrectTypeValuesInJson(problems, metadataJson, instnsJson, rollbackJson);
            CheckPostInstallAndPostRemovalOptionsLocationsInInstructions(instnsJson, problems);
            VerifyInstallerDependenciesAndRunTimeDependenciesAreUnique(zarf, problems);
         }
        #region Instructions

        /// <summary>
        /// Verifies the bin pieces in the metadata.
        ///  - All files exist in the zip file
        ///  - Sizes and SHA1 hashes match
        /// </summary>
        /// <param name="zarf">Zarf to verify.</param>
        /// <param name="problems">Collection of problems to append.</param>
        /// <param name="zipFile">ZipFile object in which zarf was opened.</param>
        /// <seealso cref="BadZarfException"/>
        /// <seealso cref="RecoverableZarfException"/>
        internal static void VerifyBinPieces(
            Zarf zarf, 
            ErrorTreeNode problems,
            ZipFile zipFile)
        {
            // Without metadata there is no list of bin pieces to verify, so nothing is reported.
            if (zarf.NdiMetadataJson != null)
            {
                foreach (FileInventory binPieceFileInv in zarf.NdiMetadataJson.BinPieces)
                {
                    PassThroughStream pts;

                    // The entry is looked up under the deploy-bin folder inside the archive. A
                    // name that is missing or points to a directory gets a problem instead of a
                    // hash check.
                    ZipEntry entry = zipFile[Path.Combine(Constants.DirectoryNames.DeployBin, binPieceFileInv.Filename)];
                    if (entry == null)
                    {
                        Problem problemToAdd = new Problem(ErrorCode.FileInventory_FileMissing, String.Format(Resources.Messages.FileStructureMissingRequiredFiles, Path.Combine(Constants.DirectoryNames.DeployBin, binPieceFileInv.Filename)));
                        problems.AddProblem(problemToAdd);
                    }
                    else if (entry.IsDirectory)
                    {
                        Problem problemToAdd = new Problem(ErrorCode.FileStructure_HasUnexpectedDirectories, String.Format(Resources.Messages.UnexpectedDirectory, binPieceFileInv.Filename));
                        problems.AddProblem(problemToAdd);
                    }
                    else
                    {
                        // A size mismatch is reported, but the hash is still computed, so one file
                        // can produce both problems.
                        if (entry.UncompressedSize != binPieceFileInv.Size)
                        {
                            Problem problemToAdd = new Problem(ErrorCode.FileInventory_FileSizeIncorrect, String.Format(Resources.Messages.FileSizeIncorrect, binPieceFileInv.Size, binPieceFileInv.Filename, entry.UncompressedSize));
                            problems.AddProblem(problemToAdd);
                        }

                        // set up a stream so we can hash what the zipfile can produce
                        pts = new PassThroughStream();
                        // set up a mechanism through which the entry can feed data into our pass through stream.
                        pts.SetupWriter(() => { entry.Extract(pts); });
                        string actualSha1 = SHA1Util.SHA1HashStream(pts);

                        // The listed SHA1 must match the computed string exactly, including case.
                        if (binPieceFileInv.Sha1 != actualSha1)
                        {
                            Problem problemToAdd = new Problem(ErrorCode.FileInventory_Sha1Incorrect, String.Format(Resources.Messages.FileSha1Incorrect, binPieceFileInv.Filename));
                            problems.AddProblem(problemToAdd);
                        }
                    }

                }
            }
        }
        
        /// <summary>
        /// Checks whether ndi-rollback.json file is present, if it is it looks whether there
        /// are macros {fulldir-deploy-bin}, {fulldir-deploy-logic} or {fulldir-temp} are being used
        /// </summary>
        /// <param name="zarf">Zarf that contains the rollback json file</param>
        /// <param name="problems">Collection of problems to append</param>
        /// <seealso cref="BadZarfException"/>
        /// <seealso cref="RecoverableZarfException"/>
        private static void CheckRollback(Zarf zarf, ErrorTreeNode problems)
        {
            bool isRollbackPresent = false;

		    // Rollback counts as present only if sigUnchanged, sigModified or filesNotTracked has
		    // at least one entry. A file that has only filesDeleted entries, or empty lists, is
		    // not checked here.
		    if (zarf.NdiRollbackJson != null && (
                (zarf.NdiRollbackJson.SigUnchanged != null && zarf.NdiRollbackJson.SigUnchanged.Any()) || 
                (zarf.NdiRollbackJson.SigModified != null && zarf.NdiRollbackJson.SigModified.Any()) || 
                (zarf.NdiRollbackJson.FilesNotTracked != null && zarf.NdiRollbackJson.FilesNotTracked.Any())))
            {
                isRollbackPresent = true;
            }

            List<string> commonOrInvalidFilenamesFoundInRollback = new List<string>();
            List<string> filesInSigUnchanged = new List<string>();

            // Some files might be listed in both files unchanged and modified list, and we cant have that
            if (isRollbackPresent)
            {
                // check whether uninstallCtCommand is there in instructions
                if (!zarf.NdiInstructionsJson.Uninstall.CommandList.Any(cmd => cmd.CmdSpecifier != null && cmd.CmdSpecifier.Equals("uninstallCopiedFiles")))
                {
                    Problem problemToAdd = new Problem(ErrorCode.Cmd_MissingUninstallCopiedFilesCmd, Resources.Messages.MissingUninstallCopiedFilesCmd);
                    problems.AddProblem(problemToAdd);
                }

                // sigUnchanged holds file inventories, so only their names are taken. The other
                // lists are plain names.
                if (zarf.NdiRollbackJson.SigUnchanged != null)
                {
                    filesInSigUnchanged.AddRange(zarf.NdiRollbackJson.SigUnchanged.Select(fileInv => fileInv.Filename));
                }

                // Rollback entries may not use the deploy-bin, deploy-logic or temp macros.
                // filesNotTracked is not part of this check.
                commonOrInvalidFilenamesFoundInRollback.AddRange(CheckInvalidMacrosInACollectionOfFilesFromRollback(filesInSigUnchanged));
                commonOrInvalidFilenamesFoundInRollback.AddRange(CheckInvalidMacrosInACollectionOfFilesFromRollback(zarf.NdiRollbackJson.SigModified));
                commonOrInvalidFilenamesFoundInRollback.AddRange(CheckInvalidMacrosInACollectionOfFilesFromRollback(zarf.NdiRollbackJson.FilesDeleted));

                // determine which filenames were found to have macros in them      
                if (commonOrInvalidFilenamesFoundInRollback.Count > 0)
                {
                    foreach (string invalidMacroFileName in commonOrInvalidFilenamesFoundInRollback)
                    {
                        Problem problemToAdd = new Problem(ErrorCode.FileInventory_FileNameHasInvalidMacroInRollback, String.Format(Resources.Messages.FileNameHasInvalidMacroInRollback, invalidMacroFileName));
                        problems.AddProblem(problemToAdd);
                    }
                }

                // The list is replaced rather than appended to. The macro problems above have
                // already been reported, so they must not be reported again as character problems.
                commonOrInvalidFilenamesFoundInRollback = CheckForInvalidCharsinAListOfCmdsOrFileNames(filesInSigUnchanged);

                commonOrInvalidFilenamesFoundInRollback.AddRange(CheckForInvalidCharsinAListOfCmdsOrFileNames(zarf.NdiRollbackJson.SigModified));
                commonOrInvalidFilenamesFoundInRollback.AddRange(CheckForInvalidCharsinAListOfCmdsOrFileNames(zarf.NdiRollbackJson.FilesDeleted));
                commonOrInvalidFilenamesFoundInRollback.AddRange(CheckForInvalidCharsinAListOfCmdsOrFileNames(zarf.NdiRollbackJson.FilesNotTracked));

                // determine which filenames were found to have invalid chars in env variable in them      
                if (commonOrInvalidFilenamesFoundInRollback.Count > 0)
                {
                    foreach (string invalidFileName in commonOrInvalidFilenamesFoundInRollback)
                    {
                        Problem problemToAdd = new Problem(ErrorCode.EnvironmentVariable_InvalidValueInRollback, String.Format(Resources.Messages.EnvironmentVariableInvalidInRollback, invalidFileName));
                        problems.AddProblem(problemToAdd);
                    }
                }

                // A file may be in only one rollback list. Each overlapping pair is checked
                // separately, so a name found in three lists is reported more than once.
                commonOrInvalidFilenamesFoundInRollback = filesInSigUnchanged.Intersect(zarf.NdiRollbackJson.SigModified ?? Enumerable.Empty<string>()).ToList();
                if (zarf.NdiRollbackJson.FilesDeleted != null)
                {
                    commonOrInvalidFilenamesFoundInRollback.AddRange(filesInSigUnchanged.Intersect(zarf.NdiRollbackJson.FilesDeleted));
                    commonOrInvalidFilenamesFoundInRollback.AddRange((zarf.NdiRollbackJson.SigModified ?? Enumerable.Empty<string>()).Intersect(zarf.NdiRollbackJson.FilesDeleted));
                }

                if (zarf.NdiRollbackJson.FilesNotTracked != null)
                {
                    commonOrInvalidFilenamesFoundInRollback.AddRange(filesInSigUnchanged.Intersect(zarf.NdiRollbackJson.FilesNotTracked));
                    commonOrInvalidFilenamesFoundInRollback.AddRange((zarf.NdiRollbackJson.SigModified ?? Enumerable.Empty<string>()).Intersect(zarf.NdiRollbackJson.FilesNotTracked));
                }

                if (commonOrInvalidFilenamesFoundInRollback.Count > 0)
                {
                    foreach (string filename in commonOrInvalidFilenamesFoundInRollback)
                    {
                        Problem problemToAdd = new Problem(ErrorCode.File_CommonFilesBetweenListsInRollbackJson, String.Format(Resources.Messages.CommonFilesBetweenListsInRollbackJson, filename));
                        problems.AddProblem(problemToAdd);
                    }
                }
            }
            else if (zarf.NdiRollbackJson == null && zarf.NdiInstructionsJson != null)
            {
                // Without a rollback file there is nothing for uninstallCopiedFiles to undo, so
                // its presence is reported.
                if (zarf.NdiInstructionsJson.Uninstall.CommandList.Any(cmd => cmd.CmdSpecifier != null && cmd.CmdSpecifier.Equals("uninstallCopiedFiles")))
                {
                    Problem problemToAdd = new Problem(ErrorCode.File_ProblemWithRollbackFile, Resources.Messages.ProblemWithRollbackJson);
                    problems.AddProblem(problemToAdd);
                }
            }
        }
        
        /// <summary>
        /// Checks whether the unizp commands in uninstall, install, preReqs, preUninstall and postinstall lists are pointing 
        /// to actual zip files (and not binary files) by looking at the fileExtension"=".zip". Adds the problem to the list,
        /// if there are any.
        /// </summary>
        /// <param name="zarf">Zarf that contains where unzipping commands are located.</param>
        /// <param name="problems">Collection of problems to append.</param>
        /// <seealso cref="BadZarfException"/>
        /// <seealso cref="RecoverableZarfException"/>
        private static void CheckUnzipCommandsInInstructions(Zarf zarf, ErrorTreeNode problems)
        {
            List<string> unzipcommandargsininstructionslist = new List<string>();
            List<string> invalidfilesininstructionslist = new List<string>();

            // Both install and uninstall are required before any unzip argument is gathered. If
            // either is missing, the check is skipped silently.
            if (zarf.NdiInstructionsJson != null && zarf.NdiInstructionsJson.Install != null && zarf.NdiInstructionsJson.Uninstall != null)
            {
                // get all unzip args from install/uninstall and prereq/posteinstall commandlists. If prereqs is not null
                unzipcommandargsininstructionslist.AddRange(GetAllUnzipArgsFromCommandList(zarf.NdiInstructionsJson.Install.CommandList));
                unzipcommandargsininstructionslist.AddRange(GetAllUnzipArgsFromCommandList(zarf.NdiInstructionsJson.Uninstall.CommandList));

                // Prerequisite, uninstall prerequisite and post-install lists are optional and are
                // added only when present.
                if (zarf.NdiInstructionsJson.Prerequisites != null && zarf.NdiInstructionsJson.Prerequisites.CommandList != null)
                {
                    unzipcommandargsininstructionslist.AddRange(GetAllUnzipArgsFromCommandList(zarf.NdiInstructionsJson.Prerequisites.CommandList));
                }

                if (zarf.NdiInstructionsJson.UninstallPrerequisites != null && zarf.NdiInstructionsJson.UninstallPrerequisites.CommandList != null)
                {
                    unzipcommandargsininstructionslist.AddRange(GetAllUnzipArgsFromCommandList(zarf.NdiInstructionsJson.UninstallPrerequisites.CommandList));
                }

                if (zarf.NdiInstructionsJson.PostInstall != null && zarf.NdiInstructionsJson.PostInstall.CommandList != null)
                {
                    unzipcommandargsininstructionslist.AddRange(GetAllUnzipArgsFromCommandList(zarf.NdiInstructionsJson.PostInstall.CommandList));
                }

                // Only an exact match counts here. An argument that names a file after the macro
                // is handled by the loop below.
                invalidfilesininstructionslist.AddRange(unzipcommandargsininstructionslist.Where(str => str.Equals("{fulldir-deploy-bin}")));
                
                // if CmdArgs in the unzip command has {fulldir-deploy-bin} as the only arg in there
                // that means that there is no filename presented and we cannot tell whether it is a zip file
                if (invalidfilesininstructionslist.Count > 0)
                {
                    Problem problemToAdd = new Problem(ErrorCode.Cmd_UnzipCommandArgNotAZipFile, Resources.Messages.UnzipCommandArgNotAZipFile);
                    problems.AddProblem(problemToAdd);
                }

                // Bare "{fulldir-deploy-bin}" arguments were already reported above as having no
                // file name. Removing them keeps them from being reported again as missing from
                // the metadata.
                unzipcommandargsininstructionslist.RemoveAll(str => str.Equals("{fulldir-deploy-bin}"));

                foreach (string unzipcommandarg in unzipcommandargsininstructionslist)
                {
                    // An unzip source must be under deploy-bin or deploy-logic. Failing this check
                    // does not stop the metadata lookup that follows for the same argument.
                    if (!unzipcommandarg.Contains("{fulldir-deploy-bin}") && !unzipcommandarg.Contains("{fulldir-deploy-logic}"))
                    {
                        Problem problemToAdd = new Problem(ErrorCode.Cmd_DeployBinNotSpecifiedInUnzip, String.Format(Resources.Messages.DeployBinNotSpecifiedInUnzip, unzipcommandarg));
                        problems.AddProblem(problemToAdd);
                    }

                    // The lookup always uses BinPieces, even for arguments that use the
                    // deploy-logic macro.
                    if (!CheckIfFileIsPresentInMetaData(unzipcommandarg, zarf.NdiMetadataJson != null ? zarf.NdiMetadataJson.BinPieces : null))
                    {
                        Problem problemToAdd = new Problem(ErrorCode.Cmd_UnzipCommandArgNotFoundInMeta, String.Format(Resources.Messages.UnzipCommandArgNotFoundInMeta, unzipcommandarg));
                        problems.AddProblem(problemToAdd);
                    }
                }
            }
        }

        /// <summary>
        /// Checks if xref strings in metadata json match the ones in instructions json in the 
        /// preReqs section
        /// </summary>
        /// <param name="zarf">Zarf that contains the 2 jsons.</param>
        /// <param name="problems">Collection of problems to append.</param>
        /// <seealso cref="BadZarfException"/>
        /// <seealso cref="RecoverableZarfException"/>
        private static void CheckXrefStrings(Zarf zarf, ErrorTreeNode problems)
        {
            ICollection<Command> preRequisites = null;
            ICollection<ExternalDependency> externalDependency = null;

            // if instructions is null than this is old style zarf, don't do Xref check
            if (zarf.NdiInstructionsJson != null && zarf.NdiMetadataJson != null && zarf.NdiMetadataJson.About != null)
            {
                if (zarf.NdiMetadataJson.About.Release != null)
                {
                    if (zarf.NdiInstructionsJson.Prerequisites != null)
                    {
                        preRequisites = zarf.NdiInstructionsJson.Prerequisites.CommandList;
                    }

                    if(zarf.NdiMetadataJson.About.Release.ExternalDependencies != null)
                    {
                        externalDependency = zarf.NdiMetadataJson.About.Release.ExternalDependencies;
                    }

                    // If there is no commandlist and no external dependency, there is nothing to test
                    if(preRequisites == null && externalDependency != null)
                    {
                        Problem problemToAdd = new Problem(ErrorCode.PreRequisites_NotFoundInInstructionsButExtDepFoundInMetadata, Resources.Messages.NoPreReqInInstructionsButExtDepInMetadata);
                        problems.AddProblem(problemToAdd);
                    }

                    // if only commandlist is there but not the external dependency, then you want to make sure that you don't have xref in preqrequisite
                    else if(preRequisites != null && externalDependency == null)
                    {
                        // With no external dependencies in the metadata, any prerequisite that
                        // names one points at nothing.
                        if(preRequisites.Count(cmd => cmd.WhichExternalDependency != null) > 0)
                        {
                            Problem problemToAdd = new Problem(ErrorCode.ExternalDependency_NotFoundInMetaDataButPrereqFoundInInstructions, Resources.Messages.NoExternalDepInMetaDataButPrereqInInstructions);
                            problems.AddProblem(problemToAdd);
                        }
                    }

                    // Both sides are present from here on. An empty list on either side is handled
                    // before the item-by-item comparison.
                    if(preRequisites != null && externalDependency != null)
                    {
                        if (preRequisites.Count == 0 && externalDependency.Count > 0)
                        {
                            Problem problemToAdd = new Problem(ErrorCode.PreRequisites_EmptyInInstructionsButExtDepFoundInMetadata, Resources.Messages.PreReqEmptyInInstructionsButExtDepInMetadata);
                            problems.AddProblem(problemToAdd);
                            // Returning avoids a second report from the comparison, which would
                            // otherwise flag the same missing xrefs.
                            return;
                        }
                        else if (externalDependency.Count == 0)
                        {
                            if(preRequisites.Count(cmd => cmd.WhichExternalDependency != null) > 0)
                            {
                                Problem problemToAdd = new Problem(ErrorCode.ExternalDependency_EmptyInMetaDataButPrereqFoundInInstructions, Resources.Messages.EmptyExtDepInMetaDataButPrereqInInstructions);
                                problems.AddProblem(problemToAdd);
                            }
                            return;
                        }
                        CompareMetaDataAndInstructionXrefs(externalDependency, preRequisites, problems);
                    }             
                }
            }   
        }

        /// <summary>
        /// Checks that the files referenced with the deploy-bin and deploy-logic macros in the instructions
        /// are listed in the metadata, and that copy destinations don't point into the deploy folders
        /// </summary>
        /// <param name="zarf">Zarf that contains the macros in filenames in instructions section.</param>
        /// <param name="problems">Collection of problems to append.</param>
        /// <seealso cref="BadZarfException"/>
        /// <seealso cref="RecoverableZarfException"/>
        private static void CheckMacros(Zarf zarf, ErrorTreeNode problems)
        {
            // Some of the command args may not actually be filenames but could be values of env variable %foo%, prefix and onlysetifnotset options
            // So we have to check whether filename based args posses the correct macro so the shell can expand it 
            List<string> missingFilenamesInMetaData = new List<string>();
            missingFilenamesInMetaData.AddRange(CheckIfCommandArgsFilesThatHaveMacrosAreThereInMeta(zarf, "{fulldir-deploy-bin}"));
            if (missingFilenamesInMetaData.Count > 0)
            {
                foreach (string invalidMacroFileName in missingFilenamesInMetaData)
                {
                    Problem problemToAdd = new Problem(ErrorCode.FileStructure_MissingRequiredFiles, string.Format(Resources.Messages.MissingRequiredFilesInBinPieces, invalidMacroFileName));
                    problems.AddProblem(problemToAdd);
                }
            }

            // same but for {fulldir-deploy-logic} macro
            missingFilenamesInMetaData = CheckIfCommandArgsFilesThatHaveMacrosAreThereInMeta(zarf, "{fulldir-deploy-logic}", false);
            if (missingFilenamesInMetaData.Count > 0)
            {
                foreach (string invalidMacroFileName in missingFilenamesInMetaData)
                {
                    Problem problemToAdd = new Problem(ErrorCode.FileStructure_MissingRequiredFiles, string.Format(Resources.Messages.MissingRequiredFilesInLogicPieces, invalidMacroFileName));
                    problems.AddProblem(problemToAdd);
                }
            }

            missingFilenamesInMetaData = CheckForWrongCopyDestination(zarf);
            if (missingFilenamesInMetaData.Count > 0)
            {
                foreach (string invalidCopyDestination in missingFilenamesInMetaData)
                {
                    Problem problemToAdd = new Problem(ErrorCode.Cmd_DestinationInvalidForCopy, string.Format(Resources.Messages.DestinationInvalidForCopy, invalidCopyDestination));
                    problems.AddProblem(problemToAdd);
                }
            }
        }

        /// <summary>
        /// Checks whether any of the commands were found to be in the wrong list. i.e, uninstallCopiedFiles is only allowed to be 
        /// in uninstall and uninstallPrereqs. uninstallViaRegistryKey is only allowed in preReqs, uninstall and uninstallpreReqs. 
        /// whichExternalDependency only allow in preReqs and uninstallpreReqs. logicRequiresContentsFromBinFolder in instructions json
        /// checks whether it is true in case of deploy-bin macros in instructions
        /// and invalid calls for delete and environment variable which has invalid chars
        /// </summary>
        /// <param name="zarf">Zarf that contains the commands.</param>
        /// <param name="problems">Collection of problems to append.</param>
        /// <seealso cref="BadZarfException"/>
        /// <seealso cref="RecoverableZarfException"/>
        private static void CheckCommandRules(Zarf zarf, ErrorTreeNode problems)
        {
            // Every rule below needs both the install and uninstall lists. Prerequisite lists are
            // optional and stay null when their section is absent.
            if (zarf.NdiInstructionsJson != null && zarf.NdiInstructionsJson.Install != null && zarf.NdiInstructionsJson.Uninstall != null && zarf.NdiInstructionsJson.Install.CommandList != null && zarf.NdiInstructionsJson.Uninstall.CommandList != null)
            {
                IList<Command> installCmdList = zarf.NdiInstructionsJson.Install.CommandList;
                IList<Command> uninstallCmdList = zarf.NdiInstructionsJson.Uninstall.CommandList;
                IList<Command> prereqCmdList = null;
                IList<Command> uninstallprereqCmdList = null;

                List<string> listOfCmdSpecifiers = new List<string>();
                List<Command> commandsFoundInWrongList = new List<Command>();

                if (zarf.NdiInstructionsJson.Prerequisites != null)
                {
                    prereqCmdList = zarf.NdiInstructionsJson.Prerequisites.CommandList;
                }
                if (zarf.NdiInstructionsJson.UninstallPrerequisites != null)
                {
                    uninstallprereqCmdList = zarf.NdiInstructionsJson.UninstallPrerequisites.CommandList;
                }

                // find commands that have the wrong list and add them to a list and add it to problem list
                // comparing commands with other commands so taking the Specifier of the command to compare from instance variable
                // in the commands (Specifier is not assigned to the command after processing the json)
                commandsFoundInWrongList.AddRange(installCmdList.Where(cmd => cmd.CmdSpecifier != null).
                        Where(cmd => cmd.CmdSpecifier.Equals("uninstallCopiedFiles") || cmd.CmdSpecifier.Equals("uninstallViaRegistryKey")).
                            ToList());

                if(prereqCmdList != null)
                {
                    commandsFoundInWrongList.AddRange(prereqCmdList.Where(cmd => cmd.CmdSpecifier != null).
                        Where(cmd => cmd.CmdSpecifier.Equals("uninstallCopiedFiles") || cmd.CmdSpecifier.Equals("uninstallViaRegistryKey")).
                            ToList());
                }

                if(uninstallprereqCmdList != null)
                {
                    commandsFoundInWrongList.AddRange(uninstallprereqCmdList.Where(cmd => cmd.CmdSpecifier != null).
                        Where(cmd => cmd.CmdSpecifier.Equals("uninstallCopiedFiles") || cmd.CmdSpecifier.Equals("uninstallViaRegistryKey")).
                            ToList());
                }

                if (commandsFoundInWrongList.Count > 0) 
                {
                    foreach (Command invalidCommandSpecifier in commandsFoundInWrongList)
                    {
                        Problem problemToAdd = new Problem(ErrorCode.Cmd_UninstallCommandInWrongCommandList, string.Format(Resources.Messages.UninstallCommandInWrongCommandList, invalidCommandSpecifier.CmdSpecifier));
                        problems.AddProblem(problemToAdd);
                    }
                }

                // only allow whichexternaldependency in preReqs and uninstallpreReqs 
                commandsFoundInWrongList = installCmdList.Where(cmd => cmd.WhichExternalDependency != null).ToList();
                commandsFoundInWrongList.AddRange(uninstallCmdList.Where(cmd => cmd.WhichExternalDependency != null).ToList());

                if (commandsFoundInWrongList.Count > 0)
                {
                    foreach (Command invalidCommandSpecifier in commandsFoundInWrongList)
                    {
                        Problem problemToAdd = new Problem(ErrorCode.Cmd_WhichExternalDependencyInWrongCommandList, string.Format(Resources.Messages.WhichExternalDependencyInWrongCommandList, invalidCommandSpecifier.WhichExternalDependency));
                        problems.AddProblem(problemToAdd);
                    }
                }  

                // checking logixrequircescontentsfromdeploybin
                listOfCmdSpecifiers = BuildDeployBinAndLogicArgs(uninstallCmdList, "{fulldir-deploy-bin}");

                if (listOfCmdSpecifiers.Count > 0 && !zarf.NdiInstructionsJson.LogicRequiresContentsFromBinFolder)
                {
                    foreach (string invalidCoontentsFromDeployBin in listOfCmdSpecifiers)
                    {
                        Problem problemToAdd = new Problem(ErrorCode.WrongValue_LogicRequiresContentsFromBinFolder, string.Format(Resources.Messages.WrongLogicRequiresContentsFromBinFolder, invalidCoontentsFromDeployBin));
                        problems.AddProblem(problemToAdd);
                    }
                }

                // don't allow builinfailifentityexists in install list
                commandsFoundInWrongList = installCmdList.Where(cmd => cmd.CmdSpecifier != null).
                    Where(cmd => cmd.CmdSpecifier.Equals("failIfEntityExists")).
                            ToList();

                // One problem is added however many failIfEntityExists commands the install list
                // holds.
                if (commandsFoundInWrongList.Count > 0)
                {
                    Problem problemToAdd = new Problem(ErrorCode.Cmd_BuiltInCommandOnlyValidForPreReqsAndUninstall, string.Format(Resources.Messages.BuiltInCommandOnlyValidForPreReqsAndUninstall, "failIfEntityExists", "install"));
                    problems.AddProblem(problemToAdd);
                }

                // delete should have this arg list
                // deleteFile - [‘fulldir-temp’, ‘backup’, ‘release-installdir’]
                // deleteDir - [fulldir-temp’, ‘backup’]
                List<string> deleteCmdArgs = new List<string>();
                deleteCmdArgs.AddRange(BuildDeleteFileCommandArgs(installCmdList));
                deleteCmdArgs.AddRange(BuildDeleteFileCommandArgs(uninstallCmdList));
                if (prereqCmdList != null)
                {
                    deleteCmdArgs.AddRange(BuildDeleteFileCommandArgs(prereqCmdList));
                }
                if (uninstallprereqCmdList != null)
                {
                    deleteCmdArgs.AddRange(BuildDeleteFileCommandArgs(uninstallprereqCmdList));
                }

                // A deleteFile target must not point into the deploy-bin or deploy-logic folders.
                listOfCmdSpecifiers = deleteCmdArgs.Where(str => str.Contains("{fulldir-deploy-bin}") || str.Contains("{fulldir-deploy-logic}")).ToList();
                if (listOfCmdSpecifiers.Count > 0)
                {
                    foreach (string invalidCommandArg in listOfCmdSpecifiers)
                    {
                        Problem problemToAdd = new Problem(ErrorCode.Cmd_InvalidArgumentForDeleteCommand, string.Format(Resources.Messages.InvalidArgumentForDeleteFileCommand, invalidCommandArg, "fulldir-deploy-bin", "fulldir-deploy-logic"));
                        problems.AddProblem(problemToAdd);
                    }
                }

                List<string> deleteDirCmdArgs = new List<string>();
                deleteDirCmdArgs.AddRange(BuildDeleteDirCommandArgs(installCmdList));
                deleteDirCmdArgs.AddRange(BuildDeleteDirCommandArgs(uninstallCmdList));
                if (prereqCmdList != null)
                {
                    deleteDirCmdArgs.AddRange(BuildDeleteDirCommandArgs(prereqCmdList));
                }
                if (uninstallprereqCmdList != null)
                {
                    deleteDirCmdArgs.AddRange(BuildDeleteDirCommandArgs(uninstallprereqCmdList));
                }

                // deleteDir is held to a stricter set of forbidden locations than deleteFile. The
                // local environment folder and the release install directory are also excluded.
                listOfCmdSpecifiers = deleteDirCmdArgs.Where(str => str.Contains("{fulldir-deploy-bin}") || str.Contains("{fulldir-deploy-logic}") || str.Contains("{fulldir-local-env}") || str.Contains("{release-installdir}")).ToList();
                if (listOfCmdSpecifiers.Count > 0)
                {
                    foreach (string invalidCommandArg in listOfCmdSpecifiers)
                    {
                        Problem problemToAdd = new Problem(ErrorCode.Cmd_InvalidArgumentForDeleteCommand, string.Format(Resources.Messages.InvalidArgumentForDeleteDirCommand, invalidCommandArg, "{fulldir-deploy-bin}", "{fulldir-deploy-logic}", "{release-installdir}", "{fulldir-local-env}"));
                        problems.AddProblem(problemToAdd);
                    }
                }

                // The install directory and every command that contains '%' are checked for
                // unbalanced or invalid variable text.
                listOfCmdSpecifiers = CheckForInvalidEnvironmentVariableInInstructions(zarf);
                if (listOfCmdSpecifiers.Count > 0)
                {
                    foreach (string invalidCommandSpecifier in listOfCmdSpecifiers)
                    {
                        Problem problemToAdd = new Problem(ErrorCode.Cmd_EnvironmentVariableHasInvalidCharacters, string.Format(Resources.Messages.EnvironmentVariableInvalidInInstructions, invalidCommandSpecifier));
                        problems.AddProblem(problemToAdd);
                    }
                }
            }
        }
        #endregion Instructions

        #region Invalid Json checks
        /// <summary>
        /// Checks if the optional properties missed spelling
        /// If they are misspelled, the properties are not be populated when ZarfLib is deserializing the json.
        /// </summary>
        /// <param name="problems">Collection of problems to append.</param>
        private static void CheckForInvalidOptionalProperties(ErrorTreeNode problems,
            string metadataJson, string instnsJson, string rollbackJson)
        {
            // A property is reported when its name is not in the valid set for that file, which
            // includes names nested at any depth. An empty or null JSON string yields no names and
            // no problems.
            List<string> invalidMetadataPropertiesList = CompareJsonPropertiesWithHashSetValues(GetAllPropertiesFromJson(metadataJson), MetaDataProperties);
            List<string> invalidInstructionPropertiesList = CompareJsonPropertiesWithHashSetValues(GetAllPropertiesFromJson(instnsJson), InstructionProperties);
            List<string> invalidRollbackPropertiesList = CompareJsonPropertiesWithHashSetValues(GetAllPropertiesFromJson(rollbackJson), RollbackProperties);

            foreach (string property in invalidMetadataPropertiesList)
            {
                Problem problemToAdd = new Problem(ErrorCode.Property_MisspelledPropertyNameInJson, string.Format(Resources.Messages.MisspelledPropertyNameInJson, 
                    property, "ndi-metadata"));
                problems.AddProblem(problemToAdd);
            }

            foreach (string property in invalidInstructionPropertiesList)
            {
                Problem problemToAdd = new Problem(ErrorCode.Property_MisspelledPropertyNameInJson, string.Format(Resources.Messages.MisspelledPropertyNameInJson,
                    property, "ndi-instructions"));
                problems.AddProblem(problemToAdd);
            }

            foreach (string property in invalidRollbackPropertiesList)
            {
                Problem problemToAdd = new Problem(ErrorCode.Property_MisspelledPropertyNameInJson, string.Format(Resources.Messages.MisspelledPropertyNameInJson,
                    property, "ndi-rollback"));
                problems.AddProblem(problemToAdd);
            }            
        }
    
        /// <summary>
        /// Checks for any properties (camelCase) that appear without quotes in Metadata, Instructions and Rollback
        /// </summary>
        /// <param name="problems">Collection of problems to append.</param>
        private static void CheckForMissinQuotesOnPropertiesInAllJsons(ErrorTreeNode problems,
            string metadataJson, string instnsJson, string rollbackJson)
        {
            List<string> missingQuotesList = new List<string>();
            missingQuotesList = CheckForMissingQuotesInPropertiesString(metadataJson);
            if (missingQuotesList.Count > 0)
            {
                foreach (string missingQuotesString in missingQuotesList)
                {
                    Problem problemToAdd = new Problem(ErrorCode.Property_MissingQuotesInJson, string.Format(Resources.Messages.PropertyMissingQuotesInJson, missingQuotesString, "ndi-metadata"));
                    problems.AddProblem(problemToAdd);
                }
            }

            missingQuotesList = CheckForMissingQuotesInPropertiesString(instnsJson);
            if (missingQuotesList.Count > 0)
            {
                foreach (string missingQuotesString in missingQuotesList)
                {
                    Problem problemToAdd = new Problem(ErrorCode.Property_MissingQuotesInJson, string.Format(Resources.Messages.PropertyMissingQuotesInJson, missingQuotesString, "ndi-instructions"));
                    problems.AddProblem(problemToAdd);
                }
            }

            missingQuotesList = CheckForMissingQuotesInPropertiesString(rollbackJson);
            if (missingQuotesList.Count > 0)
            {
                foreach (string missingQuotesString in missingQuotesList)
                {
                    Problem problemToAdd = new Problem(ErrorCode.Property_MissingQuotesInJson, string.Format(Resources.Messages.PropertyMissingQuotesInJson, missingQuotesString, "ndi-rollback"));
                    problems.AddProblem(problemToAdd);
                }
            }
        }
        
        /// <summary>
        /// Checks for type value in Metadata, Instructions and Rollback is correct
        /// </summary>
        /// <param name="problems">Collection of problems to append.</param>
        private static void CheckForCorrectTypeValuesInJson(ErrorTreeNode problems, 
            string metadataJson, string instnJson, string rollbackJson)
        {
            // Each file's type line must contain its own value. A file of the right shape but with
            // another file's type is reported.
            string metadataTypeValue = "Zarf/1 - Meta";
            string instructionsTypeValue = "Zarf/1 - DeployInstructions";
            string rollbackTypeValue = "Zarf/1 - Rollback";

            if(CheckForIncorrectTypeInString(metadataJson, metadataTypeValue))
            {
                Problem problemToAdd = new Problem(ErrorCode.Type_IncorrectTypeValueInJson, string.Format(Resources.Messages.IncorrectTypeInJson, "ndi-metadata", metadataTypeValue));
                problems.AddProblem(problemToAdd);
            }

            if (CheckForIncorrectTypeInString(instnJson, instructionsTypeValue))
            {
                Problem problemToAdd = new Problem(ErrorCode.Type_IncorrectTypeValueInJson, string.Format(Resources.Messages.IncorrectTypeInJson, "ndi-instructions", instructionsTypeValue));
                problems.AddProblem(problemToAdd);
            }

            if (CheckForIncorrectTypeInString(rollbackJson, rollbackTypeValue))
            {
                Problem problemToAdd = new Problem(ErrorCode.Type_IncorrectTypeValueInJson, string.Format(Resources.Messages.IncorrectTypeInJson, "ndi-rollback", rollbackTypeValue));
                problems.AddProblem(problemToAdd);
            }
        }
        #endregion Invalid Json checks

        /// <summary>
        /// Verifies that the instructions file is correct based on certain rules
        /// - Position of post removal/install options in the instructions json
        /// </summary>
        /// <param name="instnsJson">Json string instructions.</param>
        /// <param name="problems">Collection of problems to append.</param>
        /// <seealso cref="BadZarfException"/>
        /// <seealso cref="RecoverableZarfException"/>
        private static void CheckPostInstallAndPostRemovalOptionsLocationsInInstructions(string instnsJson, ErrorTreeNode problems)
        {
            int indexOfInstallOptions = 0;
            int indexOfUninstallOptions = 0;

            if (!String.IsNullOrEmpty(instnsJson))
            {
                // The instructions text is cut at the first quoted "install" and the first quoted
                // "uninstall". Each part runs from its own name up to the other name when that
                // comes later, otherwise up to, but not including, the last character.
                indexOfInstallOptions = instnsJson.IndexOf("\"install\"");
                indexOfUninstallOptions = instnsJson.IndexOf("\"uninstall\"");

                // If either section name is missing, no placement check is made.
                if (indexOfInstallOptions != -1 && indexOfUninstallOptions != -1)
                {
                    // if postinstallText or rollback found in the uninstall portion or if postremovalText is found in the install portion, 
                    // we have a wrong placement
                    int installEnd = indexOfUninstallOptions > indexOfInstallOptions ? indexOfUninstallOptions : instnsJson.Length - 1;
                    int uninstallEnd = indexOfInstallOptions > indexOfUninstallOptions ? indexOfInstallOptions : instnsJson.Length - 1;
                    if (instnsJson.Substring(indexOfInstallOptions, installEnd - indexOfInstallOptions).Contains("\"postRemovalText\"") ||
                        instnsJson.Substring(indexOfUninstallOptions, uninstallEnd - indexOfUninstallOptions).Contains("\"postInstallText\"") ||
                        instnsJson.Substring(indexOfUninstallOptions, uninstallEnd - indexOfUninstallOptions).Contains("\"rollBack\""))
                    {
                        Problem misPlacedOptionProblem = new Problem(ErrorCode.Cmd_PostInstallPostremovalFoundInWrongCommand, String.Format(Resources.Messages.WrongOptionForWrongCommand, "postInstall/postRemoval", "install/uninstall"));
                        problems.AddProblem(misPlacedOptionProblem);
                    }                    
                }
            }           
        }

        #region Metadata
        /// <summary>
        /// To verify the InstallerDependencies and RuntimeDependencies families are unique,
        /// we create enumerables of both and check whether there is at least one common entity between themm
        /// If there is, then we add a problem to the list
        /// </summary>
        /// <param name="z">Zarf which has InstallerDependencies and RuntimeDependencies in metadata json file.</param>
        /// <param name="problems">Collection of problems to append.</param>
        /// <seealso cref="BadZarfException"/>
        /// <seealso cref="RecoverableZarfException"/>
        private static void VerifyInstallerDependenciesAndRunTimeDependenciesAreUnique(Zarf z, ErrorTreeNode problems)
        {
            // Without metadata, About or a Release there are no
            // dependencies to compare.
            if(z.NdiMetadataJson == null || z.NdiMetadataJson.About == null || z.NdiMetadataJson.About.Release == null)
            {
                return;
            }

            IEnumerable<FamilyInfo> idepList = null;
            if (z.NdiMetadataJson.About.Release.InstallerDependencies != null)
            {
                idepList = from idep in z.NdiMetadataJson.About.Release.InstallerDependencies select idep.Family;
            }

            IEnumerable<FamilyInfo> rdepList = null;
            if (z.NdiMetadataJson.About.Release.RuntimeDependencies != null)
            {
                rdepList = from rdep in z.NdiMetadataJson.About.Release.RuntimeDependencies select rdep.Family;
            }

                    
            if (idepList != null && rdepList != null)
            {
                string title;
                // The English release name is used when present, otherwise the Japanese one.
                if (z.NdiMetadataJson.About.Release.Name.ContainsKey("en"))
                {
                    title = z.NdiMetadataJson.About.Release.Name["en"];
                }
                else
                {
                    title = z.NdiMetadataJson.About.Release.Name["ja"];
                }

                // Families are compared with FamilyInfo's own equality. Each shared family adds a
                // problem, and every such problem carries the same release title.
                IEnumerable<FamilyInfo> commonDependencies = idepList.Intersect(rdepList);
                if (commonDependencies.Any())
                {
                    foreach (FamilyInfo commonDependency in commonDependencies)
                    {
                        Problem problem = new Problem(ErrorCode.Release_CommonDependencyBetweenInstallerAndRuntime, string.Format(Resources.Messages.CommonDependencyBetweenInstallerAndRuntime, title));
                        problems.AddProblem(problem);
                    }
                }
            }
        }
        #endregion Metadata

        #region Helper Functions

        /// <summary>
        /// Helper function that takes in a list of filenames in the rollback section and checks whether or not any of them has 
        /// bin or logic macros or macros that are not supported in rollback section
        /// </summary>
        /// <param name="fileNames">List of filenames in any of the rollback's properties arrays like sig unchanged/modified, files deleted.</param>
        /// <returns>List of filenames that contain invalid macros</returns>
        private static List<string> CheckInvalidMacrosInACollectionOfFilesFromRollback(ICollection<string> fileNames)
        {
            List<string> invalidFileNames = new List<string>();
            if (fileNames != null)
            {
                invalidFileNames = fileNames.Where(name => name.Contains("{fulldir-deploy-bin}") || name.Contains("{fulldir-deploy-logic}") || name.Contains("{fulldir-temp}")).ToList();
            }
            return invalidFileNames;
        }

        /// <summary>
        /// Helper function that takes in a list of filenames in the rollback section and checks whether or not any of them has 
        /// invalid chars in them
        /// </summary>
        /// <param name="fileNames">List of filenames in any of the rollback's properties arrays like sig unchanged/modified, files deleted.</param>
        /// <returns>List of filenames that contain invalid env variable</returns>
        private static List<string> CheckForInvalidCharsinAListOfCmdsOrFileNames(ICollection<string> fileNames)
        {
            List<string> invalidFileNames = new List<string>();
            if (fileNames != null)
            {
                foreach (string filename in fileNames)
                {
                    // Text without '%' holds no variable and is never reported.
                    if (filename.Contains("%") && CheckIfInvalidCharsAreFoundInEnvironmentVariables(filename))
                    {
                        invalidFileNames.Add(filename);
                    }
                }
            }
            return invalidFileNames;
        }

        /// <summary>
        /// Helper function that compares all the filename values in json to the actual filenames that are zipped
        /// </summary>
        /// <param name="zippedFile">the filenme in a zip.</param>
        /// <param name="zarfPieces">Bin/logic data pieces from metadata json file.</param>
        /// <returns>Bool indicating whether the filename is missing from the json file</returns>
        private static bool CheckIfFileIsPresentInMetaData(string zippedFile, ICollection<FileInventory> zarfPieces)
        {
            bool isPresent = false;
            // When the pieces list is null, every argument is reported as missing.
            if (zarfPieces != null)
            {
                foreach (FileInventory binPiece in zarfPieces)
                {
                    // The match is a case-insensitive substring test. An argument such as
                    // "{fulldir-deploy-bin}\\pkg.zip" matches the listed file "pkg.zip". Any
                    // listed name that appears anywhere inside the argument also counts as a
                    // match.
                    if (zippedFile.IndexOf(binPiece.Filename, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        isPresent = true;
                        break;
                    }
                }
            }
            return isPresent;
        }
        
        /// <summary>
        /// Helper function that builds a list of unzip commands arguments from whatever command list is passed in
        /// </summary>
        /// <param name="commandList">Commandlist from instructions that contain unzip commands.</param>
        /// <returns>List of args of the unzip commands in the commandlist</returns>
        private static List<string> GetAllUnzipArgsFromCommandList(IList<Command> commandList)
        {
            List<string> unzipcommandargsininstructionslist = new List<string>();

            if (commandList != null)
            {
                foreach (Command command in commandList)
                {
                    if (command.CmdSpecifier != null)
                    {
                        // Only the first argument of unzip is taken as the archive to check. An
                        // unzip with no arguments is skipped.
                        if (command.CmdSpecifier.Equals("unzip") && command.CmdArgs.Count != 0)
                        {
                            unzipcommandargsininstructionslist.Add(command.CmdArgs[0]);
                        }
                    }
                }
            }
            return unzipcommandargsininstructionslist;
        }

        /// <summary>
        /// Helper function that builds a list of cmdspec and cmdargs from whatever command list is passed in
        /// </summary>
        /// <param name="commandList">Commandlist from instructions that contain deploybin command.</param>
        /// <returns>List of cmdargs and cmdpsec that contain deploy-bin macros in the commands in the commandlist</returns>
        private static List<string> BuildDeployBinAndLogicArgs(IList<Command> commandList, string macro)
        {
            List<string> listOfCmdSpecifiers = new List<string>();
            if (commandList != null)
            {
                foreach (Command command in commandList)
                {
                    // For an external exe, the specifier is the program path, so it is checked for
                    // the macro as well. For other handlers, only the arguments are checked.
                    if (command.Handler.Equals(Command.HandlerKind.ExternalExe) && command.CmdSpecifier.Contains(macro))
                    {
                        listOfCmdSpecifiers.Add(command.CmdSpecifier);
                    }
                    // at least one of the args in the command has to have fulldir-deploy-bin
                    if (command.CmdArgs != null)
                    {
                        foreach (string cmdArg in command.CmdArgs)
                        {
                            if (cmdArg.Contains(macro))
                            {
                                listOfCmdSpecifiers.Add(cmdArg);
                            }
                        }
                    }
                }
            }
            return listOfCmdSpecifiers;
        }

        /// <summary>
        /// Helper function that builds a list of cmdspec and cmdargs from whatever command list is passed in
        /// </summary>
        /// <param name="commandList">Commandlist from instructions that contain copy commands.</param>
        /// <returns>List of cmdargs with copy commands</returns>
        private static List<string> BuildCopyDestinations(IList<Command> commandList)
        {
            List<string> listOfCmdSpecifiers = new List<string>();
            if (commandList != null)
            {
                foreach (Command command in commandList)
                {
                    if (command.CmdSpecifier != null)
                    {
                        if (command.CmdSpecifier.Equals("mergeCopy") || command.CmdSpecifier.Equals("replacementCopy"))
                        {
                            // The second argument of mergeCopy and replacementCopy is the
                            // destination. Commands with fewer than two arguments are skipped.
                            if (command.CmdArgs.Count >= 2)
                            {
                                listOfCmdSpecifiers.Add(command.CmdArgs[1]);
                            }
                        }
                    }
                }
            }
            return listOfCmdSpecifiers;
        }
        private static List<string> CheckForWrongCopyDestination(Zarf zarf)
        {
            List<string> invalidCopyDestinations = new List<string>();
            List<string> allCopyDestinations = new List<string>();

            if (zarf.NdiInstructionsJson != null && zarf.NdiInstructionsJson.Uninstall != null && zarf.NdiInstructionsJson.Install != null)
            {
                allCopyDestinations.AddRange(BuildCopyDestinations(zarf.NdiInstructionsJson.Install.CommandList));
                allCopyDestinations.AddRange(BuildCopyDestinations(zarf.NdiInstructionsJson.Uninstall.CommandList));
                if (zarf.NdiInstructionsJson.Prerequisites != null)
                {
                    allCopyDestinations.AddRange(BuildCopyDestinations(zarf.NdiInstructionsJson.Prerequisites.CommandList));
                }
                foreach (string copyDestination in allCopyDestinations)
                {
                    // Copying into the deploy-bin or deploy-logic folders is reported. Only
                    // install, uninstall and prerequisite lists are scanned here; uninstall
                    // prerequisites are not.
                    if (copyDestination.Contains("{fulldir-deploy-logic}") || copyDestination.Contains("{fulldir-deploy-bin}"))
                    {
                        invalidCopyDestinations.Add(copyDestination);
                    }
                }
            }
            return invalidCopyDestinations;
        }

        /// <summary>
        /// Helper function that looks at all the commands in instructions json files that read from data_files and
        /// compares the file names that they take to the filenames that were read from metadata json and see if there are any missing files
        /// </summary>
        /// <param name="zarf">Zarf contains the instructions and the navigation json object.</param>
        /// <param name="isDeployBin">Bool to indicate whether the macro is deploy-bin or deploy-logic.</param>
        /// <returns>List of cmdspec and cmdargs that has macro in them with missing filenames in the metadata file.</returns>
        private static List<string> CheckIfCommandArgsFilesThatHaveMacrosAreThereInMeta(Zarf zarf, string macroName, bool isDeployBin = true)
        {
            List<string> missingFileNames = new List<string>();

            List<string> listOfCmdSpecifiers = new List<string>();
            if (zarf.NdiInstructionsJson != null && zarf.NdiInstructionsJson.Install != null && zarf.NdiInstructionsJson.Uninstall != null)
            {
                // see if there are more lists that hold commands in them
                listOfCmdSpecifiers.AddRange(BuildDeployBinAndLogicArgs(zarf.NdiInstructionsJson.Install.CommandList, macroName));
                listOfCmdSpecifiers.AddRange(BuildDeployBinAndLogicArgs(zarf.NdiInstructionsJson.Uninstall.CommandList, macroName));
                if (zarf.NdiInstructionsJson.Prerequisites != null)
                {
                    listOfCmdSpecifiers.AddRange(BuildDeployBinAndLogicArgs(zarf.NdiInstructionsJson.Prerequisites.CommandList, macroName));
                }
                if (zarf.NdiInstructionsJson.UninstallPrerequisites != null)
                {
                    listOfCmdSpecifiers.AddRange(BuildDeployBinAndLogicArgs(zarf.NdiInstructionsJson.UninstallPrerequisites.CommandList, macroName));
                }

                // A bare macro with no file name after it cannot be matched against a listed file,
                // so it is dropped before the lookup. Both macros are removed whichever one is
                // being checked.
                listOfCmdSpecifiers.RemoveAll(str => str.Equals("{fulldir-deploy-bin}"));
                listOfCmdSpecifiers.RemoveAll(str => str.Equals("{fulldir-deploy-logic}"));

                foreach (string cmdspecifier in listOfCmdSpecifiers)
                {
                    // Arguments found with the deploy-bin macro are looked up in BinPieces. Those
                    // found with the deploy-logic macro are looked up in LogicPieces.
                    if (!CheckIfFileIsPresentInMetaData(cmdspecifier, isDeployBin ? zarf.NdiMetadataJson.BinPieces : zarf.NdiMetadataJson.LogicPieces))
                    {
                        missingFileNames.Add(cmdspecifier);
                    }
                }
            }
            return missingFileNames;
        }

        /// <summary>
        /// Helper function that recursively looks into every child property of properties in the json and puts them on a flat list
        /// </summary>
        /// <param name="json">Jason string to look into.</param>
        /// <returns>List of properties that were read from the json.</returns>
        private static List<string> GetAllPropertiesFromJson(string json)
        {
            List<string> jsonProperties = new List<string>();
            if (!String.IsNullOrEmpty(json))
            {
                // The top-level JSON must be an object. Iterating it yields JProperty items, and a
                // top-level array would not.
                dynamic jsonObject = JsonConvert.DeserializeObject(json);

                // it has to be of type dynamic or IEnumerable
                foreach (JProperty eachProp in jsonObject)
                {
                    jsonProperties.Add(eachProp.Name);

                    // Only objects and arrays have nested property names. Scalar values contribute
                    // only the name of their own property.
                    if (eachProp.Value.Type.Equals(JTokenType.Array) || eachProp.Value.Type.Equals(JTokenType.Object))
                    {
                        JContainer jCont = eachProp.Value as JContainer;

                        jsonProperties.AddRange(GetCompleteListOfProperties(jCont));
                    }
                }

                // Duplicate names from repeated objects and array elements are collapsed, so each
                // unknown property name is reported only once per file.
                jsonProperties = jsonProperties.Distinct().ToList();
            }

            return jsonProperties;
        }

        /// <summary>
        /// Helper function that takes in a list of properties and looks into a hasth of if there are any missing properties
        /// </summary>
        /// <param name="currProperties">List of properties from the json.</param>
        /// <param name="validProperties">Hash set of valid json properties.</param>
        /// <returns>List of properties that contain properties not in the hash set</returns>
        private static List<string> CompareJsonPropertiesWithHashSetValues(List<string> currProperties, HashSet<string> validProperties)
        {
            List<string> invalidProperties = new List<string>();
            if (currProperties != null && validProperties != null)
            {
                foreach (string subProperty in currProperties)
                {
                    if (!validProperties.Contains(subProperty))
                    {
                        invalidProperties.Add(subProperty);
                    }
                }
            }
            return invalidProperties;
        }
        /// <summary>
        /// Helper function that gets each property from the json and recursively looks at all the inner properties
        /// </summary>
        /// <param name="entry">The Jtoken property to look into.</param>
        /// <returns>List of properties from entry</returns>
        private static List<string> GetCompleteListOfProperties(JToken entry)
        {
            List<string> subProperties = new List<string>();
            IEnumerable<JToken> childrenProps = entry.Children();

            // Leaf values have no children, so this is where the recursion stops.
            if (childrenProps.Count() > 0)
            {
                foreach (JToken childProperty in childrenProps)
                {
                    string childName;
                    // Token paths look like "about.release.name" or "binPieces[0]". Only the last
                    // segment is kept, and any array index is cut off at '['. So "binPieces[0]"
                    // yields "binPieces", which repeats the array's own name once for each
                    // element.
                    int indexNextDot = childProperty.Path.LastIndexOf('.');
                    //if it preceded by a '.' get the property name otherwise it is a number in an array
                    childName = childProperty.Path.Substring(indexNextDot + 1);
                    // Elements of an array of plain values also yield the array name here, so
                    // those values are never reported as property names.
                    if (childName.Contains('['))
                    {
                        int indexOfBracket = childName.IndexOf('[');
                        subProperties.Add(childName.Substring(0, indexOfBracket));
                    }
                    else
                    {
                        subProperties.Add(childName);
                    }

                    subProperties.AddRange(GetCompleteListOfProperties(childProperty));
                }
            }
            return subProperties;
        }

        /// <summary>
        /// Helper function that builds a list of all the valid properties for metadata (if it changes in the code we will have the correct properties)
        /// </summary>
        /// <returns>List of valid properties for metadata json file</returns>
        private static HashSet<string> BuildMetaDataProperties()
        {
            HashSet<string> jsonMetaDataProperties = new HashSet<string>();
            foreach (string prop in ValidJsonProperties.Metadata)
            {
                jsonMetaDataProperties.Add(prop);
            }
            return jsonMetaDataProperties;
        }

        /// <summary>
        /// Helper function that builds a list of all the valid properties for instructions (if it changes in the code we will have the correct properties)
        /// </summary>
        /// <returns>List of valid properties for instructions json file</returns>
        private static HashSet<string> BuildInstructionProperties()
        {
            HashSet<string> jsonInstructionProperties = new HashSet<string>();
            foreach (string prop in ValidJsonProperties.Instructions)
            {
                jsonInstructionProperties.Add(prop);
            }
            return jsonInstructionProperties;
        }

        /// <summary>
        /// Helper function that builds a list of all the valid properties for rollback (if it changes in the code we will have the correct properties)
        /// </summary>
        /// <returns>List of valid properties for rollback json file</returns>
        private static HashSet<string> BuildRollbackProperties()
        {
            HashSet<string> jsonRollbackProperties = new HashSet<string>();
            foreach (string prop in ValidJsonProperties.Rollback)
            {
                jsonRollbackProperties.Add(prop);
            }
            return jsonRollbackProperties;
        }

        /// <summary>
        /// helper function that checks for an environment variable and looks for invalid as well as any number of percent signs
        /// </summary>
        /// <param name="envVar">The environment variable that needs to be validated.</param>
        /// <returns>Bool indicating if there are any problems with the variable</returns>
        private static bool CheckIfInvalidCharsAreFoundInEnvironmentVariables(string envVar)
        {
            bool isInvalidEnvVar = false;
            char[] invalidPathChars = Path.GetInvalidPathChars();
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();

            if (!String.IsNullOrEmpty(envVar))
            {
                // first, check for whether there are any number of % that is odd, if so its not valid
                if (envVar.Count(s => s == '%') % 2 != 0)
                {
                    isInvalidEnvVar = true;
                }
                else
                {
                    // at this point we know that it has even number of % so its going to be in the format of
                    // .../..%something_here%/... -> if we take the first index of % to the last index of % we can extract that substring
                    // and look for invalid path or file characters in there
                    int firstPercentIndex = envVar.IndexOf('%');
                    int lastPercentIndex = envVar.LastIndexOf('%');
                    // The method is also reached with text that has no '%' at all (zero is an even
                    // count). In that case both indexes are -1 and the character check is skipped.
                    if (firstPercentIndex != -1 && lastPercentIndex != -1)
                    {
                        // The substring starts just after the first '%' and runs up to and
                        // including the last '%'. For "a%FOO%b" (first = 1, last = 5) it is
                        // Substring(2, 4), which gives "FOO%". Only the characters between the
                        // outer percent signs, plus the closing '%', are tested against the
                        // invalid path and file name characters.
                        string tempString = envVar.Substring(firstPercentIndex + 1, (lastPercentIndex - firstPercentIndex));

                        if (tempString.IndexOfAny(invalidPathChars) != -1 || tempString.IndexOfAny(invalidFileNameChars) != -1)
                        {
                            isInvalidEnvVar = true;
                        }
                    }
                }
            }
            return isInvalidEnvVar;
        }

        /// <summary>
        /// Helper function that finds all the names in the json file that are missing quotes in them
        /// </summary>
        /// <param name="json">The json file to look for missing quotes.</param>
        /// <returns>List of properties that were missing quotes in them</returns>
        private static List<string> CheckForMissingQuotesInPropertiesString(string json)
        {
            List<string> missingquotesList = new List<string>();

            if (!String.IsNullOrEmpty(json))
            {
                // The text is split on "\n" only, so a "\r" from Windows line endings stays on
                // each line. Trim removes it from the reported name.
                string[] splitText = json.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                int indexOfColon = 0;
                string tempString = string.Empty;
                foreach (string line in splitText)
                {
                    // Everything before the last ':' on the line is treated as the key. For `name:
                    // "x"` the key part is "name", which has no quote and is reported. A quoted
                    // key passes even if its value contains colons, because the key part then
                    // still contains a quote.
                    indexOfColon = line.LastIndexOf(":");
                    // the colon is the key value seperator in Json
                    if (indexOfColon != -1)
                    {
                        tempString = line.Substring(0, indexOfColon);
                        // if its not in quotes we have an issue
                        if (tempString.Count(s => s == '"') == 0)
                        {
                            missingquotesList.Add(tempString.Trim());
                        }
                    }
                }
            }
            return missingquotesList;
        }

        /// <summary>
        /// Helper function for validation for type values
        /// </summary>
        /// <param name="json">The json string to look for issues</param>
        /// <param name="type">The type value to look for</param>
        /// <returns>Bool indicating whether or not there was a problem</returns>
        private static bool CheckForIncorrectTypeInString(string json, string type)
        {
            bool isIncorrectTypeFound = false;
            if (!String.IsNullOrEmpty(json))
            {
                int locationOfTypeProperty = 0;
                int indexOfNewLineAfterTypeValue = 0;

                // This takes the first occurrence of the text "type" anywhere in the file, not
                // only where it appears as a property name.
                locationOfTypeProperty = json.IndexOf("type");

                // type property has to be in the file, if its not in there its a different error for examplke a json problem
                if (locationOfTypeProperty != -1)
                {
                    indexOfNewLineAfterTypeValue = json.IndexOf("\n", locationOfTypeProperty);
                    // When "type" is on the last line and there is no newline after it, the search
                    // runs to the end of the string.
                    if (indexOfNewLineAfterTypeValue == -1)
                    {
                        indexOfNewLineAfterTypeValue = json.Length;
                    }

                    // If the string does not contain the proper value , we want to add it to the issue list
                    // doing + 4 not to include the type property name  (type=)
                    if (!json.Substring(locationOfTypeProperty + 4, (indexOfNewLineAfterTypeValue - locationOfTypeProperty - 4)).Contains(type))
                    {
                        isIncorrectTypeFound = true;
                    }
                }
            }
            return isIncorrectTypeFound;
        }

        /// <summary>
        /// Helper function that builds a list of cmdspec and cmdargs from whatever command list is passed in
        /// </summary>
        /// <param name="commandList">Commandlist from instructions that contain deleteFile command.</param>
        /// <returns>List of cmdargs and cmdpsec that contain deleteFile commands in the commandlist</returns>
        private static List<string> BuildDeleteFileCommandArgs(ICollection<Command> commandList)
        {
            List<string> listOfCmdArgs = new List<string>();
            if(commandList != null)
            {
                foreach (Command command in commandList)
                {
                    if (command.CmdSpecifier != null)
                    {
                        if (command.CmdSpecifier.Equals("deleteFile") && command.CmdArgs.Count != 0)
                        {
                            // Only the first argument of deleteFile is the target that gets
                            // checked.
                            listOfCmdArgs.Add(command.CmdArgs[0]);
                        }
                    }
                }
            }
            return listOfCmdArgs;
        }

        /// <summary>
        /// Helper function that builds a list of cmdspec and cmdargs from whatever command list is passed in
        /// </summary>
        /// <param name="commandList">Commandlist from instructions that contain deleteDir command.</param>
        /// <returns>List of cmdargs and cmdpsec that contain deleteDir commands in the commandlist</returns>
        private static List<string> BuildDeleteDirCommandArgs(ICollection<Command> commandList)
        {
            List<string> listOfCmdArgs = new List<string>();
            if (commandList != null)
            {
                foreach (Command command in commandList)
                {
                    if (command.CmdSpecifier != null)
                    {
                        if (command.CmdSpecifier.Equals("deleteDir") && command.CmdArgs.Count != 0)
                        {
                            // Only the first argument of deleteDir is the target that gets
                            // checked.
                            listOfCmdArgs.Add(command.CmdArgs[0]);
                        }
                    }
                }
            }
            return listOfCmdArgs;
        }

        /// <summary>
        /// Helper function that builds a list of cmdspec and cmdargs from whatever command list is passed in
        /// </summary>
        /// <param name="commandList">Commandlist from instructions that contain any commands.</param>
        /// <returns>List of cmdargs and cmdpsec that contain % in the commands in the commandlist</returns>
        private static List<string> BuildEnvVariablesListFromInstructions(ICollection<Command> commandList)
        {
            List<string> listOfCmdSpecifiers = new List<string>();
            if (commandList != null)
            {
                foreach (Command command in commandList)
                {
                    // post install commands dont have actual cmdspec, so doing a check
                    if (command.Handler == Command.HandlerKind.ExternalExe && command.CmdSpecifier.Contains("%"))
                    {
                        listOfCmdSpecifiers.Add(command.CmdSpecifier);
                    }
                    foreach (string cmdArg in command.CmdArgs)
                    {
                        if (cmdArg.Contains("%"))
                        {
                            listOfCmdSpecifiers.Add(cmdArg);
                        }
                    }
                }
            }
            return listOfCmdSpecifiers;
        }

        /// <summary>
        /// Helper function that builds a list of cmdspec and cmdargs from whatever command list is passed in
        /// </summary>
        /// <param name="zarf">With commands in instructions.</param>
        /// <returns>List of cmdargs and cmdpsec that % in the commands in the commandlist</returns>
        private static List<string> CheckForInvalidEnvironmentVariableInInstructions(Zarf zarf)
        {
            List<string> allListOfEnvVariables = new List<string>();
            List<string> invalidFileNames = new List<string>();
            if (zarf.NdiInstructionsJson != null && zarf.NdiInstructionsJson.Install != null && zarf.NdiInstructionsJson.Uninstall != null)
            {
                allListOfEnvVariables.AddRange(BuildEnvVariablesListFromInstructions(zarf.NdiInstructionsJson.Install.CommandList));
                allListOfEnvVariables.AddRange(BuildEnvVariablesListFromInstructions(zarf.NdiInstructionsJson.Uninstall.CommandList));
                if (zarf.NdiInstructionsJson.Prerequisites != null)
                {
                    allListOfEnvVariables.AddRange(BuildEnvVariablesListFromInstructions(zarf.NdiInstructionsJson.Prerequisites.CommandList));
                }
                if (zarf.NdiInstructionsJson.UninstallPrerequisites != null)
                {
                    allListOfEnvVariables.AddRange(BuildEnvVariablesListFromInstructions(zarf.NdiInstructionsJson.UninstallPrerequisites.CommandList));
                }
                // The install directory is checked only when it contains '%'.
                if (zarf.NdiInstructionsJson.InstallDirectory != null && zarf.NdiInstructionsJson.InstallDirectory.Contains("%"))
                {
                    allListOfEnvVariables.Add(zarf.NdiInstructionsJson.InstallDirectory);
                }
                invalidFileNames.AddRange(CheckForInvalidCharsinAListOfCmdsOrFileNames(allListOfEnvVariables));
            }
            return invalidFileNames;
        }

        #region Xref Helpers
        
        /// <summary>
        /// Helper function that takes a json external dependency list and appends all the xrefs into a list
        /// </summary>
        /// <param name="extDependency">External dependency family xref is extracted from.</param>
        /// <returns>List of xrefs in whatever list of family of entities was passed in</returns>
        private static List<string> GetXrefsFromExternalDependencies(ICollection<ExternalDependency> extDependency)
        {            
            List<string> xrefList = new List<string>();
            // Null or empty dependency lists yield an empty xref list rather than null.
            if (extDependency != null && extDependency.Count > 0)
            {
                foreach (ExternalDependency externaldependennpreq in extDependency)
                {
                    xrefList.Add(externaldependennpreq.XRefString);
                }
            }
            return xrefList;
        }

        /// <summary>
        /// Helper function that takes a json PreReqs list and appends all the xrefs into a list
        /// Only adds if the xref is not the same as the original one
        /// </summary>
        /// <param name="preRequisites">Prereq family xref is extracted from.</param>
        /// <returns>List of xrefs in whatever list of family of entities was passed in</returns>
        private static List<string> GetXrefsFromPreRequisites(ICollection<Command> preRequisites)
        {
            List<string> xrefList = new List<string>();
            if(preRequisites != null && preRequisites.Count > 0)
            {
                foreach (Command prereq in preRequisites)
                {       
                    // Prerequisites that do not name an external dependency are left out, so they
                    // never take part in the xref comparison.
                    if(prereq.WhichExternalDependency != null)
                    {
                        xrefList.Add(prereq.WhichExternalDependency);
                    }
                }
            }
            return xrefList;
        }

        /// <summary>
        /// helper function that compares list of xrefs and checks for any inconsistencies
        /// </summary>
        /// <param name="extDep">External Dependency used to iterate through and find problems in prequisites.</param>
        /// <param name="prereq">Prerequisites used to iterate through and find problems in external dependency list.</param>
        /// <param name="problems">Collection of problems to append.</param>
        private static void CompareMetaDataAndInstructionXrefs(ICollection<ExternalDependency> extDep, ICollection<Command> prereq, ErrorTreeNode problems)
        {
            int counter = -1;
            List<string> extDepXrefs = new List<string>();
            List<string> preReqXrefs = new List<string>();

            extDepXrefs = GetXrefsFromExternalDependencies(extDep);
            preReqXrefs = GetXrefsFromPreRequisites(prereq);

            // Prerequisites exist, but none of them names an external dependency. One problem
            // covers all dependencies, and the per-xref checks are skipped.
            if (preReqXrefs.Count == 0)
            {
                Problem problemToAdd = new Problem(ErrorCode.PreRequisites_NotFoundInInstructionsButExtDepFoundInMetadata, Resources.Messages.ValidExtDepInMetaNoPreReqWithExtDep);
                problems.AddProblem(problemToAdd);
                return;
            }
            else
            {
                // for each external dependency xref added into the list
                // iterate through each prereq
                // count the number of times xref appears in both lists          
                foreach (string xref in extDepXrefs)
                {
                    // Each metadata xref must be named by at least one prerequisite. Naming it
                    // more than once is allowed on this side.
                    counter = preReqXrefs.Count(xrefstr => xrefstr.Equals(xref));
                    // if it appears zero times in instructions, that is an issue
                    if (counter == 0)
                    {
                        Problem problemToAdd = new Problem(ErrorCode.Xref_NotFound, String.Format(Resources.Messages.XrefNotFound, xref, Constants.FileNames.NdiInstructions));
                        problems.AddProblem(problemToAdd);
                    }
                }

                foreach (string xref in preReqXrefs)
                {
                    // count the number of times xref each prereq appears in metadata - if it appears 
                    // more than once, we have a problem to be added
                    // if it appears 0 times, we have a problem to be added
                    counter = extDepXrefs.Count(xrefstr => xrefstr.Equals(xref));
                    // Each prerequisite xref must match exactly one metadata dependency. A count
                    // of 0 means it is missing from the metadata, and 2 or more means it is
                    // ambiguous.
                    if (counter != 1)
                    {
                        Problem problemToAdd = null;
                        if (counter == 0)
                        {
                            problemToAdd = new Problem(ErrorCode.Xref_NotFound, String.Format(Resources.Messages.XrefNotFound, xref, Constants.FileNames.NdiMetadata));
                        }
                        else
                        {
                            problemToAdd = new Problem(ErrorCode.Xref_MultipleXrefsInMetadata, String.Format(Resources.Messages.MultipleXrefsFound, xref));
                        }
                        problems.AddProblem(problemToAdd);
                    }
                }
            }
        }
        #endregion Xref Helpers
        #endregion Helper Functions

        /// <summary>
        /// Metadata properties includes of set of all properties from ValidJsonPropeties
        /// </summary>
        private static readonly HashSet<string> MetaDataProperties = BuildMetaDataProperties();

        /// <summary>
        /// Instruction properties includes of set of all properties from ValidJsonPropeties
        /// </summary>
        private static readonly HashSet<string> InstructionProperties = BuildInstructionProperties();

        /// <summary>
        /// Rollback properties includes of set of all properties from ValidJsonPropeties
        /// </summary>
        private static readonly HashSet<string> RollbackProperties = BuildRollbackProperties();
    }
}
