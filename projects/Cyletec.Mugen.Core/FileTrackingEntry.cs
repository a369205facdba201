namespace Cyletec.Mugen
{
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// Defines the file tracking entry model
    /// </summary>
    public class FileTrackingEntry
    {
        private string expectedSignature = string.Empty;

        /// <summary>
        /// Gets or sets the expected signature of the file
        /// Since original files can be overwritten,
        /// during the tracking of a file, a signature
        /// is calculated for the original file before the
        /// installation of a package.
        /// </summary>
        public string ExpectedSignature
        {
            get
            {
                return expectedSignature;
            }

            set
            {
                // Whitespace-only or null input is stored as empty so the getter never returns
                // null, and real values lose surrounding whitespace.
                if (string.IsNullOrWhiteSpace(value))
                {
                    expectedSignature = string.Empty;
                }
                else
                {
                    expectedSignature = value.Trim();
                }
            }
        }

        /// <summary>
        /// Gets or sets the package identifier.
        /// </summary>
        /// <value>
        /// The package identifier.
        /// </value>
        public Guid PackageId { get; set; }

        /// <summary>
        /// Encoded JSON String representation of the instance.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Serialization includes every public property, including Type and BinaryId declared
            // further down.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Convert from a JSON string to a new FileTrackingEntry instance.
        /// </summary>
        /// <param name="json">The json.</param>
        /// <returns></returns>
        public static FileTrackingEntry Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<FileTrackingEntry>(json);
        }

        /// <summary>
        /// Serializes the specified instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns></returns>
        public static string Serialize(FileTrackingEntry instance)
        {
            return instance.ToString();
        }

        /// <summary>
        /// Gets or sets the Type of Tracking for this entity
        /// </summary>
        public TrackingType Type { get; set; }

        /// <summary>
        /// Gets or sets the binary identifier.
        /// </summary>
        public Guid BinaryId { get; set; }
    }
}
