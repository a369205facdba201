using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace Cyletec.Mugen.Serializers
{
	/// <summary>
	/// Serializer for installation sequence recovery
	/// </summary>
	public class InstallationSequenceSerializer
	{
		public string EnvironmentName { get; private set; }
		public Guid EnvironmentId { get; private set; }
		public string LastErrorMessage { get; private set; } = string.Empty;
		public IMugenContext Manifest { get; private set; }
		public IEnumerable<IRelease> InstallationSequence { get; private set; }

		private int SchemaVersion
		{
			get { return 1; }
		}

		private string FileName { get; set; }

		private string _EnvironmentName = string.Empty;

		// A global local lock to protect deserialize, serialize, and removal
		private readonly static Mutex fileLock = new Mutex();

		/// <summary>
		/// Serialize Installation Sequence
		/// </summary>
		/// <param name="envInfo">Contains environment info</param>
		public InstallationSequenceSerializer(IEnvironmentInfo envInfo)
		{
			this.EnvironmentId = envInfo.Id;
			this.EnvironmentName = envInfo.Name;
			// The path is fixed once here. It is empty when the environment Id is Guid.Empty or
			// the tracking folder cannot be created. In that case Exists is false and Serialize
			// returns false.
			this.FileName = GetFileName();
		}

		/// <summary>
		/// Does an installation sequence exist for the specified environment
		/// </summary>
		/// <returns>True if one exists</returns>
		public bool Exists()
		{
			return !string.IsNullOrEmpty(FileName) && File.Exists(FileName);
		}

		/// <summary>
		/// Delete an installation sequence for the set environment
		/// </summary>
		/// <returns>True if successful</returns>
		public bool Delete()
		{
			if (!Exists())
			{
				// A missing file counts as deleted, so removing the last entry in MarkComplete
				// still reports success.
				return true;
			}

			return FileSystemUtils.SafeFileDelete(FileName);
		}

		/// <summary>
		/// Serialize the install sequence to an xml file
		/// </summary>
		/// <param name="installationSequence">Install sequence to serialize</param>
		public bool Serialize(IEnumerable<IRelease> installationSequence)
		{
			// The argument is stored before the checks, so the property holds it even when this
			// returns false.
			this.InstallationSequence = installationSequence;

			if (string.IsNullOrEmpty(FileName) || InstallationSequence == null || !InstallationSequence.Any())
			{
				return false;
			}

			try
			{
				LockFile();

				if (!File.Exists(FileName) && !FileSystemUtils.SafeDirectoryCreate(Path.GetPathRoot(FileName)))
				{
					// Failed serialize
					ThrowBadSerialize("File creation error");
				}

				string fileName = this.FileName;
				XmlWriterSettings writerSettings = new()
				{
					Indent = true
				};
				// XmlWriter.Create replaces any existing file, so each call rewrites the whole
				// remaining sequence.
				using (var writer = XmlWriter.Create(fileName, writerSettings))
				{
					writer.WriteStartDocument();
					writer.WriteStartElement("InstallationSequence");
					writer.WriteAttributeString("SchemaVersion", SchemaVersion.ToString());
					// The install date is only checked for being parseable on read. It is written
					// with the current culture and read back with DateTime.TryParse, which also
					// uses the current culture.
					writer.WriteAttributeString("InstallDate", DateTime.Now.ToString());
					foreach (var release in InstallationSequence)
					{
						writer.WriteStartElement("ReleaseRef");
						writer.WriteAttributeString("Id", release.Id.ToString());
						writer.WriteAttributeString("Action", release.Action.ToString());
						writer.WriteAttributeString("Name", release.Name);
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
					writer.WriteEndDocument();
				}
			}
			catch
			{
				// Failed serialize
				ThrowBadSerialize("Serialization error");
			}
			finally
			{
				UnlockFile();
			}

			// Only reached on success. Every write failure goes through ThrowBadSerialize in the
			// catch, so this method throws rather than returning false.
			return true;
		}

		/// <summary>
		/// Deserialize the install sequence from an xml file
		/// </summary>
		/// <param name="manifest">Current context manifest</param>
		/// <returns>List of releases to install</returns>
		public IEnumerable<IRelease> Deserialize(IMugenContext manifest)
		{
			Manifest = manifest;
			// Releases can only be resolved against a manifest, so a missing file or an empty
			// manifest gives an empty sequence instead of an error.
			if (!Exists() || Manifest == null || Manifest.Releases == null || !Manifest.Releases.Any())
			{
				// Nothing to deserialize
				return Enumerable.Empty<IRelease>();
			}

			List<IRelease> newSequence = new();
			int deserializeError = 0;
			try
			{
				LockFile();

				using (XmlReader reader = XmlReader.Create(FileName))
				{
					while (reader.Read())
					{
						if (reader.IsStartElement())
						{
							// The root must be InstallationSequence. Any other top-level element
							// throws.
							if (reader.LocalName == "InstallationSequence")
							{
								if (!int.TryParse(reader.GetAttribute("SchemaVersion"), out int schemaVersion))
								{
									// Failed deserialize
									ThrowBadSerialize("SchemaVersion parsing error");
								}

								if (schemaVersion != SchemaVersion)
								{
									// Failed deserialize
									ThrowBadSerialize("SchemaVersion mismatch");
								}

								if (!DateTime.TryParse(reader.GetAttribute("InstallDate"), out DateTime _))
								{
									// Failed deserialize
									ThrowBadSerialize("InstallDate parsing error");
								}

								// This inner loop consumes the rest of the document. Each child
								// start element is handed to DeserializeReleaseRef, which throws
								// on anything but ReleaseRef.
								while (reader.Read())
								{
									if (reader.IsStartElement())
									{
										IRelease release = DeserializeReleaseRef(reader);
										if (release != null)
										{
											newSequence.Add(release);
										}
										else
										{
											// An Id that is not in the manifest is counted here,
											// not thrown.
											deserializeError++;
										}
									}
								}
							}
							else
							{
								// Parsing error
								ThrowBadSerialize($"Parsing error [{reader.LocalName}]");
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// Failed deserialize
				InstallationSequence = null;
				// Any failure clears the sequence and rethrows. This includes a malformed Id, a
				// bad action or a family that cannot take the action. The finally block still
				// releases the lock.
				ThrowBadSerialize(e.Message);
			}
			finally
			{
				UnlockFile();
			}

			// All or nothing: one unresolved entry discards the whole list. Families resolved
			// before that entry keep the selection and action set by FindAndUpdateReleaseState.
			if (deserializeError == 0)
			{
				InstallationSequence = newSequence;
			}
			else
			{
				InstallationSequence = Enumerable.Empty<IRelease>();
			}

			return InstallationSequence;
		}


		/// <summary>
		/// Mark a release in the installation sequence as complete
		/// When there are no more releases to mark as complete, delete the file
		/// </summary>
		/// <param name="release">Release to mark complete</param>
		/// <returns>True if successfully marked as complete</returns>
		public bool MarkComplete(IRelease release)
		{
			// InstallationSequence must already be set by Serialize or Deserialize.
			var irelease = InstallationSequence.ToList();
			// Remove drops only the first matching entry. The shorter list is written back, so
			// completed steps are not replayed after a restart.
			if (irelease.Remove(release))
			{
				if (irelease.Any())
				{
					return Serialize(irelease);
				}
				else
				{
					return Delete();
				}
			}
			else
			{
				// A release that is not in the sequence is an error, not a no-op.
				ThrowBadInstallOperation("Completion status error");
				return false;
			}
		}

		/// <summary>
		/// Validate the two install sequences in the order they should be installed
		/// </summary>
		/// <param name="originalSequence">Original install sequence</param>
		/// <param name="deserializedSequence">Install sequence to compare against</param>
		/// <returns>True, if valid, false otherwise</returns>
		public bool Validate(IEnumerable<IRelease> originalSequence, IEnumerable<IRelease> deserializedSequence)
		{
			// With IRelease as the static type, != compares references. Both sequences must hold
			// the same instances in the same order. Deserialized entries come from
			// Manifest.Releases.
			if (originalSequence.Count() != deserializedSequence.Count())
			{
				// Validation failed
				return false;
			}

			for (int i = 0; i < originalSequence.Count(); i++)
			{
				var release = originalSequence.ElementAt(i);
				var releaseCompare = deserializedSequence.ElementAt(i);
				if (release != releaseCompare)
				{
					// Validation failed
					return false;
				}
			}

			return true;
		}

		private string GetFileName()
		{
			if (EnvironmentId != Guid.Empty)
			{
				// One tracking folder per environment Id holds installationsequence.xml.
				string path = Utils.StripLongPaths(Utils.NDIInstallationTrackingEnvironmentFolder(EnvironmentId), false);
				if (FileSystemUtils.SafeDirectoryCreate(path))
				{
					return Path.Combine(path, "installationsequence.xml");
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Deserialize an installation sequence release record
		/// An installation sequence release record is simply an ID with a desired action and
		/// the current family Action is modified based upon what was desired
		/// </summary>
		/// <param name="reader">Xml reader</param>
		/// <returns>Release associated with record</returns>
		private IRelease DeserializeReleaseRef(XmlReader reader)
		{
			IRelease release = null;
			if (reader.IsStartElement())
			{
				if (reader.LocalName == "ReleaseRef")
				{
					// Guid.Parse throws on a missing or malformed Id. Name is read but ignored, so
					// the release is matched by Id alone.
					Guid releaseId = Guid.Parse(reader.GetAttribute("Id"));
					if (!Enum.TryParse(reader.GetAttribute("Action"), out InstallerAction action))
					{
						// Parsing error
						ThrowBadSerialize("ReleaseRef parsing error");
					}
					string _ = reader.GetAttribute("Name");

					release = FindAndUpdateReleaseState(releaseId, action);
				}
				else
				{
					// Parsing error
					ThrowBadSerialize($"Parsing error [{reader.LocalName}]");
				}
			}
			return release;
		}

		private IRelease FindAndUpdateReleaseState(Guid Id, InstallerAction action)
		{
			if (Manifest == null || !Manifest.Releases.Any())
			{
				return null;
			}

			// A null result here is counted as a deserialize error by the caller.
			var release = Manifest.Releases.FirstOrDefault(r => r.Id == Id);

			if (release != null)
			{
				var family = release.Family;
				if (family == null)
				{
					// Unable to determine family
					ThrowBadInstallOperation("Family undefined");
				}

				// Logically does the installedPackage exist in the catalog
				// For example, if the installedPackage exist in the installation sequence a second time
				// we will not be able to reinstall, update, or uninstall, because they'll just return true
				switch (action)
				{
					// Each action is checked against the family's installed state. A failed check
					// throws and aborts the whole Deserialize.
					case InstallerAction.Reinstall:
						{
							if (!family.CanReinstallInstalledPackage())
							{
								ThrowBadInstallOperation($"Reinstall {family.Name}");
								release = null;
							}
						}
						break;

					case InstallerAction.Update:
						{
							if (!family.CanGetBestReleaseForInstalledPackage())
							{
								ThrowBadInstallOperation($"Update {family.Name}");
								release = null;
							}
						}
						break;

					case InstallerAction.Uninstall:
						{
							if (!family.CanUninstallInstalledPackage())
							{
								ThrowBadInstallOperation($"Uninstall {family.Name}");
								release = null;
							}
						}
						break;

					// Rollback is gated by the same check as Reinstall.
					case InstallerAction.Rollback:
						{
							if (!family.CanReinstallInstalledPackage())
							{
								ThrowBadInstallOperation($"Rollback {family.Name}");
								release = null;
							}
						}
						break;

					case InstallerAction.Dependency:
						{
							// Try update first
							action = InstallerAction.Update;
						}
						break;

					case InstallerAction.NoAction:
						{
							// No action
						}
						break;

					default:
						{
							// Unknown operation
							ThrowBadInstallOperation($"Unknown operation {family.Name}");
							release = null;
						}
						break;
				}

				if (release != null)
				{
					// This overwrites the family's selection. A later entry for the same family
					// replaces an earlier one.
					family.ReleaseSelected = release;
					family.Action = action;
				}
			}

			return release;
		}

		/// <summary>
		/// Always throws. The caller attributes fill in the calling member and line, e.g. "Recovery
		/// error: SchemaVersion mismatch\n\nDeserialize:164".
		/// </summary>
		private void ThrowBadSerialize(string message = null, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = "Unknown")
		{
			if (message == null)
			{
				LastErrorMessage = $"Recovery error at {callerMemberName}:{lineNumber}";
			}
			else
			{
				LastErrorMessage = $"Recovery error: {message}\n\n{callerMemberName}:{lineNumber}";
			}

			throw new Exception(LastErrorMessage);
		}

		/// <summary>
		/// Always throws. Callers that must return a value still need a statement after the call.
		/// </summary>
		private void ThrowBadInstallOperation(string message = null, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = "Unknown")
		{
			if (message == null)
			{
				LastErrorMessage = $"Install failed at {callerMemberName}:{lineNumber}";
			}
			else
			{
				LastErrorMessage = $"Install failed: {message} at {callerMemberName}:{lineNumber}";
			}

			throw new Exception(LastErrorMessage);
		}

		#region Thread Lock Handlers

		/// <summary>
		/// For use by operations within a single process
		/// </summary>
		private void LockFile()
		{
			// The static unnamed Mutex is shared by every instance in this process only. It is
			// thread-affine, so UnlockFile must run on the thread that called LockFile.
			fileLock.WaitOne();
		}

		/// <summary>
		/// Release the lock
		/// </summary>
		private void UnlockFile()
		{
			fileLock.ReleaseMutex();
		}

		#endregion
	}
}
