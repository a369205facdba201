/*
 * Opens a Zarf or MegaZarf archive and checks it in stages, recording each failure it catches as a
 * Problem on an error tree. LoaderUtil turns a stream, zip entry or file into a JObject and then
 * into a typed object; when Newtonsoft.Json fails, it returns false and attaches a problem to the
 * given node. Stage0Loader owns the opened zip. Its TryLoad reads the archive and runs the
 * encoding and deploy-bin checks. CanProceedToNextStage then reads the spec entry to tell a Zarf
 * from a MegaZarf and retypes the root error node to match. Callers run TryLoad before
 * CanProceedToNextStage, read Kind afterwards, and dispose the loader to release the zip.
 */
using System;
using System.Text;
using System.IO;
using System.Linq;

using Ionic.Zip;
using Cyletec.Zarf.v1.Resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Cyletec.Zarf.v1.Constants;
using System.Globalization;
using Cyletec.NDI.Utilities.Extensions;

namespace Cyletec.Zarf.v1
{
    internal static class LoaderUtil
    {
        /// <summary>
        /// Returns true only when a JObject was parsed. On any exception it records one problem on
        /// record_here and returns false, leaving potential_metadata null.
        /// </summary>
        internal static bool LoadJObjectFromStreamReader(StreamReader rdr, ErrorTreeNode record_here, out JObject potential_metadata)
        {
            potential_metadata = null;
            // Under Newtonsoft's default CloseInput setting, disposing the JsonTextReader also
            // closes rdr, so the callers' own using blocks dispose it a second time.
            using (var jReader = new JsonTextReader(rdr))
            {
                try
                {
                    // Reads one JSON object. Input that does not start with an object raises a
                    // JsonReaderException, which the JsonException branch records.
                    potential_metadata = JObject.Load(jReader);
                    return (potential_metadata != null);
                }
                catch (JsonException ex)
                {
                    // Both problems are flagged as unrecoverable for the current component, so the
                    // severity summaries of the node and its ancestors include them on their next
                    // read.
                    Problem issue = new Problem(ErrorCode.Json_FailureDuringReadAndConvert,
                                                ImpedimentKind.UnrecoverableViolation | ImpedimentKind.CurrentComponentProblem,
                                                string.Format(Messages.JObjectLoadException, ex.Message));
                    record_here.AddProblem(issue);
                }
                catch (Exception ex)
                {
                    // Any other exception, such as an I/O error from the underlying stream, is
                    // recorded as coming from below, with JObject named as the target type in the
                    // message.
                    Problem issue = new Problem(ErrorCode.ExceptionFromBelow, // generic exception thrown.
                                                ImpedimentKind.UnrecoverableViolation | ImpedimentKind.CurrentComponentProblem,
                                                string.Format(Messages.JsonObjectConversionException, ex.Message, nameof(JObject)));
                    record_here.AddProblem(issue);
                }
                // Exceptions were caught: Fail at this point.
                return false;
            }
        }

        /// <summary>
        /// Converts an already parsed object. A failed conversion leaves rc null, because T is a
        /// reference type, and records a problem that names T.
        /// </summary>
        internal static bool LoadFromJson<T>(JObject potential_metadata, ErrorTreeNode record_here, out T rc)
            where T : class, new()
        {
            rc = default(T);
            try
            {
                // A value that cannot be converted to the property's type raises a JsonException
                // and lands in the first catch.
                rc = potential_metadata.ToObject<T>();
                return true;
            }
            catch (JsonException ex)
            {
                Problem issue = new Problem(ErrorCode.Json_FailureDuringReadAndConvert,
                                            ImpedimentKind.UnrecoverableViolation | ImpedimentKind.CurrentComponentProblem,
                                            string.Format(Messages.JsonReadException, ex.Message));
                record_here.AddProblem(issue);
            }
            catch (Exception ex)
            {
                Problem issue = new Problem(ErrorCode.ExceptionFromBelow, // generic exception thrown.
                                            ImpedimentKind.UnrecoverableViolation | ImpedimentKind.CurrentComponentProblem,
                                            string.Format(Messages.JsonObjectConversionException, ex.Message, typeof(T).Name));
                record_here.AddProblem(issue);
            }
            // Exceptions were caught: Fail at this point.
            return false;
        }

        /// <summary>
        /// Parses and converts one zip entry in two steps. If parsing fails, conversion is skipped
        /// and the parse problem is the only one recorded.
        /// </summary>
        internal static bool LoadFromZipEntry<T>(ZipEntry source_of_torralix_file, ErrorTreeNode record_here, out T rc)
            where T : class, new()
        {
            rc = default(T);
            // OpenReader decompresses the entry and checks its CRC while it is read; both streams
            // are disposed before the method returns.
            using (Ionic.Crc.CrcCalculatorStream zippedStream = source_of_torralix_file.OpenReader())
            {
                using (var b = new System.IO.StreamReader(zippedStream))
                {
                    JObject potential_new_tag;
                    if (LoadJObjectFromStreamReader(b, record_here, out potential_new_tag))
                        return LoadFromJson<T>(potential_new_tag, record_here, out rc);
                    return false;
                }
            }
        }


