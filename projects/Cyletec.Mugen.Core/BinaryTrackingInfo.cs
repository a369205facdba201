using Newtonsoft.Json;
using System;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Class that helps with data collection and organisation around the use of multiple instances of a 
    /// given binary.
    /// </summary>
    public class BinaryTrackingInfo
    {
        private string expectedSignature = string.Empty;

        /// <summary>
        /// Starts with an empty Id and the current UTC time as DateRecorded.
        /// </summary>
        public BinaryTrackingInfo()
        {
            Id = Guid.Empty;
            DateRecorded = DateTime.UtcNow;
            BackupPath = string.Empty;
        }

        /// <summary>
        /// Gets or sets the Id of the Empty File.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the Parent Signature.
        /// </summary>
        public string PackageExpectedSignature
        {
            get
            {
                return expectedSignature;
            }
            // Blank values become empty, and others are trimmed, so "  abc " is stored as "abc".
            set
            {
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
        /// Gets or sets the date that the File was Marked for Deletion.
        /// </summary>
        public DateTime DateRecorded { get; set; }

        /// <summary>
        /// Gets or sets the path to a backup of the file, if there was any.
        /// </summary>
        public string BackupPath { get; set; }

        /// <summary>
        /// Gets a value indicating if this binary file has a backup alternative, meaning if it has 
        /// a valid backup.
        /// </summary>
        [JsonIgnore]
        public bool HasBackup
        {
            get
            {
                return !String.IsNullOrEmpty(BackupPath);
            }
        }

    }
}
