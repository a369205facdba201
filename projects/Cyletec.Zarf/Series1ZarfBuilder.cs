/*
 * Creates version-1 Zarf packages either from templates or from a prepared folder. The template
 * generators serialize a ZarfSpec string and placeholder metadata, instructions and rollback
 * objects with camel-case property names. CreateNewZarfOutlineOnFileSystem writes these into a new
 * folder, and CreateNewMostlyEmptyZarf writes them straight into a new zip archive. PackageZarf
 * checks a folder's layout before storing its parts in an archive. All three refuse to overwrite
 * an existing target and report problems as ApplicationException.
 */
using Cyletec.Zarf.v1;
using Cyletec.Zarf.v1.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using Ionic.Zlib;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Cyletec.Zarf
{
    static internal class Series1ZarfBuilder
    {
        /// <summary>
        /// Serializes the bare string, so the file holds a quoted JSON string literal. PackageZarf
        /// reads it back with DeserializeObject&lt;string&gt; and compares the trimmed result with
        /// "Zarf/1".
        /// </summary>
        static string _get_zarfspec_contents(JsonSerializerSettings serializerSettings)
        {
            return JsonConvert.SerializeObject("Zarf/1", serializerSettings);
        }

        /// <summary>
        /// Lists start empty and text fields hold placeholder values, so the serialized metadata
        /// has every section present.
        /// </summary>
        static string _get_half_baked_ndimetadata_contents(JsonSerializerSettings serializerSettings)
        {
            var md = new ZarfNdiMetadata()
            {
                LogicPieces = new List<FileInventory>(),
                BinPieces = new List<FileInventory>(),
                About = new About()
            };
            md.About.Family = new FamilyInfo()
            {
                Key = "please fill in",
                Department = "please fill in"
            };
            
            md.About.Release = new ReleaseInfo();
            var release = md.About.Release;
            release.Version = "0.0.0";
            // DualText is filled through a collection initializer with one entry per language key,
            // and only "en" is set.
            release.Name = new DualText() { { "en", "please set"} };
            release.Description = new DualText() { { "en", "please set" } };

            return JsonConvert.SerializeObject(md, serializerSettings);
        }

        /// <summary>
        /// Install and Uninstall get empty command lists so that both sections appear in the
        /// output.
        /// </summary>
        static string _get_half_baked_ndiinstructions_contents(JsonSerializerSettings serializerSettings)
        {
            var ni = new ZarfNdiInstructions();
            ni.Install = new Install();
            ni.Install.CommandList = new List<Command>();

            ni.Uninstall = new Uninstall();
            ni.Uninstall.CommandList = new List<Command>();

            ni.InstallDirectory = "TotallyBad:\\Path\\To\\Nowhere";
            return JsonConvert.SerializeObject(ni, serializerSettings);
        }

        static string _get_half_baked_ndirollback_contents(JsonSerializerSettings serializerSettings)
        {
            var nr = new Zarf1NdiRollback();
            nr.SigModified = new List<string>();
            nr.SigUnchanged = new List<FileInventory>();
            return JsonConvert.SerializeObject(nr, serializerSettings);
        }

        static string _get_dummy_file_contents()
        {
            return "1) Remove this file\r\n2) In this directory, place all the files that you wish to extract or install onto the users' computer.\r\n";
        }

        /// <summary>
        /// The resulting folder holds ZarfSpec and NdiMetadata at the root, NdiInstructions and
        /// NdiRollback in DeployLogic, and replace_me.txt in DeployBin. This layout meets
        /// PackageZarf's checks, because DeployBin holds a file and DeployLogic holds
        /// NdiInstructions, so an unedited outline can be packaged as it is.
        /// </summary>
        static internal void CreateNewZarfOutlineOnFileSystem(string directory_to_make)
        {
            DirectoryInfo di = new DirectoryInfo(directory_to_make);
            if (di.Exists)
                throw new ApplicationException(Messages.ZarfFolderAlreadyExists, new Exception(directory_to_make));

            Directory.CreateDirectory(directory_to_make);
            Directory.CreateDirectory(Path.Combine(directory_to_make, Constants.DirectoryNames.DeployBin));
            Directory.CreateDirectory(Path.Combine(directory_to_make, Constants.DirectoryNames.DeployLogic));

            var serializerSettings = new JsonSerializerSettings()
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                Formatting = Formatting.Indented
            };

            // ZarfSpec 
            var zs = _get_zarfspec_contents(serializerSettings);

            File.WriteAllText(Path.Combine(directory_to_make, Constants.FileNames.ZarfSpec), zs);

            // Metadata
            var nm = _get_half_baked_ndimetadata_contents(serializerSettings);
            File.WriteAllText(Path.Combine(directory_to_make, Constants.FileNames.NdiMetadata), nm);

            // Instructions
            var ni = _get_half_baked_ndiinstructions_contents(serializerSettings);
            File.WriteAllText(Path.Combine(directory_to_make, Constants.DirectoryNames.DeployLogic, Constants.FileNames.NdiInstructions), ni);

            // Rollback
            var rb = _get_half_baked_ndirollback_contents(serializerSettings);
            File.WriteAllText(Path.Combine(directory_to_make, Constants.DirectoryNames.DeployLogic, Constants.FileNames.NdiRollback), rb);

            // File in the Deploy directory that names the only file (i.e., this one) that the author didn't intend to be there
            File.WriteAllText(Path.Combine(directory_to_make, Constants.DirectoryNames.DeployBin, "replace_me.txt"), _get_dummy_file_contents());
        }

        /// <summary>
        /// Writes the same template layout as CreateNewZarfOutlineOnFileSystem directly into a new
        /// archive, without indentation and with every entry stored uncompressed. Nothing reaches
        /// the disk until Save.
        /// </summary>
        static internal void CreateNewMostlyEmptyZarf(string target_zarf_filename)
        {
            if (File.Exists(target_zarf_filename))
                throw new ApplicationException(string.Format(Messages.ZarfPathAlreadyExists, target_zarf_filename));

            var serializerSettingsNoFormatting = new JsonSerializerSettings();
            serializerSettingsNoFormatting.ContractResolver = new CamelCasePropertyNamesContractResolver();
            serializerSettingsNoFormatting.Formatting = Formatting.None;

            // At this level, the zip entry for a directory has a name that 
            // ends in '/' 

            using (ZipFile zf = new ZipFile(target_zarf_filename, Encoding.UTF8))
            {
                // ZarfSpec 
                var zs = _get_zarfspec_contents(serializerSettingsNoFormatting);

                var zeZS = zf.AddEntry(Constants.FileNames.ZarfSpec, zs);
                zeZS.CompressionMethod = CompressionMethod.None;

                // Metadata
                var nm = _get_half_baked_ndimetadata_contents(serializerSettingsNoFormatting);

                var zeNM = zf.AddEntry(Constants.FileNames.NdiMetadata, nm);
                zeNM.CompressionMethod = CompressionMethod.None;

                // Explicit directory entries make DeployBin and DeployLogic exist in the archive
                // in their own right, not only as prefixes of the file entries.
                var zeDB = zf.AddDirectoryByName(Constants.DirectoryNames.DeployBin);
                zeDB.CompressionMethod = CompressionMethod.None;

                var zeDL = zf.AddDirectoryByName(Constants.DirectoryNames.DeployLogic);
                zeDL.CompressionMethod = CompressionMethod.None;

                // Instructions
                var ni = _get_half_baked_ndiinstructions_contents(serializerSettingsNoFormatting);
                // Entry names inside the archive use '/' as the separator, so these files land
                // under DeployLogic.
                var zeNI = zf.AddEntry(Constants.DirectoryNames.DeployLogic + "/" + Constants.FileNames.NdiInstructions, ni);
                zeNI.CompressionMethod = CompressionMethod.None;

                // Rollback
                var rb = _get_half_baked_ndirollback_contents(serializerSettingsNoFormatting);
                var zeRB = zf.AddEntry(Constants.DirectoryNames.DeployLogic + "/" + Constants.FileNames.NdiRollback, rb);
                zeRB.CompressionMethod = CompressionMethod.None;

                // File in the Deploy directory that names the only file (i.e., this one) that the author didn't intend to be there
                var zeREAD = zf.AddEntry(Constants.DirectoryNames.DeployBin + "/replace_me.txt", _get_dummy_file_contents());
                zeREAD.CompressionMethod = CompressionMethod.None;

                zf.Save();
            }
        }
        /// <summary>
        /// The checks run in order, and each one throws ApplicationException before the archive is
        /// opened, so a failed check leaves no output file. Names are compared with ==, which is
        /// exact and case-sensitive.
        /// </summary>
        static internal void PackageZarf(string target_zarf_filename, string dir_of_zarf_contents, bool tolerate_extra_junk)
        {
            if (File.Exists(target_zarf_filename))
                throw new ApplicationException(string.Format(Messages.ZarfPathAlreadyExists, target_zarf_filename));

            // Set up the DirectoryInfo, and check it out
            var di = new DirectoryInfo(dir_of_zarf_contents);

            // Make sure the Zarf directory exists
            if (!di.Exists)
                throw new ApplicationException(string.Format(Messages.NoZarfDirectory, dir_of_zarf_contents));

            // check for ZarfSpec
            List<FileInfo> files = new List<FileInfo>(di.GetFiles());
            // SingleOrDefault gives null when the name is absent, and the next check turns that
            // into an error.
            var fiZarfSpec = files.SingleOrDefault(fi => fi.Name == Constants.FileNames.ZarfSpec);

            if (fiZarfSpec == null)
                throw new ApplicationException(string.Format(Messages.MissingFileInZarfDirectory, dir_of_zarf_contents, Constants.FileNames.ZarfSpec));

            // Removing the required files leaves only unexpected ones in the list for the
            // extra-file check.
            files.Remove(fiZarfSpec);

            // verify the ZarfSpec file has the correct content
            var zarfSpec = JsonConvert.DeserializeObject<string>(File.ReadAllText(fiZarfSpec.FullName));
            // The file must hold a JSON string whose trimmed value is exactly "Zarf/1", so
            // "Zarf/2" and "zarf/1" are both rejected.
            if (string.Compare(zarfSpec.Trim(), "Zarf/1", StringComparison.Ordinal) != 0)
                throw new ApplicationException(Messages.InvalidZarfSpecInZarfDirectory);

            // check for NdiMetadata
            var fiNdiMetadata = files.SingleOrDefault(fi => fi.Name == Constants.FileNames.NdiMetadata);

            if (fiNdiMetadata == null)
                throw new ApplicationException(string.Format(Messages.MissingFileInZarfDirectory, dir_of_zarf_contents, Constants.FileNames.NdiMetadata));

            files.Remove(fiNdiMetadata);

            // With tolerate_extra_junk set, extra root files are allowed but are not archived,
            // because only the named files and folders are added below.
            if (!tolerate_extra_junk && files.Count > 0)
                throw new ApplicationException(string.Format(Messages.ExtraFilesInZarfDirectory, files.Count.ToString(), dir_of_zarf_contents));

            var dirs = new List<DirectoryInfo>(di.GetDirectories());
            var diDeployBin = dirs.SingleOrDefault(di2 => di2.Name == Constants.DirectoryNames.DeployBin);
            var diDeployLogic = dirs.SingleOrDefault(di2 => di2.Name == Constants.DirectoryNames.DeployLogic);
            // PrivateMeta is optional, and when present it is archived like the deploy folders.
            var diPrivate = dirs.SingleOrDefault(di2 => di2.Name == Constants.DirectoryNames.PrivateMeta);

            // find the subdirs, if they exist
            if (diDeployBin != null)
                dirs.Remove(diDeployBin);

            if (diDeployLogic != null)
                dirs.Remove(diDeployLogic);

            if (diPrivate != null)
                dirs.Remove(diPrivate);
            
            // make sure we have at least the deploy-bin and deploy-logic dirs
            if (diDeployBin == null || diDeployLogic == null)
                throw new ApplicationException(string.Format(Messages.MissingFileInZarfDirectory, dir_of_zarf_contents, Constants.DirectoryNames.DeployLogic + " or " + Constants.DirectoryNames.DeployBin));

            if (!tolerate_extra_junk && dirs.Count > 0)
                throw new ApplicationException(string.Format(Messages.ExtraFilesInZarfDirectory, dirs.Count.ToString(), dir_of_zarf_contents));

            // verify these subdirs have something in them
            if (diDeployBin.GetFiles().Length == 0)
                throw new ApplicationException(string.Format(Messages.EmptyZarfSubDirectory, Constants.DirectoryNames.DeployBin));

            // As with DeployBin above, GetFiles counts only top-level files, so a folder that
            // holds only subfolders counts as empty and fails.
            var deployFiles = diDeployLogic.GetFiles();
            if (deployFiles.Length == 0)
                throw new ApplicationException(string.Format(Messages.EmptyZarfSubDirectory, Constants.DirectoryNames.DeployLogic));

            // Only NdiInstructions is required in DeployLogic; NdiRollback may be absent.
            if (deployFiles.SingleOrDefault(fi => fi.Name == Constants.FileNames.NdiInstructions) == null)
                throw new ApplicationException(string.Format(Messages.MissingFileInZarfDirectory, Constants.DirectoryNames.DeployLogic, Constants.FileNames.NdiInstructions));


            using (ZipFile zf = new ZipFile(target_zarf_filename, Encoding.UTF8))
            {
                // Setting both level and method to None stores every entry uncompressed.
                zf.CompressionLevel = CompressionLevel.None;
                zf.CompressionMethod = CompressionMethod.None;

                // add goodies to ZIP
                zf.AddFile(fiZarfSpec.FullName, "\\");                       // This is what they want
                // The second argument is the folder inside the archive, here its root.
                zf.AddFile(fiNdiMetadata.FullName, "\\");                    // This is what they want

                // AddDirectory adds the folder's files and subfolders recursively under that name
                // in the archive.
                zf.AddDirectory(diDeployBin.FullName, Constants.DirectoryNames.DeployBin);
                zf.AddDirectory(diDeployLogic.FullName, Constants.DirectoryNames.DeployLogic);

                if (diPrivate != null)
                    zf.AddDirectory(diPrivate.FullName, Constants.DirectoryNames.PrivateMeta);

                zf.Save();
            }

        }
    }
}
