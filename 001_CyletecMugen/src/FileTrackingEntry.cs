using Newtonsoft.Json;
using System;
using System.Linq;

namespace Cyletec.Mugen
{   
    /// <summary>
    /// Track a file difference -  hopefully these things
    /// become less common over time.
    /// </summary>
    public class FileTrackingEntry
    {
        private string expectedSignature = string.Empty;

        /// <summary>
        /// The signature of the file that is expected to be installed
        /// </summary>
        public string ExpectedSignature
        {
            get
            {
                return this.expectedSignature;
            }
            set
            {
                // Whitespace-only signatures are stored as empty, and others are trimmed, so
                // comparisons aren't upset by padding.
                if (string.IsNullOrWhiteSpace(value))
                {
                    this.expectedSignature = string.Empty;
                }
                else
                {
                    this.expectedSignature = value.Trim();
                }
            }
        }

        /// <summary>
        /// The package this is from
        /// </summary>
        public Guid PackageId { get; set; }

        /// <summary>
        /// The type of the modification (deleted or overwritten)
        /// </summary>
        public TrackingType Type { get; set; }

        /// <summary>
        /// GUID which can wrap situations where the exact path of the file is
        /// ambiguous or uncertain; used only when the file is the result of other filesystem apis
        /// Matches the "Id" property:  id="aed8ed40-16e1-44c2-b8df-9297b0b9a41e" in Binary element.
        /// </summary>
        public Guid BinaryId { get; set; }

        /// <summary>
        /// Indented JSON of every public property; this is also the Serialize output, so it must
        /// stay parseable by Deserialize.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
        /// <summary>
        /// Reconstruct from a string containing JSON data
        /// </summary>
        /// <param name="json">the json data</param>
        /// <returns>instance or null</returns>
        public static FileTrackingEntry Deserialize(string json)
        {
            // Returns null for null-valued JSON; malformed input throws a JsonException to the
            // caller.
            return JsonConvert.DeserializeObject<FileTrackingEntry>(json);
        }

        /// <summary>
        /// Take an existing instance and persist it
        /// </summary>
        /// <param name="instance">instance to persist</param>
        /// <returns>json data</returns>
        public static string Serialize(FileTrackingEntry instance)
        {
            // Throws NullReferenceException if instance is null.
            return instance.ToString();
        }
    }
}
