/*
 * Entry points for loading, extracting and building version-1 Zarf packages. Loading and
 * extraction share one pipeline. It reads the file with Stage0Loader, branches on whether it holds
 * a single Zarf or a MegaZarf, runs that kind's structure checks, builds the object, and then uses
 * the loader's error tree to decide whether to throw. Every problem is recorded in that one tree,
 * and any path that cannot finish throws ZarfExceptionEx carrying it. Building is handed to
 * Series1ZarfBuilder and Series1MegaZarfBuilder.
 */
using Cyletec.Zarf.v1;
using System;
using System.Collections.Generic;
using Cyletec.NDI.Utilities;

namespace Cyletec.Zarf
{
    public static class Series1Zarf
    {
        /// <summary>
        /// Each stage must pass its CanProceed check before the next one runs, and any check that
        /// fails falls through to the final throw with whatever the error tree holds.
        /// </summary>
        static private ZarfContainer _loader_guts(string path_to_zarf, LoadFlags flags)
        {
            // The using block disposes the loader on every exit, including returns and throws from
            // inside it.
            using (var loader = new Stage0Loader(path_to_zarf, flags))
            {
                loader.TryLoad();
                IErrorNode errTree = loader.ErrorTreeRoot;

                if (loader.CanProceedToNextStage())
                {
                    // A kind other than Zarf or MegaZarf also reaches the final throw.
                    if (loader.Kind == Zarf1NodeKind.Zarf)
                    {
                        var stage2 = new Stage2ZarfLoader(loader, flags);
                        stage2.CheckForCorrectStructure();
                        // Compression is checked only for single Zarfs; the MegaZarf branch runs
                        // just its structure check.
                        stage2.CheckForCompressionIfNecessary();

                        if (stage2.CanProceedToPostLoadSteps())
                        {
                            v1.Zarf zarf;
                            // The Zarf object may be only partly built; the error-tree test below
                            // decides whether it is returned.
                            stage2.PL_CreateAsMuchZarfObjectAsPossible(out zarf);

                            // Combines the worst impediments recorded at the root and below it
                            // into one set of flag bits.
                            int probTotal = (int)errTree.WorstFailureAtThisLevel | (int)errTree.WorstFailureInChildren;
                            // True only when every bit of StructuralInvalidationIssue is present
                            // in the combined flags.
                            bool hasCriticalIssue = (probTotal & (int)ImpedimentKind.StructuralInvalidationIssue)
                                                    == (int)ImpedimentKind.StructuralInvalidationIssue;

                            bool contentChecksFail = (probTotal & (int)ImpedimentKind.ContentViolation)
                                                == (int)ImpedimentKind.ContentViolation;

                            bool attemptingContentValidation = (flags & LoadFlags.DoThoroughValidation)
                                                    == LoadFlags.DoThoroughValidation;

                            // & binds tighter than ||, so this reads as critical || (content &&
                            // thorough). For example, combined flags holding ContentViolation
                            // alone throw only when DoThoroughValidation was requested, while a
                            // structural issue throws whatever the flags are.
                            bool fail = hasCriticalIssue || contentChecksFail & attemptingContentValidation;

                            if (fail)
                                throw new ZarfExceptionEx(errTree);


                            // A single Zarf is returned as the only entry in a new container's
                            // list.
                            return new ZarfContainer()
                            {
                                Zarfs = new List<v1.Zarf> { zarf }
                            };
                        }
                    }
                    else if (loader.Kind == Zarf1NodeKind.MegaZarf)
                    {
                        var stage2MZ = new Stage1MegaZarfLoader(loader, flags);
                        stage2MZ.CheckForCorrectStructure();

                        if (stage2MZ.CanProceedToPostLoadSteps())
                        {
                            MegaZarf.v1.MegaZarfContainer mz;
                            // Only the MegaZarf's metadata is read here; its embedded packages are
                            // not loaded.
                            stage2MZ.PL_LoadMegaZarfMetadataOnly(out mz);
                            
                            int probTotal = (int)errTree.WorstFailureAtThisLevel | (int)errTree.WorstFailureInChildren;
                            bool hasCriticalIssue = (probTotal & (int)ImpedimentKind.StructuralInvalidationIssue)
                                                    == (int)ImpedimentKind.StructuralInvalidationIssue;
                            bool contentChecksFail = (probTotal & (int)ImpedimentKind.ContentViolation)
                                                == (int)ImpedimentKind.ContentViolation;

                            bool attemptingContentValidation = (flags & LoadFlags.DoThoroughValidation)
                                                    == LoadFlags.DoThoroughValidation;

                            bool fail = hasCriticalIssue || contentChecksFail & attemptingContentValidation;

                            if (fail)
                                throw new ZarfExceptionEx(errTree);

                            // The MegaZarfContainer itself is returned, since it is a
                            // ZarfContainer subclass.
                            return mz;
                        }
                    }

                }

                // Reached whenever a stage refused to proceed, so the exception carries the
                // problems that stopped it.
                throw new ZarfExceptionEx(errTree);
            }
        }

