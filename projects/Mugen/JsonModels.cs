/*
 * Models a self-update instruction file: a signature plus an ordered list of file system commands,
 * read as UTF-8 JSON. GetCommandsJSON re-serializes Commands, giving the bytes the signature is
 * checked against. DeserializeFromFile returns null for an empty name, a missing file, or argument
 * and IO errors.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Cyletec.Mugen
{
	#region Json Models
	public sealed class SelfUpdateInstructions
	{
		/// <summary>
		/// Required.Always makes deserialization throw when the property is absent from the JSON.
		/// </summary>
		[JsonProperty(Required = Required.Always)]
		public string Signature { get; set; }
		
		[JsonProperty(Required = Required.Always)]
		public IList<UpdateCommand> Commands { get; set; }

		public static SelfUpdateInstructions Deserialize(string json)
		{
			return JsonConvert.DeserializeObject<SelfUpdateInstructions>(json);
		}

		public override string ToString()
		{
			return JsonConvert.SerializeObject(this, Formatting.Indented);
		}

		/// <summary>
		/// Retransforms the Commands portion of this response into a JSON string.
		/// </summary>
		public string GetCommandsJSON()
		{
			// A null or empty list yields an empty string rather than "[]" or "null".
			if (Commands == null || !Commands.Any())
				return string.Empty;

			return JsonConvert.SerializeObject(Commands, Formatting.Indented);
		}

		public bool TrySetCommandsFromJSON(string json)
		{
			if (string.IsNullOrEmpty(json)) return false;

			try
			{
				// On malformed JSON the exception is swallowed and Commands keeps its previous
				// value.
				Commands = JsonConvert.DeserializeObject<IList<UpdateCommand>>(json);
				return true;
			}
			catch { }

			return false;
		}

		public static SelfUpdateInstructions DeserializeFromFile(string fileName)
		{
			if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
			{
				return null;
			}

			try
			{
				return Deserialize(File.ReadAllText(fileName, Encoding.UTF8));
			}
			catch (ArgumentException) { }
			catch (IOException) { }
			return null;
		}
	}

	/// <summary>
	/// Commands to perform on the file system.
	/// </summary>
	public sealed class UpdateCommand
	{
		public UpdateCommandType CommandType { get; set; }
		public string NewFileOrDirectoryFullPath { get; set; }
		public string NDIFileOrDirectoryFullPath { get; set; }
	}
	#endregion
}
