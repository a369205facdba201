using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Cyletec.MegaZarf.v1;
using Cyletec.Zarf.v1;
using static Cyletec.Zarf.v1.Constants;
using Cyletec.Zarf.v1.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Cyletec.Zarf
{
    internal static class Series1MegaZarfBuilder
    {
        const string s_contents = "content";
        const string s_passThrough = "passthrough";
        const string s_megaInsnsFile = "mega-instructions.json";
        const string s_megaManifest = "passthrough/manifest.xml";

        private static string _get_zarfspec_contents(JsonSerializerSettings serializerSettings)
        {
            // The spec entry holds a JSON string literal, quotes included; the loader deserializes
            // it as a string and compares it with "MegaZarf/1".
            return JsonConvert.SerializeObject("MegaZarf/1", serializerSettings);
        }

        private static string _get_mega_instructions_contents(MegaZarfInstructions insns, JsonSerializerSettings serializerSettings)
        {
            return JsonConvert.SerializeObject(insns, serializerSettings);
        }

        /// <summary>
        /// Writes a new uncompressed archive and never overwrites one. With includeBinaries false
        /// only the package file names are recorded, so the source paths need not exist.
        /// </summary>
        internal static void PackageMegaZarf(string target_mz_filename, IList<string> paths_to_zarf_sources, MegaZarfInstructions mz_instructions, string serialized_manifest, bool includeBinaries)
        {
            if (String.IsNullOrEmpty(target_mz_filename))
                throw new ArgumentNullException(nameof(target_mz_filename));

            // An existing target is rejected instead of being replaced.
            if (File.Exists(target_mz_filename))
                throw new ApplicationException(string.Format(Messages.ZarfPathAlreadyExists, target_mz_filename));
            // fill instructions by translating collection of paths into collection of install order

            List<string> filenames_of_zarfs = new List<string>(paths_to_zarf_sources.Count);
            foreach (string path_to_zarf in paths_to_zarf_sources)
            {
                if(includeBinaries && !File.Exists(path_to_zarf))
                    throw new FileNotFoundException(Messages.FileNotFoundForMegaZarf, path_to_zarf);
                // Only the file name goes into the install order. That matches the flat placement
                // under the content folder, where each package is stored under its own name.
                filenames_of_zarfs.Add(System.IO.Path.GetFileName(path_to_zarf));
            }

            if (mz_instructions == null)
                throw new ArgumentNullException(nameof(mz_instructions));
            // Replaces any install order the caller set. The order follows the order of
            // paths_to_zarf_sources.
            mz_instructions.InstallOrder = filenames_of_zarfs;

            if (string.IsNullOrEmpty(serialized_manifest))
                throw new ArgumentNullException(nameof(serialized_manifest));

            // Property names are camelCased and no whitespace is written. The spec entry and the
            // instructions share these settings.
            JsonSerializerSettings serializerSettings = new JsonSerializerSettings()
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                Formatting = Formatting.None,
            };
            string contents = _get_zarfspec_contents(serializerSettings);

            // Make the directories for creating the file.
            //----------------------------------------------
            var directory = System.IO.Path.GetDirectoryName(target_mz_filename);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            using (Ionic.Zip.ZipFile mz_file_obj = new Ionic.Zip.ZipFile(target_mz_filename, Encoding.UTF8))
            {
                mz_file_obj.CompressionLevel = Ionic.Zlib.CompressionLevel.None; // This is what we want from the Mega Zarf spec.
                mz_file_obj.CompressionMethod = Ionic.Zip.CompressionMethod.None; // This is what we want from the Mega Zarf spec.
                // Zip64 is always written, so large package entries are not held to the classic 4
                // GiB zip limits.
                mz_file_obj.UseZip64WhenSaving = Ionic.Zip.Zip64Option.Always;

                mz_file_obj.AddEntry(FileNames.ZarfSpec, contents, Encoding.UTF8)
                    .CompressionMethod = Ionic.Zip.CompressionMethod.None; // This is what we want from the Mega Zarf spec.

                // mz instructions
                //----------------------------------------------
                mz_file_obj.AddEntry(
                    s_megaInsnsFile,
                    _get_mega_instructions_contents(mz_instructions, serializerSettings),
                    Encoding.UTF8)
                    .CompressionMethod = Ionic.Zip.CompressionMethod.None; // This is what we want from the Mega Zarf spec.

                // pass-through
                //----------------------------------------------
                mz_file_obj.AddDirectoryByName(s_passThrough)
                    .CompressionMethod = Ionic.Zip.CompressionMethod.None; // This is what we want from the Mega Zarf spec.

                mz_file_obj.AddEntry(s_megaManifest, serialized_manifest, Encoding.UTF8)
                    .CompressionMethod = Ionic.Zip.CompressionMethod.None; // This is what we want from the Mega Zarf spec.

                // add zarfs
                if (includeBinaries)
                {
                    mz_file_obj.AddDirectoryByName(s_contents)
                        .CompressionMethod = Ionic.Zip.CompressionMethod.None; // This is what we want from the Mega Zarf spec.
                    foreach (var path_and_subdir in paths_to_zarf_sources)
                    {
                        // Giving a directory path stores each package directly under the content
                        // folder and drops its source folders.
                        mz_file_obj.AddFile(path_and_subdir, s_contents)
                            .CompressionMethod = Ionic.Zip.CompressionMethod.None; // This is what we want from the Mega Zarf spec.
                    }
                }
                // And save.
                mz_file_obj.Save();
            }
        }
    }
}
