namespace Cyletec.Mugen
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using Newtonsoft.Json;

    /// <summary>
    /// Each install.nsi file contains an optional block containing information
    /// on the installation after the block has been deployed.
    /// </summary>
    public class DirectoryTrackingInfo
    {
        /// <summary>
        /// Gets or sets the directory signature.
        /// </summary>
        /// <value>
        /// The directory signature.
        /// </value>
        public string DirectorySignature { get; set; }

        /// <summary>
        /// Returns an aggregated list of all changes.
        /// </summary>
        /// <returns>Changes found from the tracking file, and sub files changes</returns>
        public List<ReleaseFileTracking> GetTrackedChanges()
        {
            // Always returns a new empty list; nothing is aggregated from the signature.
            return new List<ReleaseFileTracking>();
        }

        /// <summary>
        /// JSON string version of the instance.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Deserializes from file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public static DirectoryTrackingInfo DeserializeFromFile(string fileName)
        {
            // A missing path or file yields null instead of an exception.
            if (string.IsNullOrEmpty(fileName) || !System.IO.File.Exists(fileName))
            {
                return null;
            }

            try
            {
                // Argument and IO failures are swallowed to null; JSON parse errors from
                // Newtonsoft are not caught and propagate.
                return Deserialize(System.IO.File.ReadAllText(fileName, Encoding.UTF8));
            }
            catch (ArgumentException)
            {
                // swallow the exception
            }
            catch (IOException)
            {
                // swallow the exception
            }

            return null;
        }

        /// <summary>
        /// Converts the instance of the object from a json string.
        /// </summary>
        /// <param name="json">The json.</param>
        /// <returns></returns>
        public static DirectoryTrackingInfo Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<DirectoryTrackingInfo>(json);
        }

        /// <summary>
        /// Serializes the specified instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>JSON String Encoded.</returns>
        public static string Serialize(DirectoryTrackingInfo instance)
        {
            // Throws NullReferenceException for a null instance.
            return instance.ToString();
        }
    }
}