        /// <summary>
        /// Exceptions from File.OpenText, such as a missing file, sit outside any catch here and
        /// reach the caller instead of the error tree.
        /// </summary>
        internal static bool LoadFromFile<T>(string path_to_file, ErrorTreeNode record_here, out T rc)
            where T : class, new()
        {
            rc = default(T);
            using (var sr = File.OpenText(path_to_file))
            {
                JObject potential_new_tag;
                if (LoadJObjectFromStreamReader(sr, record_here, out potential_new_tag))
                    return LoadFromJson<T>(potential_new_tag, record_here, out rc);
                return false;
            }
        }

        /// <summary>
        /// Same as LoadFromZipEntry but stops at the JObject, for callers that inspect the raw
        /// JSON.
        /// </summary>
        internal static bool LoadJObject(ZipEntry source, ErrorTreeNode record_here, out JObject rc)
        {
            rc = null;
            using (Ionic.Crc.CrcCalculatorStream zippedStream = source.OpenReader())
            {
                using (var b = new System.IO.StreamReader(zippedStream))
                {
                    return LoadJObjectFromStreamReader(b, record_here, out rc);
                }
            }
        }

        /// <summary>
        /// File variant of LoadJObject; as with LoadFromFile, a failure to open the file propagates
        /// to the caller.
        /// </summary>
        internal static bool LoadJObject(string path_to_file, ErrorTreeNode record_here, out JObject rc)
        {
            rc = null;
            using (var sr = File.OpenText(path_to_file))
            {
                return LoadJObjectFromStreamReader(sr, record_here, out rc);
            }
        }
    }

    /// <summary>
    /// Stage0Loader is meant to ensure that the Zarf or MegaZarf is:
    /// 1. A valid zip file.
    /// 2. That its JSON files are UTF-8 encoded.
    /// 3. That files in the deploy bin with a zip extension are really zip files.
    /// 4. An archive we can recognize from its spec file.
    /// </summary>
    internal class Stage0Loader : IDisposable
    {
        #region Private Members
        /// <summary>
        /// With the shorter constructor, entry names are read as UTF-8 and status messages are
        /// discarded.
        /// </summary>
        internal ReadOptions ZipReadOptions = null;
        /// <summary>
        /// Null until TryLoad reads the archive, and null again after Dispose;
        /// CanProceedToNextStage returns false while it is null.
        /// </summary>
        internal ZipFile ZipFileObj = null;
        /// <summary>
        /// Root of the problem tree for the whole archive; it starts as UnknownFile and is retyped
        /// by CanProceedToNextStage.
        /// </summary>
        internal ErrorTreeNode ErrorTreeRoot = null;
        internal string PathToFile = null;
        internal LoadFlags flags = LoadFlags.None;
        /// <summary>
        /// Bit flags for CanProceedToNextStage: 1 means the spec check has been attempted, 8 means
        /// it passed.
        /// </summary>
        uint _stages = (uint)0;
        #endregion

        #region Interfaces
        internal Stage0Loader(string path_to_file, LoadFlags flags) : this(path_to_file, flags, new ReadOptions { Encoding = System.Text.Encoding.UTF8, StatusMessageWriter = System.IO.TextWriter.Null })
        {
        }
        internal Stage0Loader(string path_to_file, LoadFlags flags, ReadOptions read_options)
        {
            // The root's full path is the archive path, so every path printed in the error log
            // starts with it.
            ErrorTreeRoot = new ErrorTreeNode(Zarf1NodeKind.UnknownFile, path_to_file);
            ZipReadOptions = read_options;
            PathToFile = path_to_file;
            this.flags = flags;
        }

        /// <summary>
        /// The intended way to open the archive. On return value of false, all the
        /// information is contained in <see cref="ErrorTreeRoot"/>.
        /// </summary>
        internal bool TryLoad()
        {
            try
            {
                // A file that is not a zip archive makes ZipFile.Read throw ZipException, which is
                // caught below.
                ZipFileObj = ZipFile.Read(PathToFile, this.ZipReadOptions);
                ZipFileObj.BufferSize = 1048576; // 1 MiB
                // Because && short-circuits, the deploy-bin check runs only when every JSON entry
                // passed the encoding check. Problems from either check go to ErrorTreeRoot, and
                // ZipFileObj stays open whatever the result.
                return !HasInvalidEncoding() && !HasInvalidZipFileInDeployBin();
            }
            catch (ZipException ex)
            {
                // Exceptions from the two checks also land in these catches, since the checks run
                // inside the same try.
                Problem issue = new Problem(ErrorCode.FileStructure_NotAZipArchive,
                                            ImpedimentKind.UnrecoverableViolation | ImpedimentKind.CurrentComponentProblem,
                                            string.Format(Messages.FileStructureNotAZipArchive,
                                                          ex.Message));
                ErrorTreeRoot.AddProblem(issue);
            }
            catch (Exception ex)
            {
                Problem issue = new Problem(ErrorCode.ExceptionFromBelow,
                                            ImpedimentKind.UnrecoverableViolation | ImpedimentKind.CurrentComponentProblem,
                                            string.Format(Messages.FailureReadingZarfFile,
                                                          ex.Message));
                ErrorTreeRoot.AddProblem(issue);

            }
            return false;
        }

