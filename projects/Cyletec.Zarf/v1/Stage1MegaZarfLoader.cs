/*
 * Validates and loads an archive that bundles other archives: a content/ folder of .zarf files,
 * plus passthrough/manifest.xml and a root mega-instructions.json. The constructor takes the open
 * ZipFile and the error-tree root from a Stage0Loader that has already passed its own checks.
 * CheckForCorrectStructure must run first: it records every structural problem on that shared
 * error tree and keeps the entries needed later. CanProceedToPostLoadSteps then gates the PL_
 * methods. Those methods either read the instructions and manifest into a cached MegaZarfContainer
 * or extract the content files to disk.
 */
namespace Cyletec.Zarf.v1
{
    using Ionic.Zip;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Cyletec.MegaZarf.v1;
    using Cyletec.Zarf;

    internal class Stage1MegaZarfLoader
    {
        #region internal members, and the one ctor. No dflt ctor because you need bootstrap info.
        /// <summary>
        /// The bootstrap must report that it can proceed, or construction throws an
        /// ApplicationException. So every instance shares a ZipFile and an error tree that stage 0
        /// accepted.
        /// </summary>
        internal Stage1MegaZarfLoader(Stage0Loader bootstrap, LoadFlags flags)
        {
            if (!bootstrap.CanProceedToNextStage())
            {
                throw new ApplicationException(string.Format(Resources.Messages.CannotContinueWithStage, "Stage2"));
            }

            this.m_errortree_root = bootstrap.ErrorTreeRoot;
            this.m_zip_file = bootstrap.ZipFileObj;
            this.m_flags = flags;
        }