        /// <summary>
        /// Repeats the loading pipeline and failure test, and extracts into the given folder only
        /// after the package has passed them.
        /// </summary>
        static private ZarfContainer _extractor_guts(string path_to_zarf, string existing_path_to_start_extraction, LoadFlags flags)
        {
            using (var loader = new Stage0Loader(path_to_zarf, flags))
            {
                loader.TryLoad();
                IErrorNode errTree = loader.ErrorTreeRoot;

                if (loader.CanProceedToNextStage())
                {
                    if (loader.Kind == Zarf1NodeKind.Zarf)
                    {
                        var stage2 = new Stage2ZarfLoader(loader, flags);
                        stage2.CheckForCorrectStructure();
                        stage2.CheckForCompressionIfNecessary();

                        if (stage2.CanProceedToPostLoadSteps())
                        {
                            v1.Zarf zarf;
                            stage2.PL_CreateAsMuchZarfObjectAsPossible(out zarf);

                            int probTotal = (int)errTree.WorstFailureAtThisLevel | (int)errTree.WorstFailureInChildren;
                            bool hasCriticalIssue = (probTotal & (int)ImpedimentKind.StructuralInvalidationIssue)
                                                    == (int)ImpedimentKind.StructuralInvalidationIssue;

                            bool contentChecksFail = (probTotal & (int)ImpedimentKind.ContentViolation)
                                                == (int)ImpedimentKind.ContentViolation;

                            bool attemptingContentValidation = (flags & LoadFlags.DoThoroughValidation)
                                                    == LoadFlags.DoThoroughValidation;

                            bool fail = hasCriticalIssue || contentChecksFail & attemptingContentValidation;

                            if (fail)
                                throw new ZarfExceptionEx(errTree);

                            // The target folder and the locations returned by extraction are
                            // recorded on the Zarf that is returned.
                            zarf.ExtractionInfo = new ExtractionInfo();
                            try
                            {
                                zarf.ExtractionInfo.ExtractionFolder = existing_path_to_start_extraction;
                                zarf.ExtractionInfo.Locations = stage2.PL_ExtractAsMuchAsPossible(existing_path_to_start_extraction);
                            }
                            catch (Exception e)
                            {
                                // Any extraction exception is added to the same root node that
                                // errTree refers to, and is marked unrecoverable. The thrown
                                // ZarfExceptionEx therefore includes its message along with the
                                // earlier problems.
                                loader.ErrorTreeRoot.AddProblem(new Problem(ErrorCode.ExceptionFromBelow,
                                    ImpedimentKind.UnrecoverableViolation | ImpedimentKind.MultipleComponentProblem,
                                    string.Format(v1.Resources.Messages.ExtractionError, existing_path_to_start_extraction,e.Message))
                                    );
                                throw new ZarfExceptionEx(errTree);
                            }

                            return new ZarfContainer()
                            {
                                Zarfs = new List<v1.Zarf> { zarf }
                            };
                        }
                    }
                    else if (loader.Kind == Zarf1NodeKind.MegaZarf)
                    {
                        var stage2MZ = new Stage1MegaZarfLoader(loader, flags);
                        stage2MZ.CheckForCorrectStructure();

                        if (stage2MZ.CanProceedToPostLoadSteps())
                        {
                            MegaZarf.v1.MegaZarfContainer mz;
                            stage2MZ.PL_LoadMegaZarfMetadataOnly(out mz);

                            int probTotal = (int)errTree.WorstFailureAtThisLevel | (int)errTree.WorstFailureInChildren;
                            bool hasCriticalIssue = (probTotal & (int)ImpedimentKind.StructuralInvalidationIssue)
                                                    == (int)ImpedimentKind.StructuralInvalidationIssue;
                            bool contentChecksFail = (probTotal & (int)ImpedimentKind.ContentViolation)
                                                == (int)ImpedimentKind.ContentViolation;

                            bool attemptingContentValidation = (flags & LoadFlags.DoThoroughValidation)
                                                    == LoadFlags.DoThoroughValidation;

                            bool fail = hasCriticalIssue || contentChecksFail & attemptingContentValidation;

                            if (fail)
                                throw new ZarfExceptionEx(errTree);

                            // A true result from extracting the embedded packages marks the
                            // container as MegaZarf and false marks it as NetZarf; the container
                            // is returned in both cases.
                            if (stage2MZ.PL_ExtractEmbeddedZarfs(existing_path_to_start_extraction))
                                mz.MegaZarfFormat = MegaZarf.v1.MegaZarfFormat.MegaZarf;
                            else
                                mz.MegaZarfFormat = MegaZarf.v1.MegaZarfFormat.NetZarf;

                            return mz;
                        }
                    }

                }

                throw new ZarfExceptionEx(errTree);
            }
        }

