/*
 * Brings a stored recorder XML file or a serialized manifest string up to a newer schema by
 * reading its SchemaVersion and applying version steps in order. For a recorder, RecorderUpdate
 * finds the version and UpdateRecorder backs the file up, then runs one UpdateRecorderToN per
 * step; each step loads the file, edits it through a shared UpdateXDocToN and writes it back, so
 * each step works on the previous one's output. For a manifest, UpdateManifest applies the same
 * UpdateXDocToN steps to one in-memory XDocument until its version is supported, then serializes
 * it.
 */
using Cyletec.NDI.App.Utilities.Extensions;
using Cyletec.NDI.Common;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Cyletec.Mugen
{
    /// <summary>
    /// All members are static and the only field is a constant id, so each migration depends only
    /// on the file path or string it is given.
    /// </summary>
    public class NDISchemaUpdater
    {
        /// <summary>
        /// Platform id stamped onto every Experience and PackageGroup, and onto the new Platform
        /// element, by the step to recorder schema 1.2.
        /// </summary>
        public static readonly Guid WiiUPlatformGuid = new Guid("a293f018-2d6b-11e4-8456-0800275c298a");

        /// <summary>
        /// Update the environment XML file if it's possible.
        /// </summary>
        /// <param name="recorderFile">Full path of the environment XML file</param>
        public static void RecorderUpdate(string recorderFile)
        {
            // A null or empty read ends the update with no change and no error.
            var recorderData = RecorderSerializer.ReadRecorderData(recorderFile);

            if (string.IsNullOrEmpty(recorderData))
            {
                return;
            }

            using (var reader = XmlReader.Create(new StringReader(recorderData)))
            {
                while (reader.Read())
                {
                    if (reader.IsStartElement())
                    {
                        // The element name is lower-cased, so Recorder, recorder or RECORDER all
                        // match the case below; a document with no such element is left untouched.
                        var nodeName = reader.LocalName.ToLower();

                        switch (nodeName)
                        {
                            case "recorder":
                                var rawValue = reader.GetAttribute("SchemaVersion");
                                if (string.IsNullOrEmpty(rawValue))
                                {
                                    // When SchemaVersion is missing or empty, the version is taken
                                    // from the SchemaVerison attribute instead; the method throws
                                    // only if both are empty.
                                    rawValue = reader.GetAttribute("SchemaVerison");
                                }
                                if (string.IsNullOrEmpty(rawValue))
                                {
                                    // This exception, and a FormatException from the parse below,
                                    // leave the method before any backup is made, so the file is
                                    // unchanged.
                                    throw new Exception(Localization.Recorder_CantGetVersion);
                                }

                                // double.Parse uses the invariant culture, so a decimal separator in
                                // the attribute is read the same on every machine.
                                var version = double.Parse(rawValue, CultureInfo.InvariantCulture);
                                // The version is already known, so reading stops here; the return
                                // below means only the first recorder element is ever acted on.
                                reader.Close();

                                // The version is a double so that pre-3 values such as 1.1 and 1.2
                                // can be told apart by UpdateRecorder.
                                UpdateRecorder(recorderFile, version);
                                return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Try update the currently serialized manifest.
        /// </summary>
        /// <param name="serializedManifest">Serialized manifest</param>
        /// <param name="updatedManifest">When method return output the updated serialized manifest. If the update fail this can be empty</param>
        /// <returns>Will return <see langword="true"/> if it was possible to update the serialized manifest</returns>
        public static bool TryManifestUpdate(string serializedManifest, out string updatedManifest)
        {
            // Starting empty means that a manifest with no manifest element, or an update that
            // fails, reports false.
            updatedManifest = string.Empty;

            using (var reader = XmlReader.Create(new StringReader(serializedManifest)))
            {
                while (reader.Read())
                {
                    if (reader.IsStartElement())
                    {
                        var nodeName = reader.LocalName.ToLower();

                        switch (nodeName)
                        {
                            case "manifest":
                                var rawValue = reader.GetAttribute("SchemaVersion");
                                if (string.IsNullOrEmpty(rawValue))
                                {
                                    rawValue = reader.GetAttribute("SchemaVerison");
                                }
                                if (string.IsNullOrEmpty(rawValue))
                                {
                                    throw new Exception(Localization.Recorder_CantGetVersion);
                                }

                                // A manifest version must be a whole number; a parse error or the
                                // missing-version exception propagates to the caller rather than
                                // making the method return false.
                                var version = int.Parse(rawValue);
                                reader.Close();

                                // UpdateManifest returns the input unchanged when its version is
                                // already supported, the migrated XML on success, and null on any
                                // failure; break only leaves the switch.
                                updatedManifest = UpdateManifest(version, serializedManifest);
                                break;
                        }
                    }
                }
            }

            // Example: an already supported manifest returns true with its original text, while a
            // migration that throws inside UpdateManifest gives null here and so false.
            return !string.IsNullOrEmpty(updatedManifest);
        }

        /// <summary>
        /// Copies the recorder's current content to Recorder_&lt;ticks&gt;.xml in the same
        /// directory and returns that path. When the recorder file does not exist it returns an
        /// empty string, which later makes RestoreRecorder do nothing.
        /// </summary>
        private static string BackupRecorder(string recorderFile)
        {
            const string backupFormat = "Recorder_{0}.xml";

            var fileInfo = new FileInfo(recorderFile);
            if (!fileInfo.Exists)
            {
                return string.Empty;
            }

            // Generate file path: Recorder_Ticks.xml
            var backupFile = Path.Combine(fileInfo.DirectoryName, string.Format(backupFormat, DateTime.Now.Ticks));
            if (!Directory.Exists(fileInfo.DirectoryName))
            {
                Directory.CreateDirectory(fileInfo.DirectoryName);
            }

            // Read recorder data then save
            var recorderData = RecorderSerializer.ReadRecorderData(recorderFile);

            // The backup holds the text as RecorderSerializer returns it, written as UTF-8;
            // FileMode.Create replaces any file of the same name.
            using (var fs = new FileStream(backupFile, FileMode.Create, FileAccess.Write, FileShare.Read))
            using (var sw = new StreamWriter(fs, Encoding.UTF8))
            {
                sw.Write(recorderData);
            }

            return backupFile;
        }


        /// <summary>
        /// Overwrites the recorder with the backup's text. It returns quietly when the backup path
        /// is empty, the file is gone or the shared-mode read fails, and in that case the recorder
        /// keeps whatever the failed step left.
        /// </summary>
        private static void RestoreRecorder(string recorderFile, string backupFile)
        {
            // No file to restore or the given backup file doesn't exist
            if (string.IsNullOrEmpty(backupFile) || !File.Exists(backupFile))
            {
                return;
            }

            // Read recorder data
            string backupRecorderData = string.Empty;
            // The backup is read as UTF-8, the same encoding BackupRecorder wrote it with.
            if (!FileSystemUtils.TryReadTextFileInSharedMode(backupFile, Encoding.UTF8, out backupRecorderData))
            {
                return;
            }

            // Save data into original recorder
            RecorderSerializer.WriteRecorderData(recorderFile, backupRecorderData);
        }

        /// <summary>
        /// Older manifest don't have any versions since they include the recorder.
        /// After version 2 we stopped supporting earlier versions. 
        /// Thus, a manifest that does not have a version is unsupported.
        /// </summary>
        private static string UpdateManifest(int currentVersion, string serializedManifest)
        {
            // Return the serialized manifest if it's already a supported version.
            if (ServerInfo.SupportedSchemaVersions.ToList().Contains(currentVersion))
            {
                // An already supported version is returned as the same string, without parsing or
                // re-serializing it.
                return serializedManifest;
            }

            // Any exception from loading or from a step is swallowed by the empty catch below, so
            // the method returns null and TryManifestUpdate returns false.
            try
            {
                // Load the serialized data into the xml document.
                var doc = LoadSerializedManifestDataIntoXmlDocument(serializedManifest);

                // Each pass applies exactly one step and raises currentVersion, and the loop stops
                // at the first version found in the supported list. Example: version 2 with a list
                // holding 5 runs the steps to 3, 4 and 5, then saves; with a list holding only 10
                // it runs every step through 10.
                while (!ServerInfo.SupportedSchemaVersions.Any(s => s == currentVersion))
                {
                    bool updated = false;
                    // Any version below 3 goes straight to step 3; the manifest path has no step
                    // to 1.2.
                    if (currentVersion < 3)
                    {
                        UpdateXDocTo3(doc);
                        currentVersion = 3;
                        updated = true;
                    }
                    else if (currentVersion < 4)
                    {
                        UpdateXDocTo4(doc);
                        currentVersion = 4;
                        updated = true;
                    }
                    else if (currentVersion < 5)
                    {
                        UpdateXDocTo5(doc);
                        currentVersion = 5;
                        updated = true;
                    }
                    else if (currentVersion < 6)
                    {
                        UpdateXDocTo6(doc);
                        currentVersion = 6;
                        updated = true;
                    }
                    else if (currentVersion < 7)
                    {
                        UpdateXDocTo7(doc);
                        currentVersion = 7;
                        updated = true;
                    }
                    else if (currentVersion < 8)
                    {
                        UpdateXDocTo8(doc);
                        currentVersion = 8;
                        updated = true;
                    }
                    else if (currentVersion < 9)
                    {
                        UpdateXDocTo9(doc);
                        currentVersion = 9;
                        updated = true;
                    }
                    else if (currentVersion < 10)
                    {
                        UpdateXDocTo10(doc);
                        currentVersion = 10;
                        updated = true;
                    }

                    // No update was performed. This should never be achieved.
                    if (!updated)
                    {
                        // A version of 10 or more that is not in the supported list matches no
                        // branch, so the method returns null instead of looping forever.
                        return null;
                    }
                }

                // Save the updated XML file to the serializedManifest.
                return SaveXDocumentIntoString(doc);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Runs the recorder through every step up to 11, starting from the given version. Each
        /// UpdateRecorderToN reloads, edits and writes the file itself, so after each completed
        /// step the file on disk holds that step's result.
        /// </summary>
        private static void UpdateRecorder(string recorderFile, double currentVersion)
        {
            // The backup is taken before any step so that a failure anywhere in the chain can put
            // back the original content.
            var backupFile = BackupRecorder(recorderFile);

            try
            {
                // Example: version 1.2 fails the first test, matches the second and jumps to 3,
                // then runs steps 4 through 11 in turn; 3.5 starts at step 4; 11 or more runs
                // nothing. If a step finds the file empty it returns without writing, but the
                // version still advances.
                while (currentVersion < 11)
                {
                    // The 1.x branches use <= because those versions are fractional: 1.0 or 1.1
                    // goes to 1.2, and 1.2 goes to 3.
                    if (currentVersion <= 1.1)
                    {
                        UpdateRecorderTo1_2(recorderFile);
                        currentVersion = 1.2;
                    }
                    else if (currentVersion <= 1.2)
                    {
                        UpdateRecorderTo3(recorderFile);
                        currentVersion = 3;
                    }
                    else if (currentVersion < 4)
                    {
                        UpdateRecorderTo4(recorderFile);
                        currentVersion = 4;
                    }
                    else if (currentVersion < 5)
                    {
                        UpdateRecorderTo5(recorderFile);
                        currentVersion = 5;
                    }
                    else if (currentVersion < 6)
                    {
                        UpdateRecorderTo6(recorderFile);
                        currentVersion = 6;
                    }
                    else if (currentVersion < 7)
                    {
                        UpdateRecorderTo7(recorderFile);
                        currentVersion = 7;
                    }
                    else if (currentVersion < 8)
                    {
                        UpdateRecorderTo8(recorderFile);
                        currentVersion = 8;
                    }
                    else if (currentVersion < 9)
                    {
                        UpdateRecorderTo9(recorderFile);
                        currentVersion = 9;
                    }
                    else if (currentVersion < 10)
                    {
                        UpdateRecorderTo10(recorderFile);
                        currentVersion = 10;
                    }
                    else if (currentVersion < 11)
                    {
                        UpdateRecorderTo11(recorderFile);
                        currentVersion = 11;
                    }
                }
            }
            catch (Exception)
            {
                // The exception is not rethrown after the restore, so RecorderUpdate returns
                // normally whether or not the update succeeded.
                RestoreRecorder(recorderFile, backupFile);
            }
            finally
            {
                // The backup is deleted after success and after failure, including after a
                // restore.
                FileSystemUtils.SafeFileDelete(backupFile);
            }
        }

        /// <summary>
        /// Moves a recorder to 1.2 by tagging its experiences and package groups with the single
        /// WiiU platform.
        /// </summary>
        private static void UpdateRecorderTo1_2(string recorderFile)
        {
            var doc = LoadRecorderDataIntoXmlDocument(recorderFile);
            if (doc == null)
            {
                return;
            }

            // RemoveAttributes drops every attribute on the root, not only the version, before the
            // new SchemaVersion is added.
            doc.Root.RemoveAttributes();
            doc.Root.Add(new XAttribute(XName.Get("SchemaVersion"), @"1.2"));

            foreach (XElement exp in doc.Root.Elements("Experience"))
            {
                // Adding an attribute that already exists throws, so an Experience or PackageGroup
                // that already has Platform fails the step, and UpdateRecorder then restores the
                // file.
                exp.Add(new XAttribute(XName.Get("Platform"), WiiUPlatformGuid));
            }

            foreach (XElement pg in doc.Root.Elements("PackageGroup"))
            {
                pg.Add(new XAttribute(XName.Get("Platform"), WiiUPlatformGuid));
            }

            // The root also gets one Platform element with an Id attribute and a Name child
            // element.
            doc.Root.Add(new XElement(XName.Get("Platform"),
                new XAttribute(XName.Get("Id"), WiiUPlatformGuid),
                new XElement(XName.Get("Name"), "WiiU")));

            // WriteRecorderData receives the XDocument itself here and in the later steps, while
            // RestoreRecorder passes it a string.
            RecorderSerializer.WriteRecorderData(recorderFile, doc);
        }

        /// <summary>
        /// Moves platform info from package groups onto packages. The Platform attribute is
        /// stripped from each Experience, and each package that a group references gets a Platform
        /// child holding that group's Platform id.
        /// </summary>
        private static void UpdateXDocTo3(XDocument doc)
        {
            if (doc == null)
            {
                return;
            }

            // The root must already carry SchemaVersion; if it is missing, Attribute returns null
            // and the SetValue call throws.
            doc.Root.Attribute(XName.Get("SchemaVersion")).SetValue("3");

            foreach (XElement exp in doc.Root.Elements("Experience"))
            {
                var xattPlatformId = exp.Attribute(XName.Get("Platform"));
                if (xattPlatformId != null)
                {
                    xattPlatformId.Remove();
                }
            }

            foreach (XElement pg in doc.Root.Elements("PackageGroup"))
            {
                // Every PackageGroup must have a Platform attribute, or reading its Value throws.
                var platformId = pg.Attribute(XName.Get("Platform")).Value;
                foreach (XElement pref in pg.Elements("PackageRef"))
                {
                    string packageId = pref.Attribute(XName.Get("Id")).Value;
                    // Only the first Package with a matching Id is updated, and every Package
                    // element needs an Id attribute for the lookup to succeed. A package listed by
                    // two groups receives one Platform child per group.
                    var package = doc.Root.Elements("Package")
                        .FirstOrDefault(p => p.Attribute(XName.Get("Id")).Value == packageId);
                    if (package != null)
                    {
                        package.Add(new XElement(XName.Get("Platform"), new XAttribute(XName.Get("Id"), platformId)));
                    }
                }
            }
        }

        /// <summary>
        /// Steps 3 to 11 on the recorder share this shape: load, apply the matching UpdateXDocToN
        /// and write back, skipping the write when the file is empty.
        /// </summary>
        private static void UpdateRecorderTo3(string recorderFile)
        {
            var doc = LoadRecorderDataIntoXmlDocument(recorderFile);
            if (doc == null)
            {
                return;
            }

            UpdateXDocTo3(doc);

            RecorderSerializer.WriteRecorderData(recorderFile, doc);
        }

        /// <summary>
        /// Replaces the Experience and Version attributes on each environment with SdkRef links and
        /// options in a new SDK category. It then renames Package to Release and PackageGroup to
        /// Family, adds the four platforms and drops the Experience elements.
        /// </summary>
        private static void UpdateXDocTo4(XDocument doc)
        {
            if (doc == null)
            {
                return;
            }

            // Remember Version IDs during the loop to save time generating them.
            Dictionary<string, Guid> releaseVersionIds = new Dictionary<string, Guid>();

            doc.Root.Attribute(XName.Get("SchemaVersion")).SetValue("4");

            // Generate the SDK category
            XElement category = new XElement(XName.Get("Category"),
                new XAttribute(XName.Get("Id"), Constants.Categories.SDK),
                new XAttribute(XName.Get("Name"), "SDK Category"));
            // The category is attached to the root first, and the Option elements added to it
            // below appear in the document because the same element object is shared.
            doc.Root.Add(category);

            foreach (XElement env in doc.Root.Elements("Environment"))
            {
                // Both attributes are read as strings and removed at the end of each pass; an
                // environment lacking either makes the later Remove call throw.
                string experienceName = (string)env.Attribute(XName.Get("Experience"));
                string experienceVersion = (string)env.Attribute(XName.Get("Version"));

                // Single requires exactly one Experience with the environment's experience name
                // and throws for none or several. The ids come from both ReleaseRef and PackageRef
                // children.
                foreach (string id in doc.Root.Elements("Experience").Single(e => (string)e.Attribute(XName.Get("Name")) == experienceName)
                    .Elements().Where(e => e.Name == XName.Get("ReleaseRef") || e.Name == XName.Get("PackageRef")).Select(e => (string)e.Attribute(XName.Get("Id"))))
                {
                    // Both the old and the new element names are accepted, so the lookup works
                    // before the renaming below. The release must also match the environment's
                    // Version.
                    var relPkg = doc.Root.Elements().FirstOrDefault(r =>
                        (r.Name == XName.Get("Release") || r.Name == XName.Get("Package")) &&
                        (string)r.Attribute(XName.Get("Id")) == id && (string)r.Attribute(XName.Get("Version")) == experienceVersion);
                    
                    // SingleOrDefault returns null when no family references the id and throws
                    // when more than one does.
                    var family = doc.Root.Elements().SingleOrDefault(e =>
                        (e.Name == XName.Get("Family") || e.Name == XName.Get("PackageGroup")) &&
                        e.Elements().Any(child => 
                            (child.Name == XName.Get("ReleaseRef") || child.Name == XName.Get("PackageRef")) && (string)child.Attribute(XName.Get("Id")) == id));
                    if (relPkg != null && family != null)
                    {
                        env.Add(new XElement(XName.Get("SdkRef"),
                            new XAttribute(XName.Get("Id"), id),
                            new XAttribute(XName.Get("FamilyId"), family.Attribute(XName.Get("Id")).Value)));

                        // A fresh Guid is made on every match but is kept only for the first
                        // environment that uses this experience name.
                        Guid versionId = Guid.NewGuid();

                        // Example: two environments on experience X. The first adds Option G to
                        // the SDK category, the second reuses G, so each experience name yields
                        // one Option.
                        if (releaseVersionIds.ContainsKey(experienceName))
                        {
                            versionId = releaseVersionIds[experienceName];
                        }
                        else
                        {
                            category.Add(new XElement(XName.Get("Option"),
                                new XAttribute(XName.Get("Id"), versionId),
                                new XAttribute(XName.Get("Name"), experienceName)));
                        }

                        releaseVersionIds[experienceName] = versionId;

                        // An OptionRef is added to the family only once per version id; Guid.Parse
                        // throws if an existing OptionRef Id is not a Guid.
                        if (!family.Elements().Any(e => e.Name == XName.Get("OptionRef")
                            && Guid.Parse((string)e.Attribute(XName.Get("Id"))) == versionId))
                        {
                            family.Add(new XElement(XName.Get("OptionRef"), new XAttribute(XName.Get("Id"), versionId)));
                        }
                    }
                }

                env.Attribute(XName.Get("Version")).Remove();
                env.Attribute(XName.Get("Experience")).Remove();
            }

            // ToList takes the elements before renaming them, since a renamed element no longer
            // matches the name filter.
            foreach (XElement pkg in doc.Root.Elements("Package").ToList())
            {
                pkg.Name = XName.Get("Release");
            }

            foreach (XElement grp in doc.Root.Elements("PackageGroup").ToList())
            {
                grp.Name = XName.Get("Family");
            }

            // These four Platform elements are added whatever Platform elements already exist.
            doc.Root.Add(new XElement(XName.Get("Platform"),
                new XAttribute(XName.Get("Id"), Constants.Platforms.WiiU.ToString()),
                new XAttribute(XName.Get("Name"), Constants.PlatformNames.WiiU)));
            doc.Root.Add(new XElement(XName.Get("Platform"),
                new XAttribute(XName.Get("Id"), Constants.Platforms.Cyletec3DS.ToString()),
                new XAttribute(XName.Get("Name"), Constants.PlatformNames.Cyletec3DS)));
            doc.Root.Add(new XElement(XName.Get("Platform"),
                new XAttribute(XName.Get("Id"), Constants.Platforms.CyletecDS.ToString()),
                new XAttribute(XName.Get("Name"), Constants.PlatformNames.CyletecDS)));
            doc.Root.Add(new XElement(XName.Get("Platform"),
                new XAttribute(XName.Get("Id"), Constants.Platforms.Wii.ToString()),
                new XAttribute(XName.Get("Name"), Constants.PlatformNames.Wii)));

            // Experience elements are removed only now because the environment loop above looks
            // them up.
            doc.Root.Elements(XName.Get("Experience")).Remove();
        }

        private static void UpdateRecorderTo4(string recorderFile)
        {
            var doc = LoadRecorderDataIntoXmlDocument(recorderFile);
            if (doc == null)
            {
                return;
            }

            UpdateXDocTo4(doc);

            RecorderSerializer.WriteRecorderData(recorderFile, doc);
        }

        /// <summary>
        /// Replaces each release's Global flag with a numeric Attributes value and moves any region
        /// code out of the version string into a RegionRef, then adds Region elements at the root.
        /// </summary>
        private static void UpdateXDocTo5(XDocument doc)
        {
            if (doc == null)
            {
                return;
            }

            // The global release flag was replaced with a RegionRef Element because one release
            //	can be distributed to more than one region.
            var regionsUsed = new List<RegionType>();

            doc.Root.Attribute(XName.Get("SchemaVersion")).SetValue("5");

            foreach (XElement release in doc.Root.Elements(XName.Get("Release")))
            {
                // Attributes starts at 0 and becomes 1 only when Global parses as true; Global
                // must read as true or false, or bool.Parse throws. A release that already has
                // Attributes makes this Add throw.
                release.Add(new XAttribute(XName.Get("Attributes"), 0));
                var globalVersion = release.Attribute(XName.Get("Global"));
                if (globalVersion != null)
                {
                    // The global flag was set up, let's set the first attribute to 1
                    if (bool.Parse(globalVersion.Value))
                    {
                        release.Attribute(XName.Get("Attributes")).Value = 1.ToString();
                    }

                    // Delete old global flag
                    globalVersion.Remove();
                }

                var versionAttribute = release.Attribute(XName.Get("Version"));
                if (versionAttribute != null)
                {
                    string version = versionAttribute.Value;
                    // GetRegionFromVersion and StripRegionFromVersion supply the region and the
                    // cleaned version; AllRegions means no RegionRef is added.
                    var regiontype = Extensions.ReleaseExtensions.GetRegionFromVersion(version);

                    // Strip region code from version
                    version = Extensions.ReleaseExtensions.StripRegionFromVersion(version);
                    versionAttribute.Value = version;

                    // Add a region reference for region specific versions of the release.
                    if (regiontype != RegionType.AllRegions)
                    {
                        Guid regionId = Guid.Empty;
                        switch (regiontype)
                        {
                            case RegionType.Europe:
                                regionId = Constants.Regions.Europe;
                                break;
                            case RegionType.Japan:
                                regionId = Constants.Regions.Japan;
                                break;
                            case RegionType.NorthAmerica:
                                regionId = Constants.Regions.NorthAmerica;
                                break;
                        }

                        // The RegionRef id is the constant that the switch above picked for the
                        // detected region.
                        release.Add(new XElement(XName.Get("RegionRef"), new XAttribute(XName.Get("Id"), regionId.ToString())));

                        // Add to list of regions found in matrix
                        regionsUsed.Add(regiontype);
                    }
                }
            }

            // Regions need to be populated into the environment XML separate form the releases. Loop through each region and add the object.
            foreach (RegionType regiontype in regionsUsed)
            {
                // regionsUsed gets one entry for each region-specific release, and each entry adds
                // its own Region element, with a display name and the same id the RegionRefs use.
                string regionName = string.Empty;
                Guid regionId = Guid.Empty;
                switch (regiontype)
                {
                    case RegionType.Europe:
                        regionName = "Europe";
                        regionId = Constants.Regions.Europe;
                        break;
                    case RegionType.Japan:
                        regionName = "Japan";
                        regionId = Constants.Regions.Japan;
                        break;
                    case RegionType.NorthAmerica:
                        regionName = "North America";
                        regionId = Constants.Regions.NorthAmerica;
                        break;
                }

                doc.Root.Add(new XElement(XName.Get("Region"),
                    new XAttribute(XName.Get("Name"), regionName),
                    new XAttribute(XName.Get("Id"), regionId)));
            }
        }

        private static void UpdateRecorderTo5(string recorderFile)
        {
            var doc = LoadRecorderDataIntoXmlDocument(recorderFile);
            if (doc == null)
            {
                return;
            }

            UpdateXDocTo5(doc);

            RecorderSerializer.WriteRecorderData(recorderFile, doc);
        }

        /// <summary>
        /// Normalizes the Environment UseDate and Release InstallDate attributes to the round-trip
        /// date format.
        /// </summary>
        private static void UpdateXDocTo6(XDocument doc)
        {
            if (doc == null)
            {
                return;
            }

            doc.Root.Attribute(XName.Get("SchemaVersion")).SetValue("6");

            ConvertDates(doc, "Environment", "UseDate");
            ConvertDates(doc, "Release", "InstallDate");
        }

        private static void UpdateRecorderTo6(string recorderFile)
        {
            var doc = LoadRecorderDataIntoXmlDocument(recorderFile);
            if (doc == null)
            {
                return;
            }

            UpdateXDocTo6(doc);
            RecorderSerializer.WriteRecorderData(recorderFile, doc);
        }

        /// <summary>
        /// For each elementName child of the root, rewrites attributeName in place; elements
        /// without the attribute are left alone.
        /// </summary>
        private static void ConvertDates(XDocument doc, string elementName, string attributeName)
        {
            foreach (XElement elem in doc.Root.Elements(XName.Get(elementName)))
            {
                var dateAttribute = elem.Attribute(XName.Get(attributeName));
                if (dateAttribute != null)
                {
                    DateTime dateValue;
                    // TryParse uses the current culture. Text it can't read becomes an empty
                    // string rather than failing the step, so that date is lost but the upgrade
                    // continues.
                    if (DateTime.TryParse(dateAttribute.Value, out dateValue))
                    {
                        dateAttribute.Value = dateValue.ToString("O");  // Round trip format
                    }
                    else
                    {
                        dateAttribute.Value = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Sets ServerVersion to 0 on all releases and families.
        /// </summary>
        private static void UpdateXDocTo7(XDocument doc)
        {
            if (doc == null)
            {
                return;
            }

            foreach (var release in doc.Root.Elements(XName.Get("Release")))
            {
                // SetAttributeValue adds or replaces, so ServerVersion ends up 0 even where one
                // was already set.
                release.SetAttributeValue(XName.Get("ServerVersion"), 0);
            }

            foreach (var family in doc.Root.Elements(XName.Get("Family")))
            {
                family.SetAttributeValue(XName.Get("ServerVersion"), 0);
            }

            // Increment the schema version.
            doc.Root.Attribute(XName.Get("SchemaVersion")).SetValue("7");
        }

        private static void UpdateRecorderTo7(string recorderFile)
        {
            var doc = LoadRecorderDataIntoXmlDocument(recorderFile);
            if (doc == null)
            {
                return;
            }

            UpdateXDocTo7(doc);

            RecorderSerializer.WriteRecorderData(recorderFile, doc);
        }

        /// <summary>
        /// Turns runtime dependencies on add-on releases into AddOnToRef links from the add-on back
        /// to the release that depended on it.
        /// </summary>
        private static void UpdateXDocTo8(XDocument doc)
        {
            // A document without a root is skipped here as well as a null one.
            if (doc?.Root == null)
            {
                return;
            }

            foreach (var family in doc.Root.Elements("Family"))
            {
                var attributesStr = (string)family.Attribute("Attributes");

                // Families without Attributes are skipped; otherwise the value must be an integer,
                // which is read as FamilyAttributes flags and tested for Addon.
                if (attributesStr == null
                    || !((FamilyAttributes)int.Parse(attributesStr)).HasFlag(FamilyAttributes.Addon))
                {
                    // We only care about Addons
                    continue;
                }

                foreach (var release in family.Elements("ReleaseRef"))
                {
                    // Each ReleaseRef in an add-on family names one add-on release. The query
                    // below collects every runtime dependency on it into a list first, because the
                    // loop removes those nodes.
                    string releaseId = (string)release.Attribute("Id");

                    // Find the RuntimeDependecy element.
                    var deps = (from r in doc.Root.Elements("Release")
                                from e in r.Elements("RuntimeDependency")
                                from rt in e.Elements("ReleaseRef")
                                where (string)rt.Attribute("Id") == releaseId
                                select rt).ToList();

                    foreach (var dep in deps)
                    {
                        // The parent chain is ReleaseRef, then RuntimeDependency, then the Release
                        // that owns it, and that Release's Id becomes the AddOnToRef target. The
                        // RuntimeDependency is held in toRemove because dep.Parent is null once
                        // dep is removed.
                        var parentReleaseId = (string)dep.Parent.Parent.Attribute("Id");
                        var toRemove = dep.Parent;
                        dep.Remove();

                        // Remove the runtime dependency node entirely if we don't need it anymore.
                        if (!toRemove.Elements().Any())
                        {
                            // A RuntimeDependency that still holds other child elements stays.
                            toRemove.Remove();
                        }

                        // Find the addon package that has the runtime dependency and update it with
                        //  the AddOnToRef have a release id equal to it's parent dependency.
                        var release16 = doc.Root.Elements("Release")
                            .Single(r => (string)r.Attribute("Id") == releaseId);

                        // We don't want to add the same thing twice.
                        if (release16.Elements("AddOnToRef").All(e => (string)e.Attribute("Id") != parentReleaseId))
                        {
                            // Example: release A lists add-on B under RuntimeDependency;
                            // afterwards A no longer references B, and B carries AddOnToRef Id=A.
                            // The Single lookup above throws if no release, or more than one, has
                            // B's id.
                            release16.Add(new XElement(
                                "AddOnToRef",
                                new XAttribute("Id", parentReleaseId)));
                        }
                    }
                }
            }

            // Increment the schema version.
            doc.Root.Attribute("SchemaVersion").SetValue("8");
        }

        private static void UpdateRecorderTo8(string recorderFile)
        {
            var doc = LoadRecorderDataIntoXmlDocument(recorderFile);
            if (doc?.Root == null)
            {
                return;
            }

            UpdateXDocTo8(doc);

            RecorderSerializer.WriteRecorderData(recorderFile, doc);
        }

        /// <summary>
        /// Numbers the options of categories named exactly Occupation, then those named SDK, each
        /// from 0 in document order.
        /// </summary>
        private static void UpdateXDocTo9(XDocument doc)
        {
            if (doc == null)
            {
                return;
            }

            var i = 0;

            foreach (var option in doc.Root.Elements("Category")
                .Where(a => (string)a.Attribute("Name") == "Occupation")
                .SelectMany(e => e.Elements("Option")))
            {
                // Existing Order values are replaced. Example: three Occupation options get 0, 1
                // and 2, and the counter then restarts for SDK; options of several categories with
                // the same name are numbered as one sequence.
                option.SetAttributeValue("Order", i++);
            }

            i = 0;

            foreach (var option in doc.Root.Elements("Category")
                .Where(a => (string)a.Attribute("Name") == "SDK")
                .SelectMany(e => e.Elements("Option")))
            {
                option.SetAttributeValue("Order", i++);
            }

            // Increment the schema version.
            doc.Root.Attribute("SchemaVersion").SetValue("9");
        }

        private static void UpdateRecorderTo9(string recorderFile)
        {
            var doc = LoadRecorderDataIntoXmlDocument(recorderFile);
            if (doc == null)
            {
                return;
            }

            UpdateXDocTo9(doc);

            RecorderSerializer.WriteRecorderData(recorderFile, doc);
        }

        /// <summary>
        /// Gives every environment a new Guid Id and rewrites each default environment to point at
        /// it by id instead of by name and root.
        /// </summary>
        private static void UpdateXDocTo10(XDocument doc)
        {
            // Update the environment elements
            foreach (var elem in doc.Root.ElementsIgnoreCase("environment"))
            {
                // The ids are random, so running this step twice on the same input gives different
                // ids; an environment that already has Id makes Add throw.
                elem.Add(new XAttribute("Id", Guid.NewGuid()));
            }

            // Update the default environments
            foreach (var defaultEnv in doc.Root.ElementsIgnoreCase("defaultEnvironment").ToList())
            {
                var name = (string)defaultEnv.Attribute("EnvironmentName");
                var root = (string)defaultEnv.Attribute("EnvironmentRoot");

                // The default is matched to the first environment with the same Name and Root
                // text; an attribute missing on both sides compares as equal nulls.
                var environment = doc.Root.ElementsIgnoreCase("environment")
                    .FirstOrDefault(e => (string)e.Attribute("Name") == name &&
                        (string)e.Attribute("Root") == root);

                if (environment == null)
                {
                    // A default that names no existing environment is dropped; the ToList above
                    // lets elements be removed during the loop.
                    defaultEnv.Remove();
                    continue;
                }

                // EnvironmentName and EnvironmentRoot must both be present, or their Remove calls
                // below throw.
                defaultEnv.Add(new XAttribute("EnvironmentId", (string)environment.Attribute("Id")));
                defaultEnv.Attribute("EnvironmentName").Remove();
                defaultEnv.Attribute("EnvironmentRoot").Remove();
            }

            // Update the schema version
            doc.Root.Attribute("SchemaVersion").SetValue("10");
        }

        /// <summary>
        /// Raises the version to 11 without any other change.
        /// </summary>
        private static void UpdateXDocTo11(XDocument doc)
        {
            // Update the schema version
            doc.Root.Attribute("SchemaVersion").SetValue("11");
        }

        private static void UpdateRecorderTo10(string recorderFile)
        {
            var doc = LoadRecorderDataIntoXmlDocument(recorderFile);
            if (doc == null)
            {
                return;
            }

            UpdateXDocTo10(doc);

            RecorderSerializer.WriteRecorderData(recorderFile, doc);
        }

        private static void UpdateRecorderTo11(string recorderFile)
        {
            var doc = LoadRecorderDataIntoXmlDocument(recorderFile);
            if (doc == null)
            {
                return;
            }

            UpdateXDocTo11(doc);

            RecorderSerializer.WriteRecorderData(recorderFile, doc);
        }

        /// <summary>
        /// Returns null instead of throwing when the recorder has no content. Malformed XML still
        /// throws from XDocument.Load, and inside UpdateRecorder that leads to the restore.
        /// </summary>
        private static XDocument LoadRecorderDataIntoXmlDocument(string recorderFile)
        {
            XDocument doc = null;
            var recorderData = RecorderSerializer.ReadRecorderData(recorderFile);
            if (!string.IsNullOrEmpty(recorderData))
            {
                doc = XDocument.Load(new StringReader(recorderData));
            }

            return doc;
        }

        /// <summary>
        /// There is no empty check here; empty or malformed text throws, and UpdateManifest turns
        /// that into null.
        /// </summary>
        private static XDocument LoadSerializedManifestDataIntoXmlDocument(string serializedManifest)
        {
            var doc = XDocument.Load(new StringReader(serializedManifest));

            return doc;
        }

        /// <summary>
        /// Serializes the document without an XML declaration, so the string holds only the element
        /// markup.
        /// </summary>
        private static string SaveXDocumentIntoString(XDocument doc)
        {
            var writerSettings = new XmlWriterSettings
            {
                OmitXmlDeclaration = true
            };
            var sw = new StringWriter();

            using (var xmlWriter = XmlWriter.Create(sw, writerSettings))
            {
                doc.Save(xmlWriter);
            }

            // The text is read after the using block because disposing the XmlWriter flushes its
            // output into sw.
            return sw.ToString();
        }

        public enum DocumentType
        {
            Recorder,
            Manifest
        }
    }
}
