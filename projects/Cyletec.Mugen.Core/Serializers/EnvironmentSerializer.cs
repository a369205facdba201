/*
 * Converts environment records to and from XML. Write emits one Environment element with identity
 * attributes, SdkRef children and release refs, then lets each add-in serializer append its
 * content before closing the element. Read resolves a fresh EnvironmentInfo from the Unity
 * container and walks the reader node by node until the Environment end element, filling
 * attributes, packages and SDKs, and offering other children to the add-ins. Both directions use
 * the add-ins in enumeration order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Cyletec.Mugen.Extensions;
using Unity;

namespace Cyletec.Mugen.Serializers {
    /// <summary>
    /// Add-in serializers extend Environment records: on write each one appends its own content,
    /// and on read each gets a turn at every unknown child.
    /// </summary>
    public class EnvironmentSerializer : IMugenSerializer<IEnvironmentInfo> {
        /// <summary>
        /// The add-in list is used both when writing and when reading, and the container supplies
        /// the object that reading fills.
        /// </summary>
        public EnvironmentSerializer(IEnumerable<IAddInSerializer<IEnvironmentInfo>> serializers, IUnityContainer services) {
            _serializers = serializers;
            _services = services;
        }
        /// <summary>
        /// The container must map IEnvironmentInfo to the concrete EnvironmentInfo, or the cast
        /// throws. A null reader returns the resolved instance unfilled.
        /// </summary>
        public IEnvironmentInfo Read(XmlReader reader = null) {
            var environment = (EnvironmentInfo)_services.Resolve<IEnvironmentInfo>();
            return ParseEnvironment(reader, environment);
        }

        /// <summary>
        /// Any parse exception propagates before the action runs, so the action only ever sees a
        /// fully read environment.
        /// </summary>
        public void ReadAndInvokeMethod(XmlReader reader, Action<IEnvironmentInfo> action) {
            action(Read(reader));
        }

        /// <summary>
        /// The end element is written last, so anything the add-ins write ends up nested inside
        /// Environment.
        /// </summary>
        public void Write(XmlWriter writer, IEnvironmentInfo environment) {
            writer.WriteStartElement("Environment");
            writer.WriteAttributeString("Id", environment.Id.ToString());
            writer.WriteAttributeString("Name", environment.Name);
            writer.WriteAttributeString("Root", environment.Root);
            // ProductName and ProductId are written only when ProductId is not empty, so a name
            // with an empty id is lost on a round trip.
            if (environment.ProductId != Guid.Empty) {
                writer.WriteAttributeString("ProductName", environment.ProductName);
                writer.WriteAttributeString("ProductId", environment.ProductId.ToString());
            }
            // Written in "O" round-trip format so that SetEnvironmentInfoAttr can parse it back
            // exactly.
            writer.WriteAttributeString("UseDate", environment.UseDate.ToString("O"));

            foreach (var sdk in environment.SdkRefs) {
                writer.WriteStartElement("SdkRef");
                writer.WriteAttributeString("Id", sdk.SdkId.ToString());
                writer.WriteAttributeString("FamilyId", sdk.FamilyId.ToString());
                writer.WriteEndElement();
            }
            // The reader accepts either PackageRef or ReleaseRef children carrying an Id attribute
            // for these ids.
            writer.WriteReleaseRefs(environment.InstalledPackageIds);

            foreach (var serializer in _serializers) {
                serializer.WriteAllContent(writer, environment);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// The do-while handles the current node before calling Read, so a reader already
        /// positioned on the Environment start tag is handled. The loop stops at the Environment
        /// end element or at the end of input.
        /// </summary>
        IEnvironmentInfo ParseEnvironment(XmlReader rdr, EnvironmentInfo instance) {
            if (rdr == null)
                return instance;
            var isManifestTag = false;
            do {
                // Names are compared lower-cased, so matching is case-insensitive, and
                // <ENVIRONMENT> also matches.
                if (rdr.NodeType == XmlNodeType.EndElement && rdr.LocalName.ToLower() == "environment")
                    break;
                if (rdr.NodeType == XmlNodeType.Element) {
                    // A second Environment start tag is not treated as the root; it falls through
                    // to the child checks below.
                    if (rdr.LocalName.ToLower() == "environment" && !isManifestTag) {
                        isManifestTag = true;
                        // This is captured before the attribute walk, because once the reader sits
                        // on an attribute IsEmptyElement reports false. A self-closing
                        // <Environment/> has no end element, so the loop must break here.
                        var isEmptyElement = rdr.IsEmptyElement;
                        if (rdr.HasAttributes) {
                            while (rdr.MoveToNextAttribute()) {
                                SetEnvironmentInfoAttr(rdr.LocalName, rdr.Value, instance);
                            }
                        }
                        if (isEmptyElement)
                            break;
                        // Inside a do-while, continue still runs rdr.Read(), which moves the
                        // reader off the attribute node to the next node.
                        continue;
                    }
                    // Any element seen before the Environment root is rejected.
                    if (!isManifestTag) {
                        throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild,
                            rdr.LocalName, "<Environment/>"));
                    }
                    if (rdr.LocalName.ToLower().Equals("packageref") || rdr.LocalName.ToLower().Equals("releaseref")) {
                        // Only the first attribute is checked. On <PackageRef/> the move fails and
                        // the reader stays on the element, so the error names
                        // "ReleaseRef/@PackageRef". The message always says ReleaseRef, even for a
                        // PackageRef element.
                        rdr.MoveToNextAttribute();
                        if (rdr.LocalName.ToLower() != "id") {
                            throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute,
                                "ReleaseRef/@" + rdr.LocalName));
                        }
                        // A malformed value throws FormatException here rather than XmlException.
                        var guid = new Guid(rdr.Value);
                        instance.AddPackagesToEnvironment(guid);
                        continue;
                    }
                    if (rdr.LocalName.ToLower().Equals("sdkref")) {
                        Guid? id = null;
                        Guid? familyId = null;

                        // An SdkRef needs both Id and FamilyId in any order; a missing one throws
                        // ExpectedAttribute after every attribute has been read.
                        while (rdr.MoveToNextAttribute()) {
                            if (rdr.LocalName.ToLower() == "id") {
                                id = new Guid(rdr.Value);
                            } else if (rdr.LocalName.ToLower() == "familyid") {
                                familyId = new Guid(rdr.Value);
                            } else {
                                throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute,
                                    "SdkRef/@" + rdr.LocalName));
                            }
                        }

                        if (id == null) {
                            throw new XmlException(string.Format(Localization.ManifestParser_ExpectedAttribute, "Id", "SdkRef"));
                        }
                        if (familyId == null) {
                            throw new XmlException(string.Format(Localization.ManifestParser_ExpectedAttribute, "FamilyId", "SdkRef"));
                        }

                        // AddSdk takes the family id first, which is the reverse of the attribute
                        // order that Write produces.
                        instance.AddSdk(familyId.Value, id.Value);

                        continue;
                    }

                    // The first add-in that reports it handled the element wins. If none does, the
                    // element is skipped without an error, unlike unknown children elsewhere.
                    foreach (var serializer in _serializers) {
                        // The add-in receives the reader positioned on the element. The outer Read
                        // then continues from wherever the add-in leaves the reader.
                        if (serializer.ReadElement(rdr, instance)) {
                            break;
                        }
                    }
                }
            } while (rdr.Read());
            return instance;
        }
        /// <summary>
        /// Maps one root attribute onto the instance, matching case-insensitively. Any name outside
        /// the six known ones throws, and that includes namespace declarations.
        /// </summary>
        static void SetEnvironmentInfoAttr(string attr, string val, EnvironmentInfo instance) {
            var lower = attr.ToLower();
            switch (lower) {
                case "id":
                    // Guid.Parse throws FormatException on malformed text, which aborts the whole
                    // read.
                    instance.Id = Guid.Parse(val);
                    break;
                case "name":
                    instance.Name = val;
                    break;
                case "root":
                    instance.Root = val;
                    break;
                case "productname":
                    instance.ProductName = val;
                    break;
                case "productid":
                    instance.ProductId = Guid.Parse(val);
                    break;
                case "usedate":
                    DateTime temp;
                    // An unreadable UseDate is logged and replaced with the current time instead
                    // of failing the whole environment.
                    if (DateTime.TryParseExact(val, "O", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out temp)) {
                        instance.UseDate = temp;
                    } else {
                        Logger.Instance.Log(string.Format("Unable to parse the Environment.UseDate string from Recorder. Stored string: {0}.", val), ErrorLevel.Trace);
                        instance.UseDate = DateTime.Now;
                    }
                    break;
                default:
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute,
                        "Environment/@" + attr));
            }
        }
        /// <summary>
        /// Read-only, and set once in the constructor.
        /// </summary>
        readonly IEnumerable<IAddInSerializer<IEnvironmentInfo>> _serializers;
        readonly IUnityContainer _services;
    }
}
