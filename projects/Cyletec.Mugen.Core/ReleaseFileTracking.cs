/*
 * Keeps a per-file history of which releases wrote a tracked file in an installation environment.
 * The history is stored as an indented JSON .ndi tracker, with .bak copies of earlier file
 * contents kept beside it. Load or Deserialize builds an instance, and SetRuntimeState resolves
 * the tracked-file and tracker paths. TryAddPackageTracking then appends entries and backs up the
 * file on disk before it is superseded, while the removal methods drop entries and can move a
 * backup back over the file. The ordered ReleaseInstallationSequence, the Tracking dictionary
 * keyed by release id and the Binaries dictionary keyed by binary id must stay consistent, and
 * nothing reaches disk until Save is called.
 */
using Cyletec.DevInterface.DirScanner;
using Cyletec.NDI.Common;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Unity;
using System.Security;


namespace Cyletec.Mugen
{
	/// <summary>
	/// Each instance describes one tracked file. Its JSON form is the public properties that are
	/// not marked JsonIgnore, and Newtonsoft rebuilds it through the public parameterless
	/// constructor.
	/// </summary>
	public class ReleaseFileTracking
	{
		/// <summary>
		/// Init stamps this into Version on every construction. When JSON containing a Version is
		/// deserialized, the setter runs afterwards and replaces it with the stored value.
		/// </summary>
		public const string SOFTWARE_VERSION = "2.0.0";

		#region private fields

		/// <summary>
		/// Location of the .ndi tracker JSON; backups are written as .bak files in the same
		/// directory. It is set only by SetRuntimeState.
		/// </summary>
		private string _trackerFullPath = string.Empty;
		/// <summary>
		/// Resolved path of the tracked file in the environment. Like the tracker path, it is
		/// private, so it is not serialized and is recomputed by SetRuntimeState after loading.
		/// </summary>
		private string _trackedFullPath = string.Empty;

		#endregion

		#region Private properties
		/// <summary>
		/// Created in Init before anything locks on it. Monitor locks are reentrant, which lets the
		/// nested TryAddPackageTracking and TryRemoveTracking calls re-enter it on the same thread.
		/// </summary>
		private object syncRoot;

		/// <summary>
		/// Scratch list that FindNextTrackingAndUserContentInBetween fills with the
		/// non-installation entries found after a position, and that RemoveAnyTracking reads right
		/// after. It is cleared on each scan, so its contents are only meaningful within that call.
		/// </summary>
		private List<FileTrackingEntry> userContentTracking = new List<FileTrackingEntry>();

		private IEnvironmentInfo _envInfo;

		/// <summary>
		/// Release ids in the order they were tracked. The last element is the newest writer of the
		/// file, and each id is expected to have a matching key in tracking.
		/// </summary>
		private List<Guid> releaseInstallationSequence;
		private Dictionary<Guid, FileTrackingEntry> tracking;
		/// <summary>
		/// Binary records keyed by their own generated id. A FileTrackingEntry points at one
		/// through BinaryId, and a record's .bak file name is derived from that id.
		/// </summary>
		private Dictionary<Guid, BinaryTrackingInfo> binaries;

		/// <summary>
		/// Directory part of _trackedFullPath. It is paired with EnvironmentFileName to rebuild the
		/// tracked file path for signatures, backups and rollbacks.
		/// </summary>
		private string EnvironmentPathToFile { get; set; }

		/// <summary>
		/// Overwritten by each backup helper with the id-based .bak name; it carries no state from
		/// one call to the next.
		/// </summary>
		private string BackupFileName { get; set; }

		#endregion

		#region Static methods

		/// <summary>
		/// Newtonsoft fills the public properties, then SetRuntimeState recomputes the paths and
		/// Release, which the JSON does not carry. Any exception, including a null release or
		/// invalid JSON, is logged together with the full JSON text, and null is returned instead.
		/// </summary>
		public static ReleaseFileTracking Deserialize(string json, IEnvironmentInfo envInfo, IRelease currentRelease, string trackedFile)
		{
			ReleaseFileTracking tracker = null;
			try
			{
				tracker = JsonConvert.DeserializeObject<ReleaseFileTracking>(json);
				tracker.SetRuntimeState(envInfo, currentRelease, trackedFile, true);
			}
			catch (Exception ex)
			{
				Logger.Instance.Log(new FileRecoveryException(string.Format("Unable to deserialize JSON string:\n{0}\n{1}", json, ex.ToString())), true);
			}
			return tracker;
		}

		/// <summary>
		/// Returns null for an empty name, a missing file or a failed read. Otherwise it returns
		/// whatever Deserialize returns, which may also be null.
		/// </summary>
		public static ReleaseFileTracking DeserializeFromFile(string fileName, IEnvironmentInfo envInfo, IRelease currentRelease, string trackedFile)
		{
			if (String.IsNullOrEmpty(fileName) || !File.Exists(fileName))
			{
				return null;
			}
			string contents = string.Empty;
			if (FileSystemUtils.TryReadTextFile(fileName, out contents, 3))
			{
				return Deserialize(contents, envInfo, currentRelease, trackedFile);
			}
			return null;
		}

