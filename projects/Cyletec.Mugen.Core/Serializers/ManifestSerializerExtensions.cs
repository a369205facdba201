/*
 * Reads one child element of a manifest into the given context, choosing a reader by the element's
 * lower-cased local name and passing that context's matching Add method so the parsed entity is
 * added as soon as it is read; any other name throws an XmlException.
 */
using System;
using System.Xml;

namespace Cyletec.Mugen.Serializers
{
	/// <summary>
	/// Extension methods for parsing manifest entities
	/// </summary>
	public static class ManifestSerializerExtensions
	{
		public static void ParseContextEntities(this ISerializerFactory serializerFactory, XmlReader rdr, MugenContextBase instance)
		{
			switch (rdr.LocalName.ToLowerInvariant())
			{
				case "family":
				// Both tag spellings are parsed as the same IFamily entity.
				case "packagegroup":
					MugenXmlDataParser.ReadAndInvokeMethod<IFamily>(serializerFactory, rdr, instance.AddFamily);
					break;
				case "release":
				case "package":
					// Releases use the factory's dedicated release serializer instead of the
					// generic parser.
					serializerFactory.GetReleaseSerializer().ReadAndInvokeMethod(rdr, instance.AddRelease);
					break;
				case "platform":
					MugenXmlDataParser.ReadAndInvokeMethod<IPlatform>(serializerFactory, rdr, instance.AddPlatform);
					break;
				case "region":
					MugenXmlDataParser.ReadAndInvokeMethod<Region>(serializerFactory, rdr, instance.AddRegion);
					break;
				case "category":
					MugenXmlDataParser.ReadAndInvokeMethod<ICategory>(serializerFactory, rdr, instance.AddCategory);
					break;
				case "bundle":
					MugenXmlDataParser.ReadAndInvokeMethod<IBundle>(serializerFactory, rdr, instance.AddBundle);
					break;
				case "product":
					MugenXmlDataParser.ReadAndInvokeMethod<IProduct>(serializerFactory, rdr, instance.AddProduct);
					break;
				default:
					// Depth zero means the unknown element is the document root, so it is reported
					// as a bad root rather than a stray child.
					if (rdr.Depth == 0)
					{
						throw new XmlException(string.Format(Localization.ManifestParser_BadRootElement, rdr.LocalName));
					}
					else
					{
						throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName, "<Manifest/>"));
					}
			}
		}
	}
}
