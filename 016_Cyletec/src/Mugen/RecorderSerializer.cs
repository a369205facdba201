/*
 * Loads and saves an XML recorder file, and each read or write of that file goes through a named,
 * system-wide auto-reset event so that threads or processes opening the same handle name take
 * turns. Read passes the file to NDISchemaUpdater, reads the text under the handle, then walks its
 * elements: any SchemaVersion other than 11 is rejected, and environments, default environments
 * and all other elements are routed into the Recorder. Write builds indented XML in memory in a
 * fixed section order and hands the string to WriteRecorderData. Each guarded method waits up to
 * the timeout, logs and rethrows failures, and signals the event again only if it acquired it.
 */
using Cyletec.Mugen.Serializers;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace Cyletec.Mugen
{
	internal class RecorderSerializer
	{
		/// <summary>
		/// Created signaled, so the first waiter gets in at once; with AutoReset, a successful
		/// WaitOne takes the turn and blocks others until Set is called.
		/// </summary>
		public static EventWaitHandle RecorderDataFileWaitHandle = new EventWaitHandle(true, EventResetMode.AutoReset, "NDI_RECORDER_FILE_ACCESS_HANDLE");

		/// <summary>
		/// In milliseconds, so 15000 is 15 seconds.
		/// </summary>
		public const int RecorderHandleWaitTimeout = 15000;

		private readonly string _recorderFile;

		public RecorderSerializer(string recorderFile)
		{
			this._recorderFile = recorderFile;
		}

		public void MakeBackup()
		{
			try
			{
				FileInfo fileInfo = new FileInfo(this._recorderFile);
				string directoryName = fileInfo.DirectoryName;
				// The timestamp format gives 16 digits, down to hundredths of a second, so backups
				// taken within the same hundredth share a name.
				string str = (string.Format("Recorder_{0}", DateTime.Now.ToString("yyyyMMddHHmmssff"))) + ".xml";
				// A missing file produces no backup, and any exception is swallowed, so a failed
				// backup never stops the caller.
				if (File.Exists(this._recorderFile))
				{
					string str1 = RecorderSerializer.ReadRecorderData(this._recorderFile);
					File.WriteAllText(Path.Combine(directoryName, str), str1, Encoding.UTF8);
				}
			}
			catch
			{
			}
		}

		public void Read(Recorder recorder)
		{
			NDISchemaUpdater.RecorderUpdate(this._recorderFile);
			string str = RecorderSerializer.ReadRecorderData(this._recorderFile);
			// Empty or missing text leaves the recorder unchanged.
			if (string.IsNullOrEmpty(str))
			{
				return;
			}
			using (XmlReader xmlReader = XmlReader.Create(new StringReader(str)))
			{
				while (xmlReader.Read())
				{
					if (xmlReader.IsStartElement())
					{
						// Lowercasing makes element matching case-insensitive.
						string lower = xmlReader.LocalName.ToLower();
						switch (lower)
						{
							case "recorder":
							{
								// double.Parse throws on a missing attribute and parses with the
								// current culture; only exactly 11 is accepted.
								double num = double.Parse(xmlReader.GetAttribute("SchemaVersion"));
								if (num != (double)11)
								{
									throw new Exception(string.Format(Localization.Recorder_VersionNotSupported, num, 11));
								}
								break;
							}
							case "environment":
							{
								MugenXmlDataParser.ReadAndInvokeMethod<IEnvironmentInfo>(xmlReader, new Action<IEnvironmentInfo>(recorder.AddEnvironment));
								break;
							}
							case "defaultenvironment":
							{
								// Each default environment is stored under its PlatformId through
								// the MugenSet indexer.
								MugenXmlDataParser.ReadAndInvokeMethod<DefaultEnvironment>(xmlReader, (DefaultEnvironment item) => {
									((MugenSet<DefaultEnvironment>)recorder.DefaultEnvironments)[item.PlatformId] = item;
								});
								break;
							}
							default:
							{
								// Every other start element, nested ones included, goes to
								// ParseContextEntities.
								ManifestSerializer.ParseContextEntities(xmlReader, recorder);
								break;
							}
						}
					}
				}
			}

		}
		public static string ReadRecorderData(string recorderFile)
		{
			string empty = string.Empty;
			bool flag = false;
			try
			{
				flag = RecorderSerializer.RecorderDataFileWaitHandle.WaitOne(RecorderSerializer.RecorderHandleWaitTimeout);
				// A timed-out wait is turned into a MugenException, which the catch below logs and
				// rethrows.
				if (!flag)
				{
					throw new MugenException("Recorder component unavailable.");
				}
				Utils.TryReadTextFileInSharedMode(recorderFile, Encoding.UTF8, out empty);

			}
			catch (Exception exception)
			{
				Logger.Instance.Log(exception, true);
				// A bare throw keeps the original stack trace after logging.
				throw;
			}
			finally
			{
				// Set runs only after a successful wait; otherwise it would hand out a turn this
				// call never took.
				if (flag)
				{
					RecorderSerializer.RecorderDataFileWaitHandle.Set();
				}
			}
			
			return empty;
		}

		public bool Write(IRecorder recorder)
		{
			XmlWriterSettings xmlWriterSettings = new XmlWriterSettings()
			{
				Indent = true,
				NewLineOnAttributes = false
			};
			StringBuilder stringBuilder = new StringBuilder();
			string str;
			using (XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, xmlWriterSettings))
			{
				xmlWriter.WriteStartDocument();
				xmlWriter.WriteStartElement("Recorder");
				// Must match the version that Read accepts.
				xmlWriter.WriteAttributeString("SchemaVersion", "11");
				// Sections are written as releases, families, platforms, categories, regions,
				// environments, then default environments.
				foreach (IRelease release in recorder.Releases)
				{
					MugenXmlDataParser.Write<IRelease>(xmlWriter, release);
				}
				foreach (IFamily family in recorder.Families)
				{
					MugenXmlDataParser.Write<IFamily>(xmlWriter, family);
				}
				foreach (IPlatform platform in recorder.Platforms)
				{
					MugenXmlDataParser.Write<IPlatform>(xmlWriter, platform);
				}
				foreach (ICategory category in recorder.Categories)
				{
					MugenXmlDataParser.Write<ICategory>(xmlWriter, category);
				}
				// Cast throws InvalidCastException if any region is not the concrete Region type.
				foreach (Region region in recorder.Regions.Cast<Region>())
				{
					MugenXmlDataParser.Write<Region>(xmlWriter, region);
				}
				foreach (IEnvironmentInfo environment in recorder.Environments)
				{
					MugenXmlDataParser.Write<IEnvironmentInfo>(xmlWriter, environment);
				}
				foreach (DefaultEnvironment defaultEnvironment in recorder.DefaultEnvironments)
				{
					MugenXmlDataParser.Write<DefaultEnvironment>(xmlWriter, defaultEnvironment);
				}
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndDocument();
			}
			str = stringBuilder.ToString();
			// The result is whatever TryWriteTextFileInSharedMode reports.
			return RecorderSerializer.WriteRecorderData(this._recorderFile, str);
		}

		public static bool WriteRecorderData(string recorderFile, string recorderData)
		{
			bool num = false;
			bool flag = false;
			try
			{
				flag = RecorderSerializer.RecorderDataFileWaitHandle.WaitOne(RecorderSerializer.RecorderHandleWaitTimeout);
				if (!flag)
				{
					throw new MugenException("Recorder component unavailable.");
				}
				num = Utils.TryWriteTextFileInSharedMode(recorderFile, recorderData, Encoding.UTF8);
			}
			catch (Exception exception)
			{
				Logger.Instance.Log(exception, true);
				throw;
			}
			finally
			{
				if (flag)
				{
					RecorderSerializer.RecorderDataFileWaitHandle.Set();
				}
			}
			return num;
		}

		public static bool WriteRecorderData(string recorderFile, XDocument recorderData)
		{
			FileInfo fileInfo = new FileInfo(recorderFile);
			string directoryName = fileInfo.DirectoryName;
			// The directory is created before the wait, outside the handle.
			if (!Directory.Exists(directoryName))
			{
				Directory.CreateDirectory(directoryName);
			}
			bool num = false;
			bool flag = false;
			try
			{
				flag = RecorderSerializer.RecorderDataFileWaitHandle.WaitOne(RecorderSerializer.RecorderHandleWaitTimeout);
				if (!flag)
				{
					throw new MugenException("Recorder component unavailable.");
				}
				// FileMode.Create truncates or creates the file, and FileShare.Read lets other
				// readers open it during the write.
				using (FileStream fileStream = new FileStream(recorderFile, FileMode.Create, FileAccess.Write, FileShare.Read))
				{
					using (StreamWriter streamWriter = new StreamWriter(fileStream, Encoding.UTF8))
					{
						recorderData.Save(streamWriter);
					}
				}
				// Reached only if Save completes without throwing.
				num = true;
			}
			catch (Exception exception)
			{
				Logger.Instance.Log(exception, true);
				throw;
			}
			finally
			{
				if (flag)
				{
					RecorderSerializer.RecorderDataFileWaitHandle.Set();
				}
			}
			return num;
		}
	}
}
