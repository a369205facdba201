using System;
using System.Xml;

namespace Cyletec.Mugen.Serializers
{
	/// <summary>
	/// Serializer for options
	/// </summary>
	public class OptionSerializer : IMugenSerializer<IOption>
	{
		#region IMugenSerializer Members

		/// <summary>
		/// Reads Option from an xml document 
		/// </summary>
		/// <param name="reader">The xml reader to the data</param>
		/// <returns>New option instance</returns>
		public IOption Read(XmlReader reader = null)
		{
			// A null reader yields an Option with default values.
			var option = new Option();
			ParseOption(reader, option);
			return option;
		}

		/// <summary>
		/// Reads Option from an xml document and calls method on returned Option
		/// </summary>
		/// <param name="reader">The xml reader to the data</param>
		/// <param name="method">The method to invoke</param>
		public void ReadAndInvokeMethod(XmlReader reader, Action<IOption> method)
		{
			// The freshly read Option is passed straight to the callback.
			method.Invoke(Read(reader));
		}

		/// <summary>
		/// Write Option to xml writer
		/// </summary>
		/// <param name="writer">The xml writer to use</param>
		/// <param name="option">Option instance to be written to xml</param>
		public void Write(XmlWriter writer, IOption option)
		{
			writer.WriteStartElement("Option");
			writer.WriteAttributeString("Id", option.Id.ToString());
			writer.WriteAttributeString("Name", option.Name);
			// Optional attributes are omitted when empty. Id, Name and Order are always written.
			if (!string.IsNullOrEmpty(option.Description))
			{
				writer.WriteAttributeString("Description", option.Description);
			}
			if (!string.IsNullOrEmpty(option.Icon))
			{
				writer.WriteAttributeString("Icon", option.Icon);
			}
			if (!string.IsNullOrEmpty(option.IconMimeType))
			{
				writer.WriteAttributeString("IconMimeType", option.IconMimeType);
			}
			writer.WriteAttributeString("Order", option.Order.ToString());
			writer.WriteEndElement();
		}

		#endregion

		#region private

		/// <summary>
		/// Reads the specified xml document into an Option instance.
		/// </summary>
		/// <param name="rdr">The xml reader to the data to fill the option instance from.</param>
		/// <param name="option">The option pre-allocated instance</param>
		/// <exception cref="System.Xml.XmlException">Thrown when there is a problem reading and initializing the configuration.</exception>
		private void ParseOption(XmlReader rdr, Option option)
		{
			if (rdr == null)
			{
				return;
			}
			// The first element must be Option; anything else throws. The loop stops right after
			// the attributes, leaving the reader on the last attribute. Child content is not
			// consumed.
			bool familyStarted = false;

			do
			{
				// Ignore EndElements and process Starts and other non-Element nodes
				if (rdr.NodeType == XmlNodeType.Element)
				{
					// look for the Option element
					if (rdr.LocalName.Equals("option", StringComparison.OrdinalIgnoreCase) && !familyStarted)
					{
						// An Option element without attributes keeps all defaults.
						if(rdr.HasAttributes)
						{
							familyStarted = true;

							// READ THE ATTRIBUTES:
							while (rdr.MoveToNextAttribute())
							{
								SetAttributes(rdr.LocalName, rdr.Value, option);
							}
						}
						break;
					}
					else
					{
						throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName, "<Option/>"));
					}
				}
			} while (rdr.Read());
		}

		/// <summary>
		/// Sets attributes of the Option
		/// </summary>
		/// <param name="attr">Attribute to set</param>
		/// <param name="val">Value of attribute</param>
		/// <param name="option">Option instance</param>
		private static void SetAttributes(string attr, string val, Option option)
		{
			switch (attr.ToLowerInvariant())
			{
				case "id":
					// Guid.Parse and int.Parse throw on malformed values. An unknown attribute
					// throws as well.
					option.Id = Guid.Parse(val);
					break;
				case "name":
					option.Name = val;
					break;
				case "description":
					option.Description = val;
					break;
				case "icon":
					option.Icon = val;
					break;
				case "iconmimetype":
					option.IconMimeType = val;
					break;
				case "order":
					option.Order = int.Parse(val);
					break;
				default:
					throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute, "Option/@" + attr));
			}
		}

		#endregion
	}
}