        internal void CheckForCorrectStructure()
        {
            // Bit 0x02 of m_stages marks that the structure check has run. A second call returns
            // at once instead of adding duplicate problems to the error tree.
            if ((m_stages & 0x02) == 0x02)
            {
                return;
            }

            m_stages |= 0x02;

            // All directory entries in the archive are collected, nested ones included. Each
            // expected folder is removed from this set, and whatever is left over is reported as
            // unexpected.
            ICollection<ZipEntry> dirs = m_zip_file.SelectEntries("type = D");

            ZipEntry ePassThru = m_zip_file["passthrough/"];
            ZipEntry eContent = m_zip_file["content/"];

            // Remove returns true only when the entry was present in the directory set. The
            // indexer yields null for a folder that is absent, and Remove does not find null. So
            // each flag is true exactly when that folder exists.
            bool isEmpty_PassThru = dirs.Remove(ePassThru);
            bool isEmpty_Content = dirs.Remove(eContent);

            // A missing folder adds three entries to the root node: the structural problem itself,
            // followed by two informational notes.
            if (!isEmpty_PassThru)
            {
                m_errortree_root.AddProblem(new Problem(ErrorCode.FileStructure_MissingRequiredDirectories, string.Format(Resources.Messages.FileStructureMissingDirectories, "passthrough/")));
                m_errortree_root.AddProblem(new Problem(ErrorCode.AdditionalInfo, string.Format(Resources.Messages.ArchiveFolderCreationError, "passthrough/")));
                m_errortree_root.AddProblem(new Problem(ErrorCode.AdditionalInfo, string.Format(Resources.Messages.ChangeArchiveCreation, "passthrough/")));
            }

            if (!isEmpty_Content)
            {
                m_errortree_root.AddProblem(new Problem(ErrorCode.FileStructure_MissingRequiredDirectories, string.Format(Resources.Messages.FileStructureMissingDirectories, "content/")));
                m_errortree_root.AddProblem(new Problem(ErrorCode.AdditionalInfo, string.Format(Resources.Messages.ArchiveFolderCreationError, "content/")));
                m_errortree_root.AddProblem(new Problem(ErrorCode.AdditionalInfo, string.Format(Resources.Messages.ChangeArchiveCreation, "content/ ")));
            }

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


            // File structure---- mega-instructions.json, manifest.xml
            ICollection<ZipEntry> entriesInRoot = m_zip_file.SelectEntries("type = F", "\\");
            // zarf-spec.json is allowed in the root but not required. Removing it when it is
            // absent (null) just returns false and changes nothing.
            ZipEntry eSpec = m_zip_file["\\zarf-spec.json"];
            ZipEntry eMegaMetadata = m_zip_file["\\mega-instructions.json"];
            // The entry is stored even when it is null. PL_LoadMegaZarfMetadataOnly dereferences
            // it, so that method relies on CanProceedToPostLoadSteps having ruled out this
            // missing-file case.
            filesOfInterest_megaInstructions = eMegaMetadata;
            entriesInRoot.Remove(eSpec);
            // A missing mega-instructions.json is marked UnrecoverableViolation, which makes
            // CanProceedToPostLoadSteps return false.
            if (!entriesInRoot.Remove(eMegaMetadata))
            {
                Problem p = new Problem(ErrorCode.FileStructure_MissingRequiredFiles, ImpedimentKind.UnrecoverableViolation | ImpedimentKind.CurrentComponentProblem,
                    string.Format(Resources.Messages.MissingRequiredJson, "mega-instructions.json"));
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


            // Same pattern for passthrough/: manifest.xml is required and marked unrecoverable if
            // it is absent, and every other file there is reported individually.
            ICollection<ZipEntry> entriesInPassThrough = m_zip_file.SelectEntries("type = F", "passthrough\\");
            ZipEntry eManifest = m_zip_file["passthrough\\manifest.xml"];
            filesOfInterest_passthroughManifest = eManifest;
            if (!entriesInPassThrough.Remove(eManifest))
            {
                Problem p = new Problem(ErrorCode.FileStructure_MissingRequiredFiles, ImpedimentKind.UnrecoverableViolation | ImpedimentKind.CurrentComponentProblem,
                    string.Format(Resources.Messages.MissingRequiredJson, "manifest.xml"));
                m_errortree_root.AddProblem(p);
            }
            if (entriesInPassThrough.Count > 0)
            {
                foreach (ZipEntry ze in entriesInPassThrough)
                {
                    Problem p = new Problem(
                        ErrorCode.FileStructure_HasUnexpectedFiles, string.Format(Resources.Messages.UnexpectedFilesOrDirectories, "file in passthrough/", ze.FileName));
                    m_errortree_root.AddProblem(p);
                }
            }

            // File structure---- (*.zarf files) to be parsed later; other files are reported
            ICollection<ZipEntry> entriesInContent = m_zip_file.SelectEntries("type = F AND name != *.zarf", "content\\");
            // The .zarf files are kept for later, while each non-.zarf file selected just above is
            // reported as unexpected. Having no .zarf file at all is reported as a missing
            // required file.
            ICollection<ZipEntry> zarfEntriesInContent = m_zip_file.SelectEntries("type = F AND name = *.zarf", "content\\");
            this.filesOfInterest_contentZarfs = zarfEntriesInContent;

            if (zarfEntriesInContent.Count < 1)
            {
                Problem p = new Problem(ErrorCode.FileStructure_MissingRequiredFiles, string.Format(Resources.Messages.EmptyDirectoryInZarf, "content/ "));
                m_errortree_root.AddProblem(p);
            }

            if (entriesInContent.Count > 0)
            {
                foreach (ZipEntry ze in entriesInContent)
                {
                    Problem p = new Problem(
                        ErrorCode.FileStructure_HasUnexpectedFiles, string.Format(Resources.Messages.UnexpectedFilesOrDirectories, "file in content/", ze.FileName));
                    m_errortree_root.AddProblem(p);
                }
            }

        }

        internal bool CanProceedToPostLoadSteps()
        {
            // Returns true only when the structure check has run (bit 0x02) and the root node's
            // worst failure does not include UnrecoverableViolation. Problems of any other kind do
            // not block.
            if ((m_stages & 0x02) != 0x02)
            {
                return false;
            }

            if ((((IErrorNode)this.m_errortree_root).WorstFailureAtThisLevel & ImpedimentKind.UnrecoverableViolation) == ImpedimentKind.UnrecoverableViolation)
            {
                return false;
            }

            return true;
        }

        internal void PL_LoadMegaZarfMetadataOnly(out MegaZarfContainer upconverted_mz_obj)
        {
            // The container is built once and cached in m_final_container. Later calls return the
            // same object and add no further nodes to the error tree.
            if (this.m_final_container != null)
            {
                upconverted_mz_obj = this.m_final_container;
                return;
            }

            MegaZarfContainer megaZarf = new MegaZarfContainer();

            // at this point, we should be guaranteed that the metadata json files exist.
            ErrorTreeNode lvl1 = this.m_errortree_root;

            #region Load the MZ contents.
            // Each file gets its own FileInZarf child node under the root, and LoadFromZipEntry is
            // given that node for parse problems. If parsing fails, an empty instructions object
            // is substituted.
            ErrorTreeNode etn_megaJson = lvl1.AddChild(Zarf1NodeKind.FileInZarf, this.filesOfInterest_megaInstructions.FileName);
            MegaZarfInstructions megaJson;
            if (LoaderUtil.LoadFromZipEntry<MegaZarfInstructions>(this.filesOfInterest_megaInstructions, etn_megaJson, out megaJson))
            {
                megaZarf.Instructions = megaJson;
            }
            else
            {
                // Provide empty to smooth over stuff.
                megaZarf.Instructions = new MegaZarfInstructions();
            }
            #endregion

            #region Load the mega zarf manfest.
            // The manifest is not parsed: its bytes are decoded as UTF-8 and stored as a single
            // string.
            etn_megaJson = lvl1.AddChild(Zarf1NodeKind.FileInZarf, this.filesOfInterest_passthroughManifest.FileName);
            using (Stream ss = this.filesOfInterest_passthroughManifest.OpenReader())
            using (StreamReader sr = new StreamReader(ss, Encoding.UTF8))
            {
                megaZarf.Manifest = sr.ReadToEnd();

            }
            #endregion

            #region Load the contained zarfs.
            // Zarfs is set to an empty, non-null array.
            megaZarf.Zarfs = new Zarf[0];
            #endregion


            this.m_final_container = megaZarf;
            upconverted_mz_obj = megaZarf;
        }

        internal bool PL_ExtractEmbeddedZarfs(string path_to_extraction_root)
        {
            // The extraction root must already exist; it is not created here.
            DirectoryInfo root_di = new DirectoryInfo(path_to_extraction_root);
            if (!root_di.Exists)
            {
                throw new ArgumentException(string.Format(Resources.Messages.InvalidExtractionRoot, path_to_extraction_root), "path_to_extraction_root");
            }

            // Selects every file under content/, whether .zarf or not, which is the same set
            // extracted below.
            ICollection<ZipEntry> coll = m_zip_file.SelectEntries("type = F", "content\\");

            // Returns false without touching the disk when content/ holds no files.
            if (coll == null || coll.Count <= 0)
                return false;

            // Flattening drops the archive's folder path, so each file lands directly in the root.
            // The property stays set on the shared ZipFile for any later extraction.
            m_zip_file.FlattenFoldersOnExtract = true;

            // Existing files with the same name in the root are overwritten without prompting.
            m_zip_file.ExtractSelectedEntries("type = F","content\\", root_di.FullName, ExtractExistingFileAction.OverwriteSilently);

            return true;
        }
        #endregion

        #region privates
        private ZipFile m_zip_file;

        private ErrorTreeNode m_errortree_root;

        private LoadFlags m_flags;

        /// <summary>
        /// Bitmask of checks already run; this class uses only bit 0x02.
        /// </summary>
        private uint m_stages = 0x00;

        private ZipEntry filesOfInterest_megaInstructions;
        private ZipEntry filesOfInterest_passthroughManifest;
        private ICollection<ZipEntry> filesOfInterest_contentZarfs = null;

        /// <summary>
        /// Result cache filled by PL_LoadMegaZarfMetadataOnly.
        /// </summary>
        private MegaZarfContainer m_final_container = null;
        #endregion
    }

}
