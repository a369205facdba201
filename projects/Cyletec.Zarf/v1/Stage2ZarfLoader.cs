/*
 * Validates a single zarf archive and turns it into either a Zarf object or extracted folders on
 * disk. It is built from a Stage0Loader that has passed and shares that loader's ZipFile and
 * error-tree root. CheckForCompressionIfNecessary and CheckForCorrectStructure each set their own
 * bit in m_stages and record problems on the root node. The structure check also keeps the
 * required JSON entries and notes whether the private-meta folder exists.
 * CanProceedToPostLoadSteps requires both bits and no unrecoverable problem. Only then should the
 * PL_ methods parse and validate the JSON files, as the load flags direct, or extract the deploy
 * folders into randomly named subdirectories.
 */
namespace Cyletec.Zarf.v1
{
    using System;
    using System.Collections.Generic;
    using Ionic.Zip;
    using System.IO;
    using System.Text;
    using System.Collections.Specialized;
    using Cyletec.Zarf;

    internal class Stage2ZarfLoader
    {
        #region internal members, and the one ctor. No dflt ctor because you need bootstrap info.
        /// <summary>
        /// The bootstrap must report that it can proceed, or construction throws an
        /// ApplicationException. Every instance therefore works on a ZipFile and error tree that
        /// stage 0 accepted.
        /// </summary>
        internal Stage2ZarfLoader(Stage0Loader bootstrap, LoadFlags flags)
        {
            if (!bootstrap.CanProceedToNextStage())
            {
                throw new ApplicationException(string.Format(Resources.Messages.CannotContinueWithStage,"Stage2"));
            }

            this.m_errortree_root = bootstrap.ErrorTreeRoot;
            this.m_zip_file = bootstrap.ZipFileObj;
            this.m_flags = flags;
        }

        internal void CheckForCompressionIfNecessary()
        {
            // Bit 0x01 marks the compression check as run. It is set before the flag test, so
            // without DoThoroughValidation the check still counts as done and
            // CanProceedToPostLoadSteps can succeed.
            if ((m_stages & 0x01) == 0x01)
            {
                return;
            }

            m_stages |= 0x01;

            if ((this.m_flags & LoadFlags.DoThoroughValidation) != LoadFlags.DoThoroughValidation)
            {
                return;
            }

            ICollection<ZipEntry> all_entries = this.m_zip_file.Entries;
            
            // Caps the scan. With 1000 entries, count_of_entries_to_check is 150 and up to 5
            // sample lines are kept; with 3 entries, both caps become 3.
            int count_of_entries_to_check = Math.Min(150, all_entries.Count);
            int sample_file_names_needed_for_reporting = Math.Min(5, count_of_entries_to_check);
            
            StringCollection sample_file_names = new StringCollection();
            StringBuilder sb = new StringBuilder();
            int ii = 0;
            int n_files_compressed = 0;
            foreach (ZipEntry e in all_entries)
            {
                // Any size difference counts as compressed, whether the stored copy is smaller or
                // larger than the original. Directories are skipped for counting but still advance
                // ii.
                if (!e.IsDirectory && e.CompressedSize != e.UncompressedSize)
                {
                    ++n_files_compressed;
                    if (sample_file_names_needed_for_reporting > 0)
                    {
                        sb.Clear();
                        // Neg compression? Check out http://dotnetzip.codeplex.com/discussions/488304
                        // Which reveals that the compression ratio can be negative.
                        string s = e.CompressionRatio >= 0.0d ? Resources.Messages.FileCompressed : Resources.Messages.FileLargerThanOriginal;
                        // Each sample line pads the file name to 35 characters and prints the
                        // absolute ratio with two digits on each side of the point. For example, a
                        // ratio of -3.5 prints as 03.50% with the larger-than-original message.
                        sb.AppendFormat(" * {0, -35} {1:00.00}% {2}", e.FileName, Math.Abs(e.CompressionRatio), s);
                        sample_file_names.Add(sb.ToString());
                        --sample_file_names_needed_for_reporting;
                    }
                    
                }
                // ii counts examined entries, and this test comes after an entry is examined. So
                // when there are more than 150 entries, the loop stops after the 151st.
                if (++ii > count_of_entries_to_check)
                {
                    break;
                }
            }

            // Adds one summary problem carrying the total count, then an informational example
            // header, then one informational problem for each sample line.
            if (n_files_compressed > 0)
            {
                Problem p = new Problem(ErrorCode.FileStructure_ZipArchiveIsCompressed, 
                    string.Format(Resources.Messages.ZipArchiveIsCompressed, n_files_compressed));
                m_errortree_root.AddProblem(p);

                // From discussions on http://dotnetzip.codeplex.com/discussions/51769
                m_errortree_root.AddProblem( new Problem(ErrorCode.AdditionalInfo, Resources.Messages.Example));
                foreach ( string fn in sample_file_names)
                {
                    m_errortree_root.AddProblem(new Problem(ErrorCode.AdditionalInfo, fn));
                }
            }
        }

