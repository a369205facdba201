/*
 * Reads and writes a single Release element, also accepted under the name Package. ParsePackage
 * walks the reader from the start tag to the matching end tag, sending the element's attributes to
 * ReadAttribute and each child element to ReadElement. Both methods are virtual, so subclasses can
 * extend what is accepted. Child elements the built-in cases don't know are offered to the
 * injected add-in serializers in order. The same add-ins append their content in Write, after the
 * built-in attributes and children. The names written by WriteAttributes and WriteElements are the
 * ones the read side matches case-insensitively.
 */
namespace Cyletec.Mugen.Serializers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;
    using Cyletec.Mugen;
    using Cyletec.NDI.Utilities;
    using Cyletec.NDI.Utilities.Extensions;

    /// <summary>
    /// Serializes and deserializes
    /// </summary>
    public class ReleaseSerializer : IMugenSerializer<IRelease>
    {
        /// <summary>
        /// Add-in serializers, used to claim unknown child elements on read and to append extra
        /// content on write; their order decides which one sees an element first.
        /// </summary>
        private readonly IEnumerable<IAddInSerializer<IRelease>> _serializers;

        /// <summary>
        /// The sequence is stored as given and enumerated again on every unknown child and every
        /// Write, so a lazily built sequence is re-evaluated each time.
        /// </summary>
        public ReleaseSerializer(IEnumerable<IAddInSerializer<IRelease>> serializers)
        {
            _serializers = serializers;
        }

        /// <summary>
        /// Parses and sets attributes present in the <see cref="Release"/> element tag.
        /// </summary>
        /// <param name="attr">The name of the attribute.</param>
        /// <param name="val">The value of the attribute.</param>
        /// <param name="instance">The instance of <see cref="Release"/> to change.</param>
        protected virtual void ReadAttribute(string attr, string val, Release instance)
        {
            // Attribute names are matched case-insensitively, and unknown names throw, so every
            // attribute a Release may carry needs a case here.
            switch (attr.ToLower())
            {
                case "id":
                    // A malformed Guid is rethrown as FormatException naming the Release/@id path,
                    // with the parse error as its inner exception.
                    try
                    {
                        instance.Id = new Guid(val);
                    }
                    catch (Exception e)
                    {
                        throw new FormatException(
                            string.Format(
                                Localization.ManifestParser_FormatError,
                                "Guid",
                                val,
                                "Release/@" + attr), e);
                    }

                    break;

                case "serverversion":
                    try
                    {
                        // Convert.ToInt32 throws for non-numeric text, and the rethrow keeps that
                        // error as its cause.
                        instance.ServerVersion = Convert.ToInt32(val);
                    }
                    catch (Exception e)
                    {
                        throw new FormatException(
                            string.Format(
                                Localization.ManifestParser_FormatError,
                                "Guid",
                                val,
                                "Release/@" + attr), e);
                    }

                    break;

                case "order":
                    // int.Parse failures are not wrapped and reach the caller as plain
                    // FormatException.
                    instance.Order = int.Parse(val);
                    break;
                case "name":
                    // Remove both HTML tags and any dual languages because one off releases
                    // can have dual language strings while other don't.
                    instance.Name = val.GetSingleLanguageStringFromDualDualLanguage().RemoveHTMLTags();
                    break;

                case "description":
                    instance.Description = val;
                    break;

                case "eula":
                    instance.EULA = val;
                    break;

                case "version":
                    instance.Version = val;
                    break;

                case "installdir":
                    // Environment variables are expanded first, then one trailing separator is
                    // dropped. For example, %TEMP%\App\ becomes the expanded temp folder followed
                    // by \App. A value ending in two separators keeps one of them.
                    var installDir = Environment.ExpandEnvironmentVariables(val);
                    if (!string.IsNullOrEmpty(installDir))
                    {
                        if (installDir.EndsWith(@"\") || installDir.EndsWith("/"))
                        {
                            installDir = installDir.Substring(0, installDir.Length - 1);
                        }
                    }

                    // An empty value is stored as empty, without trimming.
                    instance.InstallDirectory = installDir;
                    break;
                case "installcommand":
                    instance.Installcmd = val;
                    break;

                case "uninstallcommand":
                    instance.Uninstallcmd = val;
                    break;

                case "cancelallowed":
                    // These flags go through the AsBool extension; Write emits CancelAllowed and
                    // DefaultSelection as lowercase true or false.
                    instance.IsCancelable = val.AsBool();
                    break;
                case "defaultselection":
                    instance.DefaultSelection = val.AsBool();
                    break;
                case "express":
                    instance.express = val.AsBool();
                    break;
                case "detailsurl":
                    instance.DetailsUrl = val;
                    break;
                case "deepestpathlength":
                    // An empty DeepestPathLength reads as 0 instead of failing in int.Parse; Write
                    // always emits a number for it.
                    if (string.IsNullOrEmpty(val))
                    {
                        instance.DeepestPathLength = 0;
                    }
                    else 
                    {
                        instance.DeepestPathLength = int.Parse(val);
                    }

                    break;
                case "packagingformat":
                    // The integer is cast straight to the enum, so a number with no named member
                    // is stored as it is. Write casts it back to int, which keeps the round trip
                    // exact.
                    instance.PackagingFormat = (NDI.Common.Models.PackagingFormat)Convert.ToInt32(val);
                    break;
                case "attributes":
                    instance.Attributes = (NDI.Common.ReleaseAttributes)Convert.ToInt32(val);                    
                    break;
                case "qualifier":
                    instance.Qualifier = val;
                    break;
                case "masterablenote":
                    instance.MasterableNote = val;
                    break;
                // InstallDate is accepted and ignored, so it does not hit the unknown-attribute
                // error.
                case "installdate":
                    break;
                default:
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute, "Release/@" + attr));
            }
        }

        /// <summary>
        /// Parses the element from the xml into a release and applies changes made to a provided instance.
        /// </summary>
        /// <param name="reader">The reader to get the Element from.</param>
        /// <returns>An IRelease created from parsing the xml.</returns>
        public IRelease Read(XmlReader reader = null)
        {
            // With a null reader ParsePackage returns at once, so the Release keeps its
            // constructor defaults and IsValid is never set here.
            var release = new Release();
            ParsePackage(reader, release);
            return release;
        }

        public void ReadAndInvokeMethod(XmlReader reader, Action<IRelease> method)
        {
            // Parsing finishes before the callback runs, so the callback never sees a partly
            // filled release; a parse error means it is not called at all.
            method.Invoke(this.Read(reader));
        }

        public void Write(XmlWriter writer, IRelease release)
        {
            // Attributes go out before any child element because XmlWriter rejects an attribute
            // once element content has started; add-in content comes last.
            writer.WriteStartElement("Release");
            WriteAttributes(writer, release);
            WriteElements(writer, release);
            
            foreach (var serializer in _serializers)
            {
                serializer.WriteAllContent(writer, release);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// This is the write order only; the read side accepts these children in any order.
        /// </summary>
        protected virtual void WriteElements(XmlWriter writer, IRelease release)
        {
            foreach (var exitCode in release.ExitCodes)
            {
                MugenXmlDataParser.Write(writer, exitCode);
            }

            foreach (var dependency in release.Dependencies)
            {
                // Both dependency lists share one serializer and differ only by tag, which
                // ReadElement uses to route each back to the right list.
                new DependencySerializer().Write(writer, dependency, "InstallerDependency");
            }

            foreach (var dependency in release.RuntimeDependencies)
            {
                new DependencySerializer().Write(writer, dependency, "RuntimeDependency");
            }

            foreach (var compatibility in release.Compatibilities)
            {
                MugenXmlDataParser.Write(writer, compatibility);
            }

            // Serialize file parts.
            foreach (var piece in release.Pieces)
            {
                MugenXmlDataParser.Write(writer, piece);
            }

            // Serialize platform refs.
            foreach (var platformRef in release.PlatformRefs)
            {
                writer.WriteStartElement("PlatformRef");
                // Platform references are written as bare Guids in an Id attribute, the exact
                // attribute name ReadElement asks for.
                writer.WriteAttributeString("Id", platformRef.ToString());
                writer.WriteEndElement();
            }

            // Write Region Refs
            foreach (var region in release.Regions)
            {
                writer.WriteStartElement("RegionRef");
                writer.WriteAttributeString("Id", region.Guid.ToString());
                writer.WriteEndElement();
            }

            // write locales
            foreach (CultureInfo cultureInfo in release.Locales)
            {
                writer.WriteStartElement("Locale");
                // The culture name becomes the element's text, for example a Locale element
                // containing en-US, which ReadElement reads back from the following text node.
                writer.WriteValue(cultureInfo.Name);
                writer.WriteEndElement();
            }

            // Write AddOn Refs
            foreach (var addOnToRef in release.AddOnToRefs)
            {
                writer.WriteStartElement("AddOnToRef");
                writer.WriteAttributeString("Id", addOnToRef.ToString());
                writer.WriteEndElement();
            }

            // Serialize Masterable.
            foreach (var master in release.Masterable)
            {
                new NDI.Core.Serializers.MasterableSerializer().Write(writer, master);
            }
        }

        /// <summary>
        /// Consumes one Release or Package element and leaves the reader there for the caller's
        /// next Read. It stops on that element's end tag, or right after the start tag if the
        /// element is self-closing.
        /// </summary>
        private void ParsePackage(XmlReader rdr, Release instance)
        {
            if(rdr == null)
            {
                return;
            }

            var isInReleaseElement = false;
            do
            {
                #region EndELement Checks
                // Child end tags, such as the one closing a Locale, are ignored here; only a
                // Release or Package end tag stops the walk.
                if (rdr.NodeType == XmlNodeType.EndElement &&
                    (rdr.LocalName.ToLower() == "release" || rdr.LocalName.ToLower() == "package"))
                {
                    // all release children have been read
                    break;
                }
                #endregion

                #region Element Interpretation
                if (rdr.NodeType == XmlNodeType.Element)
                {
                    // for Release, clear out state
                    if ((rdr.LocalName.ToLower() == "release" || rdr.LocalName.ToLower() == "package") &&
                        !isInReleaseElement)
                    {
                        isInReleaseElement = true;
                        // Captured before moving to the attributes, since IsEmptyElement is
                        // meaningful only on the element node itself.
                        var isEmpty = rdr.IsEmptyElement;
                        if (rdr.HasAttributes)
                        {
                            while (rdr.MoveToNextAttribute())
                            {
                                // set release attributes
                                ReadAttribute(rdr.LocalName, rdr.Value, instance);
                            }
                        }
                        // A self-closing element has no end tag, so without this break the loop
                        // would go on reading the following siblings as children.
                        if(isEmpty) break;
                    }
                    else
                    {
                        // Any element met before the Release start tag is rejected.
                        if (!isInReleaseElement)
                        {
                            throw new XmlException(
                                string.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName,
                                    "<Release/>"));
                        }

                        // parsing Release's children elements
                        ReadElement(rdr, instance);
                    }
                }
                #endregion
            } while (rdr.Read());
            // Set once the element has been walked without an exception, whether the walk stopped
            // at the end tag or at the end of input.
            instance.IsValid = true;
        }

        protected virtual void ReadElement(XmlReader rdr , Release instance)
        {
            // Names are lowercased with the current culture before matching.
            string nodeName = rdr.LocalName.ToLower();
            switch (nodeName)
            {
                case "exitcode":
                    instance.AddExitCode(MugenXmlDataParser.Read<NDI.Common.Models.IExitCode>(rdr));
                    break;

                case "installerdependency":
                case "dependency": // supported until the XSD is reverted.
                    instance.AddDependency(MugenXmlDataParser.Read<IDependency>(rdr));
                    break;

                case "runtimedependency":
                    instance.AddRuntimeDependency(MugenXmlDataParser.Read<IDependency>(rdr));
                    break;

                case "compatibility":
                    instance.AddCompatibility(MugenXmlDataParser.Read<ICompatibility>(rdr));
                    break;
                case "piece":
                    instance.AddPiece(MugenXmlDataParser.Read<NDI.Common.Models.IFile>(rdr));
                    break;

                case "platform":
                case "platformref":
                    // GetAttribute matches the name Id exactly. If the attribute is missing, null
                    // reaches Guid.Parse, which throws.
                    instance.AddPlatform(Guid.Parse(rdr.GetAttribute("Id")));
                    break;
                case "regionref":
                    instance.AddRegionRef(Guid.Parse(rdr.GetAttribute("Id")));
                    break;
                case "locale":
                    // A self-closing Locale has no text, so it adds nothing.
                    if (rdr.IsEmptyElement)
                        break;
                    // Steps onto the text node and adds its value; the Locale end tag that follows
                    // is then skipped by the loop in ParsePackage.
                    rdr.Read();
                    instance.AddLocale(rdr.Value);
                    break;
                case "addontoref":
                    instance.AddAddOnToRef(Guid.Parse(rdr.GetAttribute("Id")));
                    break;
                case "masterable":
                    // Seen incomplete masterable here which stops the manifest parsing entirely.
                    try
                    {
                        instance.AddMasterable(MugenXmlDataParser.Read<NDI.Common.Models.IMasterable>(rdr));
                    }
                    catch (Exception e)
                    {
                        // The error is logged and the remaining children are still read.
                        Logger.Instance.Log(e, true);
                    }
                    break;
                default:
                    // The first add-in that reports it handled the element wins, and later add-ins
                    // are not asked.
                    bool found = false;
                    foreach (var serializer in _serializers)
                    {
                        if (serializer.ReadElement(rdr, instance))
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        // Raised only when neither a built-in case nor any add-in claims the
                        // element.
                        throw new XmlException(String.Format(
                            Localization.ManifestParser_UnrecognizedChild,
                            rdr.LocalName,
                            "<Release/>"));
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes the same attribute set for every release.
        /// </summary>
        protected virtual void WriteAttributes(XmlWriter writer, IRelease release)
        {
            // attributes
            writer.WriteAttributeString("Id", release.Id.ToString());
            // Enums are written as their integer values to match the Convert.ToInt32 reads in
            // ReadAttribute.
            writer.WriteAttributeString("PackagingFormat", ((int)release.PackagingFormat).ToString());
            writer.WriteAttributeString("Name", release.Name);
            writer.WriteAttributeString("Description", release.Description);
            writer.WriteAttributeString("EULA", release.EULA);
            writer.WriteAttributeString("Version", release.Version);
            writer.WriteAttributeString("DeepestPathLength", release.DeepestPathLength.ToString());
            writer.WriteAttributeString("InstallDir", release.InstallDirectory);
            // Booleans are written as lowercase true or false.
            writer.WriteAttributeString("CancelAllowed", release.IsCancelable ? "true" : "false");
            writer.WriteAttributeString("Order", release.Order.ToString());
            writer.WriteAttributeString("Attributes", ((int)release.Attributes).ToString());
            writer.WriteAttributeString("InstallCommand", release.Installcmd);
            writer.WriteAttributeString("UninstallCommand", release.Uninstallcmd);
            writer.WriteAttributeString("DetailsUrl", release.DetailsUrl);
            writer.WriteAttributeString("DefaultSelection", release.DefaultSelection ? "true" : "false");
            writer.WriteAttributeString("ServerVersion", release.ServerVersion.ToString());
            writer.WriteAttributeString("Qualifier", release.Qualifier);
            writer.WriteAttributeString("MasterableNote", release.MasterableNote);
        }
    }
}
