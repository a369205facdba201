/*
 * Turns a manifest XML document into an IManifest and writes one back out. Read first has
 * ParseManifest walk the reader. The root must be a Manifest element, and its attributes go
 * through SetManifestAttr. Each later element goes to ParseContextEntities, which hands it to
 * MugenXmlDataParser by element name and adds the result to the manifest through a callback. When
 * the parsed manifest carries both TelemetrySettings and TelemetrySettingsIV, Read decrypts them
 * into a ClientSettings, publishes it through the static Utils.ClientSettings and may update
 * ApplicationState.GlobalSettings. Write emits the manifest's collections in a fixed order inside
 * one Manifest element.
 */
namespace Cyletec.Mugen.Serializers
{
    using System;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml;
    using Config;
    using Cyletec.Mugen;
    using Cyletec.NDI.Utilities;
    using Cyletec.NDI.Utilities.Extensions;

    /// <summary>
    /// Parses the server's manifest.xml.
    /// </summary>
    public class ManifestSerializer : IMugenSerializer<IManifest>
    {
        /// <summary>
        /// Parses the required manifest data out of the given manifest reader, and returns the
        /// parsed manifest.
        /// </summary>
        /// <param name="reader">The reader over the manifest.xml to parse.</param>
        /// <exception cref="RecorderException">Thrown if a RecorderException element is read from the document rather than necessary data.</exception>
        /// <exception cref="XmlException">Thrown if a badly formatted xml snippet is encountered, or
        /// an unrecognized element/attribute is encountered.</exception>
        /// <returns>Returns all release data encompassed by the given manifest.xml.</returns>
        public IManifest Read(XmlReader reader = null)
        {
            var manifest = new Manifest();
            // Parse errors from here propagate to the caller unhandled; only the telemetry step
            // below is guarded.
            IManifest result = ParseManifest(reader, manifest);
            

            // if telemetry settings were sent down, unencrypt the data and update the Client Settings.
            if (!string.IsNullOrEmpty(result.TelemetrySettings) && !string.IsNullOrEmpty(result.TelemetrySettingsIV))
            {
                // Any failure in this block is logged and swallowed, so the manifest is still
                // returned and Utils.ClientSettings keeps whatever value it had. Such failures
                // include Base64 decoding, decryption, deserialization and the settings calls.
                try
                {
                    // setup public key, for decryption
                    RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
                    string key = "<RSAKeyValue><Modulus>MODULUS_PLACEHOLDER</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                    // The key XML holds only a modulus and an exponent, and no RSA operation is
                    // performed: the modulus is exported below and its first 16 bytes become the
                    // symmetric key.
                    provider.FromXmlString(key);

                    // derive symmetric key from public key
                    var symmetricKey = provider.ExportParameters(false).Modulus.Take(16).ToArray();

                    // derive IV
                    var encryptedData = Convert.FromBase64String(result.TelemetrySettings);
                    // Both attributes are Base64 text; a malformed value throws FormatException,
                    // which the catch below logs.
                    var iv = Convert.FromBase64String(result.TelemetrySettingsIV);
                    
                    // decrypt
                    var encodedData = Cyletec.NDI.Utilities.EncryptionUtils.SymmetricDecrypt(encryptedData, symmetricKey, iv);

                    // deserialize
                    ClientSettings cs = ClientSettings.Deserialize(new UTF8Encoding().GetString(encodedData));

                    // Telemetry stays on unless global settings exist and say otherwise.
                    bool telemetryEnabled = true;

                    // if there are global settings, check telemetry override
                    if (ApplicationState.GlobalSettings != null)
                    {
                        // A missing ClientTelemetryEnabled setting falls back to true.
                        telemetryEnabled = ApplicationState.GlobalSettings.GetSettingValue<bool>("ClientTelemetryEnabled", true);
                        
                        // When the decrypted permission flags include ClientPermissionFlags.All,
                        // global settings record AllPermissionsGranted as the string "True".
                        // Nothing here clears it when the flags lack that permission.
                        if (Utils.IsPermissionGranted(cs.CP, ClientPermissionFlags.All))
                        {
                            ApplicationState.GlobalSettings.AddOrUpdateSetting("AllPermissionsGranted", true.ToString());
                        }
                    }

                    // The local setting overrides whatever TC value came in the decrypted payload.
                    cs.TC = telemetryEnabled;

                    // Publishes the settings through static state, so every later reader of
                    // Utils.ClientSettings sees the values from this manifest.
                    Utils.ClientSettings = cs;

                }
                catch (Exception ex)
                {
                    // The decryption failure becomes the inner exception of a MugenException, so
                    // the log keeps its cause.
                    Logger.Instance.Log(new MugenException("Unable to get telemetry settings from manifest.", ex), true);
                }
            }

            // The same instance filled by ParseManifest is returned whether or not the telemetry
            // step succeeded.
            return result;           
        }

