/*
 * Reads a settings object from UTF-8 JSON text or a file, writes it back as compact JSON in
 * ToString, and compares instances by value over all four properties, so Equals, GetHashCode and
 * the == and != operators agree.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using System.IO;

namespace Cyletec.NDI.Utilities
{
	public class ClientSettings
	{
		/// <summary>
		/// Deserialization throws if this property is missing from the JSON.
		/// </summary>
		[JsonProperty(Required = Required.Always)]
		public Guid TK { get; set; }

		[JsonProperty(Required = Required.Always)]
		public Boolean TS { get; set; }

		[JsonProperty(Required = Required.AllowNull)]
		public ClientPermissionFlags CP { get; set; }

		[JsonProperty(Required = Required.AllowNull)]
		public Boolean TC { get; set; }

		/// <summary>
		/// Returns null for a null or empty name, a missing file, or an ArgumentException or
		/// IOException; other exceptions, such as JSON parse errors, propagate to the caller.
		/// </summary>
		public static ClientSettings DeserializeFromFile(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return null;
			}
			if (!System.IO.File.Exists(fileName))
			{
				return null;
			}
			try
			{
				string text = System.IO.File.ReadAllText(fileName, Encoding.UTF8);
				return ClientSettings.Deserialize(text);
			}
			catch (ArgumentException)
			{
			}
			catch (System.IO.IOException)
			{
			}
			return null;
		}

		public static ClientSettings Deserialize(string json)
		{
			ClientSettings ret_val = JsonConvert.DeserializeObject<ClientSettings>(json);
			return ret_val;
		}

		public override int GetHashCode()
		{
			// XOR of the same four values Equals compares, so equal instances hash alike.
			return TK.GetHashCode() ^ TS.GetHashCode() ^ TC.GetHashCode() ^ CP.GetHashCode();
		}

		public override string ToString()
		{
			return JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.None);
		}

		public override bool Equals(object obj)
		{
			if (null == obj)
			{
				return false;
			}

			var other = obj as ClientSettings;
			if (other == null)
			{
				return false;
			}
			
			return  ( 
					TK == other.TK &&
					TS == other.TS &&
					TC == other.TC &&
					CP == other.CP
				);
		}

		public static bool operator ==(ClientSettings a, ClientSettings b)
		{
			// Catches two nulls as equal; the object casts below keep the null tests from calling
			// this operator again.
			if (Object.ReferenceEquals(a, b))
			{
				return true;
			}
			if ((object)a == null || (object)b == null)
			{
				return false;
			}
			return a.Equals(b);
		}

		public static bool operator !=(ClientSettings a, ClientSettings b)
		{
			return !(a == b);
		}
	}

}
