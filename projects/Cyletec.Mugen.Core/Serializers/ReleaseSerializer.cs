/*
 * Reads and writes a release as a Release element; a Package element is read the same way. Read
 * creates a Release that carries the application context and passes it to ParsePackage.
 * ParsePackage takes the attributes of the first release or package element through the exact-case
 * attribute mapper. It then sends each child element, by its lowercased name, to ReadElement,
 * which hands the element to an injected sub-serializer or to the add-in serializers. It stops at
 * the closing release or package tag. Write emits the attributes, then the built-in child
 * elements, then each add-in's content, all inside one Release element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Cyletec.NDI.Common;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Core.Models;
using Cyletec.NDI.Core.Serializers;
using Cyletec.NDI.Infrastructure;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;
using Unity;
using Logger = Cyletec.Mugen.Logger;

namespace Cyletec.Mugen.Serializers
{
    public class ReleaseSerializer : IMugenSerializer<IRelease>
    {
        #region Private Members
        /// <summary>
        /// These add-in serializers are tried in enumeration order for child elements that
        /// ReadElement does not recognize. On write, every one of them gets to add content.
        /// </summary>
        private readonly IEnumerable<IAddInSerializer<IRelease>> _serializers;
        private readonly IMugenSerializer<IDependency> _dependencySerializer;
        private readonly IMugenSerializer<ICompatibility> _compatibilitySerializer;
        private readonly IMugenSerializer<IExitCode> _exitCodeSerializer;
        private readonly IMugenSerializer<IFile> _fileSerializer;
        private readonly IMugenSerializer<IMasterable> _masterableSerializer;
        private readonly IApplicationContext _applicationContext;
        private readonly IUnityContainer _services;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs the <see cref="ReleaseSerializer"/> object with the inherited
        /// serializers.
        /// </summary>
        /// <param name="serializers">The series of serializations used to read and write content.</param>
        /// <param name="services">Services container that has all injected types.</param>
        /// <param name="dependencySerailizer">Serializer for IDependency objects.</param>
        /// <param name="compatibilitySerializer">Serializer for ICompatibility objects.</param>
        /// <param name="exitCodeSerializer">Serializer for IExitCode objects.</param>
        /// <param name="fileSerializer">Serializer for IFile objects.</param>
        /// <param name="masterableSerializer">Serializer for IMasterable objects.</param>
        /// <param name="applicationContext"><see cref="IApplicationContext"/> instance.</param>

        public ReleaseSerializer(IEnumerable<IAddInSerializer<IRelease>> serializers, IUnityContainer services, IMugenSerializer<IDependency> dependencySerailizer, IMugenSerializer<ICompatibility> compatibilitySerializer, IMugenSerializer<IExitCode> exitCodeSerializer, IMugenSerializer<IFile> fileSerializer, IMugenSerializer<IMasterable> masterableSerializer, IApplicationContext applicationContext)
        {
            _services = services;
            _serializers = serializers;
            _dependencySerializer = dependencySerailizer;
            _compatibilitySerializer = compatibilitySerializer;
            _exitCodeSerializer = exitCodeSerializer;
            _fileSerializer = fileSerializer;
            _masterableSerializer = masterableSerializer;
            _applicationContext = applicationContext;
        }
        #endregion

        #region Managed Read Methods
        /// <summary>
        /// Parses the Release object from XML
        /// </summary>
        /// <param name="reader">The <see cref="XmlReader"/> to load XML from.</param>
        /// <returns><see cref="IRelease"/></returns>
        public IRelease Read(XmlReader reader = null)
        {
            // The context is set when the Release is created, so it is present even when a null
            // reader makes ParsePackage return without parsing and without setting IsValid.
            var returnable = new Release {AppContext = _applicationContext};
            ParsePackage(reader, returnable);
            return returnable;
        }

        public void ReadAndInvokeMethod(XmlReader reader, Action<IRelease> method)
        {
            method(Read(reader));
        }

        /// <summary>
        /// A overridable method from read. This populates the `ReleaseSerializer`-specific XML elements.
        /// 
        /// To extend package XML, you will need to create either a `IMugenSerializer` or `IAddInSerializer`. 
        /// </summary>
        /// <param name="rdr"><see cref="XmlReader"/></param>
        /// <param name="instance"><see cref="Release"/></param>
        /// <param name="nodeName">This is the `LocalName` of the current element the `rdr` is pointing at. This is insurance you'll want to use this instead of `rdr.LocalName`.</param>
        protected virtual void ReadElement(XmlReader rdr, Release instance, string nodeName)
        {
            //Parsing depends and products
            switch(nodeName)
            {
                // nodeName arrives already lowercased from ParsePackage, which is why every case
                // label is lowercase.
                case "exitcode":
                    instance.AddExitCode(_exitCodeSerializer.Read(rdr));
                    break;

                // Both names go into the same dependency list. Write emits these items as
                // InstallerDependency, so they come back into this list on read.
                case "installerdependency":
                case "dependency":
                    instance.AddDependency(_dependencySerializer.Read(rdr));
                    break;

                // Runtime dependencies use the same sub-serializer but go into their own list,
                // matching the RuntimeDependency name that WriteElements uses.
                case "runtimedependency":
                    instance.AddRuntimeDependency(_dependencySerializer.Read(rdr));
                    break;

                case "compatibility":
                    instance.AddCompatibility(_compatibilitySerializer.Read(rdr));
                    break;

                case "piece":
                    instance.AddPiece(_fileSerializer.Read(rdr));
                    break;

                // Only the Id attribute is read and the reader is not advanced, so any child nodes
                // of this element are then met by ParsePackage's loop. A missing Id passes null to
                // Guid.Parse, which throws.
                case "platform":
                case "platformref":
                    instance.AddPlatform(Guid.Parse(rdr.GetAttribute("Id")));
                    break;

                // This reads the same way as platformref, and it pairs with the RegionRef elements
                // that WriteElements emits.
                case "regionref":
                    instance.AddRegionRef(Guid.Parse(rdr.GetAttribute("Id")));
                    break;

                case "locale":
                    // Advances to the element's text node. An empty <Locale/> has no text node
                    // and is skipped.
                    if(rdr.IsEmptyElement)
                        break;
                    // For <Locale>en-US</Locale>, this Read moves onto the text node, and Value is
                    // "en-US".
                    rdr.Read();
                    instance.AddLocale(rdr.Value);
                    break;

                case "addontoref":
                    instance.AddAddOnToRef(Guid.Parse(rdr.GetAttribute("Id")));
                    break;

                case "masterable":
                    try
                    {
                        // A failure here is logged and swallowed, so the release keeps parsing its
                        // remaining children without this masterable entry.
                        instance.AddMasterable(_masterableSerializer.Read(rdr));
                    }
                    catch(Exception ex) // Fail silently if this doesn't happen. Continue installation.
                    {
                        Logger.Instance.Log(ex, true);
                    }

                    break;
                //Parsing add-in
                default:
                    
                    // The first add-in whose ReadElement returns true claims the element, and the
                    // search stops there. If none claims it, the release is rejected with the
                    // element's name in its original casing.
                    var success = false;
                    foreach(var serializer in _serializers)
                    {
                        if(!serializer.ReadElement(rdr, instance)) continue;
                        
                        success = true;
                        break;
                    }
                    
                    if(!success)
                    {
                        throw new XmlException(String.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName, "<Release/>"));
                    }
                    break;
            }
        }
        #endregion

        #region Writing Methods
        /// <summary>
        /// Writes IRelease to XmlWriter.
        /// </summary>
        /// <param name="writer">Writer to write the elements too..</param>
        /// <param name="release">IRelease to write.</param>
        public void Write(XmlWriter writer, IRelease release)
        {
            writer.WriteStartElement("Release");
            // Attributes must be written before any child element, because XmlWriter does not
            // accept attributes once element content has started.
            WriteAttributes(writer, release);
            WriteElements(writer, release);


            // Add-in content is written after the built-in children and before the end tag, so it
            // stays inside the Release element.
            foreach(var serializer in _serializers)
            {
                serializer.WriteAllContent(writer, release);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the elements the `ReleaseSerializer` understands.
        /// 
        /// To extend package XML, you will need to create either a `IMugenSerializer` or `IAddInSerializer`. 
        /// </summary>
        /// <param name="writer"><see cref="XmlWriter"/> to populate with data.</param>
        /// <param name="release"><see cref="IRelease"/> object to get data from.</param>
        protected virtual void WriteElements(XmlWriter writer, IRelease release)
        {
            foreach(var code in release.ExitCodes)
            {
                _exitCodeSerializer.Write(writer, code);
            }

            // Each dependency is written with its element name passed in, so installer and runtime
            // dependencies stay apart and can be routed back to separate lists on read.
            foreach(var dep in release.Dependencies)
            {
                var depSerializer = new DependencySerializer();
                depSerializer.Write(writer, dep, "InstallerDependency");
            }

            foreach(var dep in release.RuntimeDependencies)
            {
                var depSerializer = new DependencySerializer();
                depSerializer.Write(writer, dep, "RuntimeDependency");
            }

            foreach (var dep in release.Compatibilities)
            {
                   _compatibilitySerializer.Write(writer, dep);
            }

            foreach(var file in release.Pieces)
            {
                _fileSerializer.Write(writer, file);
            }

            // PlatformRef elements carry only the Id, which is what the platformref case in
            // ReadElement reads back.
            foreach(var platformReference in release.PlatformRefs)
            {
                writer.WriteStartElement("PlatformRef");
                writer.WriteAttributeString("Id", platformReference.ToString());
                writer.WriteEndElement();
            }

            // The region's Guid is written as a RegionRef, which the regionref case reads back
            // through AddRegionRef.
            foreach(var region in release.Regions)
            {
                writer.WriteStartElement("RegionRef");
                writer.WriteAttributeString("Id", region.Guid.ToString());
                writer.WriteEndElement();
            }

            // The locale name is written as element text, which the locale case recovers by
            // reading one node further.
            foreach(var locale in release.Locales)
            {
                writer.WriteStartElement("Locale");
                writer.WriteValue(locale.Name);
                writer.WriteEndElement();
            }

            foreach(var addon in release.AddOnToRefs)
            {
                writer.WriteStartElement("AddOnToRef");
                writer.WriteAttributeString("Id", addon.ToString());
                writer.WriteEndElement();
            }

            foreach(var masterable in release.Masterable)
            {
                var serializer = new MasterableSerializer();
                serializer.Write(writer, masterable);
            }
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Parses the Release object from XML.
        /// </summary>
        /// <param name="rdr">The <see cref="XmlReader"/> from which to load and parse.</param>
        /// <param name="instance">The <see cref="Release"/> object to copy the data to.</param>
        private void ParsePackage(XmlReader rdr, Release instance)
        {
            // A null reader leaves the instance untouched, and IsValid is not set.
            if(rdr == null) return;

            var becameStarted = false;
            do
            {
                // The name is lowercased once and used both for the tag tests and as the nodeName
                // handed to ReadElement.
                var localName = rdr.LocalName.ToLowerInvariant();

                // Stopping on the closing tag leaves the reader positioned there, so the elements
                // that follow it are not consumed.
                if(rdr.NodeType == XmlNodeType.EndElement && (localName == "release" || localName == "package"))
                    break;

                if(rdr.NodeType != XmlNodeType.Element) continue;

                if((localName == "release" || localName == "package") && !becameStarted)
                {
                    becameStarted = true;
                    // IsEmptyElement has to be captured before the attribute loop, because once
                    // the reader sits on an attribute node it reports false.
                    var isEmpty = rdr.IsEmptyElement;

                    if(rdr.HasAttributes)
                        while(rdr.MoveToNextAttribute())
                            ReadAttributeCaseSensitive(rdr.LocalName, rdr.Value, instance);

                    // A self-closing <Release/> produces no EndElement node, so without this break
                    // the loop would read on into the following siblings.
                    if(isEmpty)
                        break;
                }
                else
                {
                    // An element that comes before any release or package start tag cannot belong
                    // to a release and is rejected. A second release element met after the start
                    // goes to ReadElement instead.
                    if(!becameStarted)
                    {
                        throw new XmlException(String.Format(Localization.ManifestParser_UnrecognizedChild,
                            rdr.LocalName, "<Release/>"));
                    }

                    // The reader is left where the sub-serializer stops, and the loop's Read then
                    // moves on from that point.
                    ReadElement(rdr, instance, localName);
                }
            } while(rdr.Read());

            // This is reached both at the closing tag and when the input runs out. Any exception
            // thrown during parsing skips it.
            instance.IsValid = true;
        }

        /// <summary>
        /// Writes the attributes of the release to the XmlWriter.
        /// </summary>
        /// <param name="writer">The <see cref="T:XmlWriter"/> that receives the XML.</param>
        /// <param name="release"><see cref="Release"/> instance containing the attributes to write.</param>
        protected virtual void WriteAttributes(XmlWriter writer, IRelease release)
        {
            writer.WriteAttributeString("Id", release.Id.ToString());
            // Enums are written as integers, for example 2 becomes "2", which
            // ReadAttributeCaseSensitive turns back with Convert.ToInt32 and a cast.
            writer.WriteAttributeString("PackagingFormat", ((Int32)release.PackagingFormat).ToString());
            writer.WriteAttributeString("Name", release.Name);
            writer.WriteAttributeString("Description", release.Description);
            writer.WriteAttributeString("EULA", release.EULA);
            writer.WriteAttributeString("Version", release.Version);
            writer.WriteAttributeString("DeepestPathLength", release.DeepestPathLength.ToString());
            writer.WriteAttributeString("InstallDir", release.InstallDirectory);
            // Booleans are written as lowercase "true" or "false" and are parsed back with AsBool.
            writer.WriteAttributeString("CancelAllowed", release.IsCancelable
                ? "true"
                : "false");
            writer.WriteAttributeString("Order", release.Order.ToString());
            writer.WriteAttributeString("Attributes", ((Int32) release.Attributes).ToString());
            writer.WriteAttributeString("InstallCommand", release.Installcmd);
            writer.WriteAttributeString("UninstallCommand", release.Uninstallcmd);
            writer.WriteAttributeString("DetailsUrl", release.DetailsUrl);
            writer.WriteAttributeString("DefaultSelection", release.DefaultSelection
                ? "true"
                : "false");
            // ServerVersion is written as a number, which the reader parses with Convert.ToInt32.
            writer.WriteAttributeString("ServerVersion", release.ServerVersion.ToString());
            writer.WriteAttributeString("Qualifier", release.Qualifier);
            writer.WriteAttributeString("MasterableNote", release.MasterableNote);
        }

        /// <summary>
        /// Converts XML attributes for Release.
        /// </summary>
        /// <param name="attr">Attribute Name</param>
        /// <param name="val">Attribute Value</param>
        /// <param name="instance">Instance to set the attr on.</param>
        private void ReadAttribute(string attr, string val, Release instance)
        {
            // This maps the same attributes as ReadAttributeCaseSensitive, but it compares names
            // after lowercasing, so "installdir" and "InstallDir" both match.
            switch(attr.ToLowerInvariant())
            {
                case "id":
                    try
                    {
                        // new Guid accepts the usual Guid text forms. Any failure is rethrown as a
                        // FormatException that names the attribute path and keeps the cause as its
                        // inner exception.
                        instance.Id = new Guid(val);
                    }
                    catch(Exception ex)
                    {
                        throw new FormatException(String.Format(Localization.ManifestParser_FormatError, "Guid", val, "Release/@" + attr), ex);
                    }
                    break;
                case "serverversion":
                    try
                    {
                        instance.ServerVersion = Convert.ToInt32(val);
                    }
                    catch(Exception ex)
                    {
                        throw new FormatException(String.Format(Localization.ManifestParser_FormatError, "Guid", val, "Release/@" + attr), ex);
                    }
                    break;
                case "order":
                    // Order is not wrapped, so a bad value surfaces as the raw parse exception
                    // without the attribute path.
                    instance.Order = Int32.Parse(val);
                    break;
                case "name":
                    instance.Name = val;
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
                    // Environment variables are expanded first, and then one trailing slash is
                    // dropped. For example, "C:\Apps\Tool\" becomes "C:\Apps\Tool", "C:\Apps\\"
                    // becomes "C:\Apps\", and "C:\" becomes "C:".
                    var expanded = Environment.ExpandEnvironmentVariables(val);
                    if(!string.IsNullOrEmpty(expanded))
                    {
                        // Remove trailing slashes.
                        if(expanded.EndsWith(@"\") || expanded.EndsWith("/"))
                        {
                            expanded = expanded.Substring(0, expanded.Length - 1);
                        }
                    }

                    instance.InstallDirectory = expanded;
                    break;
                case "installcommand":
                    instance.Installcmd = val;
                    break;

                case "uninstallcommand":
                    instance.Uninstallcmd = val;
                    break;

                case "cancelallowed":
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
                    // An empty value is stored as 0 and the method returns at once, instead of
                    // letting Int32.Parse throw.
                    if(string.IsNullOrEmpty(val))
                    {
                        instance.DeepestPathLength = 0;
                        return;
                    }

                    instance.DeepestPathLength = Int32.Parse(val); // this could overflow
                    break;

                case "packagingformat":
                    // The cast is not checked, so a number with no matching enum member is stored
                    // as it is.
                    instance.PackagingFormat = (PackagingFormat)Convert.ToInt32(val);
                    break;

                case "attributes":
                    instance.Attributes = (ReleaseAttributes)Convert.ToInt32(val);
                    break;

                case "qualifier":
                    instance.Qualifier = val;
                    break;

                case "masterablenote":
                    instance.MasterableNote = val;
                    break;
                // Listing InstallDate keeps it out of the default case, so the attribute is
                // accepted and its value is dropped.
                case "installdate":
                    // intentionally ignored
                    break;

                default:
                    throw new XmlException(String.Format(Localization.ManifestParser_UnrecognizedAttribute, "Release/@" + attr));
            }
        }

        /// <summary>
        /// Converts XML attributes for Release.
        /// </summary>
        /// <param name="attr">Attribute Name</param>
        /// <param name="val">Attribute Value</param>
        /// <param name="instance">Instance to set the attr on.</param>
        private void ReadAttributeCaseSensitive(string attr, string val, Release instance)
        {
            // Names must match exactly here, so "installDir" falls through to the default case and
            // throws XmlException.
            switch(attr)
            {
                case "Id":
                    try
                    {
                        instance.Id = new Guid(val);
                    }
                    catch(Exception ex)
                    {
                        throw new FormatException(String.Format(Localization.ManifestParser_FormatError, "Guid", val, "Release/@" + attr), ex);
                    }
                    break;
                case "ServerVersion":
                    try
                    {
                        instance.ServerVersion = Convert.ToInt32(val);
                    }
                    catch(Exception ex)
                    {
                        throw new FormatException(String.Format(Localization.ManifestParser_FormatError, "Guid", val, "Release/@" + attr), ex);
                    }
                    break;
                case "Order":
                    instance.Order = Int32.Parse(val);
                    break;
                case "Name":
                    instance.Name = val;
                    break;
                case "Description":
                    instance.Description = val;
                    break;
                case "EULA":
                    instance.EULA = val;
                    break;
                case "Version":
                    instance.Version = val;
                    break;
                case "InstallDir":
                    // This is the same expansion and single trailing-slash trim as in
                    // ReadAttribute. An empty value stays empty.
                    var expanded = Environment.ExpandEnvironmentVariables(val);
                    if(!string.IsNullOrEmpty(expanded))
                    {
                        // Remove trailing slashes.
                        if(expanded.EndsWith(@"\") || expanded.EndsWith("/"))
                        {
                            expanded = expanded.Substring(0, expanded.Length - 1);
                        }
                    }
                    
                    instance.InstallDirectory = expanded;
                    break;
                case "InstallCommand":
                    instance.Installcmd = val;
                    break;

                case "UninstallCommand":
                // Both spellings are accepted, and both set the same uninstall command.
                case "UnInstallCommand":
                    instance.Uninstallcmd = val;
                    break;

                case "CancelAllowed":
                    instance.IsCancelable = val.AsBool();
                    break;
                case "DefaultSelection":
                    instance.DefaultSelection = val.AsBool();
                    break;
                case "Express":
                    instance.express = val.AsBool();
                    break;
                case "DetailsUrl":
                    instance.DetailsUrl = val;
                    break;
                case "DeepestPathLength":
                    if(string.IsNullOrEmpty(val))
                    {
                        instance.DeepestPathLength = 0;
                        return;
                    }

                    // An empty value has already returned above with 0, so only non-empty text
                    // reaches Int32.Parse.
                    instance.DeepestPathLength = Int32.Parse(val); // this could overflow
                    break;

                case "PackagingFormat":
                    instance.PackagingFormat = (PackagingFormat)Convert.ToInt32(val);
                    break;

                case "Attributes":
                    instance.Attributes = (ReleaseAttributes)Convert.ToInt32(val);
                    break;

                case "Qualifier":
                    instance.Qualifier = val;
                    break;

                case "MasterableNote":
                    instance.MasterableNote = val;
                    break;
                // The InstallDate attribute is accepted so that it does not throw, and its value
                // is dropped.
                case "InstallDate":
                    // intentionally ignored
                    break;

                default:
                    // Any attribute not listed above, including a known name in other casing,
                    // rejects the release with its path, for example "Release/@installdir".
                    throw new XmlException(String.Format(Localization.ManifestParser_UnrecognizedAttribute, "Release/@" + attr));
            }
        }
        #endregion
    }
}