        static bool _family_resolver_guts(string path_to_zarf, DetermineGuidBasedOnKeyAndDept identity_provider)
        {
            return false;
        }
        /// <summary>
        /// Throws ZarfExceptionEx when the package cannot be loaded or fails the error-tree test.
        /// </summary>
        static public ZarfContainer Load(string path_to_zarf, IProgress<int, string> progress, LoadFlags flags = LoadFlags.None)
        {
            return _loader_guts(path_to_zarf, flags);
        }
        /// <summary>
        /// The folder is handed to the extractor as it is, and ZarfExceptionEx is thrown on any
        /// load, validation or extraction failure.
        /// </summary>
        static public ZarfContainer LoadAndExtract(string path_to_zarf, string existing_path_to_start_extraction, IProgress<int, string> progress, LoadFlags flags = LoadFlags.None)
        {
            return _extractor_guts(path_to_zarf, existing_path_to_start_extraction, flags);
        }
        static public bool ResolveFamilyIdentityCrisis(string path_to_zarf, DetermineGuidBasedOnKeyAndDept identity_provider)
        {
            return _family_resolver_guts(path_to_zarf, identity_provider);
        }
        /// <summary>
        /// Checks the folder layout and stores it in an uncompressed archive, throwing
        /// ApplicationException if the target already exists or the layout is wrong.
        /// </summary>
        static public void CreateNewZarfFromExistingDirectory(string target_zarf_filename, string dir_of_zarf_contents, bool tolerate_extra_junk)
        {
            Series1ZarfBuilder.PackageZarf(target_zarf_filename, dir_of_zarf_contents, tolerate_extra_junk);
        }

        /// <summary>
        /// Lays out a new package folder filled with template files; the folder must not already
        /// exist.
        /// </summary>
        static public void CreateNewZarfOutlineOnFileSystem(string directory_to_make)
        {
            Series1ZarfBuilder.CreateNewZarfOutlineOnFileSystem(directory_to_make);
        }

        /// <summary>
        /// Passes everything except progress to Series1MegaZarfBuilder.PackageMegaZarf;
        /// includeBinaries defaults to true.
        /// </summary>
        static public void CreateMegaZarf(string target_mz_filename, IList<string> paths_to_zarf_sources, 
            IProgress<int, string> progress,
            MegaZarf.v1.MegaZarfInstructions mz_instructions,
            string serialized_manifest,
            bool includeBinaries = true)
        {
            Series1MegaZarfBuilder.PackageMegaZarf(target_mz_filename, paths_to_zarf_sources, mz_instructions, serialized_manifest, includeBinaries);
        }

        // Delegate Definitions
        public delegate Guid? DetermineGuidBasedOnKeyAndDept(string key, string dept);
    }
}