		/// <summary>
		/// Builds the tracker path under the environment's tracking folder by making the tracked
		/// path relative to the installation path. Example: installation path C:\Env and tracked
		/// name C:/Env/bin/app.dll normalize to C:\Env\bin\app.dll. Stripping C:\Env\ leaves
		/// directory bin, giving &lt;tracking folder&gt;\bin\app.dll.ndi before SanitizeLongPaths
		/// is applied.
		/// </summary>
		public static string GetTrackerFullFilePath(IEnvironmentInfo envInfo, IRelease release, string trackedFileName)
		{
			string relativeDir = Path.GetDirectoryName(trackedFileName.Replace("/", "\\").Replace("\\\\", "\\").Replace("{release-installdir}", release.InstallDirectory).Replace(envInfo.GetInstallationPath().Replace("/", "\\") + "\\", ""));
			// A relative directory equal to .\\ gets the release id appended, which places the
			// tracker in a subfolder named after the release.
			if (relativeDir.Equals(".\\"))
			{
				relativeDir = relativeDir + "\\" + release.Id.ToString();
			}
			return Utils.SanitizeLongPaths(Path.Combine(Utils.NDIInstallationTrackingEnvironmentFolder(envInfo.Id), relativeDir, Path.GetFileName(trackedFileName) + ".ndi"));
		}

		/// <summary>
		/// Expands Mugen tokens and Windows environment variables in the tracked name against
		/// fullEnvName, then strips quotes. It also turns forward slashes into backslashes and
		/// removes \.\ segments.
		/// </summary>
		public static string GetTrackedFullFilePath(string fullEnvName, IRelease release, string trackedFileName)
		{
			return Utils.StripQuotes(CommandExpander.ExpandMugenTokensAndWindowsEnvironment(fullEnvName, release, trackedFileName)).Replace("/", "\\").Replace("\\.\\", "\\");
		}

		public static string Serialize(ReleaseFileTracking instance, Formatting formatting)
		{
			return JsonConvert.SerializeObject(instance, formatting);
		}

		/// <summary>
		/// Checks only for the .ndi tracker file, using GetTrackerFullFilePath. Unlike Load, it has
		/// no separate path rule for global releases.
		/// </summary>
		public static bool TrackerExists(IEnvironmentInfo envInfo, IRelease currentRelease, string trackedFileName)
		{
			if (String.IsNullOrEmpty(trackedFileName))
			{
				throw new ArgumentNullException("trackedFileName");
			}
			if (envInfo == null)
			{
				throw new ArgumentNullException("environment");
			}
			if (currentRelease == null)
			{
				throw new ArgumentNullException("currentRelease");
			}
			return File.Exists(GetTrackerFullFilePath(envInfo, currentRelease, trackedFileName));
		}

		/// <summary>
		/// Looks for the tracked file itself. NDI component releases resolve it against their own
		/// install directory, with the NDI install-dir token replaced by the entry assembly
		/// location; all other releases resolve it against the given environment path.
		/// </summary>
		public static bool TrackedFileExists(string environment, IRelease currentRelease, string trackedFileName)
		{
			if (String.IsNullOrEmpty(trackedFileName))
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
			string installPath = string.Empty;
			if (currentRelease.Family != null && currentRelease.Family.IsNDIComponent())
			{
				installPath = Utils.TokenReplacement(currentRelease.InstallDirectory, Utils.NDIInstallDirToken, Utils.NDIEntryAssemblyLocation);
			}
			else
			{
				installPath = environment;
			}
			return File.Exists(GetTrackedFullFilePath(installPath, currentRelease, trackedFileName));
		}

		/// <summary>
		/// Resolves both paths, then loads the existing tracker or starts an empty one. With
		/// createIfNotFound false, a missing tracked file throws FileRecoveryException before the
		/// tracker is read.
		/// </summary>
		public static ReleaseFileTracking Load(IEnvironmentInfo envInfo, IRelease currentRelease, string trackedFileName, bool createIfNotFound = true)
		{
			if (String.IsNullOrEmpty(trackedFileName))
			{
				throw new ArgumentNullException("trackedFileName");
			}
			if (currentRelease == null)
			{
				throw new ArgumentNullException("currentRelease");
			}
			string environment;
			string trackedFullPath;
			string trackerFullPath;
			// Global releases use their install directory as the environment. The tracked path
			// only has {release-installdir} replaced, and the tracker sits in the parent of the
			// install directory: install directory D:\Tools\Pkg and file app.dll give
			// D:\Tools\app.dll.ndi.
			if (currentRelease.IsGlobal)
			{
				environment = currentRelease.InstallDirectory;
				trackedFullPath = trackedFileName.Replace("{release-installdir}", currentRelease.InstallDirectory).Replace("/", "\\");
				trackerFullPath = Path.Combine(Path.GetDirectoryName(environment), Path.GetFileName(trackedFileName) + ".ndi");
			}
			else
			{
				// Non-global releases follow the same rule as SetRuntimeState. NDI components
				// resolve against their own install directory, and every other release resolves
				// against the environment's installation path.
				if (currentRelease.Family != null && currentRelease.Family.IsNDIComponent())
				{
					environment = Utils.TokenReplacement(currentRelease.InstallDirectory, Utils.NDIInstallDirToken, Utils.NDIEntryAssemblyLocation);
				}
				else
				{
					environment = envInfo.GetInstallationPath();
				}
				trackedFullPath = GetTrackedFullFilePath(environment, currentRelease, trackedFileName);
				trackerFullPath = GetTrackerFullFilePath(envInfo, currentRelease, trackedFileName);
			}

			ReleaseFileTracking tracker = null;
			if (!File.Exists(trackedFullPath) && !createIfNotFound)
			{
				throw new FileRecoveryException(string.Format(Localization.Installer_TrackerDoesNotExist, trackedFullPath));
			}

			// An unreadable or invalid tracker is not fatal. Deserialize logs the problem and
			// returns null, and an empty tracker for the same file is created in its place.
			if (File.Exists(trackerFullPath))
			{
				tracker = Deserialize(File.ReadAllText(trackerFullPath, Encoding.UTF8), envInfo, currentRelease, trackedFileName);
				if (tracker == null)
				{
					tracker = new ReleaseFileTracking(envInfo, currentRelease, trackedFullPath, true);
				}
			}
			else
			{
				// A tracked file without a tracker only produces a warning. The returned tracker
				// has no entries, so a first ReleaseInstallation add will record the existing
				// content as a UserContent entry.
				if (File.Exists(trackedFullPath))
				{
					Logger.Instance.Log(string.Format("File in the HDD did not have a .ndi tracker.", trackedFileName), ErrorLevel.Warning, true);
				}
				tracker = new ReleaseFileTracking(envInfo, currentRelease, trackedFullPath, true);
			}
			return tracker;
		}

