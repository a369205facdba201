namespace Cyletec.Zarf.v1
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    using Ionic.Zip;
    using Ionic.Zlib;

    using Newtonsoft.Json;

    using Cyletec.NDI.Utilities;
    using SHA1Util = Cyletec.DevInterface.DirScanner.SHA1Util;


    /// <summary>
    /// A package may carry several Zarf entries; callers below read only the first.
    /// </summary>
    public class ZarfContainer
    {
        public IList<Zarf> Zarfs { get; set; }
    }

    public class ExtractionInfo
    {
        public string ExtractionFolder { get; set; }

        public IDictionary<ZarfContentFolderId, string> Locations { get; set; }
    }

    /// <summary>
    /// This class defines the data structure that is carried in a ZARF file.
    /// </summary>
    public class Zarf
    {
        public string Name { get; set; }

        /// <summary>
        /// Defines a NDI_META (metadata) object.
        /// This is part of a ZARF instance.  It's dual-use.  
        /// Before creating the ZARF, you can provide advisory information 
        /// that lets the ZARF life cycle know what to do.
        /// After extracting the ZARF, you can read this information (raw) by yourself.
        /// Remember, it's JSON, so it might be written by someone on the internet.
        /// It ALSO remembers what NDI thinks are its internal temp and logging locations right now.
        /// It also contains NDI's opinion on whether it's shown you the "final" location (or not) in your NDI metadata.
        /// </summary>
        public ZarfNdiMetadata NdiMetadataJson { get; set; }


        /// <summary>
        /// Defines a file called ndi_promotion.json.  This object is that.
        /// </summary>
        public ZarfNdiInstructions NdiInstructionsJson { get; set; }



        /// <summary>
        /// Defines a NDI_INSTALLED (rollback) object or ndi_rollback.json.
        /// It describes things NDI recognizes changed before, during, and after install.
        /// 
        /// Still being defined, let's not talk about it yet except to say it might magically exist.
        /// </summary>
        public Zarf1NdiRollback NdiRollbackJson { get; set; }



        /// <summary>
        /// Defines an extra "meta" object that will be tossed into the ZARF metadata file, but won't be specified or used by NDI.
        /// Useful for things like the NVN host to carry around a Zarf's release_notes file encoded into UTF8.
        /// </summary>
        public Dictionary<string, object> ZarfPrivateMetas { get; set; }

        /// <summary>
        /// Falls back to a placeholder so that logging a half-built Zarf never shows an empty name.
        /// </summary>
        public override string ToString()
        {
            return (this.Name != null ? this.Name : "<not initialized>");
        }

        /// <summary>
        /// Tells you when the JSON has actually been extracted and discovery run.
        /// Until this happens, you don't have much to inspect.
        /// </summary>
        public bool HasBeenExtracted { get { return this.ExtractionInfo != null; } }

        public ExtractionInfo ExtractionInfo { get; set; }

        public static Zarf Deserialize(string json)
        {
            var ret = JsonConvert.DeserializeObject<Zarf>(json);

            return ret;
        }

        /// <summary>
        /// This will throw if you're trying to serialize a Zarf1 object more complex than this one.
        /// </summary>
        public static string Serialize(Zarf instance)
        {
            var ret = JsonConvert.SerializeObject(instance, Formatting.None);

            return ret;
        }

        /// <summary>
        /// Leaves bin_pieces sorted (by name), so that if you skip restamping the zarf after save, you're always visibly ready to merge.
        /// </summary>
        public void Normalize()
        {
            // Throws NullReferenceException when the metadata, its About, or its Release is null;
            // callers must supply these before calling Normalize.
            if (NdiMetadataJson.About.Release.ContentsLocale != null)
            {
                if (NdiMetadataJson.About.Release.ContentsLocale.Contains("en")
                    && NdiMetadataJson.About.Release.ContentsLocale.Contains("ja"))
                {
                    // A locale list naming both "en" and "ja" is cleared to null, so that pair is
                    // stored the same way as having no locale list at all.
                    NdiMetadataJson.About.Release.ContentsLocale = null;
                }
            }

            if (NdiMetadataJson.About.Release.ExternalDependencies != null
                && !NdiMetadataJson.About.Release.ExternalDependencies.Any())
            {
                // An empty dependency list becomes null, so empty and absent serialize the same
                // way.
                NdiMetadataJson.About.Release.ExternalDependencies = null;
            }

            // Sorting by name gives a stable order in the metadata and the zip; BinPieces and
            // LogicPieces must not be null here.
            NdiMetadataJson.BinPieces = NdiMetadataJson.BinPieces.OrderBy(bp => bp.Filename).ToList();
            NdiMetadataJson.LogicPieces = NdiMetadataJson.LogicPieces.OrderBy(lp => lp.Filename).ToList();

            // Each section may be absent, so only present sections have their commands normalized.
            if (NdiInstructionsJson.Install != null)
            {
                this.NormalizeCommandList(NdiInstructionsJson.Install.CommandList);
            }

            if (NdiInstructionsJson.Prerequisites != null)
            {
                this.NormalizeCommandList(NdiInstructionsJson.Prerequisites.CommandList);
            }

            if (NdiInstructionsJson.UninstallPrerequisites != null)
            {
                this.NormalizeCommandList(NdiInstructionsJson.UninstallPrerequisites.CommandList);
            }
            
            if (NdiInstructionsJson.Uninstall != null)
            {
                this.NormalizeCommandList(NdiInstructionsJson.Uninstall.CommandList);
            }
            
            if (NdiInstructionsJson.PostInstall != null)
            {
                this.NormalizeCommandList(NdiInstructionsJson.PostInstall.CommandList);
            }
            
            // Done after the command normalization, so a list that normalization leaves empty also
            // removes its section.
            if (NdiInstructionsJson.Prerequisites != null)
            {
                if (!(NdiInstructionsJson.Prerequisites.CommandList.Any()))
                {
                    NdiInstructionsJson.Prerequisites = null;
                }
            }

            if (NdiInstructionsJson.UninstallPrerequisites != null)
            {
                if (!NdiInstructionsJson.UninstallPrerequisites.CommandList.Any())
                {
                    NdiInstructionsJson.UninstallPrerequisites = null;
                }
            }

            if (NdiInstructionsJson.PostInstall != null)
            {
                if (!NdiInstructionsJson.PostInstall.CommandList.Any())
                {
                    NdiInstructionsJson.PostInstall = null;
                }
            }

            // NdiRollbackJson must be non-null; its missing lists are filled with empty ones so
            // the sorting below cannot fail on null.
            if (NdiRollbackJson.SigUnchanged == null)
            {
                NdiRollbackJson.SigUnchanged = new List<FileInventory>();
            }

            if (NdiRollbackJson.SigModified == null)
            {
                NdiRollbackJson.SigModified = new List<string>();
            }

            NdiRollbackJson.SigUnchanged = NdiRollbackJson.SigUnchanged.OrderBy(x => x.Filename).ToList();
            // Ordinal-independent default string ordering keeps the rollback file's output stable
            // between saves.
            NdiRollbackJson.SigModified = NdiRollbackJson.SigModified.OrderBy(x => x).ToList();

            if (NdiRollbackJson.FilesDeleted == null)
            {
                NdiRollbackJson.FilesDeleted = new List<string>();
            }

            if (NdiRollbackJson.FilesNotTracked == null)
            {
                NdiRollbackJson.FilesNotTracked = new List<string>();
            }

        }

        private void NormalizeCommandList(IEnumerable<Command> commands)
        {
            if (commands == null)
            {
                return;
            }

            foreach (var command in commands)
            {
                command.Normalize();
            }
        }

        public void Save(string targetFileName)
        {
            // Files are read back from the extraction folder, which only exists after extraction.
            if (!this.HasBeenExtracted)
            {
                throw new InvalidOperationException();
            }

            // ToDictionary throws on a duplicate file name, and each FileStream opens at once, so
            // a missing file fails before anything is written.
            var openedStreams = new List<Stream>();
            try
            {
                this.Save(targetFileName, this.NdiMetadataJson.BinPieces.ToDictionary(
                    binPiece => binPiece.Filename,
                    binPiece => Track(openedStreams, new FileStream(
                        Path.Combine(
                            this.ExtractionInfo.ExtractionFolder,
                            this.ExtractionInfo.Locations[ZarfContentFolderId.DeployBin],
                            binPiece.Filename), 
                        FileMode.Open))), 
                        this.NdiMetadataJson.LogicPieces.ToDictionary(
                            logicPiece => logicPiece.Filename,
                            logicPiece => Track(openedStreams, new FileStream(
                                Path.Combine(
                                    this.ExtractionInfo.ExtractionFolder,
                                    this.ExtractionInfo.Locations[ZarfContentFolderId.DeployLogic],
                                    logicPiece.Filename), 
                                FileMode.Open))));
            }
            finally
            {
                foreach (var stream in openedStreams)
                {
                    stream.Dispose();
                }
            }
        }

        private static Stream Track(List<Stream> openedStreams, Stream stream)
        {
            openedStreams.Add(stream);
            return stream;
        }

        public void Save(
            string targetFileName,
            IDictionary<string, Stream> binFiles,
            IDictionary<string, Stream> logicFiles)
        {
            // File.Create truncates any existing target file before the zip is written.
            using (var fs = File.Create(targetFileName))
            {
                this.Save(fs, binFiles, logicFiles);
            }

        }

        public void Save(Stream target,
            IDictionary<string, Stream> binFiles,
            IDictionary<string, Stream> logicFiles)
        {
            // Runs before any signatures are computed, so the instructions and rollback entries
            // describe the normalized content.
            this.Normalize();

            using (var zf = new ZipFile())
            {
                // Entries are stored without compression.
                zf.CompressionLevel = CompressionLevel.None;

                // An inventory entry is added only once; a Zarf saved a second time keeps its
                // earlier signature even if the instructions have changed since.
                if (!this.NdiMetadataJson.LogicPieces.Any(lp => lp.Filename == Constants.FileNames.NdiInstructions))
                {
                    //it was not created yet, so let's create it now.

                    var utf8_string = Encoding.UTF8.GetBytes(this.NdiInstructionsJson.Serialize());

                    // The signature has the form "lowercase-sha1-hex.byte-length", the same form
                    // used when a directory is inventoried, so validation can compare the two
                    // directly.
                    string hexsha1 = SHA1Util.HexStringFromBytes(SHA1.Create().ComputeHash(utf8_string));

                    this.NdiMetadataJson.LogicPieces.Add(new FileInventory
                    {
                        Filename = Constants.FileNames.NdiInstructions,
                        Signature = hexsha1.ToLower() + "." + utf8_string.Length,
                    });
                }

                // A caller-supplied instructions stream wins over freshly serialized JSON, even
                // when the two differ.
                if (!logicFiles.ContainsKey(Constants.FileNames.NdiInstructions))
                {
                    logicFiles[Constants.FileNames.NdiInstructions] =
                        new MemoryStream(Encoding.UTF8.GetBytes(this.NdiInstructionsJson.Serialize()));
                }

                /////

                if (!this.NdiMetadataJson.LogicPieces.Any(lp => lp.Filename == Constants.FileNames.NdiRollback))
                {
                    //it was not created yet, so let's create it now.

                    var utf8_string = Encoding.UTF8.GetBytes(this.NdiRollbackJson.Serialize());

                    string hexsha1 = SHA1Util.HexStringFromBytes(SHA1.Create().ComputeHash(utf8_string));

                    this.NdiMetadataJson.LogicPieces.Add(new FileInventory
                    {
                        Filename = Constants.FileNames.NdiRollback,
                        Signature = hexsha1.ToLower() + "." + utf8_string.Length,
                    });

                    // When the inventory entry is created here, the stream is built from the same
                    // bytes that were hashed, so the signature matches the content.
                    logicFiles[Constants.FileNames.NdiRollback] = new MemoryStream(utf8_string);
                }

                if (!logicFiles.ContainsKey(Constants.FileNames.NdiRollback))
                {
                    logicFiles[Constants.FileNames.NdiRollback] =
                        new MemoryStream(Encoding.UTF8.GetBytes(this.NdiRollbackJson.Serialize()));
                }

                /////

                zf.AddEntry(Constants.FileNames.NdiMetadata, Encoding.UTF8.GetBytes(NdiMetadataJson.Serialize()));
                // The spec marker is a quoted JSON string literal, not bare text.
                zf.AddEntry(Constants.FileNames.ZarfSpec, Encoding.UTF8.GetBytes("\"Zarf/1\""));

                zf.AddDirectoryByName(Constants.DirectoryNames.DeployBin);

                foreach (var binPiece in this.NdiMetadataJson.BinPieces)
                {
                    // Every inventoried piece needs a matching key in binFiles, or the indexer
                    // throws KeyNotFoundException.
                    zf.AddEntry(Constants.DirectoryNames.DeployBin + "/" + binPiece.Filename,
                        binFiles[binPiece.Filename]);
                }

                zf.AddDirectoryByName(Constants.DirectoryNames.DeployLogic);

                foreach (var logicPiece in this.NdiMetadataJson.LogicPieces)
                {
                    // Files passed in without an inventory entry are skipped, so the inventory
                    // alone decides the zip contents.
                    zf.AddEntry(Constants.DirectoryNames.DeployLogic + "/" + logicPiece.Filename,
                        logicFiles[logicPiece.Filename]);
                }
                
                // The streams are read during this save; the caller must keep them open until it
                // returns.
                zf.Save(target);
            }
            
        }
    }
}
