using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Metadata for a given install directory for a given package (release).
    /// The idea of this file is to allow metadata about the installed files to be extracted
    /// without having to crack open all of the binaries.  Note, this should be updated *after*
    /// the extraction takes place so that the most recent data is saved out.
    /// </summary>
    public class DirectoryTrackingInfo
    {
        /// <summary>
        /// Signature of the directory as an aggregate from all binary signatures
        /// </summary>
        public string DirectorySignature { get; set; }

        /// <summary>
        /// Gets a list of all the files that were found to have differences
        /// </summary>
        /// <returns></returns>
        public List<ReleaseFileTracking> GetTrackedChanges()
        {
            //  Deprecated.  We need to use the associated XML file going forward.
            return new List<ReleaseFileTracking>();
        }

        /// <summary>
        /// Serialize to a json string
        /// </summary>
        /// <returns>json data</returns>
        public override string ToString()
        {
            // Indented JSON is both the display text and the persisted format, so changing
            // ToString changes the file layout.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Load from a file
        /// </summary>
        /// <param name="fileName">full path to json data file</param>
        /// <returns>instance or null</returns>
        public static DirectoryTrackingInfo DeserializeFromFile(string fileName)
        {
            // A missing or unnamed file gives null rather than an exception, the same as an
            // unreadable one.
            if (String.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return null;
            }
            try
            {
                // Malformed JSON throws a JsonException, which is not caught here and reaches the
                // caller.
                return Deserialize(File.ReadAllText(fileName, Encoding.UTF8));
            }
            catch (ArgumentException)
            {
                // these are thrown from Path related calls.
            }
            catch (IOException)
            {
                // IO exception trying to read from the given file
            }
            return null;
        }
        /// <summary>
        /// Reconstruct from a string containing JSON data
        /// </summary>
        /// <param name="json">the json data</param>
        /// <returns>instance or null</returns>
        public static DirectoryTrackingInfo Deserialize(string json)
        {
            // Null, empty or "null" JSON text yields null rather than an instance.
            return JsonConvert.DeserializeObject<DirectoryTrackingInfo>(json);
        }
        /// <summary>
        /// Take an existing instance and persist it
        /// </summary>
        /// <param name="instance">instance to persist</param>
        /// <returns>json data</returns>
        public static string Serialize(DirectoryTrackingInfo instance)
        {
            // Throws NullReferenceException if instance is null.
            return instance.ToString();
        }
    }
}