		#endregion

		#region Public methods and properties

		#region Properties for Serialization

		public string EnvironmentFileName { get; set; }

		public string Version { get; set; }

		public DateTime InitialDate { get; set; }

		public List<Guid> ReleaseInstallationSequence { get { return releaseInstallationSequence; } set { releaseInstallationSequence = value; } }

		public Dictionary<Guid, FileTrackingEntry> Tracking { get { return tracking; } set { tracking = value; } }

		public Dictionary<Guid, BinaryTrackingInfo> Binaries { get { return binaries; } set { binaries = value; } }

		#endregion

		public override string ToString()
		{
			return JsonConvert.SerializeObject(this, Formatting.Indented);
		}

		/// <summary>
		/// Writes the indented JSON to the tracker path and logs a FileRecoveryException on failure
		/// instead of throwing. Backup files are separate and are not written here.
		/// </summary>
		public bool Save()
		{
			bool saved = FileSystemUtils.TrySaveTextFile(NDITrackerFullPath, ReleaseFileTracking.Serialize(this, Formatting.Indented), 2);
			if (!saved)
			{
				Logger.Instance.Log(new FileRecoveryException("Unable to save NDITracker " + NDITrackerFullPath), true);
			}
			return saved;
		}

		/// <summary>
		/// Sets the new signature on both the release's entry and the binary it points to. The
		/// entry is changed even when its binary is missing, but true is returned only when both
		/// were found.
		/// </summary>
		public bool TryUpdateBinaryEntrySignature(Guid releaseId, string newFileSignature)
		{
			if (releaseId == Guid.Empty)
			{
				return false;
			}
			lock (syncRoot)
			{
				var success = false;
				CollectionNullChecks();
				if (Tracking.ContainsKey(releaseId))
				{
					var entry = Tracking[releaseId];
					if (entry != null)
					{
						entry.ExpectedSignature = newFileSignature;
						var sig = entry.BinaryId;
						if (Binaries.ContainsKey(sig))
						{
							Binaries[sig].PackageExpectedSignature = newFileSignature;
							success = true;
						}
					}
				}
				return success;
			}
		}

		/// <summary>
		/// Records releaseId as the newest writer of the tracked file with the given signature.
		/// Entries that are not ReleaseInstallation get a new binary with a .bak copy of the
		/// current file. Re-adding a release that is already tracked first removes its old entry,
		/// binary and sequence position, and then appends it at the end.
		/// </summary>
		public bool TryAddPackageTracking(TrackingType type, Guid releaseId, string fileSignature)
		{
			if (releaseId == Guid.Empty)
			{
				return false;
			}
			lock (syncRoot)
			{
				CollectionNullChecks();
				FileTrackingEntry entry = null;

				// Captured before the first-install branch below. When that branch adds a
				// UserContent entry through the nested call, this value stays 0, so the
				// previous-entry step further down is skipped for this release.
				var installCount = releaseInstallationSequence.Count;

				if (!tracking.ContainsKey(releaseId))
				{
					// Handles a first ReleaseInstallation into an empty tracker while the file
					// already exists. The existing content is kept as a UserContent entry under a
					// fresh id, with its own backup, placed ahead of the release in the sequence.
					if ((installCount == 0) && TrackedFileExists() && type == TrackingType.ReleaseInstallation)
					{
						var id = Guid.NewGuid();
						string sigInEnv = GetTrackedFileSignatureInEnvironment();
						TryAddPackageTracking(TrackingType.UserContent, id, sigInEnv);
					}

					entry = new FileTrackingEntry();
				}
				else
				{
					// A key in tracking alongside an empty sequence means the two structures
					// disagree. The raw tracker JSON is logged as critical, and
					// FileRecoveryException is thrown.
					if(installCount == 0)
					{
						string contents = string.Empty;
						if(FileSystemUtils.TryReadTextFile(NDITrackerFullPath, out contents, 3))
						{
							Logger.Instance.Log("\n======================\nTracker corrupted:\n======================\n" + contents + "\n======================\n", ErrorLevel.Critical,true);
						}
						
						throw new FileRecoveryException(string.Format(Localization.Installer_TrackerFileCorrupted, releaseId));
					}

					// When the release being re-added is not last, its successor still needs
					// content to fall back on. If the successor's binary has no backup, it gets a
					// fresh backup of the file on disk; when the file is absent, it takes over
					// this release's binary, which is then kept instead of deleted.
					var idIndex = releaseInstallationSequence.FindIndex(g => g == releaseId );
					var removalIsFollowedByUserContent = false;
					if (idIndex >= 0 && idIndex < (installCount - 1))
					{
						var idNext = releaseInstallationSequence.ElementAt(idIndex + 1);
						var entryNext = tracking[idNext];
						if (!binaries[entryNext.BinaryId].HasBackup)
						{
							if(TrackedFileExists())
							{
								TryRemoveBinary(entryNext.BinaryId);
								entryNext.BinaryId = AddNewBinary(GetTrackedFileSignatureInEnvironment(), true);
							}
							else
							{
								removalIsFollowedByUserContent = true;
								entryNext.BinaryId = tracking[releaseId].BinaryId;
							}
						}
					}
					// The same entry object is reused. It leaves the dictionary, loses its old
					// binary and its sequence position, and is re-added at the end below;
					// installCount is refreshed for the shorter sequence.
					entry = tracking[releaseId];
					RemoveTrackingEntryFromDictionary(entry);
					if (!removalIsFollowedByUserContent)
					{
						TryRemoveBinary(entry.BinaryId);
					}
					RemoveReleaseIdFromInstallSequence(entry);
					installCount = releaseInstallationSequence.Count;
				}

				// Only ReleaseInstallation entries skip the backup, so UserContent and Backup
				// entries snapshot the file as it is on disk now.
				var toBackup = false;
				if (type != TrackingType.ReleaseInstallation)
				{
					toBackup = true;
				}

				entry.PackageId = releaseId;
				entry.Type = type;
				//
				//  PackageExpectedSignature is the signature of the package binary/file when installed.
				//
				entry.ExpectedSignature = fileSignature;

				entry.BinaryId = AddNewBinary(fileSignature, toBackup);

				// Example: sequence [A] with A installed, the user edits the file, then release B
				// is added. The disk no longer matches A's signature, so a UserContent entry U
				// with a backup of the edited file is appended first. A's binary gets a backup if
				// it has none, and B ends up last: [A, U, B].
				if (installCount > 0)
				{
					FileTrackingEntry prevEntry = null;

					var id = releaseInstallationSequence.Last();
					if (tracking.ContainsKey(id))
					{
						prevEntry = tracking[id];
					}
					else
					{
						return false;
					}

					if (prevEntry != null)
					{
						UpdatePrevTrackingLastBinary(prevEntry, entry, prevEntry.ExpectedSignature);
					}
				}

				// Adding to the dictionary and to the sequence together keeps every sequence id
				// matched by a tracking key.
				tracking.Add(releaseId, entry);
				releaseInstallationSequence.Add(releaseId);

				return true;
			}
		}

