using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Cyletec.DevInterface.DirScanner;
using Cyletec.NDI.ManifestParserInterfaces.Services;
using Cyletec.NDI.Recorder.Common.Models;
using Cyletec.NDI.Recorder.Services;
using Cyletec.Utilities;
using Newtonsoft.Json;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.ManifestParsers.Extensions.Exceptions;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.ManifestParsers.Extensions;
using Cyletec.NDI.App.Utilities;
using Cyletec.NDI.Localization;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Tracks file being installed.
    /// This allows to uninstall the files from the destination directory if things fail.
    /// </summary>
    public class ReleaseFileTracking
    {
        /// <summary>
        /// Version written to new tracking files.
        /// </summary>
        public const string SOFTWARE_VERSION = "2.0.0";

        #region Data members.

        /// <summary>
        /// Full path of the JSON tracker file; stays empty until SetRuntimeState runs, so Exists
        /// and Save depend on that call having happened.
        /// </summary>
        private string _trackerFullPath = string.Empty;
        /// <summary>
        /// Full path of the tracked file after token and environment-variable expansion; set only
        /// by SetRuntimeState.
        /// </summary>
        private string _trackedFullPath = string.Empty;
        /// <summary>
        /// Lock object created in Init, so every instance has one, including those that Json.NET
        /// builds through the public default constructor. Most reads and changes of the three
        /// collections take it.
        /// </summary>
        private object syncRoot;
        /// <summary>
        /// The environment name exactly as passed to SetRuntimeState, not the expanded install
        /// directory used for NDI components.
        /// </summary>
        private string _environment;
        /// <summary>
        /// Scratch list filled by FindNextTrackingAndUserContentInBetween and read right after by
        /// RemoveAnyTracking. It is cleared at the start of every search, so its contents only mean
        /// something between those two calls.
        /// </summary>
        private List<FileTrackingEntry> userContentTracking = new List<FileTrackingEntry>();

        /// <summary>
        /// Nested entries.
        /// </summary>
        private List<Guid> releaseInstallationSequence;

        /// <summary>
        /// trackingId, TrackingEntry.
        /// </summary>
        private Dictionary<Guid, FileTrackingEntry> tracking;

        /// <summary>
        /// binaryId, BinaryTrackingInfo.
        /// </summary>
        private Dictionary<Guid, BinaryTrackingInfo> binaries;

        /// <summary>
        /// Shared recorder service instance.
        /// </summary>
        private IRecorderService RecorderService { get; } = ServiceLocator.Get<IRecorderService>();

        #endregion Data members.

        #region Constructors and Initialization.

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ReleaseFileTracking()
        {
            // Gives a default-built instance (including one made by JSON deserialization) its
            // lock, empty collections, version and start date; the paths stay empty until
            // SetRuntimeState is called.
            Init();
        }

        /// <summary>
        /// Constructor to be used.
        /// </summary>
        /// <param name="environment">The environment name.</param>
        /// <param name="currentRelease">The current IRelease</param>
        /// <param name="trackedFileName">The file being tracked.</param>
        /// <param name="continueIfTrackedFileNotFount">true to continue if the file is not found.</param>
        private ReleaseFileTracking(string environment, IRelease currentRelease, string trackedFileName, bool continueIfTrackedFileNotFount = true)
        {
            // Rejects a null or empty file name before any state is set up.
            if (string.IsNullOrEmpty(trackedFileName))
            {
                throw new ArgumentNullException("fileName");
            }

            if (string.IsNullOrEmpty(trackedFileName))
            {
                throw new ArgumentNullException("trackedFileName");
            }

            // Init must come first so syncRoot and the collections exist; SetRuntimeState then
            // works out the tracked and tracker paths and creates the hidden .ndi folder.
            Init();
            SetRuntimeState(environment, currentRelease, trackedFileName, continueIfTrackedFileNotFount);
        }

        #endregion Constructors and Initialization.

        #region Public Properties.

        /// <summary>
        /// Get the number of useful entries.
        /// </summary>
        [JsonIgnore]
        public int Count
        {
            get
            {
                // Counts ids in the install sequence, read under the lock; an id counts even if it
                // has no entry in the tracking dictionary.
                lock (syncRoot)
                {
                    if (releaseInstallationSequence.Any())
                    {
                        return releaseInstallationSequence.Count;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the current release associated with this instance.
        /// </summary>
        [JsonIgnore]
        public IRelease Release { get; private set; }

        /// <summary>
        /// Gets the FullEnvironmentName without the filename.
        /// </summary>
        [JsonIgnore]
        public string FullEnvironmentName
        {
            get
            {
                // Returns the environment string as given, even for NDI components whose paths
                // were resolved against their install directory instead.
                return _environment;
            }
        }

        /// <summary>
        /// Boolean to see if there is anything tracked.
        /// </summary>
        [JsonIgnore]
        public bool IsEmpty
        {
            get
            {
                lock (syncRoot)
                {
                    // Emptiness is judged only by the install sequence; the tracking and binaries
                    // dictionaries are not looked at.
                    if (null == releaseInstallationSequence || releaseInstallationSequence.Count == 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Boolean to see if there is installation tracking entries.
        /// </summary>
        [JsonIgnore]
        public bool HasReleaseInstallationTracking
        {
            get
            {
                lock (syncRoot)
                {
                    // Returns false on an empty sequence, then scans the whole tracking
                    // dictionary, not just the sequenced ids, for any entry of type
                    // ReleaseInstallation.
                    if (null == releaseInstallationSequence || releaseInstallationSequence.Count == 0)
                    {
                        return false;
                    }

                    foreach (var entry in tracking)
                    {
                        if (entry.Value.Type == TrackingType.ReleaseInstallation)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Boolean to see if there is backup tracking entries.
        /// </summary>
        [JsonIgnore]
        public bool HasBackupTracking
        {
            get
            {
                lock (syncRoot)
                {
                    // Same scan as HasReleaseInstallationTracking, looking for a Backup entry.
                    if (null == releaseInstallationSequence || releaseInstallationSequence.Count == 0)
                    {
                        return false;
                    }

                    foreach (var entry in tracking)
                    {
                        if (entry.Value.Type == TrackingType.Backup)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Boolean to see if there is user content tracking entries.
        /// </summary>
        [JsonIgnore]
        public bool HasUserContentTracking
        {
            get
            {
                lock (syncRoot)
                {
                    // Same scan again, looking for a UserContent entry.
                    if (null == releaseInstallationSequence || releaseInstallationSequence.Count == 0)
                    {
                        return false;
                    }

                    foreach (var entry in tracking)
                    {
                        if (entry.Value.Type == TrackingType.UserContent)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// The tracking file version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The full path to the NDITracker file.
        /// </summary>
        [JsonIgnore]
        public string NDITrackerFullPath
        {
            get
            {
                return _trackerFullPath;
            }
        }

        /// <summary>
        /// Gets the full path to the environment file.
        /// </summary>
        [JsonIgnore]
        public string EnvironmentFileFullPath
        {
            get
            {
                return _trackedFullPath;
            }
        }

        /// <summary>
        /// Boolean to see if the ndi tracking file exists in the hard drive.
        /// </summary>
        [JsonIgnore]
        public bool Exists
        {
            get
            {
                // Checks the JSON tracker on disk, not the tracked file itself; the private
                // TrackedFileExists covers that.
                return File.Exists(_trackerFullPath);
            }
        }

        /// <summary>
        /// Whether or not the local file has been modified since last installation.
        /// </summary>
        [JsonIgnore]
        public bool IsFileModifiedSinceLastInstallation
        {
            get
            {
                // Compares the hash of the file on disk with the ExpectedSignature of the newest
                // entry in the sequence. A missing file, a missing entry or an empty expected
                // signature all count as not modified. Example: the last entry expects "AB12" and
                // the file hashes to "ab12", which is not modified because the comparison ignores
                // case.
                bool result = false;

                // Quick exit without the lock; the sequence is checked again under the lock
                // because another thread could change it in between.
                if (tracking == null || tracking.Count == 0 || releaseInstallationSequence == null || releaseInstallationSequence.Count == 0)
                {
                    return result;
                }

                string fileSignatureExpected = string.Empty;
                lock (syncRoot)
                {
                    if (releaseInstallationSequence == null || releaseInstallationSequence.Count == 0)
                    {
                        return result;
                    }

                    // Only the newest entry matters: its ExpectedSignature is what the file should
                    // hash to after the latest install.
                    Guid last = releaseInstallationSequence.Last();
                    if (!tracking.ContainsKey(last))
                    {
                        return result;
                    }

                    var finalEntryForDictionary = tracking[last];
                    if (null == finalEntryForDictionary)
                    {
                        return result;
                    }
                    fileSignatureExpected = finalEntryForDictionary.ExpectedSignature;
                }

                if (string.IsNullOrEmpty(fileSignatureExpected) == true)
                {
                    return result;
                }

                // The file is hashed outside the lock, and only when it exists, so a deleted file
                // is reported as unmodified.
                if (this.TrackedFileExists() &&
                    this.GetTrackedFileSignatureInEnvironment().Equals(fileSignatureExpected, StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    result = true;
                }

                return result;
            }
        }

        /// <summary>
        /// Directory of the tracked file, used with EnvironmentFileName to build the tracked-file
        /// and backup paths. Being private, Json.NET does not serialize it by default.
        /// </summary>
        private string EnvironmentPathToFile { get; set; }

        /// <summary>
        /// Serialized with the tracker, but SetRuntimeState overwrites it with the file name from
        /// the resolved path after each load.
        /// </summary>
        public string EnvironmentFileName { get; set; }

        /// <summary>
        /// Set to local time in Init; when loading, the value stored in the JSON replaces it,
        /// because Json.NET assigns members after construction.
        /// </summary>
        public DateTime InitialDate { get; set; }

        /// <summary>
        /// Exposes the live list itself so Json.NET can read and replace it. The order is the order
        /// entries were added, oldest first, and the last id is the entry the file should currently
        /// match.
        /// </summary>
        public List<Guid> ReleaseInstallationSequence
        {
            get
            {
                return releaseInstallationSequence;
            }
            set
            {
                releaseInstallationSequence = value;
            }
        }

        /// <summary>
        /// Package id to entry; each entry's BinaryId is expected to be a key in Binaries.
        /// </summary>
        public Dictionary<Guid, FileTrackingEntry> Tracking
        {
            get
            {
                return tracking;
            }
            set
            {
                tracking = value;
            }
        }

        /// <summary>
        /// Binary id to signature and backup record; a backup file lives in the .ndi folder under
        /// BackupPath.
        /// </summary>
        public Dictionary<Guid, BinaryTrackingInfo> Binaries
        {
            get
            {
                return binaries;
            }
            set
            {
                binaries = value;
            }
        }

        #endregion Public Properties.

        #region Static Methods.

        /// <summary>
        /// Shared Deserialization method: Deserializes the string into a new ReleaseFileTracking instance.
        /// </summary>
        /// <param name="json">The JSON string to deserialize.</param>
        /// <param name="environment">The environment in which to find the source file.</param>
        /// <param name="currentRelease">The release related to this tracking file.</param>
        /// <param name="trackedFile">The tracked file in </param>
        /// <returns>A new ReleaseFileTracking instance if successful, null otherwise.</returns>
        /// <seealso cref="ReleaseFileTracking.Serialize(ReleaseFileTracking)"/> to see how to generate Jsons from this class.
        public static ReleaseFileTracking Deserialize(string json, string environment, IRelease currentRelease, string trackedFile)
        {
            // Json.NET builds the object with the default constructor, so Init runs, and then
            // fills the serialized members. SetRuntimeState recomputes the paths, which are not
            // stored. Any exception is logged together with the raw JSON and null is returned.
            // That includes the NullReferenceException raised when DeserializeObject yields null,
            // for example on an empty string.
            ReleaseFileTracking result = null;
            try
            {
                result = JsonConvert.DeserializeObject<ReleaseFileTracking>(json);
                // Passes true so that a missing tracker file does not throw here.
                result.SetRuntimeState(environment, currentRelease, trackedFile, true);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(new FileRecoveryException(string.Format("Unable to deserialize JSON string:\n{0}\n{1}", json, ex.ToString())));
            }

            return result;
        }

        /// <summary>
        /// Shared Deserialization method: Deserializes a file into a new ReleaseFileTracking instance.
        /// </summary>
        /// <param name="fileName">The JSON file to deserialize.</param>
        /// <param name="environment">The environment in which to find the source file.</param>
        /// <param name="currentRelease">The release running.</param>
        /// <param name="trackedFile">The file to track.</param>
        /// <returns>A new ReleaseFileTracking instance if successful, null otherwise.</returns>
        /// <seealso cref="ReleaseFileTracking.Serialize(ReleaseFileTracking)"/> to see how to generate Jsons from this class.
        public static ReleaseFileTracking DeserializeFromFile(string fileName, string environment, IRelease currentRelease, string trackedFile)
        {
            // A missing file and a failed read both return null, and neither is logged here.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return null;
            }

            string json = string.Empty;
            if (Utils.TryReadTextFile(fileName, out json))
            {
                return Deserialize(json, environment, currentRelease, trackedFile);
            }

            return null;
        }

        /// <summary>
        /// Gets the name and path to the tracked file.
        /// </summary>
        /// <param name="fullEnvName">The environment being tracked.</param>
        /// <param name="release">The current release or package.</param>
        /// <param name="trackedFileName">The file in which the tracking will be recorded.</param>
        /// <returns>The tracker full file path name.</returns>
        public static string GetTrackerFullFilePath(string fullEnvName, IRelease release, string trackedFileName)
        {
            string trackedFullPath = GetTrackedFullFilePath(fullEnvName, release, trackedFileName);

            // Example: a tracked path of C:\Env\cfg\app.xml gives C:\Env\cfg\.ndi\app.xml.ndi.
            string trackerFullFilePath = Path.Combine(Path.GetDirectoryName(trackedFullPath), ".ndi\\", Path.GetFileName(trackedFullPath) + ".ndi");
            return trackerFullFilePath;
        }

        /// <summary>
        /// Gets the name and path to the tracked file.
        /// </summary>
        /// <param name="fullEnvName">The environment being tracked.</param>
        /// <param name="release">The current release or package.</param>
        /// <param name="trackedFileName">The file in which the tracking will be recorded.</param>
        /// <returns>The tracked full file path name.</returns>
        public static string GetTrackedFullFilePath(string fullEnvName, IRelease release, string trackedFileName)
        {
            // CommandExpander expands Mugen tokens and Windows environment variables in the
            // environment and file name, and surrounding quotes are stripped from the result.
            string trackedFullPath = Utils.StripQuotes(CommandExpander.ExpandMugenTokensAndWindowsEnvironment(fullEnvName, release, trackedFileName));

            return trackedFullPath;
        }

        /// <summary>
        /// Shared Serialization method: Serializes an instance into a JSON string.
        /// </summary>
        /// <param name="instance">The ReleaseFileTracking instance to serialize.</param>
        /// <param name="formatting">The formatting.</param>
        /// <returns>A serialized JSON string.</returns>
        /// <seealso cref="ReleaseFileTracking.Deserialize(string)"/> to see how to deserialize a string into instances of this class.
        public static string Serialize(ReleaseFileTracking instance, Formatting formatting)
        {
            // Json.NET writes only public, non-static members without JsonIgnore: Version,
            // EnvironmentFileName, InitialDate, ReleaseInstallationSequence, Tracking and
            // Binaries.
            return JsonConvert.SerializeObject(instance, formatting);
        }

        /// <summary>
        /// Checks if an ndi tracker file exists.
        /// </summary>
        /// <param name="environment">The environment from which to read the environment file.</param>
        /// <param name="currentRelease">The currentRelease file.</param>
        /// <param name="trackedFileName">The file being tracked.</param>
        /// <returns>true if it exists, false otherwise.</returns>
        public static bool TrackerExists(string environment, IRelease currentRelease, string trackedFileName)
        {
            // Uses the same argument checks and path resolution as Load, but only reports whether
            // the tracker JSON exists. The environment must be non-null even when it is not used.
            if (string.IsNullOrEmpty(trackedFileName))
            {
                throw new ArgumentNullException("trackedFileName");
            }

            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            if (currentRelease == null)
            {
                throw new ArgumentNullException("currentRelease");
            }

            string fullEnvName = string.Empty;
            // NDI components ignore the environment argument and resolve against their install
            // directory, with NDIInstallDirToken replaced by NDIEntryAssemblyLocation.
            if (currentRelease.Family != null && currentRelease.Family.IsNDIComponent())
            {
                fullEnvName = Utils.TokenReplacement(currentRelease.InstallDirectory, Utils.NDIInstallDirToken, Utils.NDIEntryAssemblyLocation);
            }
            else
            {
                fullEnvName = environment;
            }
            string trackerFullPath = GetTrackerFullFilePath(fullEnvName, currentRelease, trackedFileName);

            return File.Exists(trackerFullPath);
        }

        /// <summary>
        /// Checks if an ndi tracked file exists.
        /// </summary>
        /// <param name="environment">The environment from which to read the environment file.</param>
        /// <param name="currentRelease">The currentRelease file.</param>
        /// <param name="trackedFileName">The file being tracked.</param>
        /// <returns>true if it exists, false otherwise.</returns>
        public static bool TrackedFileExists(string environment, IRelease currentRelease, string trackedFileName)
        {
            // Same resolution as TrackerExists, but it checks the tracked file itself.
            if (string.IsNullOrEmpty(trackedFileName))
            {
                throw new ArgumentNullException("trackedFileName");
            }

            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            if (currentRelease == null)
            {
                throw new ArgumentNullException("currentRelease");
            }

            string fullEnvName = string.Empty;
            if (currentRelease.Family != null && currentRelease.Family.IsNDIComponent())
            {
                fullEnvName = Utils.TokenReplacement(currentRelease.InstallDirectory, Utils.NDIInstallDirToken, Utils.NDIEntryAssemblyLocation);
            }
            else
            {
                fullEnvName = environment;
            }
            string trackedFullPath = GetTrackedFullFilePath(fullEnvName, currentRelease, trackedFileName);

            return File.Exists(trackedFullPath);
        }

        /// <summary>
        /// Loads the NDITracker and populates the new ReleaseFileTracking instance with it.
        /// </summary>
        /// <param name="environment">The environment from which to read the environment file.</param>
        /// <param name="currentRelease">The currentRelease file.</param>
        /// <param name="trackedFileName">The file being tracked.</param>
        /// <param name="createIfNotFound">true to create if not found, false to throw an exception if not found.</param>
        /// <returns>The ReleaseFileTracking instance.</returns>
        public static ReleaseFileTracking Load(string environment, IRelease currentRelease, string trackedFileName, bool createIfNotFound = true)
        {
            // Loads the tracker, or builds a fresh one. With createIfNotFound false, a missing
            // parent directory throws ArgumentException and a missing tracked file throws
            // FileRecoveryException; with true, both cases yield a new empty tracker.
            if (string.IsNullOrEmpty(trackedFileName))
            {
                throw new ArgumentNullException("trackedFileName");
            }

            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            if (currentRelease == null)
            {
                throw new ArgumentNullException("currentRelease");
            }

            string fullEnvName = string.Empty;
            if (currentRelease.Family != null && currentRelease.Family.IsNDIComponent())
            {
                fullEnvName = Utils.TokenReplacement(currentRelease.InstallDirectory, Utils.NDIInstallDirToken, Utils.NDIEntryAssemblyLocation);
            }
            else
            {
                fullEnvName = environment;
            }
            string trackedFullPath = GetTrackedFullFilePath(fullEnvName, currentRelease, trackedFileName);

            // Same formula as GetTrackerFullFilePath, computed inline from the already resolved
            // path.
            string trackerFullFilePath = Path.Combine(Path.GetDirectoryName(trackedFullPath), ".ndi\\", Path.GetFileName(trackedFullPath) + ".ndi");

            if (!Directory.Exists(Path.GetDirectoryName(trackedFullPath)) && !createIfNotFound)
            {
                throw new ArgumentException("environmentPathToFile");
            }

            ReleaseFileTracking releaseFileTracking = null;

            if (!File.Exists(trackedFullPath) && !createIfNotFound)
            {
                throw new FileRecoveryException(string.Format(Localization.Installer_TrackerDoesNotExist, trackedFullPath));
            }

            // An existing tracker that fails to parse is replaced by a fresh, empty one, so its
            // earlier history is lost once the new instance is saved.
            if (File.Exists(trackerFullFilePath))
            {
                releaseFileTracking = Deserialize(File.ReadAllText(trackerFullFilePath, Encoding.UTF8), environment, currentRelease, trackedFileName);
                if (releaseFileTracking == null)
                {
                    releaseFileTracking = new ReleaseFileTracking(environment, currentRelease, trackedFullPath);
                }
            }
            else
            {
                if (File.Exists(trackedFullPath))
                {
                    // A tracked file with no tracker is logged as an error, and tracking starts
                    // from an empty history.
                    Logger.Instance.Log(string.Format("File in the HDD did not have a .ndi tracker."), ErrorLevel.Error);
                }
                releaseFileTracking = new ReleaseFileTracking(environment, currentRelease, trackedFullPath);
            }

            return releaseFileTracking;
        }

        #endregion Static Methods.

        #region Public methods.

        /// <summary>
        /// Returns the indented JSON representation of this instance.
        /// </summary>
        public override string ToString()
        {
            // Same output as Serialize with indented formatting.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Saves the tracking file.
        /// </summary>
        public bool Save()
        {
            // Writes the current state as indented JSON to the tracker path without taking the
            // lock. On failure it logs a FileRecoveryException and returns false. Changes made by
            // the Try methods only persist after this call.
            bool isSaved = Utils.TrySaveTextFile(NDITrackerFullPath, ReleaseFileTracking.Serialize(this, Formatting.Indented));
            if (!isSaved)
            {
                Logger.Instance.Log(new FileRecoveryException("Unable to save NDITracker " + NDITrackerFullPath));
            }

            return isSaved;
        }

        /// <summary>
        /// Updates the expected signature.
        /// </summary>
        /// <param name="releaseId">The unique release id.</param>
        /// <param name="newFileSignature">The new file signature.</param>
        /// <returns>true if successful, false otherwise.</returns>
        public bool TryUpdateBinaryEntrySignature(Guid releaseId, string newFileSignature)
        {
            // Returns true only when both the entry and its binary are found. The entry's
            // ExpectedSignature is still changed when its binary is missing and false is returned.
            if (releaseId == Guid.Empty)
            {
                return false;
            }

            lock (syncRoot)
            {
                bool result = false;
                // CollectionNullChecks takes syncRoot again; C# locks are re-entrant on the same
                // thread, so the nested lock does not block.
                CollectionNullChecks();

                if (Tracking.ContainsKey(releaseId))
                {
                    var entry = Tracking[releaseId];
                    if (null != entry)
                    {
                        entry.ExpectedSignature = newFileSignature;

                        Guid binaryId = entry.BinaryId;
                        if (Binaries.ContainsKey(binaryId))
                        {
                            Binaries[binaryId].PackageExpectedSignature = newFileSignature;
                            result = true;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Creates a tracking entry for a binary file package as it is being installed.
        /// This method is public in this class because binary files are installed before all the other types.
        /// </summary>
        /// <param name="type">The type of tracking entry to be created</param>
        /// <param name="releaseId">Unique release id.</param>
        /// <param name="fileSignature">The file hash</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool TryAddPackageTracking(TrackingType type, Guid releaseId, string fileSignature)
        {
            // Appends an entry for a package. An id that is already tracked is first removed and
            // then appended again at the end. The entry gets a new binary record, with a backup
            // copy of the current file for every type except ReleaseInstallation. The previous
            // last entry is then checked against the file on disk.
            if (releaseId == Guid.Empty)
            {
                return false;
            }

            lock (syncRoot)
            {
                CollectionNullChecks();

                FileTrackingEntry trackingEntry = null;
                // The sequence length before any change; zero means this is the first entry for
                // the file.
                int end = releaseInstallationSequence.Count;

                if (false == tracking.ContainsKey(releaseId))
                {
                    // First ReleaseInstallation over a file that already exists: the existing
                    // content is first recorded as a UserContent entry with a backup, through a
                    // recursive call. Example: installing R over an existing app.xml gives the
                    // sequence [U, R]. Because end was read before that call, R is still treated
                    // as having no predecessor.
                    if (0 == end && this.TrackedFileExists() && TrackingType.ReleaseInstallation == type)
                    {
                        // Add User content tracking.
                        Guid idUserContent = Guid.NewGuid();
                        string signature = GetTrackedFileSignatureInEnvironment();
                        TryAddPackageTracking(TrackingType.UserContent, idUserContent, signature);
                    }
                    trackingEntry = new FileTrackingEntry();
                }
                else
                {
                    // A known id with an empty sequence means the dictionary and the sequence
                    // disagree. The tracker text is logged and FileRecoveryException is thrown.
                    if (0 == end)
                    {
                        string trackerContents = string.Empty;
                        if (Utils.TryReadTextFile(NDITrackerFullPath, out trackerContents))
                        {
                            Logger.Instance.Log("\n======================\nTracker corrupted:\n======================\n" +
                                trackerContents + "\n======================\n", ErrorLevel.Info);
                        }
                        // If it is the first entry and we don't remove the first entry.
                        throw new FileRecoveryException(string.Format(Localization.Installer_TrackerFileCorrupted, releaseId));
                    }

                    // When re-adding an id that has a later entry whose binary has no backup, that
                    // later entry gets a new binary that backs up the current file, if the file
                    // exists. Otherwise it takes over this entry's binary, which is then kept
                    // rather than deleted.
                    int listIndex = releaseInstallationSequence.FindIndex(g => g == releaseId);
                    bool previousBinaryDidNotHaveBackup = false;
                    if (listIndex >= 0)
                    {
                        if (listIndex < end - 1)
                        {
                            Guid idNext = releaseInstallationSequence.ElementAt(listIndex + 1);
                            var nextEntry = tracking[idNext];
                            if (!binaries[nextEntry.BinaryId].HasBackup)
                            {
                                if (this.TrackedFileExists())
                                {
                                    TryRemoveBinary(nextEntry.BinaryId);
                                    nextEntry.BinaryId = AddNewBinary(GetTrackedFileSignatureInEnvironment(), true);
                                }
                                else
                                {
                                    previousBinaryDidNotHaveBackup = true;
                                    nextEntry.BinaryId = tracking[releaseId].BinaryId;
                                }
                            }
                        }
                    }

                    // The entry exists: remove old and create a new one.
                    trackingEntry = tracking[releaseId];
                    // The old entry leaves the dictionary, its binary and backup are deleted
                    // unless they were handed on, and its id leaves the sequence. The same object
                    // is then refilled and appended at the end.
                    RemoveTrackingEntryFromDictionary(trackingEntry);
                    if (!previousBinaryDidNotHaveBackup)
                    {
                        TryRemoveBinary(trackingEntry.BinaryId);
                    }
                    RemoveReleaseIdFromInstallSequence(trackingEntry);
                    // Recomputed because the removal above shortened the sequence.
                    end = releaseInstallationSequence.Count;
                }

                // Initialize the fields.
                // The type.
                bool withBackup = false;
                if (type != TrackingType.ReleaseInstallation)
                {
                    // Release installation entries get no backup copy.
                    withBackup = true;
                }

                trackingEntry.PackageId = releaseId;
                trackingEntry.Type = type;
                trackingEntry.ExpectedSignature = fileSignature;
                // AddNewBinary stores the signature and, when withBackup is set, copies whatever
                // the tracked file holds right now into the .ndi folder.
                trackingEntry.BinaryId = AddNewBinary(fileSignature, withBackup);

                // The current last id is the predecessor of the new entry. If it has no dictionary
                // entry, false is returned and the new entry is not added.
                if (end > 0)
                {
                    // The previous node in this sequence of installation is going to be dependent on this new package signature:
                    // If this sequence node conflicts with what the local file has, we need to delete it.
                    FileTrackingEntry previous = null;
                    Guid previousKey = releaseInstallationSequence.Last();
                    if (tracking.ContainsKey(previousKey))
                    {
                        previous = tracking[previousKey];
                    }
                    else
                    {
                        return false;
                    }

                    if (previous != null)
                    {
                        // Can insert a UserContent entry between the predecessor and the new
                        // entry. Example: R1 expects hash "A", the user edited the file to hash
                        // "B", and R2 is added: [R1] becomes [R1, U(B), R2], and U holds a backup
                        // of content B.
                        UpdatePrevTrackingLastBinary(previous, trackingEntry, previous.ExpectedSignature);
                    }
                }

                // Add the entries on the dictionary.
                tracking.Add(releaseId, trackingEntry);
                // The id is appended last, so sequence order always matches the order of
                // successful adds.
                releaseInstallationSequence.Add(releaseId);

                return true;
            }
        }

        /// <summary>
        /// Removes one entry, chosen by id, without restoring the file. An entry whose type differs
        /// from the requested one, unless the request is TrackingType.Any, is left in place and
        /// true is returned. An id that is in the sequence but not in the dictionary is just
        /// dropped from the sequence, and false is returned.
        /// </summary>
        public bool TryRemoveTracking(Guid releaseId, TrackingType type)
        {
            bool result = false;

            FileTrackingEntry trackingEntry = null;
            int position = 0;

            // Unlocked early exit; the id is checked again under the lock below.
            if (null == releaseInstallationSequence || releaseInstallationSequence.Count == 0)
            {
                return result;
            }

            lock (syncRoot)
            {
                if (releaseId == Guid.Empty || !releaseInstallationSequence.Contains(releaseId))
                {
                    return result;
                }

                position = releaseInstallationSequence.IndexOf(releaseId);

                if (position < 0)
                {
                    return result;
                }

                if (tracking.ContainsKey(releaseId))
                {
                    trackingEntry = tracking[releaseId];
                    if (type != TrackingType.Any && trackingEntry.Type != type)
                    {
                        return true;
                    }

                    if (position == 0)
                    {
                        // Position 0 is handled by RemoveAnyTracking through RemoveFirstTracking.
                        result = RemoveFirstTracking(trackingEntry, false);
                    }
                    else if (position == releaseInstallationSequence.Count - 1)
                    {
                        // Passing false means no backup is moved back over the file.
                        result = RemoveLastTracking(trackingEntry, false);
                    }
                    else
                    {
                        result = RemoveAnyTracking(trackingEntry, position, false);
                    }
                }
                else
                {
                    releaseInstallationSequence.RemoveAt(position);
                }
            }
            return result;
        }

        /// <summary>
        /// Removes entries newest first from a copy of the sequence, so each removal hits the last
        /// position and the list being walked is never changed. Example: [A, B, C] removes C, then
        /// B, then A. Results are AND-ed, so one failure gives false, but the loop still tries the
        /// rest.
        /// </summary>
        public bool TryRemoveAllTrackingEntries()
        {
            bool result = true;
            // IsEmpty takes the lock itself; the condition is checked again once the lock is held
            // here.
            if (IsEmpty)
            {
                return result;
            }

            lock (syncRoot)
            {
                if (null == releaseInstallationSequence || releaseInstallationSequence.Count == 0)
                {
                    return result;
                }

                List<Guid> reverseList = new List<Guid>(releaseInstallationSequence);
                reverseList.Reverse();

                foreach (var key in reverseList)
                {
                    result &= TryRemoveTracking(key, TrackingType.Any);
                }
            }
            return result;
        }

        /// <summary>
        /// Removes all tracking after the release id that was removed and restore the file.
        /// </summary>
        /// <param name="releaseIdRemoved">The release id to be removed.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool TryRestoreFile(Guid releaseIdRemoved)
        {
            // With restoreFile true, the backup of the entry that becomes last is moved back over
            // the file, but only on the paths that end in RemoveLastTracking.
            return RemoveOrRestoreFile(releaseIdRemoved, true);
        }

        /// <summary>
        /// Removes all tracking after the release id that was removed and do not restore the file.
        /// </summary>
        /// <param name="releaseIdRemoved">The release id to be removed.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool TryRemoveFile(Guid releaseIdRemoved)
        {
            // Drops the entry and the bookkeeping linked to it, but leaves the file on disk
            // untouched.
            return RemoveOrRestoreFile(releaseIdRemoved, false);
        }
        #endregion Public methods.

        #region Private Methods.

        /// <summary>
        /// The same position dispatch as TryRemoveTracking, without the type filter, passing
        /// restoreFile down. Example: removing R2 from [R1, U, R2] with restore goes to
        /// RemoveLastTracking, which moves U's backup over the file.
        /// </summary>
        private bool RemoveOrRestoreFile(Guid releaseIdRemoved, bool restoreFile)
        {
            bool result = false;

            FileTrackingEntry trackingEntry = null;
            int position = 0;

            if (null == releaseInstallationSequence || releaseInstallationSequence.Count == 0)
            {
                return result;
            }

            lock (syncRoot)
            {
                if (releaseIdRemoved == Guid.Empty ||
                    false == releaseInstallationSequence.Contains(releaseIdRemoved))
                {
                    return result;
                }

                position = releaseInstallationSequence.IndexOf(releaseIdRemoved);

                if (position < 0)
                {
                    return result;
                }

                if (tracking.ContainsKey(releaseIdRemoved))
                {
                    trackingEntry = tracking[releaseIdRemoved];

                    if (position == 0)
                    {
                        result = RemoveFirstTracking(trackingEntry, restoreFile);
                    }
                    else if (position == releaseInstallationSequence.Count - 1)
                    {
                        result = RemoveLastTracking(trackingEntry, restoreFile);
                    }
                    else
                    {
                        result = RemoveAnyTracking(trackingEntry, position, restoreFile);
                    }
                }
                else
                {
                    releaseInstallationSequence.RemoveAt(position);
                }
            }
            return result;
        }

        private void Init()
        {
            // The stored Version replaces this value when the instance comes from JSON.
            this.Version = SOFTWARE_VERSION;

            this.syncRoot = new object();

            CollectionNullChecks();
            EnvironmentFileName = string.Empty;
            EnvironmentPathToFile = string.Empty;
            this.InitialDate = DateTime.Now;
        }

        private void SetRuntimeState(string environment, IRelease currentRelease, string trackedFileName, bool continueIfTrackedFileNotFount = true)
        {
            // Must run before any method that builds paths from EnvironmentPathToFile or
            // EnvironmentFileName; without it those stay empty and the file checks return false.
            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            if (currentRelease == null)
            {
                throw new ArgumentNullException("package");
            }

            this._environment = environment;

            this.Release = currentRelease;

            string fullEnvName = string.Empty;
            // Same NDI-component rule as the static helpers, so runtime paths match what Load and
            // TrackerExists computed.
            if (this.Release.Family != null && this.Release.Family.IsNDIComponent())
            {
                fullEnvName = Utils.TokenReplacement(this.Release.InstallDirectory, Utils.NDIInstallDirToken, Utils.NDIEntryAssemblyLocation);
            }
            else
            {
                fullEnvName = environment;
            }

            this._trackedFullPath = GetTrackedFullFilePath(fullEnvName, currentRelease, trackedFileName);

            this._trackerFullPath = GetTrackerFullFilePath(fullEnvName, currentRelease, trackedFileName);

            string parentDir = Path.GetDirectoryName(_trackedFullPath);
            this.EnvironmentFileName = Path.GetFileName(_trackedFullPath);
            this.EnvironmentPathToFile = parentDir;

            // Throws only when the tracker is missing and the caller asked not to continue.
            if (!File.Exists(_trackerFullPath) && !continueIfTrackedFileNotFount)
            {
                throw new FileNotFoundException(_trackerFullPath);
            }

            // The hidden .ndi folder holds both the tracker and the backups. If it cannot be
            // created, the error is swallowed, and later copies or saves report failure instead.
            string ndiFolder = Path.Combine(parentDir, ".ndi\\");
            if (!Directory.Exists(ndiFolder))
            {
                try
                {
                    // The attributes are set on the folder just created, which marks it hidden.
                    Directory.CreateDirectory(ndiFolder).Attributes = FileAttributes.Hidden | FileAttributes.Directory;
                }
                catch (System.IO.IOException)
                {
                    // Ignore: Directory already existed.
                }
                catch (System.UnauthorizedAccessException)
                {
                    // Ignore: the folder could not be created.
                }
            }
        }

        /// <summary>
        /// Scans forward from startPosition + 1 and collects every entry that is not a
        /// ReleaseInstallation into userContentTracking, stopping at the first ReleaseInstallation
        /// entry, which it returns. Returns null if there is none. Ids missing from the dictionary
        /// are skipped. Example: in [R1, U, R2], starting at 0 collects U and returns R2.
        /// </summary>
        private FileTrackingEntry FindNextTrackingAndUserContentInBetween(int startPosition)
        {
            int currentPosition = startPosition;
            Guid currentReleaseId;
            FileTrackingEntry previous = null;

            userContentTracking.Clear();

            // A single-entry sequence has nothing after it, so null is returned with an empty
            // list.
            if (releaseInstallationSequence.Count > 1)
            {
                while ((++currentPosition) < releaseInstallationSequence.Count)
                {
                    currentReleaseId = releaseInstallationSequence[currentPosition];
                    if (tracking.ContainsKey(currentReleaseId))
                    {
                        FileTrackingEntry current = tracking[currentReleaseId];

                        if (current.Type != TrackingType.ReleaseInstallation)
                        {
                            userContentTracking.Add(current);
                        }
                        else
                        {
                            previous = current;
                            break;
                        }
                    }
                }
            }

            return previous;
        }

        /// <summary>
        /// Moves a binary's backup over the tracked file. The move uses up the backup copy, so
        /// BackupPath is cleared on success. Returns false for an empty or unknown id, or when no
        /// backup exists.
        /// </summary>
        private bool TryRollbackBinary(Guid id)
        {
            CollectionNullChecks();

            if (id == Guid.Empty || binaries.Count == 0)
            {
                return false;
            }

            BinaryTrackingInfo rollbackEntry = null;
            if (id != Guid.Empty && binaries.ContainsKey(id))
            {
                rollbackEntry = binaries[id];
                if (rollbackEntry.HasBackup == true)
                {
                    // BackupPath holds only a file name, as set by TryCreateTrackingBackup, so it
                    // is resolved inside the .ndi folder.
                    string sourcePath = Path.Combine(this.EnvironmentPathToFile, ".ndi\\", rollbackEntry.BackupPath);
                    string destinationPath = Path.Combine(this.EnvironmentPathToFile, this.EnvironmentFileName);

                    bool result = Utils.SafeFileMove(sourcePath, destinationPath);
                    if (result)
                    {
                        rollbackEntry.BackupPath = string.Empty;
                    }

                    return result;
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes the binary's backup file and then its record. If the delete fails, it returns
        /// false and keeps the record. An id that is not present counts as already removed and
        /// returns true; an empty id or an empty dictionary returns false.
        /// </summary>
        private bool TryRemoveBinary(Guid id)
        {
            CollectionNullChecks();

            if (id == Guid.Empty || binaries.Count == 0)
            {
                return false;
            }

            BinaryTrackingInfo removedEntry = null;
            if (id != Guid.Empty && binaries.ContainsKey(id))
            {
                removedEntry = binaries[id];

                if (removedEntry.HasBackup)
                {
                    if (!Utils.SafeFileDelete(Path.Combine(this.EnvironmentPathToFile, ".ndi\\", removedEntry.BackupPath)))
                    {
                        return false;
                    }
                }
                binaries.Remove(id);
                removedEntry = null;
            }

            return true;
        }

        /// <summary>
        /// Copies the tracked file to ".ndi\&lt;binary id without dashes&gt;.ndi". For example, id
        /// 0f8fad5b-d9cb-469f-a165-70867728950e gives 0f8fad5bd9cb469fa16570867728950e.ndi. If that
        /// file exists and overwrite is false, it returns true without copying and without setting
        /// BackupPath. A failed copy, such as when the tracked file is absent, returns false and
        /// leaves BackupPath as it was.
        /// </summary>
        private bool TryCreateTrackingBackup(BinaryTrackingInfo info, bool overwrite = false)
        {
            string backupFileName = info.Id.ToString().Replace("-", "") + ".ndi";
            string destinationPath = Path.Combine(this.EnvironmentPathToFile, this.EnvironmentFileName);
            string backupPath = Path.Combine(this.EnvironmentPathToFile, ".ndi\\", backupFileName);

            if (File.Exists(backupPath) && !overwrite)
            {
                return true;
            }
            else
            {
                if (!Utils.SafeFileCopy(destinationPath, backupPath, overwrite))
                {
                    return false;
                }
                else
                {
                    // Only the file name is stored, so the tracker keeps working if the
                    // environment's absolute path changes.
                    info.BackupPath = backupFileName;
                }
            }

            return true;
        }

        /// <summary>
        /// Creates a binary record with a random id and a UTC timestamp and returns its id. When
        /// withBackup is set, the record is registered whether or not the backup copy succeeded.
        /// </summary>
        private Guid AddNewBinary(string signature, bool withBackup = false)
        {
            CollectionNullChecks();

            Guid binaryId = Guid.NewGuid();
            BinaryTrackingInfo entry = new BinaryTrackingInfo();
            entry.Id = binaryId;
            entry.DateRecorded = DateTime.UtcNow;
            entry.PackageExpectedSignature = signature;

            if (withBackup)
            {
                TryCreateTrackingBackup(entry);
            }

            binaries.Add(binaryId, entry);

            return binaryId;
        }

        /// <summary>
        /// Removes by the entry's PackageId, which is the key TryAddPackageTracking used.
        /// </summary>
        private void RemoveTrackingEntryFromDictionary(FileTrackingEntry entry)
        {
            if (null == entry || null == tracking || tracking.Count == 0)
            {
                return;
            }

            if (tracking.ContainsKey(entry.PackageId))
            {
                tracking.Remove(entry.PackageId);
            }
        }

        /// <summary>
        /// Scans from the end and removes only the last occurrence of the id. Example: [A, B, A]
        /// becomes [A, B].
        /// </summary>
        private void RemoveReleaseIdFromInstallSequence(Guid releaseId)
        {
            if (releaseId == Guid.Empty)
            {
                return;
            }

            if (releaseInstallationSequence.Contains(releaseId))
            {
                for (int position = releaseInstallationSequence.Count - 1; position >= 0; --position)
                {
                    if (releaseInstallationSequence[position].Equals(releaseId))
                    {
                        releaseInstallationSequence.RemoveAt(position);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for a null entry; otherwise removes by its PackageId.
        /// </summary>
        private void RemoveReleaseIdFromInstallSequence(FileTrackingEntry entry)
        {
            if (null == entry)
            {
                return;
            }

            RemoveReleaseIdFromInstallSequence(entry.PackageId);
        }

        /// <summary>
        /// The first entry uses the general path with position 0.
        /// </summary>
        private bool RemoveFirstTracking(FileTrackingEntry entry, bool restoreFile)
        {
            return RemoveAnyTracking(entry, 0, restoreFile);
        }

        /// <summary>
        /// Removes the entry, its binary and its id. If entries remain and restoreFile is set, it
        /// rolls back the binary of the new last entry. The result is true when nothing remains, or
        /// when restore is off and the new last id has an entry. With restore on, the result is
        /// whatever the rollback returns.
        /// </summary>
        private bool RemoveLastTracking(FileTrackingEntry entry, bool restoreFile)
        {
            bool result = false;

            if (tracking == null || tracking.Count == 0)
            {
                return result;
            }

            FileTrackingEntry removedEntry;
            removedEntry = entry;

            RemoveTrackingEntryFromDictionary(removedEntry);
            TryRemoveBinary(removedEntry.BinaryId);
            RemoveReleaseIdFromInstallSequence(removedEntry);

            removedEntry = null;

            // With no entries left, true is returned and nothing is restored, even if restoreFile
            // is set.
            if (tracking.Count == 0)
            {
                result = true;
            }
            else
            {
                if (releaseInstallationSequence.Count > 0)
                {
                    Guid currentId = releaseInstallationSequence.Last();
                    FileTrackingEntry current = null;
                    if (tracking.ContainsKey(currentId))
                    {
                        current = tracking[currentId];
                        if (restoreFile)
                        {
                            // Example: after removing R2 from [R1, U, R2], U is last and its
                            // backup, holding the user's content, is moved over the file.
                            result = TryRollbackBinary(current.BinaryId);
                        }
                        else
                        {
                            result = true;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Removes an entry that may have later ones. The UserContent and Backup entries between it
        /// and the next ReleaseInstallation are removed with their backups. When such a later
        /// install exists, only the bookkeeping is removed and the file is left alone. Otherwise
        /// the work goes to RemoveLastTracking, which can restore the file.
        /// </summary>
        private bool RemoveAnyTracking(FileTrackingEntry entryList, int installPosition, bool restoreFile)
        {
            bool result = false;

            if (null == entryList)
            {
                return result;
            }

            Guid currentId;
            FileTrackingEntry previous = null;

            currentId = releaseInstallationSequence[installPosition];

            // Despite its name, previous receives the first later ReleaseInstallation entry, or
            // null.
            previous = FindNextTrackingAndUserContentInBetween(installPosition);

            // Entries in between are removed from all three collections before the target, so the
            // target then sits directly before that later install, or at the end.
            if (null != userContentTracking && userContentTracking.Count > 0)
            {
                foreach (var userContent in userContentTracking)
                {
                    if (null != userContent)
                    {
                        RemoveTrackingEntryFromDictionary(userContent);
                        TryRemoveBinary(userContent.BinaryId);
                        RemoveReleaseIdFromInstallSequence(userContent);
                    }
                }
            }

            // Example: removing R1 from [R1, U, R2] drops U and R1 and leaves [R2], with no file
            // change, since R2's content is still what the file should hold.
            if (previous != null)
            {
                RemoveTrackingEntryFromDictionary(entryList);
                TryRemoveBinary(entryList.BinaryId);
                RemoveReleaseIdFromInstallSequence(entryList);

                entryList = null;

                result = true;
            }
            else
            {
                // The entry is the last one: Don't try to find anything else, just remove it.
                result = RemoveLastTracking(entryList, restoreFile);
            }

            return result;
        }

        /// <summary>
        /// Recreates any collection that is null, which can happen when the JSON stored null for
        /// it. Most methods call this before touching the collections. It takes syncRoot, which is
        /// re-entrant when a caller already holds it.
        /// </summary>
        private void CollectionNullChecks()
        {
            lock (syncRoot)
            {
                if (null == binaries)
                {
                    binaries = new Dictionary<Guid, BinaryTrackingInfo>();
                }

                if (null == tracking)
                {
                    tracking = new Dictionary<Guid, FileTrackingEntry>();
                }

                if (null == releaseInstallationSequence)
                {
                    releaseInstallationSequence = new List<Guid>();
                }
            }
        }

        private string GetTrackedFileSignatureInEnvironment()
        {
            // FileRecord computes the signature of the file on disk; callers compare it to stored
            // signatures ignoring case.
            FileRecord file = new FileRecord(Path.Combine(this.EnvironmentPathToFile, this.EnvironmentFileName));
            return file.CalculatedSignature;
        }

        private bool TrackedFileExists()
        {
            // Returns false until SetRuntimeState has filled in both path parts.
            if (string.IsNullOrWhiteSpace(this.EnvironmentPathToFile) ||
                string.IsNullOrWhiteSpace(this.EnvironmentFileName))
            {
                return false;
            }

            if (File.Exists(Path.Combine(this.EnvironmentPathToFile, this.EnvironmentFileName)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called when a new entry follows prev. If the new entry is a ReleaseInstallation and the
        /// file on disk differs from prev's expected signature, that content is first recorded
        /// through CreateOrUpdateNonInstallationPreviousTransaction. prev's binary then gets a
        /// backup of the current file if it has none yet.
        /// </summary>
        private void UpdatePrevTrackingLastBinary(FileTrackingEntry prev, FileTrackingEntry curr, string fileSignature)
        {
            if (null == prev || null == curr)
            {
                return;
            }

            Guid binaryId = prev.BinaryId;
            BinaryTrackingInfo binaryPointerToUpdate = null;

            if (binaries.ContainsKey(binaryId))
            {
                binaryPointerToUpdate = binaries[binaryId];
                if (null != binaryPointerToUpdate)
                {
                    // The check applies only when a release install follows and the file exists;
                    // UserContent entries added here skip it, so the recursion stops after one
                    // level.
                    if (curr.Type == TrackingType.ReleaseInstallation && this.TrackedFileExists() == true)
                    {
                        string fileSignatureinHDD = GetTrackedFileSignatureInEnvironment();
                        if (fileSignatureinHDD.Equals(fileSignature, StringComparison.InvariantCultureIgnoreCase) == false)
                        {
                            CreateOrUpdateNonInstallationPreviousTransaction(ref prev, ref curr, fileSignatureinHDD);
                        }
                    }

                    // This also Creates the backup.
                    TryCreateTrackingBackup(binaryPointerToUpdate);
                }
            }
        }

        /// <summary>
        /// Records content on disk that does not match prev. After a ReleaseInstallation or Backup
        /// entry, a new UserContent entry is added through a recursive TryAddPackageTracking, with
        /// a backup, and prev is repointed to it; since prev is a ref, only the caller's variable
        /// changes. After a UserContent entry, that entry's binary is replaced with one that backs
        /// up the latest content.
        /// </summary>
        private void CreateOrUpdateNonInstallationPreviousTransaction(ref FileTrackingEntry prev, ref FileTrackingEntry curr, string fileSignatureinHDD)
        {
            if (null == prev || null == curr)
            {
                return;
            }

            switch (prev.Type)
            {
                case TrackingType.ReleaseInstallation:
                case TrackingType.Backup:
                    // Create a tracking entry of type UserContent.
                    Guid userContentId = Guid.NewGuid();
                    TryAddPackageTracking(TrackingType.UserContent, userContentId, fileSignatureinHDD);

                    int position = 0;
                    // The recursive add just appended the UserContent id, so the last position
                    // holds it.
                    if (releaseInstallationSequence.Count > 0)
                    {
                        position = releaseInstallationSequence.Count - 1;
                    }

                    Guid lastId = releaseInstallationSequence[position];
                    if (tracking.ContainsKey(lastId))
                    {
                        prev = tracking[lastId];
                    }
                    break;

                case TrackingType.UserContent:
                    // Update the binary to point to a new package.
                    if (prev.BinaryId != Guid.Empty && binaries.ContainsKey(prev.BinaryId))
                    {
                        // The old backup is deleted before the new binary is made, so only the
                        // latest edited content is kept for this entry.
                        TryRemoveBinary(prev.BinaryId);
                    }
                    prev.BinaryId = AddNewBinary(fileSignatureinHDD, true);
                    break;

                default:
                    // Should not be any other tracking type.
                    break;
            }
        }
        #endregion Private Methods.
    }
}