        internal void CheckForCorrectStructure()
        {
            // Bit 0x02 marks the structure check as run, so repeat calls add no duplicate
            // problems.
            if ((m_stages & 0x02) == 0x02)
            {
                return;
            }

            m_stages |= 0x02;

            ICollection<ZipEntry> dirs = m_zip_file.SelectEntries("type = D");

            // The deploy-bin and deploy-logic folders are required. Private-meta is optional, and
            // only its presence is recorded. An absent folder makes the indexer return null, and
            // Remove then returns false.
            ZipEntry eBin = m_zip_file[Constants.DirectoryNames.DeployBin+"/"];
            ZipEntry eLogic = m_zip_file[Constants.DirectoryNames.DeployLogic+"/"];
            ZipEntry ePM = m_zip_file[Constants.DirectoryNames.PrivateMeta + "/"];

            bool isEmpty_DB = dirs.Remove(eBin);
            bool isEmpty_DL = dirs.Remove(eLogic);
            bool isEmpty_PM = dirs.Remove(ePM);

            // True when the private-meta directory entry exists. PL_ExtractAsMuchAsPossible reads
            // this flag, so it extracts private-meta only if this check has run first.
            this.HasPrivateMeta = isEmpty_PM;

            // Each missing required folder adds three entries: the structural problem followed by
            // two informational notes.
            if (!isEmpty_DB)
            {
                m_errortree_root.AddProblem(new Problem(ErrorCode.FileStructure_MissingRequiredDirectories, string.Format( Resources.Messages.FileStructureMissingDirectories, Constants.DirectoryNames.DeployBin+"/")));
                m_errortree_root.AddProblem(new Problem(ErrorCode.AdditionalInfo, string.Format(Resources.Messages.ArchiveFolderCreationError, Constants.DirectoryNames.DeployBin + "/")));
                m_errortree_root.AddProblem(new Problem(ErrorCode.AdditionalInfo, string.Format(Resources.Messages.ChangeArchiveCreation, Constants.DirectoryNames.DeployBin + "/")));            
            }

            if (!isEmpty_DL)
            {
                m_errortree_root.AddProblem(new Problem(ErrorCode.FileStructure_MissingRequiredDirectories, string.Format(Resources.Messages.FileStructureMissingDirectories, Constants.DirectoryNames.DeployLogic + "/")));
                m_errortree_root.AddProblem(new Problem(ErrorCode.AdditionalInfo, string.Format(Resources.Messages.ArchiveFolderCreationError, Constants.DirectoryNames.DeployLogic + "/")));
                m_errortree_root.AddProblem(new Problem(ErrorCode.AdditionalInfo, string.Format(Resources.Messages.ChangeArchiveCreation, Constants.DirectoryNames.DeployLogic + "/")));            
            }

            // Any directory not removed above, nested ones included, is reported individually as
            // unexpected.
            if (dirs.Count > 0)
            {
                foreach (ZipEntry ze in dirs)
                {
                    Problem p = new Problem(
                        ErrorCode.FileStructure_HasUnexpectedDirectories, 
                        string.Format(Resources.Messages.UnexpectedFilesOrDirectories, "Directories", ze.FileName));
                    m_errortree_root.AddProblem(p);
                }
            }

            { //File structure---- ndi-metadata.json, ndi-instructions.json, ndi-rollback.json
                // The root may hold only ndi-metadata.json, which is required and unrecoverable if
                // missing, and zarf-spec.json, which is tolerated. Every other file in the root is
                // reported as unexpected.
                ICollection<ZipEntry> entriesInRoot = m_zip_file.SelectEntries("type = F", "\\");
                //Remove the spec entry because the framework is likely to put it there but its not bad...
                ZipEntry eSpec = m_zip_file["\\zarf-spec.json"];
                ZipEntry eMetadata = m_zip_file["\\ndi-metadata.json"];
                this.filesOfInterest_ndiMetadata = eMetadata;
                entriesInRoot.Remove(eSpec);
                if (!entriesInRoot.Remove(eMetadata))
                {
                    Problem p = new Problem(ErrorCode.FileStructure_MissingRequiredFiles, ImpedimentKind.UnrecoverableViolation | ImpedimentKind.CurrentComponentProblem, 
                        string.Format(Resources.Messages.MissingRequiredJson, Constants.FileNames.NdiMetadata));
                    m_errortree_root.AddProblem(p);
                }
                if (entriesInRoot.Count > 0)
                {
                    foreach (ZipEntry ze in entriesInRoot)
                    {
                        Problem p = new Problem(
                            ErrorCode.FileStructure_HasUnexpectedFiles, string.Format(Resources.Messages.UnexpectedFilesOrDirectories, "file in root", ze.FileName));
                        m_errortree_root.AddProblem(p);
                    }
                }
            }

            // File structure---- in deploy-logic, we have to check the json files: put them in the Step 3 pile
            ICollection<ZipEntry> entriesInLogic = m_zip_file.SelectEntries("type = F", Constants.DirectoryNames.DeployLogic+"\\");
            {
                // Both JSON entries are looked up by their full archive path and stored, even when
                // null, for PL_CreateAsMuchZarfObjectAsPossible. Each is required and marked
                // unrecoverable if missing. Other files in deploy-logic are not reported.
                string some_name = Constants.DirectoryNames.DeployLogic + "\\" + Constants.FileNames.NdiInstructions;
                ZipEntry eInstructions = m_zip_file[some_name];
                this.filesOfInterest_ndiInstructions = eInstructions;

                some_name = Constants.DirectoryNames.DeployLogic + "\\" + Constants.FileNames.NdiRollback;
                ZipEntry eRollback = m_zip_file[some_name];
                this.filesOfInterest_ndiRollback = eRollback;

                bool remove_instructions = entriesInLogic.Remove(eInstructions);
                bool remove_rollback = entriesInLogic.Remove(eRollback);
                if (!remove_instructions)
                {
                    Problem p = new Problem(ErrorCode.FileStructure_MissingRequiredFiles, ImpedimentKind.UnrecoverableViolation | ImpedimentKind.CurrentComponentProblem, 
                        string.Format(Resources.Messages.MissingRequiredJson, Constants.FileNames.NdiInstructions));
                    m_errortree_root.AddProblem(p);
                }

                if (!remove_rollback)
                {
                    Problem p = new Problem(ErrorCode.FileStructure_MissingRequiredFiles, ImpedimentKind.UnrecoverableViolation | ImpedimentKind.CurrentComponentProblem, 
                        string.Format(Resources.Messages.MissingRequiredJson, Constants.FileNames.NdiRollback));
                    m_errortree_root.AddProblem(p);
                }
            }

            // File structure---- in pM, we have to complain if any file does not end with .json. Collect and complain
            ICollection<ZipEntry> entriesInPM = m_zip_file.SelectEntries("type = F AND name != *.json", Constants.DirectoryNames.PrivateMeta+"\\");
            // Each file in private-meta whose name does not end in .json is reported as
            // unexpected.
            if (entriesInPM.Count > 0)
            {
                foreach (ZipEntry ze in entriesInPM)
                {
                    Problem p = new Problem(
                        ErrorCode.FileStructure_HasUnexpectedFiles, string.Format(Resources.Messages.UnexpectedFilesOrDirectories, "file in private-meta", ze.FileName));
                    m_errortree_root.AddProblem(p);
                }
            }

            // The .json files in private-meta are kept in pmEverythingElse.
            ICollection<ZipEntry> entryEverythingElse = m_zip_file.SelectEntries("type = F AND name = *.json", Constants.DirectoryNames.PrivateMeta + "\\");
            pmEverythingElse = entryEverythingElse;
        }