		/// <summary>
		/// Removes a release's entry without touching the tracked file, because restoreFile is
		/// false. A type mismatch counts as success and leaves the entry in place. An unknown or
		/// empty id returns false, and an id present in the sequence but missing from tracking is
		/// only dropped from the sequence.
		/// </summary>
		public bool TryRemoveTracking(Guid releaseId, TrackingType type)
		{
			var success = false;
			FileTrackingEntry entry = null;
			var installPosition = 0;
			if (releaseInstallationSequence == null || releaseInstallationSequence.Count == 0)
			{
				return success;
			}

			lock (syncRoot)
			{
				if (releaseId == Guid.Empty || !releaseInstallationSequence.Contains(releaseId))
				{
					return success;
				}
				installPosition = releaseInstallationSequence.IndexOf(releaseId);
				if (installPosition < 0)
				{
					return success;
				}

				if (tracking.ContainsKey(releaseId))
				{
					entry = tracking[releaseId];
					if (type != TrackingType.Any && entry.Type != type)
					{
						return true;
					}
					// Position picks the strategy, and a single entry counts as first. First and
					// middle entries go through RemoveAnyTracking, which also clears the
					// UserContent and Backup entries before the next installation; the last entry
					// goes through RemoveLastTracking.
					if (installPosition == 0)
					{
						success = RemoveFirstTracking(entry, false);
					}
					else if (installPosition == (releaseInstallationSequence.Count - 1))
					{
						success = RemoveLastTracking(entry, false);
					}
					else
					{
						success = RemoveAnyTracking(entry, installPosition, false);
					}
				}
				else
				{
					releaseInstallationSequence.RemoveAt(installPosition);
				}
			}

			return success;
		}

		/// <summary>
		/// Removes entries from newest to oldest, so each call removes the current last entry, and
		/// the file is never restored. Returns true only if every call reported success.
		/// </summary>
		public bool TryRemoveAllTrackingEntries()
		{
			var success = true;
			if (IsEmpty)
			{
				return success;
			}

			lock (syncRoot)
			{
				//
				//  We need the temporary list such that it is removed in the inverse order
				//
				if (releaseInstallationSequence == null || releaseInstallationSequence.Count == 0)
				{
					return success;
				}

				// The copy is needed because each TryRemoveTracking call shrinks
				// releaseInstallationSequence, and a List cannot change while it is being
				// enumerated.
				var copyReleaseSequence = new List<Guid>(releaseInstallationSequence);
				copyReleaseSequence.Reverse();

				foreach (var release in copyReleaseSequence)
				{
					success &= TryRemoveTracking(release, TrackingType.Any);
				}
			}

			return success;
		}

		/// <summary>
		/// With restoreFile true, removing the newest entry moves the backup of the entry that
		/// becomes last back over the tracked file. Removing an entry that is followed by a later
		/// ReleaseInstallation never touches the file.
		/// </summary>
		public bool TryRestoreFile(Guid releaseIdRemoved)
		{
			return RemoveOrRestoreFile(releaseIdRemoved, true);
		}

		public bool TryRemoveFile(Guid releaseIdRemoved)
		{
			return RemoveOrRestoreFile(releaseIdRemoved, false);
		}

