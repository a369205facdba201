/*
 * Moves a Recorder to and from the recorder data text that Utils reads and writes. Load streams
 * the XML with an XmlReader, rejects any schema version other than Recorder.RecorderSchemaVersion,
 * sends each element to the recorder or to ManifestSerializer, and then verifies packages. Save
 * builds the whole document in memory and hands it to Utils in a single write, returning that
 * call's result. MakeBackup keeps a timestamped copy of an existing recorder.xml and ignores any
 * failure while doing so.
 */
namespace Cyletec.Mugen
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using Cyletec.Mugen.Serializers;
    using Cyletec.NDI.Common;

    internal class Serializer
    {
        /// <summary>
        /// Load fills this recorder and Save reads from it, so both act on the same instance given
        /// to the constructor.
        /// </summary>
        private readonly Recorder _recorder;

        /// <summary>
        /// Initializes a new instance of the <see cref="Serializer"/> class.
        /// </summary>
        /// <param name="recorder">The recorder.</param>
        internal Serializer(Recorder recorder)
        {
            _recorder = recorder;
        }

        /// <summary>
        /// Makes the backup.
        /// </summary>
        internal void MakeBackup()
        {
            try
            {
                string dataFolder = Utils.NDIApplicationDataFolder;
                if (!Directory.Exists(dataFolder))
                {
                    Directory.CreateDirectory(dataFolder);
                }
                if (File.Exists(Path.Combine(dataFolder, "recorder.xml")))
                {
                    string data = Utils.ReadRecorderData();
                    // The backup name carries the local time down to hundredths of a second, for
                    // example Recorder_2024010112304512.xml, so it sits beside recorder.xml in the
                    // same folder.
                    File.WriteAllText(Path.Combine(dataFolder, string.Format("Recorder_{0}.xml", DateTime.Now.ToString("yyyyMMddHHmmssff"))), data, Encoding.UTF8);
                }
            }
            catch
            {
                // if it fails, well not a lot I can do if loading actually fails.  This is just for save.
            }
        }

        /// <summary>
        /// Loads the system recorder into the passed recorder.
        /// </summary>
        /// <exception cref="System.Exception">The recorder schema version is not supported</exception>
        internal void Load()
        {
            string data = Utils.ReadRecorderData();
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            using (var reader = XmlReader.Create(new StringReader(data)))
            {
                while (reader.Read())
                {
                    if (reader.IsStartElement())
                    {
                        var name = reader.LocalName.ToLower();
                        switch (name)
                        {
                            case "recorder": 
                                var versionText = reader.GetAttribute("SchemaVersion");
                                double version;
                                // The invariant culture is tried first, so "9" or "9.0" reads as
                                // 9.0 on any machine. The current culture is tried only if that
                                // fails. A missing attribute leaves versionText null, and
                                // double.Parse then throws.
                                if (!double.TryParse(versionText, NumberStyles.Float, CultureInfo.InvariantCulture, out version))
                                {
                                    version = double.Parse(versionText);
                                }
                                // The check is for exact equality, so a file that is older or
                                // newer than the current schema is refused rather than read.
                                if (version != Recorder.RecorderSchemaVersion)
                                {
                                    throw new Exception(string.Format(Localization.Recorder_VersionNotSupported, version, Recorder.RecorderSchemaVersion));
                                }
                                else
	                            {
                                    // Inside the switch, this continue goes on to the next pass of
                                    // the while loop. Reading then moves on into the recorder
                                    // element's children, so they are still dispatched.
                                    continue;   
	                            }
                            case "environment":
                                MugenXmlDataParser.ReadAndInvokeMethod<IEnvironmentInfo>(reader, _recorder.AddEnvironment);
                                break;
                            case "defaultenvironment":
                                // Entries are stored by PlatformId, so a later default environment
                                // for the same platform replaces the earlier one.
                                MugenXmlDataParser.ReadAndInvokeMethod<DefaultEnvironment>(reader, d => { ((MugenSet<DefaultEnvironment>)_recorder.DefaultEnvironments)[d.PlatformId] = d; });
                                break;

                            default:
                                // Parse manifest elements
                                ManifestSerializer.ParseContextEntities(reader, _recorder);
                                break;
                        }
                    }
                }
            }

            // Runs only after every element has been added. It is skipped when the data is empty,
            // because of the early return.
            _recorder.VerifyPackages();
        }

        /// <summary>
        /// Saves the recorder into the system recorder.
        /// </summary>
        /// <returns>true/false in whether it successfully saved</returns>
        internal bool Save()
        {
            var xws = new XmlWriterSettings
            {
                Indent = true,
                NewLineOnAttributes = false
            };

            var recordBuilder = new StringBuilder();
            // The text in recordBuilder is complete only after this using block disposes the
            // writer. That is why the write to disk comes after the block ends.
            using (var recordWriter = XmlWriter.Create(recordBuilder, xws))
            {
                recordWriter.WriteStartDocument();
                recordWriter.WriteStartElement("Recorder");
                // Written with the invariant culture, which Load tries first before the current
                // culture.
                recordWriter.WriteAttributeString("SchemaVersion", Recorder.RecorderSchemaVersion.ToString(CultureInfo.InvariantCulture));

                // Element groups are written in a fixed order: releases, families, platforms,
                // categories, regions, environments, then default environments.
                foreach (var release in _recorder.Releases)
                {
                    MugenXmlDataParser.Write(recordWriter, release);
                }

                foreach (var family in _recorder.Families)
                {
                    MugenXmlDataParser.Write(recordWriter, family);
                }

                foreach (var platform in _recorder.Platforms)
                {
                    MugenXmlDataParser.Write(recordWriter, platform);
                }

                foreach (var category in _recorder.Categories)
                {
                    MugenXmlDataParser.Write(recordWriter, category);
                }

                // Cast<Region> throws if any item in Regions is not a Region.
                foreach (var region in _recorder.Regions.Cast<Region>())
                {
                    MugenXmlDataParser.Write(recordWriter, region);
                }

                foreach (var environment in _recorder.Environments)
                {
                    MugenXmlDataParser.Write(recordWriter, environment);
                }

                foreach (var defaultEnv in _recorder.DefaultEnvironments)
                {
                    MugenXmlDataParser.Write(recordWriter, defaultEnv);
                }

                recordWriter.WriteEndElement();
                recordWriter.WriteEndDocument();
            }

            return Utils.WriteRecorderData(recordBuilder.ToString());
        }
    }
}