        /// <summary>
        /// Scans every entry instead of stopping at the first bad one, so each offending file gets
        /// its own problem.
        /// </summary>
        internal bool HasInvalidZipFileInDeployBin()
        {
            var zipFiles = ZipFileObj.Entries;
            bool invalidFileFound = false;
            // Both tests are case-insensitive substring matches anywhere in the entry name, so an
            // entry whose path merely contains the deploy-bin name and ".zip" somewhere, such as a
            // ".zip.bak" file, is also checked.
            foreach (var file in zipFiles)
            {
                //Check if the file is in deployBin.
                if (file.FileName.IndexOf(DirectoryNames.DeployBin, StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    //Check if this file is supposed to be a zip file.
                    if(file.FileName.IndexOf(".zip", StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        // Only the first four bytes of the entry are read, and IsZipHeader judges
                        // them.
                        byte[] actualZipHeaders = new byte[4];
                        using (Ionic.Crc.CrcCalculatorStream entryStream = file.OpenReader())
                        {
                            entryStream.Read(actualZipHeaders, 0, 4);
                        }
                        if (!actualZipHeaders.IsZipHeader())
                        {
                            Problem issue = new Problem(ErrorCode.FileInventory_FileHasZipExtensionButNotAZip,
                                            ImpedimentKind.UnrecoverableViolation,
                                            string.Format(Messages.FileHasZipExtensionButNotAZip,
                                                file.FileName.Substring(file.FileName.LastIndexOf('/') + 1))); 
                            // The message names only the part after the last '/'. For
                            // "dir/tools/a.zip" that is "a.zip"; with no '/', LastIndexOf returns
                            // -1 and the whole name is kept.
                            ErrorTreeRoot.AddProblem(issue);
                            invalidFileFound = true;
                        }
                            
                    }
                }
            }

            return invalidFileFound;
        }

        internal bool HasInvalidEncoding()
        {
            bool containsIssue = false;
            // A DotNetZip selection criterion that matches entries whose names end in .json, in
            // any folder.
            var jsonFiles = ZipFileObj.SelectEntries("name = *.json");

            foreach (ZipEntry f in jsonFiles)
            {
                using (var memFile = f.OpenReader())
                {
                    Encoding fileEncoding = null;
                    // With byte-order-mark detection on and no encoding given, StreamReader starts
                    // as UTF-8 and switches only when a byte-order mark names another encoding. A
                    // JSON entry without a mark therefore counts as UTF-8.
                    using (StreamReader mySr = new StreamReader(memFile, true))
                    {
                        // Detection happens on the first read, so the content must be read before
                        // CurrentEncoding can be trusted.
                        mySr.ReadToEnd();
                        fileEncoding = mySr.CurrentEncoding;
                    }
                    // UTF-8 encodings report a name containing "UTF-8". A UTF-16 or UTF-32 mark
                    // gives a different name and a problem for that file.
                    if (!fileEncoding.EncodingName.Contains("UTF-8"))
                    {
                        Problem issue = new Problem(ErrorCode.FileInventroty_FileEncodingNotUTF8,
                                                        ImpedimentKind.UnrecoverableViolation,
                                                        string.Format(Messages.JsonEncodingNotUTF8,
                                                            Path.GetFileName(f.FileName)));
                        ErrorTreeRoot.AddProblem(issue);
                        containsIssue = true;
                    }
                }
            }

            return containsIssue;
        }

        /// <summary>
        /// The spec check runs only once: later calls return the stored outcome, true after a pass
        /// and false after a failure, without recording any problem again.
        /// </summary>
        internal bool CanProceedToNextStage()
        {
            // Nothing was opened, meaning TryLoad never got past ZipFile.Read.
            if (this.ZipFileObj == null) return false;
            if ((this._stages & 8u) == 8u) return true;
            if ((this._stages & 1u) == 1u) return false;
            // The attempt is marked before any work starts, so a failure on any path below leaves
            // bit 8 clear, and later calls return false at the previous line.
            this._stages |= 1u;
            try
            {
                // The indexer finds the spec entry by name and yields null when it is absent.
                ZipEntry zarfSpec = this.ZipFileObj[FileNames.ZarfSpec];
                if (zarfSpec == null)
                {
                    Problem issue = new Problem(ErrorCode.FileStructure_MissingRequiredFiles,
                                                ImpedimentKind.UnrecoverableViolation | ImpedimentKind.CurrentComponentProblem,
                                                string.Format(Messages.FileStructureMissingRequiredFiles,
                                                              FileNames.ZarfSpec));
                    ErrorTreeRoot.AddProblem(issue);
                    return false;
                }

                using (var zipStream = zarfSpec.OpenReader())
                {
                    using (TextReader reader = new System.IO.StreamReader(zipStream, System.Text.Encoding.UTF8))
                    {
                        // The spec entry holds a JSON string literal, the form the builder writes
                        // with JsonConvert.SerializeObject, and whitespace around the value is
                        // trimmed. A JSON null makes Trim throw, and the catch below records that.
                        var jsonSpecification = JsonConvert.DeserializeObject<string>(reader.ReadToEnd()).Trim();
                        if ("Zarf/1" == jsonSpecification)
                        {
                            // Retyping the root from UnknownFile is allowed because both are file
                            // kinds.
                            ErrorTreeRoot._override_kind(Zarf1NodeKind.Zarf);
                            if (!flags.HasFlag(LoadFlags.IgnoreFileExtension))
                            {
                                string actualExtension = Path.GetExtension(this.PathToFile);
                                // The comparison ignores case, so "pkg.ZARF" passes while
                                // "pkg.zip" records a problem. That problem is built without
                                // impediment flags and does not stop the stage from passing.
                                if (string.Compare(actualExtension, ".zarf", true, CultureInfo.InvariantCulture) != 0)
                                {
                                    ErrorTreeRoot.AddProblem(
                                        new Problem(ErrorCode.ZarfSpec_FileExtensionIsIncorrect,
                                            string.Format(Messages.IncorrectFileExtension, ".zarf", actualExtension)));
                                }
                            }

                        }
                        else if ("MegaZarf/1" == jsonSpecification)
                        {
                            // Unlike the Zarf branch, the MegaZarf extension check ignores the
                            // IgnoreFileExtension flag.
                            ErrorTreeRoot._override_kind(Zarf1NodeKind.MegaZarf);
                            string actualExtension = Path.GetExtension(this.PathToFile);
                            if (string.Compare(actualExtension, ".megazarf", true, CultureInfo.InvariantCulture) != 0)
                            {
                                ErrorTreeRoot.AddProblem(
                                    new Problem(ErrorCode.ZarfSpec_FileExtensionIsIncorrect,
                                        string.Format(Messages.IncorrectFileExtension, ".megazarf", actualExtension)));
                            }
                        }
                        else
                        {
                            // Any other spec value leaves the root kind as UnknownFile.
                            Problem issue = new Problem(ErrorCode.ZarfSpec_NoGood,
                                                ImpedimentKind.UnrecoverableViolation | ImpedimentKind.CurrentComponentProblem,
                                                Messages.InvalidZarfSpec);
                            ErrorTreeRoot.AddProblem(issue);
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures to open or decode the entry and to parse its JSON.
                Problem issue = new Problem(ErrorCode.ExceptionFromBelow,
                                            ImpedimentKind.UnrecoverableViolation | ImpedimentKind.CurrentComponentProblem,
                                            string.Format(Messages.ExceptionReadingAFileFromArchive, Constants.FileNames.ZarfSpec, ex.Message));
                ErrorTreeRoot.AddProblem(issue);
                return false;

            }
            // Reached only after a recognized spec; this is the only place that sets the pass bit.
            this._stages |= 8u;
            return true;
        }

        /// <summary>
        /// <para>Returns <see cref="Zarf1NodeKind.UnknownFile"/> till <see cref="CanProceedToNextStage"/> returns true, where it changes to <see cref="Zarf1NodeKind.Zarf"/>
        /// or <see cref="Zarf1NodeKind.MegaZarf"/> -- These are the only two values this function will return, other values are, if desired, set by external methods.</para>
        /// </summary>
        internal Zarf1NodeKind Kind
        {
            get
            {
                // Reads the root node's kind, which CanProceedToNextStage changes in place.
                return ((IErrorNode)ErrorTreeRoot).NodeKind;
            }
        }

        public void Dispose()
        {
            // Kind reads ErrorTreeRoot, so it cannot be used once this field is cleared.
            this.ErrorTreeRoot = null;
            this.PathToFile = null;
            this.ZipReadOptions = null;
            if (this.ZipFileObj != null)
            {
                this.ZipFileObj.Dispose();
                this.ZipFileObj = null;
            }
        }
        #endregion
    }
}