		/// <summary>
		/// Uses the same dispatch as TryRemoveTracking but has no type filter.
		/// </summary>
		private bool RemoveOrRestoreFile(Guid releaseIdRemoved, bool restoreFile)
		{
			bool success = false;
			FileTrackingEntry entry = null;
			var installPosition = 0;
			if (releaseInstallationSequence == null || releaseInstallationSequence.Count == 0)
			{
				return success;
			}
			lock (syncRoot)
			{
				if (releaseIdRemoved == Guid.Empty || !releaseInstallationSequence.Contains(releaseIdRemoved))
				{
					return success;
				}
				installPosition = releaseInstallationSequence.IndexOf(releaseIdRemoved);
				if (installPosition < 0)
				{
					return success;
				}

				if (tracking.ContainsKey(releaseIdRemoved))
				{
					entry = tracking[releaseIdRemoved];
					if (installPosition == 0)
					{
						success = RemoveFirstTracking(entry, restoreFile);
					}
					else if (installPosition == (releaseInstallationSequence.Count - 1))
					{
						success = RemoveLastTracking(entry, restoreFile);
					}
					else
					{
						success = RemoveAnyTracking(entry, installPosition, restoreFile);
					}
				}
				else
				{
					releaseInstallationSequence.RemoveAt(installPosition);
				}
			}

			return success;
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Newtonsoft uses this constructor when deserializing. It only sets defaults, so the paths
		/// stay empty until SetRuntimeState runs.
		/// </summary>
		public ReleaseFileTracking()
		{
			Init();
		}

		/// <summary>
		/// Builds an empty tracker for a tracked file name and resolves its paths. With
		/// continueIfTrackedFileNotFount false, it throws FileNotFoundException when the tracker
		/// file does not exist yet.
		/// </summary>
		private ReleaseFileTracking(IEnvironmentInfo envInfo, IRelease currentRelease, string trackedFileName, bool continueIfTrackedFileNotFount = true)
		{
			if (String.IsNullOrEmpty(trackedFileName))
			{
				throw new ArgumentNullException("fileName");
			}

			if (String.IsNullOrEmpty(trackedFileName))
			{
				throw new ArgumentNullException("trackedFileName");
			}
			Init();

			this.SetRuntimeState(envInfo, currentRelease, trackedFileName, continueIfTrackedFileNotFount);
		}

		#endregion

		#region Object Properties

		[JsonIgnore]
		public int Count
		{
			get
			{
				lock (syncRoot)
				{
					if (releaseInstallationSequence.Any())
					{
						return releaseInstallationSequence.Count;
					}
					return 0;
				}
			}
		}

		[JsonIgnore]
		public IRelease Release { get; private set; }

		/// <summary>
		/// Reads the installation path from the environment info supplied to SetRuntimeState, so a
		/// runtime state must have been set first.
		/// </summary>
		[JsonIgnore]
		public string FullEnvironmentName { get { return _envInfo.GetInstallationPath(); ; } }

		[JsonIgnore]
		public bool IsEmpty
		{
			get
			{
				lock (syncRoot)
				{
					if (releaseInstallationSequence == null || releaseInstallationSequence.Count == 0)
					{
						return true;
					}
					return false;
				}
			}
		}

		/// <summary>
		/// The three Has properties scan Tracking for an entry of one TrackingType. They return
		/// false for an empty sequence even when the dictionary holds entries.
		/// </summary>
		[JsonIgnore]
		public bool HasReleaseInstallationTracking
		{
			get
			{
				lock (syncRoot)
				{
					if (releaseInstallationSequence == null || releaseInstallationSequence.Count == 0)
					{
						return false;
					}

					foreach (var tr in this.tracking)
					{
						if (tr.Value.Type == TrackingType.ReleaseInstallation)
						{
							return true;
						}
					}
					return false;
				}
			}
		}

		[JsonIgnore]
		public bool HasBackupTracking
		{
			get
			{
				lock (syncRoot)
				{
					if (releaseInstallationSequence == null || releaseInstallationSequence.Count == 0)
					{
						return false;
					}

					foreach (var tr in this.tracking)
					{
						if (tr.Value.Type == TrackingType.Backup)
						{
							return true;
						}
					}
					return false;
				}
			}
		}

		[JsonIgnore]
		public bool HasUserContentTracking
		{
			get
			{
				lock (syncRoot)
				{
					if (releaseInstallationSequence == null || releaseInstallationSequence.Count == 0)
					{
						return false;
					}

					foreach (var tr in this.tracking)
					{
						if (tr.Value.Type == TrackingType.UserContent)
						{
							return true;
						}
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Gets the complete path to the .ndi file.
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
		/// Gets the complete path to the file to backup.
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
		/// Gets a value that indicates whether the tracker exists or not
		/// </summary>
		[JsonIgnore]
		public bool Exists { get { return File.Exists(_trackerFullPath); } }

		/// <summary>
		/// Gets a value that indicates whether the tracked file differs from the last recorded signature
		/// </summary>
		[JsonIgnore]
		public bool IsFileModifiedSinceLastInstallation
		{
			get
			{
				var isModified = false;
				// The newest entry's expected signature is read under the lock, and the file is
				// hashed and compared afterwards, outside it; the comparison ignores case. Returns
				// false when there are no entries, no expected signature or no file on disk.
				if (tracking == null || tracking.Count == 0 || releaseInstallationSequence == null || releaseInstallationSequence.Count == 0)
				{
					return isModified;
				}
				string expectedSignature = string.Empty;

				lock (syncRoot)
				{
					if (releaseInstallationSequence == null || releaseInstallationSequence.Count == 0)
					{
						return isModified;
					}
					var lastGuid = releaseInstallationSequence.Last();
					if (!tracking.ContainsKey(lastGuid))
					{
						return isModified;
					}

					var entry = tracking[lastGuid];
					if (entry == null)
					{
						return isModified;
					}
					expectedSignature = entry.ExpectedSignature;
				}

				if (String.IsNullOrEmpty(expectedSignature))
				{
					return isModified;
				}

				if (TrackedFileExists() && !GetTrackedFileSignatureInEnvironment().Equals(expectedSignature, StringComparison.InvariantCultureIgnoreCase))
				{
					isModified = true;
				}
				return isModified;
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Shared setup for both constructors. It creates syncRoot before CollectionNullChecks
		/// locks on it, and InitialDate uses local time whereas binary records use UTC.
		/// </summary>
		private void Init()
		{
			Version = SOFTWARE_VERSION;
			syncRoot = new object();
			CollectionNullChecks();
			EnvironmentFileName = string.Empty;
			EnvironmentPathToFile = string.Empty;
			BackupFileName = string.Empty;
			InitialDate = DateTime.Now;
		}

		/// <summary>
		/// Attaches the context that is only known at runtime: the release, the environment, both
		/// full paths, and the directory and name of the tracked file used by the backup, rollback
		/// and signature helpers. It also creates the tracker directory, where backups and Save
		/// write.
		/// </summary>
		private void SetRuntimeState(IEnvironmentInfo envInfo, IRelease currentRelease, string trackedFileName, bool continueIfTrackedFileNotFount = true)
		{
			if (currentRelease == null)
			{
				throw new ArgumentNullException("package");
			}
			this.Release = currentRelease;
			_envInfo = envInfo;
			string environemnt = string.Empty;
			if (currentRelease.IsGlobal)
			{
				environemnt = currentRelease.InstallDirectory;

				_trackedFullPath = trackedFileName.Replace("{release-installdir}", currentRelease.InstallDirectory).Replace("/", "\\");
				_trackerFullPath = Path.Combine(Path.GetDirectoryName(environemnt), Path.GetFileName(trackedFileName) + ".ndi");
			}
			else
			{
				// for NDI components (like the Utilities.exe which have its own install directory) in case we need to restore the old version, then 
				// we need to use the information in the .ndi tracker regarding the install directory of the NDI component
				if (Release.Family != null && Release.Family.IsNDIComponent())
				{
					environemnt = Utils.TokenReplacement(Release.InstallDirectory, Utils.NDIInstallDirToken, Utils.NDIEntryAssemblyLocation);
				}
				else
				{
					environemnt = envInfo.GetInstallationPath();
				}

				_trackedFullPath = GetTrackedFullFilePath(environemnt, currentRelease, trackedFileName);
				_trackerFullPath = GetTrackerFullFilePath(envInfo, currentRelease, trackedFileName);
			}

			EnvironmentFileName = Path.GetFileName(_trackedFullPath);
			EnvironmentPathToFile = Path.GetDirectoryName(_trackedFullPath);

			// The tracker file is required only when continueIfTrackedFileNotFount is false.
			// Otherwise its directory is created so that later writes succeed.
			if (!File.Exists(_trackerFullPath) && !continueIfTrackedFileNotFount)
			{
				throw new FileNotFoundException(_trackerFullPath);
			}
			FileSystemUtils.SafeDirectoryCreate(Path.GetDirectoryName(_trackerFullPath));
		}

		/// <summary>
		/// Walks forward from startPosition, collecting non-installation entries into
		/// userContentTracking until it reaches the first ReleaseInstallation entry, which it
		/// returns. Null means no later installation exists, and ids without a tracking key are
		/// skipped. Example: [A, U1, U2, B] scanned from 0 collects U1 and U2 and returns B.
		/// </summary>
		private FileTrackingEntry FindNextTrackingAndUserContentInBetween(int startPosition)
		{
			var index = startPosition;
			Guid nextProductId;
			FileTrackingEntry trk = null;
			userContentTracking.Clear();
			if (releaseInstallationSequence.Count > 1)
			{
				while ((++index) < releaseInstallationSequence.Count)
				{
					nextProductId = releaseInstallationSequence[index];
					if (tracking.ContainsKey(nextProductId))
					{
						var item = tracking[nextProductId];

						if (item.Type != TrackingType.ReleaseInstallation)
						{
							userContentTracking.Add(item);
						}
						else
						{
							trk = item;
							break;
						}
					}
				}
			}
			return trk;
		}

		/// <summary>
		/// Moves the binary's .bak file from the tracker directory over the tracked file, which
		/// consumes the backup. BackupPath is cleared only when the move succeeds. Returns false
		/// for an empty id, an unknown id or a binary without a backup.
		/// </summary>
		private bool TryRollbackBinary(Guid id)
		{
			CollectionNullChecks();
			if (id == Guid.Empty || binaries.Count == 0)
			{
				return false;
			}
			BinaryTrackingInfo binary = null;

			if (id != Guid.Empty && binaries.ContainsKey(id))
			{
				binary = binaries[id];

				if (binary.HasBackup)
				{
					string fullPathEnv = Path.Combine(EnvironmentPathToFile, EnvironmentFileName);
					BackupFileName = id.ToString().Replace("-", "") + ".bak";
					var success = FileSystemUtils.SafeFileMove(Path.Combine(Path.GetDirectoryName(NDITrackerFullPath), BackupFileName), fullPathEnv, 3);
					if (success)
					{
						binary.BackupPath = string.Empty;
					}
					return success;
				}
			}
			return false;
		}

		/// <summary>
		/// Drops a binary record and deletes its .bak file if it has one. A failed delete returns
		/// false and keeps the record. An id that is not present returns true, while an empty id or
		/// an empty dictionary returns false.
		/// </summary>
		private bool TryRemoveBinary(Guid id)
		{
			CollectionNullChecks();
			if (id == Guid.Empty || binaries.Count == 0)
			{
				return false;
			}
			if (id != Guid.Empty && binaries.ContainsKey(id))
			{
				if(binaries[id].HasBackup)
				{
					BackupFileName = id.ToString().Replace("-", "") + ".bak";

					if (!FileSystemUtils.SafeFileDelete(Path.Combine(Path.GetDirectoryName(NDITrackerFullPath), BackupFileName), 1))
					{
						return false;
					}
				}
				binaries.Remove(id);
			}
			return true;
		}

		/// <summary>
		/// Copies the tracked file into the tracker directory as &lt;binary id without
		/// dashes&gt;.bak and stores that name in BackupPath. A missing tracked file, or an
		/// existing backup when overwrite is false, returns true without copying or setting
		/// BackupPath. A failed copy throws FileRecoveryException.
		/// </summary>
		private bool TryCreateTrackingBackup(BinaryTrackingInfo info, bool overwrite = false)
		{

			BackupFileName = info.Id.ToString().Replace("-", "") + ".bak";
			var fileToTrack = Path.Combine(EnvironmentPathToFile, EnvironmentFileName);

			if (!File.Exists(fileToTrack))
			{
				return true;
			}

			var backupFile = Path.Combine(Path.GetDirectoryName(NDITrackerFullPath), BackupFileName);

			if (File.Exists(backupFile) && !overwrite)
			{
				return true;
			}
			if (!FileSystemUtils.SafeFileCopy(fileToTrack, backupFile, overwrite))
			{
				throw new FileRecoveryException(string.Format(Localization.Installer_UnableToBackupPackageFile, fileToTrack));
			}

			info.BackupPath = BackupFileName;

			return true;
		}

		/// <summary>
		/// Creates a binary record with a new id, the given signature and a UTC timestamp. With
		/// withBackup the current file is copied first; a missing tracked file leaves the record
		/// without a backup, but it is still added.
		/// </summary>
		private Guid AddNewBinary(string signature, bool withBackup = false)
		{
			CollectionNullChecks();
			Guid id = Guid.NewGuid();
			BinaryTrackingInfo info = new BinaryTrackingInfo();
			info.Id = id;
			info.DateRecorded = DateTime.UtcNow;
			info.PackageExpectedSignature = signature;
			if (withBackup)
			{
				TryCreateTrackingBackup(info);
			}
			binaries.Add(id, info);
			return id;
		}

		private void RemoveTrackingEntryFromDictionary(FileTrackingEntry entry)
		{
			if (entry == null || tracking == null || tracking.Count == 0)
			{
				return;
			}
			if (tracking.ContainsKey(entry.PackageId))
			{
				tracking.Remove(entry.PackageId);
			}
		}

		/// <summary>
		/// Scans from the end and removes only the last occurrence of the id, so earlier duplicates
		/// stay in the sequence.
		/// </summary>
		private void RemoveReleaseIdFromInstallSequence(Guid releaseId)
		{
			if (releaseId == Guid.Empty)
			{
				return;
			}
			if (releaseInstallationSequence.Contains(releaseId))
			{
				for (int f = releaseInstallationSequence.Count - 1; f >= 0; f-- )
				{
					if (releaseInstallationSequence[f].Equals(releaseId))
					{
						releaseInstallationSequence.RemoveAt(f);
						return;
					}
				}
			}			
		}

		private void RemoveReleaseIdFromInstallSequence(FileTrackingEntry entry)
		{
			if (entry == null)
			{
				return;
			}
			RemoveReleaseIdFromInstallSequence(entry.PackageId);

		}

		private bool RemoveFirstTracking(FileTrackingEntry entry, bool restoreFile)
		{
			return RemoveAnyTracking(entry, 0, restoreFile);
		}

		/// <summary>
		/// Removes the entry, its binary and its sequence position, then deals with the file. If no
		/// entries remain, it reports success without touching the file. Otherwise, with
		/// restoreFile, it rolls the new last entry's backup into place, and it returns false when
		/// that last id has no tracking entry.
		/// </summary>
		private bool RemoveLastTracking(FileTrackingEntry entry, bool restoreFile)
		{
			var successFile = false;
			if (tracking == null || tracking.Count == 0)
			{
				return successFile;
			}

			var toRemove = entry;

			RemoveTrackingEntryFromDictionary(toRemove);
			TryRemoveBinary(toRemove.BinaryId);
			RemoveReleaseIdFromInstallSequence(toRemove);
			toRemove = null;

			if (tracking.Count == 0)
			{
				successFile = true;
			}
			else
			{
				if (releaseInstallationSequence.Count > 0)
				{
					var lastId = releaseInstallationSequence.Last();
					FileTrackingEntry lastTracking = null;
					if (tracking.ContainsKey(lastId))
					{
						lastTracking = tracking[lastId];

						// Example: removing B from [A, U, B] with restoreFile leaves [A, U] and
						// moves U's .bak over the tracked file. Without restoreFile, the file is
						// left unchanged.
						if (restoreFile)
						{
							successFile = TryRollbackBinary(lastTracking.BinaryId);
						}
						else
						{
							successFile = true;
						}
					}
				}
			}
			return successFile;
		}

		/// <summary>
		/// Removes an entry that is not handled as the last one. The UserContent and Backup entries
		/// between it and the next installation are discarded first. If a later installation
		/// exists, this entry is dropped without touching the file. Otherwise it is now last, and
		/// RemoveLastTracking handles it: for [A, B, U], removing B discards U, then leaves [A] and
		/// restores A's backup if requested.
		/// </summary>
		private bool RemoveAnyTracking(FileTrackingEntry entryList, int installPosition, bool restoreFile)
		{
			var successFile = false;
			if (entryList == null)
			{
				return successFile;
			}

			FileTrackingEntry nextBackup = null;
			//avoid warning for unused variable
			var targetKey = releaseInstallationSequence[installPosition];

			nextBackup = FindNextTrackingAndUserContentInBetween(installPosition);

			if (userContentTracking != null && userContentTracking.Count > 0)
			{
				foreach (var p in userContentTracking)
				{
					if (p != null)
					{
						RemoveTrackingEntryFromDictionary(p);
						TryRemoveBinary(p.BinaryId);
						RemoveReleaseIdFromInstallSequence(p);
					}
				}
			}

			if (nextBackup != null)
			{
				RemoveTrackingEntryFromDictionary(entryList);
				TryRemoveBinary(entryList.BinaryId);
				RemoveReleaseIdFromInstallSequence(entryList);
				entryList = null;
				successFile = true;
			}
			else
			{
				successFile = RemoveLastTracking(entryList, restoreFile);
			}
			return successFile;
		}

		/// <summary>
		/// Recreates any collection that is null, for example after JSON that omitted it, so the
		/// other methods can index the collections directly.
		/// </summary>
		private void CollectionNullChecks()
		{
			lock (syncRoot)
			{
				if (binaries == null)
				{
					binaries = new Dictionary<Guid, BinaryTrackingInfo>();
				}
				if (tracking == null)
				{
					tracking = new Dictionary<Guid, FileTrackingEntry>();
				}
				if (releaseInstallationSequence == null)
				{
					releaseInstallationSequence = new List<Guid>();
				}
			}
		}

		/// <summary>
		/// Signature of the file currently on disk as computed by FileRecord. Recorded signatures
		/// are compared against it without regard to case.
		/// </summary>
		private string GetTrackedFileSignatureInEnvironment()
		{
			return new FileRecord(Path.Combine(EnvironmentPathToFile, EnvironmentFileName)).CalculatedSignature;
		}

		/// <summary>
		/// Returns false when the path parts are empty, as on a tracker whose runtime state was
		/// never set.
		/// </summary>
		private bool TrackedFileExists()
		{
			if (String.IsNullOrWhiteSpace(EnvironmentPathToFile) || String.IsNullOrWhiteSpace(EnvironmentFileName))
			{
				return false;
			}
			if (File.Exists(Path.Combine(EnvironmentPathToFile, EnvironmentFileName)))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Called after a new entry is built and before it is appended. When a ReleaseInstallation
		/// is added and the disk content differs from the previous entry's expected signature, that
		/// change is recorded first. The previous entry's binary then gets a backup of the current
		/// file if it has none yet.
		/// </summary>
		private void UpdatePrevTrackingLastBinary(FileTrackingEntry prev, FileTrackingEntry curr, string fileSignature)
		{
			if (prev == null || curr == null)
			{
				return;
			}
			var prevBinaryId = prev.BinaryId;
			BinaryTrackingInfo prevBinary = null;
			if (binaries.ContainsKey(prevBinaryId))
			{
				prevBinary = binaries[prevBinaryId];
				if (prevBinary != null)
				{
					if (curr.Type == TrackingType.ReleaseInstallation && TrackedFileExists())
					{
						string sigInEnv = GetTrackedFileSignatureInEnvironment();
						if (!sigInEnv.Equals(fileSignature, StringComparison.InvariantCultureIgnoreCase))
						{
							CreateOrUpdateNonInstallationPreviousTransaction(ref prev, ref curr, sigInEnv);
						}
					}
					TryCreateTrackingBackup(prevBinary);
				}
			}
		}

		/// <summary>
		/// For an installation or backup predecessor, records the disk content as a new UserContent
		/// entry through a nested TryAddPackageTracking, which appends it, and then points prev at
		/// the newest entry. A UserContent predecessor instead has its binary replaced by a new one
		/// carrying the disk signature and a fresh backup. Other types are left alone.
		/// </summary>
		private void CreateOrUpdateNonInstallationPreviousTransaction(ref FileTrackingEntry prev, ref FileTrackingEntry curr, string fileSignatureinHDD)
		{
			if (prev == null || curr == null)
			{
				return;
			}
			switch (prev.Type)
			{
				case TrackingType.ReleaseInstallation:
				case TrackingType.Backup:
					var id = Guid.NewGuid();
					TryAddPackageTracking(TrackingType.UserContent, id, fileSignatureinHDD);
					var lastIndex = 0;
					if (releaseInstallationSequence.Count > 0)
					{
						lastIndex = releaseInstallationSequence.Count - 1;
					}
					var lastId = releaseInstallationSequence[lastIndex];
					if (tracking.ContainsKey(lastId))
					{
						prev = tracking[lastId];
					}
					break;
				case TrackingType.UserContent:
					if (prev.BinaryId != Guid.Empty && binaries.ContainsKey(prev.BinaryId))
					{
						TryRemoveBinary(prev.BinaryId);
					}
					prev.BinaryId = AddNewBinary(fileSignatureinHDD, true);
					break;
				default:
					return;
			}
		}

		#endregion

	}
}
