/*
 * Reads and writes the recorder XML file, guarding every file access with a named, system-wide
 * event used as a lock between processes. The event starts signaled and auto-resets, so WaitOne
 * admits one holder at a time and Set releases it. Each access waits up to 15 seconds, then throws
 * MugenException, and releases the event only if it was acquired. Read upgrades the file schema,
 * loads its text under the lock and hands each start element to the serializer factory to fill a
 * Recorder; Write builds the whole document in memory and holds the lock only for the file write.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Cyletec.Mugen.Serializers;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    internal class RecorderSerializer : IRecorderSerializer
    {
        /// <summary>
        /// Milliseconds to wait for the file lock: 15000 ms is 15 seconds.
        /// </summary>
        public const int RecorderHandleWaitTimeout = 15000;
        private readonly string _recorderFile;
        private readonly ISerializerFactory _serializerFactory;

        public RecorderSerializer(string recorderFile, ISerializerFactory serializerFactory)
        {
            _recorderFile = recorderFile;
            _serializerFactory = serializerFactory;
        }

        /// <summary>
        /// Copies the current file text into Recorder_ plus a timestamp down to hundredths of a
        /// second, beside the original. Returns false with a null path when the file is missing or
        /// any step throws, including a lock timeout.
        /// </summary>
        public bool TryMakeBackup(out string backupFile)
        {
            // copy the recorder data to a back-up file
            try
            {
                FileInfo recorderFileInfo = new FileInfo(_recorderFile);
                string recorderDirectory = recorderFileInfo.DirectoryName;

                if (File.Exists(_recorderFile))
                {
                    string recorder = ReadRecorderData(_recorderFile);
                    backupFile = Path.Combine(recorderDirectory, string.Format("Recorder_{0}.xml", DateTime.Now.ToString("yyyyMMddHHmmssff")));
                    File.WriteAllText(backupFile, recorder, Encoding.UTF8);
                    return true;
                }
            }
            catch
            {
                // ignore exceptions, but return false
            }
            backupFile = null;
            return false;
        }

        /// <summary>
        /// Named, so every process opening this name shares one event; the initial true state lets
        /// the first WaitOne through, and AutoReset closes it again until Set.
        /// </summary>
        public static EventWaitHandle RecorderDataFileWaitHandle = new EventWaitHandle(true, EventResetMode.AutoReset, "TORRALIX_RECORDER_FILE_ACCESS_HANDLE");

        public void Read(Recorder recorder)
        {
            // Called before reading, so any change it makes to the file is what gets parsed.
            NDISchemaUpdater.RecorderUpdate(_recorderFile);
            var xml = ReadRecorderData(_recorderFile);
            // An empty read leaves the recorder untouched.
            if (string.IsNullOrEmpty(xml))
            {
                return;
            }

            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                while (reader.Read())
                {
                    if (!reader.IsStartElement()) continue;
                    // Lowercased, so element names match regardless of case.
                    switch (reader.LocalName.ToLowerInvariant())
                    {
                        case "recorder":
                            // SchemaVersion must equal Recorder.Version exactly, otherwise reading
                            // stops with an exception.
                            var version = double.Parse(reader.GetAttribute("SchemaVersion"));
                            if (version != Recorder.Version)
                            {
                                throw new Exception(string.Format(Localization.Recorder_VersionNotSupported, version, Recorder.Version));
                            }
                            break;
                        case "environment":
                            _serializerFactory.ReadAndInvokeMethod<IEnvironmentInfo>(reader, recorder.AddEnvironment);
                            break;
                        case "defaultenvironment":
                            // Stored by platform id, so a later entry for the same platform
                            // replaces an earlier one.
                            _serializerFactory.ReadAndInvokeMethod<DefaultEnvironment>(reader, d => { ((MugenSet<DefaultEnvironment>)recorder.DefaultEnvironments)[d.PlatformId] = d; });
                            break;
                        default:
                            // Every other start element goes to the factory's generic entity
                            // parser.
                            _serializerFactory.ParseContextEntities(reader, recorder);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns whatever text the shared-mode helper put in its out value; the helper's own
        /// return value does not change the result.
        /// </summary>
        public static string ReadRecorderData(string recorderFile)
        {
            var recorderData = string.Empty;
            var waitHandleAcquired = false;
            try
            {
                // prevent other apps from accessing this file (or at least consequently handling this correctly)
                waitHandleAcquired = RecorderDataFileWaitHandle.WaitOne(RecorderHandleWaitTimeout);
                // A timeout throws, which the catch logs and rethrows; the finally then skips Set
                // because this caller never held the event.
                if (!waitHandleAcquired)
                {
                    throw new MugenException("Recorder component unavailable.");
                }

                // read the file
                FileSystemUtils.TryReadTextFileInSharedMode(recorderFile, Encoding.UTF8, out recorderData);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(ex, true);
                throw;
            }
            finally
            {
                if (waitHandleAcquired)
                {
                    // Releasing only when acquired keeps a timed-out caller from signaling an
                    // event that another holder still owns.
                    RecorderDataFileWaitHandle.Set();
                }
            }
            return recorderData;
        }

        /// <summary>
        /// Writes releases, families, platforms, categories, regions, environments and default
        /// environments, in that order, inside a Recorder root stamped with the schema version.
        /// </summary>
        public bool Write(IRecorder recorder)
        {
            // Final string to write to the recorder file
            string recorderData;
            {
                var writerSettings = new XmlWriterSettings();
                writerSettings.Indent = true;
                writerSettings.NewLineOnAttributes = false;
                // No XML declaration is written, so the text starts at the Recorder element.
                writerSettings.OmitXmlDeclaration = true;

                // Build XML data and write to the format string
                var builder = new StringBuilder();
                using (var writer = XmlWriter.Create(builder, writerSettings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("Recorder");
                    // Invariant culture keeps the decimal separator fixed whatever the machine's
                    // locale.
                    writer.WriteAttributeString("SchemaVersion", Recorder.Version.ToString(CultureInfo.InvariantCulture));

                    foreach (var release in recorder.Releases)
                    {
                        _serializerFactory.Write(writer, release);
                    }

                    foreach (var family in recorder.Families)
                    {
                        _serializerFactory.Write(writer, family);
                    }

                    foreach (var platform in recorder.Platforms)
                    {
                        _serializerFactory.Write(writer, platform);
                    }

                    foreach (var category in recorder.Categories)
                    {
                        _serializerFactory.Write(writer, category);
                    }

                    foreach (var region in recorder.Regions.Cast<Region>())
                    {
                        _serializerFactory.Write(writer, region);
                    }

                    foreach (var environment in recorder.Environments)
                    {
                        _serializerFactory.Write(writer, environment);
                    }

                    foreach (var defaultEnvironment in recorder.DefaultEnvironments)
                    {
                        _serializerFactory.Write(writer, defaultEnvironment);
                    }

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                // Read only after the writer is disposed, so all content has been flushed into the
                // builder.
                recorderData = builder.ToString();
            }

            // write the recorder data to the file
            return WriteRecorderData(_recorderFile, recorderData);
        }

        /// <summary>
        /// Returns the helper's result, so false means the write failed without throwing; a lock
        /// timeout throws instead.
        /// </summary>
        public static bool WriteRecorderData(string recorderFile, string recorderData)
        {
            var fileWritten = false;
            var waitHandleAcquired = false;
            try
            {
                // prevent other apps from accessing this file (or at least consequently handling this correctly)
                waitHandleAcquired = RecorderDataFileWaitHandle.WaitOne(RecorderHandleWaitTimeout);
                if (!waitHandleAcquired)
                {
                    throw new MugenException("Recorder component unavailable.");
                }

                // Write out recorder to file
                fileWritten = FileSystemUtils.TryWriteTextFileInSharedMode(recorderFile, recorderData, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(ex, true);
                throw;
            }
            finally
            {
                if (waitHandleAcquired)
                {
                    RecorderDataFileWaitHandle.Set();
                }
            }
            return fileWritten;
        }

        public static bool WriteRecorderData(string recorderFile, XDocument recorderData)
        {
            var recorderFileInfo = new FileInfo(recorderFile);
            string recorderDirectory = recorderFileInfo.DirectoryName;
            // The directory is created before the lock is taken, so only the file write itself is
            // serialized.
            if (!FileSystemUtils.DirectoryExists(recorderDirectory))
            {
                FileSystemUtils.SafeDirectoryCreate(recorderDirectory);
            }

            var fileWritten = false;
            var waitHandleAcquired = false;
            try
            {
                // prevent other apps from accessing this file (or at least consequently handling this correctly)
                waitHandleAcquired = RecorderDataFileWaitHandle.WaitOne(RecorderHandleWaitTimeout);
                if (!waitHandleAcquired)
                {
                    throw new MugenException("Recorder component unavailable.");
                }

                // FileMode.Create truncates an existing file; FileShare.Read lets other readers
                // open it meanwhile.
                using (var fs = new FileStream(recorderFile, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    using (var sw = new StreamWriter(fs, Encoding.UTF8))
                    {
                        recorderData.Save(sw);
                    }
                }
                // Set only after the writers are disposed, so this overload either returns true or
                // throws.
                fileWritten = true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(ex, true);
                throw;
            }
            finally
            {
                if (waitHandleAcquired)
                {
                    RecorderDataFileWaitHandle.Set();
                }
            }
            return fileWritten;
        }
    }
}