        /// <summary>
        /// Example: if only the structure check has run, m_stages is 0x02, and 0x02 &amp; 0x03 is
        /// not 0x03. The result is then false even with no problems recorded. An
        /// UnrecoverableViolation at the root level also blocks.
        /// </summary>
        internal bool CanProceedToPostLoadSteps()
        {
            // only proceed if both pass.
            if ((m_stages & 0x03) != 0x03)
            {
                return false;
            }

            if ((((IErrorNode)this.m_errortree_root).WorstFailureAtThisLevel & ImpedimentKind.UnrecoverableViolation) == ImpedimentKind.UnrecoverableViolation)
            {
                return false;
            }

            return true;
        }

        internal void PL_CreateAsMuchZarfObjectAsPossible(out Zarf upconverted_zarf_obj)
        {
            // The Zarf is built once and cached in m_final_zarf1. Later calls return it and add no
            // new nodes to the error tree.
            if (this.m_final_zarf1 != null)
            {
                upconverted_zarf_obj = this.m_final_zarf1;
                return;
            }

            Zarf newzarf = new Zarf();
            // The name is the last path segment of the root error node's FullPath.
            newzarf.Name = Path.GetFileName(this.m_errortree_root.FullPath);

            // Thorough validation adds schema checks and whole-file validation.
            // ValidateFileSignature separately enables VerifyBinPieces below.
            bool doThoroughValidation = (this.m_flags & LoadFlags.DoThoroughValidation) == LoadFlags.DoThoroughValidation;
            bool verifyBinHashes = (this.m_flags & LoadFlags.ValidateFileSignature) == LoadFlags.ValidateFileSignature;

            // At this point, we should be guaranteed that the metadata json files 
            //exist. If one of those were wrong, we wouldn't have made it this far.
            ErrorTreeNode lvl1 = this.m_errortree_root;


            // These raw JSON texts stay empty unless thorough validation ran on a file that
            // parsed. They are passed to WholeFileValidator.
            string packed_ndi_instructions = string.Empty;
            string packed_ndi_metadata = string.Empty;
            string packed_ndi_rollback = string.Empty;
            #region Load and validate the NDI metadata file.
            // FileName is dereferenced here, so this method relies on CanProceedToPostLoadSteps
            // having excluded a missing file. Each file gets a FileInZarf node for parse problems;
            // under thorough validation it also gets a nested JsonPath node named (root).
            ErrorTreeNode etn_ndimd = lvl1.AddChild(Zarf1NodeKind.FileInZarf, this.filesOfInterest_ndiMetadata.FileName);
            ZarfNdiMetadata metadata_json_obj;
            // If parsing fails, an empty object is substituted so that later code reading its
            // properties finds an object rather than null.
            if (LoaderUtil.LoadFromZipEntry<ZarfNdiMetadata>(this.filesOfInterest_ndiMetadata, etn_ndimd, out metadata_json_obj))
            {
                newzarf.NdiMetadataJson = metadata_json_obj;

                if (doThoroughValidation)
                {
                    ErrorTreeNode etn_ndimd_validation = etn_ndimd.AddChild(Zarf1NodeKind.JsonPath, "(root)");
                    LocalizedValidator.ValidateRecursive(metadata_json_obj, etn_ndimd_validation);
                    // The entry is opened a second time to read its raw text after the parse.
                    using (StreamReader sr = new StreamReader(this.filesOfInterest_ndiMetadata.OpenReader()) )
                    {
                        packed_ndi_metadata = sr.ReadToEnd();
                    }
                }
            }
            else
            {
                // Do not load anything, but provide a fresh metadata object so that we can smooth over the crash.
                newzarf.NdiMetadataJson = new ZarfNdiMetadata();
            }
            #endregion


            #region Load and validate the NDI instructions file.
            ErrorTreeNode etn_ndiinst = lvl1.AddChild(Zarf1NodeKind.FileInZarf, this.filesOfInterest_ndiInstructions.FileName);
            ZarfNdiInstructions instructions_json_obj;
            // Same load, validate and fallback sequence as for the metadata file, with its own
            // FileInZarf node.
            if (LoaderUtil.LoadFromZipEntry<ZarfNdiInstructions>(this.filesOfInterest_ndiInstructions, etn_ndiinst, out instructions_json_obj))
            {
                newzarf.NdiInstructionsJson = instructions_json_obj;

                if (doThoroughValidation)
                {
                    ErrorTreeNode etn_inst_validation = etn_ndiinst.AddChild(Zarf1NodeKind.JsonPath, "(root)");
                    LocalizedValidator.ValidateRecursive(instructions_json_obj, etn_inst_validation);
                    using (StreamReader sr = new StreamReader(this.filesOfInterest_ndiInstructions.OpenReader()))
                    {
                        packed_ndi_instructions = sr.ReadToEnd();
                    }
                }
            }
            else
            {
                // Do not load anything, but provide a fresh metadata object so that we can smooth over the crash.
                newzarf.NdiInstructionsJson = new ZarfNdiInstructions();
            }
            #endregion

            #region Load and validate the NDI rollback file.
            // Only this file is null-checked here. If the entry is null, NdiRollbackJson is not
            // assigned by this method and packed_ndi_rollback stays empty.
            if (this.filesOfInterest_ndiRollback != null)
            {
                ErrorTreeNode etn_ndiroll = lvl1.AddChild(Zarf1NodeKind.FileInZarf, this.filesOfInterest_ndiRollback.FileName);
                Zarf1NdiRollback rollback_json_obj;
                if (LoaderUtil.LoadFromZipEntry<Zarf1NdiRollback>(this.filesOfInterest_ndiRollback, etn_ndiroll, out rollback_json_obj))
                {
                    newzarf.NdiRollbackJson = rollback_json_obj;

                    if (doThoroughValidation)
                    {
                        ErrorTreeNode etn_inst_validation = etn_ndiroll.AddChild(Zarf1NodeKind.JsonPath, "(root)");
                        LocalizedValidator.ValidateRecursive(rollback_json_obj, etn_inst_validation);
                        using (StreamReader sr = new StreamReader(this.filesOfInterest_ndiRollback.OpenReader()))
                        {
                            packed_ndi_rollback = sr.ReadToEnd();
                        }
                    }
                }
                else
                {
                    // Do not load anything, but provide a fresh metadata object so that we can smooth over the crash.
                    newzarf.NdiRollbackJson = new Zarf1NdiRollback();
                }
            }
            #endregion

            // Whole-file validation runs only under thorough validation, and only when both the
            // About section of the metadata and the Install section of the instructions are
            // non-null.
            if (doThoroughValidation && newzarf.NdiMetadataJson.About != null && newzarf.NdiInstructionsJson.Install != null)
            {
                WholeFileValidator.Validate(newzarf, lvl1, packed_ndi_metadata, packed_ndi_instructions, packed_ndi_rollback);
            }

            // Bin verification depends on ValidateFileSignature, not on thorough validation. It
            // has the same About and Install requirement and reads directly from the ZipFile.
            if (verifyBinHashes && newzarf.NdiMetadataJson.About != null && newzarf.NdiInstructionsJson.Install != null)
            {
                WholeFileValidator.VerifyBinPieces(newzarf, lvl1, this.m_zip_file);
            }

            this.m_final_zarf1 = newzarf;
            upconverted_zarf_obj = newzarf;
        }

