using System;
using System.Linq;
using System.Xml;

namespace Cyletec.Mugen.Serializers
{
	/// <summary>
	/// Serializer for package groups
	/// </summary>
	public abstract class PackageGroupSerializer<TPackageGroup, TPackageGroupInterface> : IMugenSerializer<TPackageGroupInterface>
		where TPackageGroup :
			PackageGroup,
			TPackageGroupInterface,
			new()
	{
		public abstract string ElementTag { get; }

		#region public members

		/// <summary>
		/// Reads Family from an xml document 
		/// </summary>
		/// <param name="reader">The xml reader to the data</param>
		/// <returns>New family instance</returns>
		public TPackageGroupInterface Read(XmlReader reader = null)
		{
			// The new() constraint lets each subclass pick the concrete type, while ElementTag
			// names its element.
			var family = new TPackageGroup();
			SerializerParse(reader, family);
			return family;
		}

		/// <summary>
		/// Reads Family from an xml document and calls method on returned Family
		/// </summary>
		/// <param name="reader">The xml reader to the data</param>
		/// <param name="method">The method to invoke</param>
		public void ReadAndInvokeMethod(XmlReader reader, Action<TPackageGroupInterface> method)
		{
			method.Invoke(Read(reader));
		}

		/// <summary>
		/// Write Family to xml writer
		/// </summary>
		/// <param name="writer">The xml writer to use</param>
		/// <param name="packageGroup">Family instance to be written to xml</param>
		public void Write(XmlWriter writer, TPackageGroupInterface packageGroup)
		{
			// Only TPackageGroup instances can be written. Any other implementation reaches
			// SerializerWrite as null.
			SerializerWrite(writer, packageGroup as TPackageGroup);
		}

		#endregion

		#region private

		/// <summary>
		/// Sets attributes of the package group
		/// </summary>
		/// <param name="attr">Attribute to set</param>
		/// <param name="val">Value of attribute</param>
		/// <param name="packageGroup">Package group instance</param>
		static void SetAttributes(string attr, string val, TPackageGroup packageGroup)
		{
			switch (attr.ToLowerInvariant())
			{
				case "id":
					// A non-GUID Id is taken as an integer and mapped with ToPseudoId. A
					// non-numeric Id makes Convert.ToInt32 throw.
					if (Guid.TryParse(val, out Guid validId))
					{
						packageGroup.Id = validId;
					}
					else
					{
						// Serializing to xml might produce a legacy id as a sequentially increasing integer from [1, x]
						packageGroup.Id = packageGroup.ToPseudoId(Convert.ToInt32(val));
					}
					break;
				case "name":
					packageGroup.Name = val;
					break;

				// "gamecode" is accepted as another name for the description.
				case "gamecode":
				case "description":
					packageGroup.Description = val;
					break;

				case "icon":
					packageGroup.Icon = val;
					break;

				case "expirationdate":
                    {
						// The round-trip "O" format matches what SerializerWrite emits. A value
						// with no offset is taken as local time. An unparseable date is ignored
						// and the default stays.
						if (DateTime.TryParseExact(val, "O", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime expires))
						{
							packageGroup.ExpirationDate = expires;
						}
					}
					break;

				case "order":
					packageGroup.Order = int.Parse(val);
					break;

				case "platform":
					packageGroup.PlatformId = Guid.Parse(val);
					break;

				default:
					throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute, "@" + packageGroup?.ToString() + "/" + attr));
			}
		}

		public void SerializerWrite(XmlWriter writer, TPackageGroup packageGroup)
		{
			writer.WriteStartElement(ElementTag);
			writer.WriteAttributeString("Id", packageGroup.Id.ToString());
			writer.WriteAttributeString("Name", packageGroup.Name);
			writer.WriteAttributeString("Description", packageGroup.Description);
			writer.WriteAttributeString("Icon", packageGroup.Icon);
			// Invariant culture keeps the date and order readable regardless of the machine's
			// culture.
			writer.WriteAttributeString("ExpirationDate", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:O}", packageGroup.ExpirationDate));
			writer.WriteAttributeString("Order", packageGroup.Order.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteAttributeString("Platform", packageGroup.PlatformId.ToString());

			// A group with errors writes only its Error elements. Its family, release and toolset
			// refs are not written.
			if (packageGroup.Errors.Any())
			{
				foreach (string error in packageGroup.Errors)
				{
					writer.WriteStartElement("Error");
					writer.WriteString(error);
					writer.WriteEndElement();
				}
			}
			else
			{
				foreach (var familyRef in packageGroup.FamilyRefs)
				{
					writer.WriteStartElement("FamilyRef");
					writer.WriteAttributeString("Id", familyRef.ToString());
					writer.WriteEndElement();
				}
				foreach (var releaseRef in packageGroup.ReleaseRefs)
				{
					writer.WriteStartElement("ReleaseRef");
					writer.WriteAttributeString("Id", releaseRef.ToString());
					writer.WriteEndElement();
				}
				foreach (var toolsetRef in packageGroup.ToolsetRefs)
				{
					// A toolset missing from ToolsetAutoSelect is written as not selected by
					// default.
					packageGroup.ToolsetAutoSelect.TryGetValue(toolsetRef, out bool selected);
					writer.WriteStartElement("ToolsetRef");
					writer.WriteAttributeString("Id", toolsetRef.ToString());
					writer.WriteAttributeString("IsSelectedByDefault", selected.ToString());
					writer.WriteEndElement();
				}
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads the specified xml document into a package group instance.
		/// </summary>
		/// <param name="rdr">The xml reader to the data to fill the package group instance from.</param>
		/// <param name="packageGroup">The package group pre-allocated instance</param>
		/// <exception cref="System.Xml.XmlException">Thrown when there is a problem reading and initializing the configuration.</exception>
		public void SerializerParse(XmlReader rdr, TPackageGroup packageGroup)
		{
			// rdr must not be null and must be positioned on or before the group element.
			do
			{
				// leave this loop when we get to PackageGroup end element
				if ((rdr.NodeType == XmlNodeType.EndElement) && (rdr.LocalName.Equals(ElementTag, System.StringComparison.OrdinalIgnoreCase)))
				{
					break;
				}

				// Ignore EndElements and process Starts and other non-Element nodes
				if (rdr.NodeType == XmlNodeType.Element)
				{
					if (rdr.LocalName.Equals(ElementTag, StringComparison.OrdinalIgnoreCase))
					{
						// IsEmptyElement must be read before MoveToNextAttribute. On an attribute
						// node it reports false.
						bool isEmptyElement = rdr.IsEmptyElement;

						// read the package group attributes
						if (rdr.HasAttributes)
						{
							while (rdr.MoveToNextAttribute())
							{
								SetAttributes(rdr.LocalName, rdr.Value, packageGroup);
							}
						}

						if (isEmptyElement)
						{
							// A self-closing element has no end tag, so the loop must stop here or
							// it would read into following siblings.
							break;
						}
					}
					else if (rdr.LocalName.Equals("familyref", StringComparison.OrdinalIgnoreCase))
					{
						if (rdr.LocalName.ToLowerInvariant() == "familyref")
						{
							// Only the first attribute is looked at, and it must be Id. With no
							// attributes the reader stays on the element, whose name then fails
							// the Id check.
							rdr.MoveToNextAttribute();
							if (!rdr.LocalName.Equals("id", StringComparison.OrdinalIgnoreCase))
							{
								throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute, "FamilyRef/@" + rdr.LocalName));
							}
							packageGroup.FamilyRefs.Add(Guid.Parse(rdr.Value));
						}
						else
						{
							throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName, "<FamilyRef/>"));
						}
					}
					else if (rdr.LocalName.Equals("releaseref", StringComparison.OrdinalIgnoreCase))
					{
						if (rdr.LocalName.ToLowerInvariant() == "releaseref")
						{
							rdr.MoveToNextAttribute();
							if (!rdr.LocalName.Equals("id", StringComparison.OrdinalIgnoreCase))
							{
								throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute, "ReleaseRef/@" + rdr.LocalName));
							}
							packageGroup.ReleaseRefs.Add(Guid.Parse(rdr.Value));
						}
						else
						{
							throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName, "<ReleaseRef/>"));
						}
					}
					else if (rdr.LocalName.Equals("toolsetref", StringComparison.OrdinalIgnoreCase))
					{
						if (rdr.LocalName.ToLowerInvariant() == "toolsetref")
						{
							var id = Guid.Empty;
							var selected = false;

							// ToolsetRef attributes may come in any order, but Id is required.
							while (rdr.MoveToNextAttribute())
							{
								switch (rdr.LocalName.ToLower())
								{
									case "id":
										id = Guid.Parse(rdr.Value);
										break;
									case "isselectedbydefault":
										selected = bool.Parse(rdr.Value);
										break;
									default:
										throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute, "ToolsetRef/@" + rdr.LocalName));
								}
							}

							if (id != Guid.Empty)
							{
								packageGroup.ToolsetRefs.Add(id);
								// A repeated Id keeps the last IsSelectedByDefault value.
								packageGroup.ToolsetAutoSelect[id] = selected;
							}
							else
							{
								throw new XmlException(string.Format(Localization.ManifestParser_ExpectedAttribute, "ToolsetRef/@Id"));
							}
						}
						else
						{
							throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName, "<ReleaseRef/>"));
						}
					}
					else if (rdr.LocalName.Equals("error", StringComparison.OrdinalIgnoreCase))
					{
						rdr.MoveToContent();
						// This moves onto the text node inside Error, whose value is stored as the
						// message.
						rdr.Read();
						packageGroup.Errors.Add(rdr.Value.ToString());
					}
					else
					{
						throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName, "<" + ElementTag + "/>"));
					}
				}
			} while (rdr.Read());
		}

		#endregion
	}
}
