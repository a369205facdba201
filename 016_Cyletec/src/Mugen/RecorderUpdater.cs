namespace Cyletec.Mugen
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using Cyletec.Mugen.Extensions;
    using Cyletec.NDI.Common;

    /// <summary>
    /// Upgrades recorder.xml one schema step at a time, rewriting the file after each step so every
    /// step reads what the previous one wrote.
    /// </summary>
    public class RecorderUpdater
    {
        /// <summary>
        /// The wii u platform unique identifier
        /// </summary>
        public static readonly Guid WiiUPlatformGuid = new Guid("a293f018-2d6b-11e4-8456-0800275c298a");
        
        /// <summary>
        /// Runs the updater on the recorder.xml file.
        /// </summary>
        /// <exception cref="System.Exception">The schema version of the recorder data can't be read</exception>
        public static void Run()
        {
            var content = Utils.ReadRecorderData();
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            using (var reader = XmlReader.Create(new StringReader(content)))
            {
                while (reader.Read())
                {
                    if (reader.IsStartElement())
                    {
                        var name = reader.LocalName.ToLower();
                        if (name == "recorder")
                        {
                            // Only the first start element named recorder, matched ignoring case,
                            // is read; its version decides the upgrade path.
                            var schemaVersion = reader.GetAttribute("SchemaVersion");

                            // This attribute was misspelled in early betas of the Manifest Parser - accommodate than when we read it, but create correctly when writing.
                            if (string.IsNullOrEmpty(schemaVersion))
                            {
                                schemaVersion = reader.GetAttribute("SchemaVerison");
                            }

                            if (string.IsNullOrEmpty(schemaVersion))
                            {
                                throw new Exception(Localization.Recorder_CantGetVersion);
                            }

                            // Parsed with the invariant culture, so a version such as "1.2" reads
                            // the same whatever the machine's decimal separator.
                            var currentVersion = double.Parse(schemaVersion, CultureInfo.InvariantCulture);

                            // We need to close the recorder if we are going to update because the file has to be accessed to backup the file later on
                            reader.Close();
                            // Update runs even when the version is already current; then the loop
                            // does nothing and only the backup is made and deleted.
                            Update(currentVersion);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the backup file.
        /// </summary>
        /// <returns>File name of the backup file</returns>
        private static string Backup()
        {
            string dataFolder = Utils.NDIApplicationDataFolder;
            // Ticks in the name keep backups from repeated runs apart.
            string dataFilePath = Path.Combine(dataFolder, string.Format("Recorder_{0}.xml", DateTime.Now.Ticks));

            if (!Directory.Exists(dataFolder))
            {
                Directory.CreateDirectory(dataFolder);
            }
            
            // The backup copies recorder.xml only when it exists; an empty return tells Restore
            // there is nothing to bring back.
            if (!File.Exists(Path.Combine(dataFolder, "recorder.xml")))
            {
                return string.Empty; // Nothing to backup, return empty string
            }

            // Copy the data over to the backup file
            var data = Utils.ReadRecorderData();
            using (FileStream fileStream = new FileStream(dataFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                using (var streamWriter = new StreamWriter(fileStream, Encoding.UTF8))
                {
                    streamWriter.Write(data);
                }
            }
            
            return dataFilePath;
        }

        /// <summary>
        /// Restores the specified backup file.
        /// </summary>
        /// <param name="backupFile">The backup file.</param>
        private static void Restore(string backupFile)
        {
            if (string.IsNullOrEmpty(backupFile) || !File.Exists(backupFile))
            {
                return;
            }

            var content = string.Empty;
            // If the backup can't be read, recorder.xml is left as the failed step wrote it.
            if (Utils.TryReadTextFileInSharedMode(backupFile, Encoding.UTF8, out content))
            {
                Utils.WriteRecorderData(content);
            }
        }

        /// <summary>
        /// Updates the version of the XmlDocument.
        /// </summary>
        private static void Update(double currentVersion)
        {
            // Backup the file
            string backupFile = Backup();

            try
            {
                // Each branch moves the version to the next step's target, so a file at 1.1 passes
                // through 1.2, 3, 4 and on up to the current version. A version of 9.0 or above
                // with a higher target would match no branch and loop forever.
                while (currentVersion < Recorder.RecorderSchemaVersion)
                {
                    // We are currently at version 1.1 or 1.2 (And we always backup before updating versions minor or otherwise)
                    if (currentVersion <= 1.1)
                    {
                        // Versions 1.0 and 1.1 both take this branch.
                        UpdateTo1_2();
                        currentVersion = 1.2;
                    }
                    else if (currentVersion <= 1.2)
                    {
                        UpdateTo3();
                        currentVersion = 3.0;
                    }
                    else if (currentVersion < 4.0)
                    {
                        UpdateTo4();
                        currentVersion = 4.0;
                    }
                    else if (currentVersion < 5.0)
                    {
                        UpdateTo5();
                        currentVersion = 5.0;
                    }
                    else if (currentVersion < 6.0)
                    {
                        UpdateTo6();
                        currentVersion = 6.0;
                    }
                    else if (currentVersion < 7.0)
                    {
                        UpdateTo7();
                        currentVersion = 7.0;
                    }
                    else if (currentVersion < 8.0)
                    {
                        UpdateTo8();
                        currentVersion = 8.0;
                    }
                    else if (currentVersion < 9.0)
                    {
                        UpdateTo9();
                        currentVersion = 9.0;
                    }
                }
            }
            catch (Exception)
            {
                // restore back to the backup file
                Restore(backupFile);
            }
            finally
            {
                // Get rid of the backup file in all cases.
                Utils.SafeFileDelete(backupFile);
            }
        }

        /// <summary>
        /// Updates from schema version 1.0 or 1.1 to version 1.2
        /// </summary>
        private static void UpdateTo1_2()
        {
            // A null document means recorder.xml is empty; the step is skipped, but the loop still
            // raises the version.
            XDocument recorderXmlDoc = LoadRecorderDataIntoXmlDocument();
            if (recorderXmlDoc == null)
            {
                return;
            }

            // Remove all Recorder element attributes
            recorderXmlDoc.Root.RemoveAttributes();

            // Add new attribute (SchemaVerison and SchemaVersion didn't change, but this is the first time schema version was added.  Because its the first time, assume it's version 1.2)
            recorderXmlDoc.Root.Add(new XAttribute("SchemaVersion", "1.2"));

            foreach (var environment in recorderXmlDoc.Root.Elements("Experience"))
            {
                // Before 1.2 WiiU was the only platform, so every Experience and PackageGroup is
                // tagged with it.
                environment.Add(new XAttribute("Platform", WiiUPlatformGuid));
            }

            foreach (var family in recorderXmlDoc.Root.Elements("PackageGroup"))
            {
                family.Add(new XAttribute("Platform", WiiUPlatformGuid));
            }

            // Add platform WiiU.  This didn't exist before 1.2
            recorderXmlDoc.Root.Add(new XElement("Platform", new XAttribute("Id", WiiUPlatformGuid), new XElement("Name", "WiiU")));

            // write recorder.xml file
            Utils.WriteRecorderData(recorderXmlDoc);
        }

        /// <summary>
        /// Updates from schema version 1.2 to version 3.0
        /// </summary>
        private static void UpdateTo3()
        {
            XDocument recorderXmlDoc = LoadRecorderDataIntoXmlDocument();
            if (recorderXmlDoc == null)
            {
                return;
            }

            // Change the schema version
            recorderXmlDoc.Root.Attribute("SchemaVersion").SetValue("3");
            
            // Platform was always WiiU, and is already marked as such.  Remove the attribute on Experience, as that doesn't
            // exist anymore.
            foreach (var environment in recorderXmlDoc.Root.Elements("Experience"))
            {
                var attr = environment.Attribute("Platform");
                if (attr != null)
                {
                    attr.Remove();
                }
            }

            //// Previously we had releases that weren't directly associated to a family (aka an experience instead of a PackageGroup
            //// To get around this, we used to create phantom PackageGroups that didn't exist on the server
            //// To update the schema, we need to do the following:
            ////    1) Iterate each PackageGroup.  (Which is now just called Family)
            ////    2) Iterate each package for that PackageGroup
            ////    3) Add a <Platform></Platform> element to each package with the platform Id defined at the PackageGroup
            foreach (var family in recorderXmlDoc.Root.Elements("PackageGroup"))
            {
                // Relies on the Platform attribute added to every PackageGroup in the 1.2 step.
                var platformId = family.Attribute("Platform").Value;

                foreach (var releaseRef in family.Elements("PackageRef"))
                {
                    var releaseId = releaseRef.Attribute("Id").Value;

                    // Find the child element package object for the PackageRef object
                    XElement release = recorderXmlDoc.Root.Elements("Package").FirstOrDefault(p => p.Attribute("Id").Value == releaseId);

                    // Add the platform
                    if (release != null)
                    {
                        // A PackageRef with no matching Package is skipped rather than failing the
                        // upgrade.
                        release.Add(new XElement("Platform", new XAttribute("Id", platformId)));
                    }
                }
            }

            // write recorder.xml file
            Utils.WriteRecorderData(recorderXmlDoc);
        }

        /// <summary>
        /// Updates from schema version 3.0 to version 4.0
        /// </summary>
        private static void UpdateTo4()
        {
            // Maps an experience name to one SDK option id, so environments sharing an experience
            // share one Option element.
            var experienceVersionGuid = new Dictionary<string, Guid>();

            XDocument doc = LoadRecorderDataIntoXmlDocument();
            if (doc == null)
            {
                return;
            }

            // Change the schema version
            doc.Root.Attribute("SchemaVersion").SetValue("4");

            // Create the SDK Category
            XElement sdkCategory = new XElement("Category", new XAttribute("Id", Constants.Categories.SDK), new XAttribute("Name", "SDK Category"));
            doc.Root.Add(sdkCategory);

            ////////////////////////////////////
            // SDK STUFF
            ////////////////////////////////////
            // For each environment, add the SdkRef
            foreach (var devEnv in doc.Root.Elements("Environment"))
            {
                string experienceName = (string)devEnv.Attribute("Experience");
                string experienceVersion = (string)devEnv.Attribute("Version");

                // Single throws when an environment names an experience that is missing or
                // duplicated; the catch in Update then restores the backup.
                var items = doc.Root.Elements("Experience").Single(e => (string)e.Attribute("Name") == experienceName).Elements().Where(e => e.Name == "ReleaseRef" || e.Name == "PackageRef").Select(e => (string)e.Attribute("Id"));

                foreach (var id in items)
                {
                    // A release counts only when its Version equals the environment's experience
                    // version.
                    XElement o = doc.Root.Elements().FirstOrDefault(r => (r.Name == "Release" || r.Name == "Package") && (string)r.Attribute("Id") == id && (string)r.Attribute("Version") == experienceVersion);
                    // SingleOrDefault throws when a release is referenced by more than one family.
                    XElement p = doc.Root.Elements().SingleOrDefault(e => (e.Name == "Family" || e.Name == "PackageGroup") && e.Elements().Any(child => (child.Name == "ReleaseRef" || child.Name == "PackageRef") && (string)child.Attribute("Id") == id));
                    
                    if (o != null && p != null)
                    {
                        // The SdkRef is written only when both the release and its family exist,
                        // so unmatched references are dropped.
                        devEnv.Add(new XElement("SdkRef", new XAttribute("Id", id), new XAttribute("FamilyId", p.Attribute("Id").Value)));

                        // Check to see if we already have an experience with a guid for this
                        Guid guid = System.Guid.NewGuid();
                        if (experienceVersionGuid.ContainsKey(experienceName))
                        {
                            guid = experienceVersionGuid[experienceName];
                        }
                        else
                        {
                            sdkCategory.Add(new XElement("Option", new XAttribute("Id", guid), new XAttribute("Name", experienceName)));    
                        }
                        
                        experienceVersionGuid[experienceName] = guid;

                        // Add the experience OptionRef only if it doesn't already exist
                        if (!p.Elements().Any(e => e.Name == "OptionRef" && Guid.Parse((string)e.Attribute("Id")) == guid))
                        {
                            // Several releases of one family may map to the same option; the
                            // family gets a single OptionRef for it.
                            p.Add(new XElement("OptionRef", new XAttribute("Id", guid)));    
                        }
                    }
                }
            }

            // Remove the Version attribute from Experience and Environment elements
            foreach (XElement devEnv in doc.Root.Elements("Environment"))
            {
                // Throws if an environment lacks either attribute, which also rolls the upgrade
                // back.
                devEnv.Attribute("Version").Remove();
                devEnv.Attribute("Experience").Remove();
            }

            ////////////////////////////////////
            // PLATFORM STUFF
            ////////////////////////////////////
            // Rename Package -> Release
            foreach (var release in doc.Root.Elements("Package").ToList())            
            {
                // ToList keeps the enumeration stable while elements are renamed.
                release.Name = "Release";
            }

            // Rename PackageGroup -> Family
            foreach (var family in doc.Root.Elements("PackageGroup").ToList())            
            {
                family.Name = "Family";
            }

            //// Add platform ids and names to their own document elements
            //// For now there were no other platforms on the beta.  We could add these to the manifest if desired in the future.
            //// Not necessary now.

            doc.Root.Add(new XElement("Platform", new XAttribute("Id", Constants.Platforms.WiiU), new XAttribute("Name", Constants.PlatformNames.WiiU)));
            doc.Root.Add(new XElement("Platform", new XAttribute("Id", Constants.Platforms.Cyletec3DS), new XAttribute("Name", Constants.PlatformNames.Cyletec3DS)));
            doc.Root.Add(new XElement("Platform", new XAttribute("Id", Constants.Platforms.CyletecDS), new XAttribute("Name", Constants.PlatformNames.CyletecDS)));
            // These four platforms are added whether or not any record refers to them.
            doc.Root.Add(new XElement("Platform", new XAttribute("Id", Constants.Platforms.Wii), new XAttribute("Name", Constants.PlatformNames.Wii)));

            // Since Platform information is always deterministic via product family, remove the experience entry entirely
            doc.Root.Elements("Experience").Remove();

            // write recorder.xml file
            Utils.WriteRecorderData(doc);
        }

        private static void UpdateTo5()
        {
            List<RegionType> regions = new List<RegionType>();

            XDocument doc = LoadRecorderDataIntoXmlDocument();
            if (doc == null)
            {
                return;
            }

            // Change the schema version
            doc.Root.Attribute("SchemaVersion").SetValue("5");

            ////////////////////////////////////
            // RELEASE STUFF
            ////////////////////////////////////
            // Parse the version string to determine global-ness and global attributes.  Update the version string to remove the region and add a region ref to the end of the release
            foreach (var release in doc.Root.Elements("Release"))
            {
                // Every release starts with no attributes; a true Global value then widens it to
                // all.
                release.Add(new XAttribute("Attributes", (int)ReleaseAttributes.None));

                // Update Global to be an attribute of the Release element, rather than its own element.  Just get rid of this and parse the global attributes out below.
                var attr = release.Attribute("Global");
                if (attr != null)
                {
                    if (bool.Parse(attr.Value))
                    {
                        release.Attribute("Attributes").Value = ((int)ReleaseAttributes.All).ToString();    
                    }

                    attr.Remove();
                }

                // Parse region identifier out of version (aka region suffix)
                var prop = release.Attribute("Version");
                if (prop != null)
                {
                    var version = prop.Value;
                    // The region suffix is read before it is stripped, because stripping removes
                    // what GetRegionFromVersion needs.
                    var region = version.GetRegionFromVersion();
                    version = version.StripRegionFromVersion();

                    prop.Value = version;

                    if (region != RegionType.AllRegions)
                    {
                        // A region outside the three handled cases keeps an empty id here.
                        Guid regionGuid = Guid.Empty;
                        switch (region)
                        {
                            case RegionType.Europe: regionGuid = Constants.Regions.Europe; break;
                            case RegionType.Japan: regionGuid = Constants.Regions.Japan; break;
                            case RegionType.NorthAmerica: regionGuid = Constants.Regions.NorthAmerica; break;
                        }

                        // If the region wasn't All, add a reference to the region to indicate which region this release was for
                        release.Add(new XElement("RegionRef", new XAttribute("Id", regionGuid.ToString())));

                        // Add the region if we haven't already, so we can add the element.
                        if (!regions.Contains(region))
                        {
                            // Collected so each region element is written once, however many
                            // releases point to it.
                            regions.Add(region);
                        }
                    }
                }
            }

            foreach (var reg in regions)
            {
                string regionName = string.Empty;
                Guid regionId = Guid.Empty;
                switch (reg)
                {
                    case RegionType.Europe: regionName = "Europe"; regionId = Constants.Regions.Europe; break;
                    case RegionType.Japan: regionName = "Japan"; regionId = Constants.Regions.Japan; break;
                    case RegionType.NorthAmerica: regionName = "North America"; regionId = Constants.Regions.NorthAmerica; break;
                }

                // Region elements are created only for regions some release referred to.
                doc.Root.Add(new XElement("Region", new XAttribute("Name", regionName), new XAttribute("Id",regionId)));
            }

            // write recorder.xml file
            Utils.WriteRecorderData(doc);
        }

        private static void UpdateTo6()
        {
            XDocument doc = LoadRecorderDataIntoXmlDocument();
            if (doc == null)
            {
                return;
            }
            
            // Change the schema version
            doc.Root.Attribute("SchemaVersion").SetValue("6");

            // Convert the DateTimes to ISO 8601 format
            ConvertDates(doc, "Environment", "UseDate");
            // Both date attributes are rewritten in the round-trip "O" format so later reads don't
            // depend on the local culture.
            ConvertDates(doc, "Release", "InstallDate");

            // write recorder.xml file
            Utils.WriteRecorderData(doc);
        }

        private static void ConvertDates(XDocument doc, string elementName, string attributeName)
        {
            foreach (var element in doc.Root.Elements(elementName))
            {
                var attribute = element.Attribute(attributeName);

                if (attribute != null)
                {
                    DateTime result;
                    // Parsed with the current culture; a value that won't parse is blanked instead
                    // of failing the upgrade.
                    if (DateTime.TryParse(attribute.Value, out result))
                    {
                        attribute.Value = result.ToString("O");
                    }
                    else
                    {
                        attribute.Value = string.Empty;
                    }
                }
            }
        }
        
        /// <summary>
        /// Updates from schema version 6.0 to version 7.0
        /// </summary>
        private static void UpdateTo7()
        {
            XDocument doc = LoadRecorderDataIntoXmlDocument();
            if (doc == null)
            {
                return;
            }

            // Add 'ServerVersion' attribute to all 'Release' and 'Family' elements.
            foreach (var release in doc.Root.Elements("Release"))
            {
                // Zero is the starting server version for every existing release and family.
                release.SetAttributeValue("ServerVersion", 0);
            }

            foreach (var family in doc.Root.Elements("Family"))
            {
                family.SetAttributeValue("ServerVersion", 0);
            }

            // Change the schema version
            doc.Root.Attribute("SchemaVersion").SetValue("7");

            // write recorder.xml file
            Utils.WriteRecorderData(doc);
        }
        
        /// <summary>
        /// Updates from schema version 7.0 to version 8.0
        /// </summary>
        private static void UpdateTo8()
        {
            XDocument doc = LoadRecorderDataIntoXmlDocument();
            if (doc?.Root == null)
            {
                return;
            }
            foreach (var family in doc.Root.Elements("Family"))
            {
                var attributes = (string)family.Attribute("Attributes");
                // Only families flagged Add are handled; a family without Attributes is skipped,
                // and a non-numeric value throws and rolls back.
                if (attributes == null || !((FamilyAttributes)int.Parse(attributes)).HasFlag(FamilyAttributes.Add))
                {
                    continue;
                }

                foreach (var addonRelease in family.Elements("ReleaseRef"))
                {
                    var releaseId = (string)addonRelease.Attribute("Id");
                    // ToList is needed because the loop removes the matched elements from the tree
                    // it is walking.
                    foreach (var dependentRelease in doc.Root.Elements("Release").SelectMany(r => r.Elements("RuntimeDependency")).SelectMany(e => e.Elements("ReleaseRef")).Where(rt => (string)rt.Attribute("Id") == releaseId).ToList())
                    {
                        // The release id is taken before removal, while the reference is still
                        // attached to its dependency element and release.
                        var parentReleaseId = (string)dependentRelease.Parent.Parent.Attribute("Id");

                        var parent = dependentRelease.Parent;

                        dependentRelease.Remove();
                        // A RuntimeDependency left with no children is removed too.
                        if (!parent.Elements().Any())
                        {
                            parent.Remove();
                        }

                        // Single throws if the add-on release isn't present exactly once.
                        var realRelease = doc.Root.Elements("Release").Single(r => (string)r.Attribute("Id") == releaseId);
                        // The runtime dependency turns into an AddOnToRef on the add-on release,
                        // added once for each parent release.
                        if (realRelease.Elements("AddOnToRef").All(e => (string)e.Attribute("Id") != parentReleaseId))
                        {
                            realRelease.Add(new XElement("AddOnToRef", new XAttribute("Id", parentReleaseId)));
                        }
                    }
                }

                
            }
            // Change the schema version
            doc.Root.Attribute("SchemaVersion").SetValue("8");

            // write recorder.xml file
            Utils.WriteRecorderData(doc);
        }

        /// <summary>
        /// Updates from schema version 8.0 to version 9.0
        /// </summary>
        private static void UpdateTo9()
        {
            XDocument doc = LoadRecorderDataIntoXmlDocument();
            if (doc == null)
            {
                return;
            }

            int order = 0;
            // Options are numbered from zero in document order within each named category.
            foreach (var option in doc.Root.Elements("Category").Where(a => (string) a.Attribute("Name") == "Occupation").SelectMany(e => e.Elements("Option")))
            {
                option.SetAttributeValue("Order", order++);
            }

            // The count restarts so the SDK category's order doesn't continue from the other
            // category.
            order = 0;
            foreach (var option in doc.Root.Elements("Category").Where(a => (string)a.Attribute("Name") == "SDK").SelectMany(e => e.Elements("Option")))
            {
                option.SetAttributeValue("Order", order++);
            }

            doc.Root.Attribute("SchemaVersion").SetValue("9");

            // write recorder.xml file
            Utils.WriteRecorderData(doc);
        }

        /// <summary>
        /// Loads the recorder data into XmlDocument.
        /// </summary>
        /// <returns>XDocument object</returns>
        private static XDocument LoadRecorderDataIntoXmlDocument()
        {
            XDocument recorderXmlDoc = null;
            string data = Utils.ReadRecorderData();
            if (!string.IsNullOrEmpty(data))
            {
                // Malformed XML throws here, and Update treats that as a failed step.
                recorderXmlDoc = XDocument.Load(new StringReader(data));
            }

            return recorderXmlDoc;
        }
    }
}
