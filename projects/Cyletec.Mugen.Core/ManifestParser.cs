/*
 * Turns manifest XML into IManifest objects and back, handing the element-level work to the
 * injected serializer factory. The string and file entry points each open a stream and pass it to
 * Parse, which builds an XmlReader over it, stores the reader in a field for TryParse and closes
 * it afterwards; the callers close the stream. TryParse lets MugenException through unchanged and
 * wraps any other failure in an XmlException carrying the reader's line and position when
 * available, logging it before throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Cyletec.Mugen.Serializers;
using static Cyletec.NDI.Common.Constants;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Parses TORRALIX manifest files.
    /// </summary>
    public class ManifestParser : IManifestParser
    {
        /// <summary>
        /// Comments, processing instructions and whitespace are dropped, so the serializers only
        /// see content nodes.
        /// </summary>
        private XmlReaderSettings _settings;
        /// <summary>
        /// Per-call state shared between Parse and TryParse, so one instance runs one parse at a
        /// time.
        /// </summary>
        private XmlReader _reader;
        private readonly ISerializerFactory _serializerFactory;

        /// <summary>
        /// Instantiates an instance of the ManifestParser class.
        /// </summary>
        public ManifestParser(ISerializerFactory serializerFactory)
        {
            _serializerFactory = serializerFactory;
            _settings = new XmlReaderSettings
                            {
                                IgnoreComments = true,
                                IgnoreProcessingInstructions = true,
                                IgnoreWhitespace = true,
                            };
        }

        /// <summary>
        /// Writes into memory, flushes so buffered output reaches the stream, rewinds and reads the
        /// bytes back; a UTF-8 byte-order mark at the start is consumed by the StreamReader rather
        /// than returned.
        /// </summary>
        public string Serialize(IManifest manifest)
        {
            using (var stream = new MemoryStream())
            {
                var writer = new XmlTextWriter(stream, System.Text.Encoding.UTF8);
                _serializerFactory.Write(writer, manifest);
                writer.Flush();
                stream.Position = 0;

                using (var streamReader = new StreamReader(stream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Parses an TORRALIX manifest from specified string.
        /// </summary>
        /// <param name="manifestString">The contents of an TORRALIX manifest file.</param>
        /// <returns>An TORRALIX manifest object.</returns>
        public IManifest ParseFromString(string manifestString)
        {
            // An empty string is rejected with the same ArgumentNullException as null.
            if (string.IsNullOrEmpty(manifestString))
            {
                throw new ArgumentNullException("manifestString");
            }
            IManifest manifest = null;
            Stream manifestStream = Utils.GenerateStreamFromString(manifestString);
            try
            {
                manifest = Parse(manifestStream);
            }
            finally
            {
                // Closed even when Parse throws; Parse itself leaves the stream open.
                manifestStream.Close();
            }
            return manifest;
        }

        /// <summary>
        /// Parses an TORRALIX manifest from specified file.
        /// </summary>
        /// <param name="manifestFilename">Filename of TORRALIX manifest file.</param>
        /// <returns>An TORRALIX manifest object.</returns>
        public IManifest ParseFromFile(string manifestFilename)
        {
            // A missing file is also reported as ArgumentNullException, not FileNotFoundException.
            if (string.IsNullOrEmpty(manifestFilename) || !File.Exists(manifestFilename))
            {
                throw new ArgumentNullException("manifestFilename");
            }

            // XmlUrlResolver turns the path into a file URI and opens it as a stream.
            var resolver = new XmlUrlResolver();
            var uri = resolver.ResolveUri(null, manifestFilename);
            Stream manifestStream = (Stream)resolver.GetEntity(uri, string.Empty, typeof(Stream));

            if (manifestStream == null)
            {
                throw new XmlException(string.Format(Localization.ManifestParser_CantOpenManifest, manifestFilename));
            }

            IManifest manifest;
            try
            {
                manifest = Parse(manifestStream);
            }
            finally
            {
                manifestStream.Close();
            }
            return manifest;
        }

        /// <summary>
        /// Parses an TORRALIX manifest from specified stream.
        /// </summary>
        /// <param name="manifest">Stream of an TORRALIX manifest file.</param>
        /// <returns>An TORRALIX manifest object.</returns>
        public IManifest Parse(Stream manifest)
        {
            IManifest m = null;
            _reader = null;

            if (null == manifest)
            {
                throw new ArgumentNullException("manifest");
            }
            if (null == _reader)
            {
                // Rewinds seekable streams, so a stream just written or partly read is parsed from
                // the beginning; other streams are read from their current position.
                if (manifest.CanSeek)
                {
                    manifest.Position = 0;
                }

                // CloseInput is not set, so closing this reader leaves the stream open for the
                // caller.
                _reader = XmlReader.Create(manifest, _settings);
            }
            try
            {
                m = TryParse();
            }
            finally
            {
                _reader.Close();
            }

            return m;
        }

        /// <summary>
        /// Retrieves the documents option from the specified manifest
        /// </summary>
        /// <param name="manifest">The manifest from which to retrieve the option.</param>
        /// <returns>The documents directory option, or null if not found.</returns>
        private IOption GetDocumentsOption(IManifest manifest)
        {
            var sandboxCategory = manifest.Categories.FirstOrDefault(c => c.Id == Categories.Sandbox);
            if (sandboxCategory == null) { return null; }
            return sandboxCategory.Options.FirstOrDefault(o => o.Name == "Documents");
        }

        private IManifest TryParse()
        {
            IManifest m = null;
            try
            {
                m = _serializerFactory.Read<IManifest>(_reader);
            }
            catch (MugenException)
            {
                // Exceptions already of the application's own type pass through unwrapped.
                throw;
            }
            catch (Exception ex)
            {
                if (null != _reader)
                {
                    // Readers built by XmlReader.Create carry position data; HasLineInfo picks
                    // between the positioned and the plain message.
                    var lineInfo = (IXmlLineInfo)_reader;
                    XmlException xmlException;
                    if (lineInfo.HasLineInfo())
                    {
                        xmlException = new XmlException(
                            Localization.ManifestParser_XMLError,
                            ex,
                            lineInfo.LineNumber,
                            lineInfo.LinePosition);
                    }
                    else
                    {
                        xmlException = new XmlException(Localization.ManifestParser_ParseError, ex);
                    }

                    // Logged before throwing, so the failure is recorded even if a caller catches
                    // it.
                    Logger.Instance.Log(xmlException.ToString(), ErrorLevel.Error, true);
                    throw xmlException;
                }
            }
            return m;
        }
    }
}
