using Newtonsoft.Json;
using System;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Metadata for an individual binary
    /// </summary>
    public class BinaryTrackingInfo
    {      
        private string expectedSignature = string.Empty;

        
        public BinaryTrackingInfo ()
        {
            // Guid.Empty marks an entry with no assigned id yet; callers must set Id themselves to
            // identify the binary.
            Id = Guid.Empty;
            DateRecorded = DateTime.UtcNow;
            // An empty BackupPath is what makes HasBackup report false, so a new entry starts with
            // no backup.
            BackupPath = String.Empty;
        }
       
        /// <summary>
        /// A guid to uniquely identify this file
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The signature of the file that is expected to be installed
        /// </summary>
        public string PackageExpectedSignature
        {
            get
            {
                return this.expectedSignature;
            }
            set
            {
                // Null, empty and whitespace-only input all collapse to an empty string, so the
                // getter never returns null.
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
        /// The time this was recorded.
        /// </summary>
        public DateTime DateRecorded { get; set; }

        /// <summary>
        /// Where the backup of this file was placed
        /// </summary>
        public string BackupPath { get; set; }

        /// <summary>
        /// if there is a local backup
        /// </summary>
        [JsonIgnore]
        public bool HasBackup
        {
            get { return !String.IsNullOrEmpty(BackupPath); }
        }
    }
}
