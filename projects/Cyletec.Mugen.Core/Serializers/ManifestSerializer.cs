using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen.Serializers
{
	/// <summary>
	/// Defines a serializer capable of handling serializing and deserializing 
	/// objects that implement the <see cref="IManifest"/> interface.
	/// </summary>
	public class ManifestSerializer : IMugenSerializer<IManifest>
	{
		#region constructor

		/// <summary>
		/// Initializes a new instance of the ManifestSerializer class.
		/// </summary>
		public ManifestSerializer(IApplicationContext applicationState, ISerializerFactory serializerFactory)
		{
			_applicationState = applicationState;
			_serializerFactory = serializerFactory;
		}

		#endregion

		#region public memebers

		/// <summary>
		/// Reads the specified xml document and creates an instance of a Manifest.
		/// </summary>
		/// <param name="reader">The xmlreader to the data to create a Manifest instance from.</param>
		/// <returns>Returns the created manifest instance.</returns>
		/// <exception cref="System.Xml.XmlException">Thrown when there is a problem reading and initializing the configuration.</exception>
		/// <exception cref="Cyletec.TORRALIX.SchemaNotSupportedException">Thrown when the schema version of the manifest is not supported by the client.</exception>
		/// <exception cref="Cyletec.TORRALIX.AccessException">Thrown when the feed returned zero releases for the rquested platform.</exception>
		/// <exception cref="Cyletec.TORRALIX.RecorderException">Thrown when the service encountered an unrecoverable error.</exception>
		public IManifest Read(XmlReader reader = null)
		{
			var manifestInstance = new Manifest();
			// The manifest is parsed fully before the telemetry attributes are used.
			var result = ParseManifest(reader, manifestInstance);

			// Telemetry settings might not exist in the servers that aren't updated
			if (!string.IsNullOrEmpty(result.TelemetrySettings) && !string.IsNullOrEmpty(result.TelemetrySettingsIV))
			{
                try
                {
					// The symmetric key is the first 16 bytes of this embedded public key's
					// modulus. Changing the key XML changes the decryption key.
					var encryptingKey = new RSACryptoServiceProvider();
					encryptingKey.FromXmlString("<RSAKeyValue><Modulus>MODULUS_PLACEHOLDER</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
					var encryptingKeyBits = encryptingKey.ExportParameters(false).Modulus;
					var symmetricKey = encryptingKeyBits.Take(16).ToArray();
					var decryptingKeyBytes = Convert.FromBase64String(result.TelemetrySettings);
					var decryptingIVBytes = Convert.FromBase64String(result.TelemetrySettingsIV);
					var clientSettingsContents = Cyletec.NDI.Utilities.EncryptionUtils.SymmetricDecrypt(decryptingKeyBytes, symmetricKey, decryptingIVBytes);
					var clientSettings = Cyletec.NDI.Utilities.ClientSettings.Deserialize(new UTF8Encoding().GetString(clientSettingsContents));
					var clientTelemetrySettings = true;
                    if (_applicationState.Settings != null)
                    {
						// The local setting defaults to true when absent. It is only consulted
						// when Settings exist.
						clientTelemetrySettings = _applicationState.Settings.GetSettingValue("ClientTelemetryEnabled", true);
						if (Telemetry.IsPermissionGranted(clientSettings.CP, Cyletec.NDI.Utilities.ClientPermissionFlags.All))
						{
							_applicationState.Settings.AddOrUpdateSetting("AllPermissionsGranted", true.ToString());

						}
					}
					// The client's own telemetry choice replaces the value decrypted from the
					// server.
					clientSettings.TC = clientTelemetrySettings; 
					Telemetry.ClientSettings = clientSettings;
				}	
				catch (Exception e)
                {
					// Telemetry failures are logged and swallowed. The manifest is still returned
					// and Telemetry.ClientSettings is left unchanged.
					Logger.Instance.Log(new MugenException("Unable to get telemetry settings from manifest.", e));
				}
			}

			return result;
		}

		/// <summary>
		/// Reads the specified xml document and invokes the specified method, passing in the newly created context object.
		/// </summary>
		/// <param name="reader">The xmlreader to the data to create a Manifest instance(s) from.</param>
		/// <param name="action">The method to invoike with the created Manifest instance.</param>
		/// <exception cref="System.Xml.XmlException">Thrown when there is a problem reading and initializing the configuration.</exception>
		public void ReadAndInvokeMethod(XmlReader reader, Action<IManifest> action)
		{
			// nothing to implement at this time
		}

		/// <summary>
		/// Writes the current Manifest instance to the specified writer.
		/// </summary>
		/// <param name="writer">The writer to serialize the Manifest to.</param>
		/// <param name="manifest">The manifest instance to serialize.</param>
		public void Write(XmlWriter writer, IManifest manifest)
		{
			// Entity groups are written in a fixed order. ParseContextEntities dispatches on
			// element name, so any order reads back.
			writer.WriteStartElement("Manifest");

			foreach (var release in manifest.Releases)
			{
				MugenXmlDataParser.Write(_serializerFactory, writer, release);
			}

			foreach (var family in manifest.Families)
			{
				MugenXmlDataParser.Write(_serializerFactory, writer, family);
			}

			foreach (var platform in manifest.Platforms)
			{
				MugenXmlDataParser.Write(_serializerFactory, writer, platform);
			}

			foreach (var category in manifest.Categories)
			{
				MugenXmlDataParser.Write(_serializerFactory, writer, category);
			}

			foreach (var bundle in manifest.Bundles)
			{
				MugenXmlDataParser.Write(_serializerFactory, writer, bundle);
			}

			foreach (var product in manifest.Products)
			{
				MugenXmlDataParser.Write(_serializerFactory, writer, product);
			}

			foreach (var region in manifest.Regions)
			{
				MugenXmlDataParser.Write(_serializerFactory, writer, region);
			}

			writer.WriteEndElement();
		}

		#endregion

		#region private memebers

		private IManifest ParseManifest(XmlReader rdr, Manifest instance)
		{
			// This will only happen when called from unit tests
			if (rdr == null)
			{
				// A null reader yields an empty, initialized manifest.
				instance.Initialize();
				return instance;
			}

			bool manifestStarted = false;

			// This skips the declaration, comments and whitespace so the first node examined is
			// the root element.
			rdr.MoveToContent();

			do
			{
				// leave this loop when we get to Manifest end element
				if ((rdr.NodeType == XmlNodeType.EndElement) && (rdr.LocalName.ToLowerInvariant() == "manifest"))
				{
					break;
				}

				// Ignore EndElements and process Starts and other non-Element nodes
				if (rdr.NodeType == XmlNodeType.Element)
				{
					if (!manifestStarted)
					{
						// the root element must be Manifest
						if (rdr.LocalName.Equals("manifest", StringComparison.OrdinalIgnoreCase))
						{
							manifestStarted = true;

							// read the manifest attributes
							if (rdr.HasAttributes)
							{
								while (rdr.MoveToNextAttribute())
								{
									SetManifestAttr(rdr.LocalName, rdr.Value, instance);
								}
							}
						}
						else if (rdr.LocalName.Equals("error", StringComparison.OrdinalIgnoreCase))
						{
							// The server reports failures as an Error root with a Description
							// child. The two Reads step into Description and then onto its text.
							// Only an exact match with the no-releases message becomes
							// AccessException.
							if (rdr.Read() && rdr.LocalName.Equals("description", StringComparison.OrdinalIgnoreCase) && rdr.Read())
							{
								if (rdr.Value.Equals(Localization.Errors_NoReleasesAccessibleInManifest))
								{
									throw new AccessException(rdr.Value);
								}
								else
								{
									throw new RecorderException(rdr.Value);
								}
							}
							throw new XmlException(string.Format(Localization.ManifestParser_BadRootElement, rdr.LocalName));
						}
						else
						{
							throw new XmlException(string.Format(Localization.ManifestParser_BadRootElement, rdr.LocalName));
						}
					}
					else
					{
						try
						{
							// The factory advances the reader through the whole entity. Its
							// failures are rewrapped as XmlException with the original as inner
							// exception.
							_serializerFactory.ParseContextEntities(rdr, instance);
						}
						catch (Exception ex)
						{
							throw new XmlException(Localization.ManifestParser_ParseError, ex);
						}
					}
				}
			} while (rdr.Read());

			// Go ahead and initialize the abstract Manifest class in case anything wants to use utility methods on it.
			instance.Initialize();

			return instance;
		}

		static void SetManifestAttr(string attr, string val, Manifest instance)
		{
			switch (attr.ToLowerInvariant())
			{
				case "schemaversion":
					// Attributes are applied in document order, so those before SchemaVersion are
					// already set when a non-numeric or unsupported version throws.
					instance.SchemaVersion = int.Parse(val);
					if (!ServerInfo.SupportedSchemaVersions.Contains(instance.SchemaVersion))
					{
						throw new SchemaNotSupportedException(string.Format(Localization.ManifestParser_VersionMismatchError, instance.SchemaVersion));
					}
					break;
				case "telemetrysettings":
					instance.TelemetrySettings = val;
					break;
				case "telemetrysettingsiv":
					instance.TelemetrySettingsIV = val;
					break;
				case "name":
					instance.Name = val;
					break;
				case "baseurl":
					instance.BaseUrl = val;
					break;
				case "updateurl":
					{
						// An empty or invalid update URL is ignored. Only a valid one flags
						// ClientUpdateRequired.
						if (validateUrl(val))
						{
							instance.UpdateUrl = val;
							instance.ClientUpdateRequired = true;
						}
					}
					break;
				case "tag":
					instance.Tag = val;
					break;
				default:
					// Any unknown Manifest attribute is fatal.
					throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute, "Manifest/" + attr));
			}
		}

		/// <summary>
		/// Validates URL by attempting to create Uri instance from URL.
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		private static bool validateUrl(string url)
		{
			bool result = false;

			try
			{
				if (!string.IsNullOrEmpty(url))
				{
					// The Uri constructor throws UriFormatException on a relative string, so only
					// absolute URLs pass.
					Uri uri = new(url);
					result = true;
				}
			}
			catch (ArgumentNullException)
			{ }
			catch (UriFormatException)
			{ }

			return result;
		}

		private readonly IApplicationContext _applicationState;
		private readonly ISerializerFactory _serializerFactory;
		#endregion
	}
}