        /// <summary>
        /// Each section is extracted into its own new, randomly named subdirectory of the root. The
        /// returned map gives the full path for each section. CreateRandomlyNamedSubDir throws
        /// after more than ten failed attempts.
        /// </summary>
        internal IDictionary<ZarfContentFolderId, string> PL_ExtractAsMuchAsPossible(string path_to_extraction_root)
        {
            IDictionary<ZarfContentFolderId, string> retval = new Dictionary<ZarfContentFolderId, string>();

            DirectoryInfo root_di = new DirectoryInfo(path_to_extraction_root);
            if (!root_di.Exists)
            {
                // The extraction root must already exist; it is not created here.
                throw new ArgumentException(string.Format(Resources.Messages.InvalidExtractionRoot, path_to_extraction_root), "path_to_extraction_root");
            }

            // Flattening places every file directly in its section's subdirectory, whatever its
            // nested path in the archive. The setting stays on the shared ZipFile.
            m_zip_file.FlattenFoldersOnExtract = true;

            DirectoryInfo subdir;

            // With SkipDeployBin set, no folder is created and no DeployBin key is added.
            if (!this.m_flags.HasFlag(LoadFlags.SkipDeployBin))
            {
                subdir = DirUtils.CreateRandomlyNamedSubDir(root_di);
                retval.Add(ZarfContentFolderId.DeployBin, subdir.FullName);
                m_zip_file.ExtractSelectedEntries("type = F", Constants.DirectoryNames.DeployBin + "\\", subdir.FullName);
            }

            // Deploy-logic is always extracted.
            subdir = DirUtils.CreateRandomlyNamedSubDir(root_di);
            retval.Add(ZarfContentFolderId.DeployLogic, subdir.FullName);
            m_zip_file.ExtractSelectedEntries("type = F", Constants.DirectoryNames.DeployLogic + "\\", subdir.FullName);

            // False unless CheckForCorrectStructure found the private-meta folder. If that check
            // was never run, private-meta is skipped.
            if (this.HasPrivateMeta)
            {
                subdir = DirUtils.CreateRandomlyNamedSubDir(root_di);
                retval.Add(ZarfContentFolderId.PrivateMeta, subdir.FullName);
                m_zip_file.ExtractSelectedEntries("type = F", Constants.DirectoryNames.PrivateMeta + "\\", subdir.FullName);
            }

            return retval;
        }
        #endregion

        #region privates
        private ZipFile m_zip_file;

        private ErrorTreeNode m_errortree_root;

        private LoadFlags m_flags;

        /// <summary>
        /// Bitmask of checks already run: 0x01 for compression, 0x02 for structure.
        /// </summary>
        private uint m_stages = 0x00;

        //files of interest: zarf-spec.json, ndi-metadata.json
        private bool HasPrivateMeta = false;
        
        /// <summary>
        /// Entries stored by CheckForCorrectStructure; each is null when its file was absent.
        /// </summary>
        private ZipEntry filesOfInterest_ndiMetadata;

        private ZipEntry filesOfInterest_ndiInstructions;
        private ZipEntry filesOfInterest_ndiRollback;

        /// <summary>
        /// The .json files found in private-meta by the structure check.
        /// </summary>
        private ICollection<ZipEntry> pmEverythingElse;

        /// <summary>
        /// Result cache filled by PL_CreateAsMuchZarfObjectAsPossible.
        /// </summary>
        private Zarf m_final_zarf1 = null;
        #endregion
    }
}