        public void ReadAndInvokeMethod(XmlReader reader, Action<IManifest> action)
        {
        }

        
        /// <summary>
        /// Writes a manifest to the XML.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="manifest"></param>
        public void Write(XmlWriter writer, IManifest manifest)
        {
            // Begin Manifest.
            writer.WriteStartElement("Manifest");

            // Serialize releases.
            foreach (var release in manifest.Releases)
            {
                // Each item's XML shape is left to MugenXmlDataParser. This method fixes only the
                // child order: releases, families, platforms, categories, bundles, products, then
                // regions.
                MugenXmlDataParser.Write(writer, release);
            }

            // Serialize families.
            foreach (var family in manifest.Families)
            {
                MugenXmlDataParser.Write(writer, family);
            }

            // Serialize platforms.
            foreach (var platform in manifest.Platforms)
            {
                MugenXmlDataParser.Write(writer, platform);
            }

            // Serialize Categories.
            foreach (var platform in manifest.Categories)
            {
                MugenXmlDataParser.Write(writer, platform);
            }

            // Serialize Bundles.
            foreach (var bundle in manifest.Bundles)
            {
                MugenXmlDataParser.Write(writer, bundle);
            }

            // Serialize Products.
            foreach (var product in manifest.Products)
            {
                MugenXmlDataParser.Write(writer, product);
            }

            // Serialize Regions.
            foreach (var region in manifest.Regions)
            {
                MugenXmlDataParser.Write(writer, region);
            }

            // Close out manifest.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Walks the document node by node until the closing Manifest tag or the end of input. It
        /// reads the root attributes and delegates each following element. Initialize is called on
        /// the instance on every normal return, including the null-reader case.
        /// </summary>
        private static IManifest ParseManifest(XmlReader rdr, Manifest instance)
        {
            // A null reader yields an initialized manifest with nothing parsed, which is what Read
            // returns when called with its default argument.
            if(rdr == null)
            {
                instance.Initialize();
                return instance;
            }

            var isFirstElement = false;
            // MoveToContent skips the XML declaration, comments and whitespace, so the first node
            // tested is the root element.
            rdr.MoveToContent();

            do
            {
                // Ends the walk at the Manifest end tag in any letter case, so content after the
                // root is never read.
                if (rdr.NodeType == XmlNodeType.EndElement && rdr.LocalName.ToLower() == "manifest")
                {
                    break;
                }

                // decide what to do with this node
                if (rdr.NodeType == XmlNodeType.Element)
                {
                    // make sure the first element is the manifest.
                    if (!isFirstElement)
                    {
                        // The first element seen decides the document: anything other than
                        // Manifest is an error.
                        if (!rdr.LocalName.ToLower().Equals("manifest"))
                        {
                            // if we get here, we may have an error entity
                            if (rdr.LocalName.ToLower().Equals("error"))
                            {
                                // A server error reply is recognized only when a Description
                                // element is the very next node after Error. The following Read
                                // lands on its text, whose value becomes the RecorderException
                                // message. Any other node in that position falls through to the
                                // bad-root XmlException.
                                if (rdr.Read() && rdr.LocalName.ToLower().Equals("description"))
                                {
                                    if (rdr.Read())
                                    {
                                        throw new RecorderException(rdr.Value);
                                    }
                                }

                                throw new XmlException(string.Format(Localization.ManifestParser_BadRootElement, rdr.LocalName));
                            }

                            throw new XmlException(string.Format(Localization.ManifestParser_BadRootElement, rdr.LocalName));
                        }
                        
                        // Set before the attributes are read, so every later element goes to
                        // ParseContextEntities instead of being checked as a root.
                        isFirstElement = true;

                        // pick off the attributes
                        if (rdr.HasAttributes)
                        {
                            // This leaves the reader on the last attribute; the loop's next Read
                            // moves on to the node after the Manifest start tag.
                            while (rdr.MoveToNextAttribute())
                            {
                                // Attributes are applied in document order. A
                                // SchemaNotSupportedException or an unknown-attribute XmlException
                                // raised here escapes unwrapped, unlike errors from child
                                // elements.
                                SetManifestAttr(rdr.LocalName, rdr.Value, instance);
                            }
                        }
                    }
                    else
                    {
                        // parse and add it to the manifest
                        try
                        {
                            // The child serializers in this document stop on their own end tag, so
                            // the outer Read resumes after the child element.
                            ParseContextEntities(rdr, instance);
                        }
                        catch (Exception e)
                        {
                            // Every child failure, such as a FormatException from a bad Guid,
                            // becomes an XmlException that keeps the cause as its inner exception.
                            throw new XmlException(Localization.ManifestParser_ParseError, e);
                        }
                    }
                }

            } while (rdr.Read());

            // Runs after the last child is added, so Initialize sees the complete set of entities.
            instance.Initialize();
            return instance;
        }

        /// <summary>
        /// Handles reading the Mugen Context Entities such as Release, Family, Region, Platform, etc from the XML.
        /// </summary>
        /// <param name="rdr">XmlReader already Moved to the current node</param>
        /// <param name="instance">Manifest instance to add the MugenEntities to.</param>
        public static void ParseContextEntities(XmlReader rdr, MugenContextBase instance)
        {
            
            // Invariant lowercasing makes matching case-insensitive; for example, PACKAGE and
            // Release both reach the release case.
            var nodeLocalNameLower = rdr.LocalName.ToLowerInvariant();

            switch (nodeLocalNameLower)
            {
                case "family":
                // PackageGroup is accepted as an alias for Family, and Package as an alias for
                // Release.
                case "packagegroup":
                    // The parser reads the element and passes the built entity to the instance's
                    // add method as a callback.
                    MugenXmlDataParser.ReadAndInvokeMethod<IFamily>(rdr, instance.AddFamily);
                    break;
                case "release":
                case "package":
                    MugenXmlDataParser.ReadAndInvokeMethod<IRelease>(rdr, instance.AddRelease);
                    break;
                case "platform":
                    MugenXmlDataParser.ReadAndInvokeMethod<IPlatform>(rdr, instance.AddPlatform);
                    break;
                case "region":
                    MugenXmlDataParser.ReadAndInvokeMethod<Region>(rdr, instance.AddRegion);
                    break;
                case "category":
                    MugenXmlDataParser.ReadAndInvokeMethod<ICategory>(rdr, instance.AddCategory);
                    break;
                case "bundle":
                    MugenXmlDataParser.ReadAndInvokeMethod<IBundle>(rdr, instance.AddBundle);
                    break;
                case "product":
                    MugenXmlDataParser.ReadAndInvokeMethod<IProduct>(rdr, instance.AddProduct);
                    break;
                default:
                    // Depth 0 means the unknown element is itself at the document's top level, so
                    // it is reported as a bad root rather than an unknown child.
                    if (rdr.Depth == 0)
                    {
                        throw new XmlException(string.Format(Localization.ManifestParser_BadRootElement, rdr.LocalName));
                    }

                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName, "<Manifest/>"));


            }
        }

