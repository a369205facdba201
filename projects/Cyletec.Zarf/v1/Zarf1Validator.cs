/*
 * Checks an extracted ZARF against its own metadata, so that what is physically in its folders
 * agrees with the file inventory it declares. ExtractAndValidate unpacks the archive into a fresh
 * random temp folder, then calls ValidateFolderContent once for the deploy-bin folder and once for
 * the deploy-logic folder. ValidateFolderContent builds the on-disk list with
 * GetDirectoryInventory, which hashes files on parallel tasks, and compares it with the metadata
 * list using FileInventoryComparer. The temp folder is deleted whether validation passes or
 * throws.
 */
namespace Cyletec.Zarf.v1
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Cyletec.MegaZarf.v1;
    using Cyletec.DevInterface.DirScanner;


    /// <summary>
    /// Two entries match only when their signatures are identical and their file names are equal
    /// ignoring case, using the invariant culture.
    /// </summary>
    internal class FileInventoryComparer : IEqualityComparer<FileInventory>
    {
        bool IEqualityComparer<FileInventory>.Equals(FileInventory x, FileInventory y)
        {
            bool hash_equal = x.Signature == y.Signature;
            bool file_equal = string.Compare(x.Filename, y.Filename, true, System.Globalization.CultureInfo.InvariantCulture) == 0;

            return hash_equal && file_equal;
        }

        /// <summary>
        /// Hashes on Signature alone, which stays consistent with Equals because equal entries must
        /// share a signature; the case-insensitive name plays no part in the hash.
        /// </summary>
        int IEqualityComparer<FileInventory>.GetHashCode(FileInventory obj)
        {
            return obj.Signature.GetHashCode();
        }
    }

    /// <summary>
    /// The contract to be implemented by anyone who wants to produce compliant ZARFs as defined by ZARF1 (or above).
    /// </summary>
    public static class Zarf1Validator
    {
        /// <summary>
        /// Result of comparing disk with metadata; counts are checked before contents, so a count
        /// mismatch hides any content mismatch.
        /// </summary>
        private enum InventoryStatus
        {
            ExactlySame,
            MoreInMeta,
            MoreOnDisk,
            SameCountButDifferentContents,
        }


        /// <summary>
        /// Builds a 7-character name by picking characters at random positions of the alphabet
        /// string, with a new Random on each call.
        /// </summary>
        private static string get_rand_dirname()
        {
            int N = 7;

            string alphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghiklmnopqrstuvwxyz";
            int alphabet_len = alphabet.Length;

            System.Text.StringBuilder str = new System.Text.StringBuilder();

            Random rng = new Random();

            for (int n=0; n<N; n++)
            {
                int q = rng.Next(alphabet_len);

                str.Append(alphabet[q]);
            }

            return str.ToString();
        }

        /// <summary>
        /// Extracts zarf and performs deep validation.
        /// Throws exceptions found during this process.
        /// </summary>
        public static void ExtractAndValidate(string zarfFile, IProgress<string> progress = null)
        {
            string tmpExtractLocation = Path.Combine(Path.GetTempPath(), get_rand_dirname());
            Directory.CreateDirectory(tmpExtractLocation);

            try
            {
                // dump to be validated
                var zarfResult = Series1Zarf.LoadAndExtract(zarfFile, tmpExtractLocation, null, LoadFlags.DoThoroughValidation);

                List<Exception> problemList = new List<Exception>();

                // A mega-zarf result skips both folder checks, so nothing is added to problemList
                // for it.
                if (!(zarfResult is MegaZarfContainer))
                {
                    // Only the first zarf in the result is examined.
                    Zarf singleZarf = zarfResult.Zarfs[0];
                    var locations = zarfResult.Zarfs[0].ExtractionInfo.Locations;

                    // Each folder check is wrapped separately so the logic folder is still checked
                    // when the bin folder fails, and both failures can be reported.
                    try
                    {
                        ValidateFolderContent(locations[ZarfContentFolderId.DeployBin], singleZarf.NdiMetadataJson.BinPieces, Constants.DirectoryNames.DeployBin, progress);
                    }
                    catch (Exception problem)
                    {
                        problemList.Add(problem);
                    }

                    try
                    {
                        ValidateFolderContent(locations[ZarfContentFolderId.DeployLogic], singleZarf.NdiMetadataJson.LogicPieces, Constants.DirectoryNames.DeployLogic, progress);
                    }
                    catch (Exception problem)
                    {
                        problemList.Add(problem);
                    }
                }

                // One failure is rethrown as it is; two become a single AggregateException.
                if (problemList.Count > 0)
                {
                    if (problemList.Count == 1)
                    {
                        throw problemList[0];
                    }
                    else
                    {
                        throw new AggregateException(problemList);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Runs on success and on any exception, removing the extracted folder and
                // everything under it.
                Directory.Delete(tmpExtractLocation, true);
            }
        }

        private static void ValidateFolderContent(string placeToCheck, List<FileInventory> dataFromZarf, string prettyName, IProgress<string> progress = null)
        {
            var statusOf = InventoryStatus.ExactlySame;

            // The disk inventory becomes the first sequence, so the intersection yields the
            // disk-side entries.
            var localHas = new HashSet<FileInventory>(GetDirectoryInventory(placeToCheck, progress));
            FileInventoryComparer comparer = new FileInventoryComparer();
            var intersection = localHas.Intersect(dataFromZarf, comparer);
            // These Except queries are lazy LINQ and are re-run each time they are counted or
            // enumerated below.
            var elementsLocalHasThatDidNotMatch = localHas.Except(intersection, comparer);
            var elementsMetaHasThatDidNotMatch = dataFromZarf.Except(intersection, comparer);

            // Example: 3 files on disk against 2 in the metadata gives MoreOnDisk. With 2 on each
            // side but one signature differing, the intersection has 1 entry, each side has 1
            // unmatched entry, and the result is SameCountButDifferentContents.
            if (localHas.Count != dataFromZarf.Count)
            {
                if (localHas.Count > dataFromZarf.Count)
                {
                    statusOf = InventoryStatus.MoreOnDisk;
                }
                else
                {
                    statusOf = InventoryStatus.MoreInMeta;
                }
            }
            else
            {
                if ((elementsMetaHasThatDidNotMatch.Count() > 0) || (elementsLocalHasThatDidNotMatch.Count() > 0))
                {
                    statusOf = InventoryStatus.SameCountButDifferentContents;
                }
            }

            if (statusOf != InventoryStatus.ExactlySame)
            {
                string pieOfProblem = String.Empty;

                switch (statusOf)
                {
                    case InventoryStatus.MoreInMeta: pieOfProblem = prettyName + ": There are more files inventoried in the JSON than physically present on disk!"; break;
                    case InventoryStatus.MoreOnDisk: pieOfProblem = prettyName + ": There are more files on disk than files inventoried in the JSON!"; break;
                    case InventoryStatus.SameCountButDifferentContents: pieOfProblem = prettyName + ": The file names or checksums differ between what's on disk vs what's inventoried in the JSON!"; break;
                    default: throw new ApplicationException("Internal processing error (hit default case of InventoryStatus switch)");
                }

                // Without a progress sink the unmatched entries are not listed, but the exception
                // below is still thrown.
                if (progress != null)
                {
                    if (elementsMetaHasThatDidNotMatch.Count() > 0)
                    {
                        progress.Report(Environment.NewLine);
                        progress.Report(string.Format("Unique entries discovered in the metadata ({0})", prettyName));
                        foreach (var item in elementsMetaHasThatDidNotMatch)
                        {
                            progress.Report(string.Format("  {0}", item));
                        }
                    }
                    if (elementsLocalHasThatDidNotMatch.Count() > 0)
                    {
                        progress.Report(Environment.NewLine);
                        progress.Report(string.Format("Unique entries discovered on disk ({0})", prettyName));
                        foreach (var item in elementsLocalHasThatDidNotMatch)
                        {
                            progress.Report(string.Format("  {0}", item));
                        }
                    }

                    progress.Report(Environment.NewLine);
                    progress.Report(pieOfProblem);
                }

                // Any status other than ExactlySame ends here in an exception; a matching folder
                // returns normally.
                throw new ApplicationException(pieOfProblem);
            }

        }

        public static IList<FileInventory> GetDirectoryInventory(string dir_to_inventory, IProgress<string> progress = null)
        {
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(dir_to_inventory);

            if (!di.Exists)
            {
                throw new ArgumentException("Directory [" + dir_to_inventory + "] doesn't exist! Can't continue..");
            }

            // Only files directly in the folder are listed; subfolders are not walked.
            var file_infos = di.GetFiles();

            var master_queue = new System.Collections.Concurrent.ConcurrentQueue<System.IO.FileInfo>(file_infos);
            var final_records = new System.Collections.Concurrent.ConcurrentQueue<FileInventory>();

            // One signal per file; the wait below ends only after every file's record has been
            // enqueued. With zero files the event starts already set, so an empty list comes back
            // at once.
            var gate = new System.Threading.CountdownEvent(master_queue.Count);

            // Worker count is one less than the processor count, but never below 2; 8 processors
            // give 7 workers, and 1 processor gives 2.
            int thread_count = (Math.Max(2, Environment.ProcessorCount - 1));

            for (int n = 0; n < thread_count; n++)
            {
                // The loop index is passed as task state, so each worker reports its own lane
                // number instead of sharing the loop variable.
                System.Threading.Tasks.Task.Factory.StartNew((object lane_num) =>
                {
                    // Workers keep dequeuing from the shared queue until it is empty; TryDequeue
                    // can still fail when another worker takes the last item first.
                    while (!master_queue.IsEmpty)
                    {
                        System.IO.FileInfo file;

                        if (master_queue.TryDequeue(out file))
                        {
                            if (progress != null)
                            {
                                progress.Report(string.Format("SHA-1 on lane {1}: [{0}]", file.Name, lane_num));
                            }

                            IFileRecord fr = new FileRecord(file);

                            // The worker blocks on the continuation, so each lane hashes one file
                            // at a time and enqueues that file's record before signalling.
                            fr.CalculateSHA1().ContinueWith(sha1Task =>
                            {
                                // The signature is the SHA-1 text, a dot, then the file size; for
                                // example a 120-byte file becomes "<sha1>.120".
                                final_records.Enqueue(
                                    new FileInventory
                                    {
                                        Filename = fr.FileName,
                                        Signature = fr.OptionalSHA1 + "." + fr.Size,
                                    }
                                );

                                gate.Signal();
                            }).Wait();
                        }
                    }
                }, n, System.Threading.Tasks.TaskCreationOptions.LongRunning);
            }

            // Waits in 3.5-second slices until the countdown reaches zero; the empty body only
            // repeats the wait.
            while (!gate.Wait(TimeSpan.FromSeconds(3.5)))
            {
            }

            // The records come in as the workers finish, so they are sorted by file name to give a
            // stable order.
            var actual_files_inventoried = final_records.ToList().OrderBy(f => f.Filename).ToList();

            return actual_files_inventoried;
        }
    }


}