        /// <summary>
        /// Matches attribute names case-insensitively and throws for any name not listed, so a
        /// manifest with an extra root attribute fails to parse.
        /// </summary>
        private static void SetManifestAttr(string attr, string val, Manifest instance)
        {
            switch (attr.ToLower())
            {
                case "schemaversion":
                    // int.Parse throws FormatException for a non-numeric value. The version is
                    // stored before the support check, so the instance already holds a rejected
                    // version when the exception is thrown.
                    instance.SchemaVersion = int.Parse(val);
                    // check the version number
                    if (!Manifest.SupportedSchemaVersions.Contains(instance.SchemaVersion))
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
                    // An UpdateUrl that fails validateUrl is dropped silently and leaves
                    // ClientUpdateRequired untouched. A valid one sets the URL and also flags that
                    // a client update is required.
                    if (validateUrl(val))
                    {
                        instance.UpdateUrl = val;
                        instance.ClientUpdateRequired = true;
                    }

                    break;

                case "tag":
                    instance.Tag = val;
                    break;

                default:
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute, "Manifest/" + attr));
            }
        }

        /// <summary>
        /// Returns true only for a non-empty string that the Uri constructor accepts as an absolute
        /// URI. A string with no scheme, such as a bare file name, throws UriFormatException and
        /// yields false.
        /// </summary>
        private static bool validateUrl(string url)
        {
            bool retval = false;
            try
            {
                if (!string.IsNullOrEmpty(url))
                {
                    // The Uri is built only to run its validation and is then discarded.
                    new Uri(url);
                    retval = true;
                }
            }
            catch (ArgumentNullException)
            {
                // intentionally left blank
            }
            catch (UriFormatException)
            {
                // intentionally left blank
            }

            return retval;
        }
    }
}
