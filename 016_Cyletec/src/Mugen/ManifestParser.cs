using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Cyletec.NDI.Common;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
  /// <summary>
  /// Manifest parser. Use it to parse manifest xml files to objects,
  /// and Serialize a manifest object to an XML string.
  /// </summary>
  public class ManifestParser : IManifestParser
  {
    private XmlReaderSettings settings;
    private XmlReader reader;

    /// <summary>
    /// Comments, processing instructions and whitespace are skipped so serializers see only
    /// elements and text.
    /// </summary>
    public ManifestParser()
    {
      settings = new XmlReaderSettings();
      settings.IgnoreComments = true;
      settings.IgnoreProcessingInstructions = true;
      settings.IgnoreWhitespace = true;
    }

    /// <summary>
    /// Serializes a Manifest object into an XML string
    /// </summary>
    /// <param name="manifest"></param>
    /// <returns></returns>
    public string Serialize(IManifest manifest)
    {
      using (var stream = new MemoryStream())
      {
        // Flush is needed before rewinding, or the buffered XML would not yet be in the stream.
        var xmlWriter = new XmlTextWriter(stream, Encoding.UTF8);
        MugenXmlDataParser.Write(xmlWriter, manifest);
        xmlWriter.Flush();
        stream.Position = 0;

        // The reader detects the UTF-8 preamble written by the writer, so it does not appear in
        // the returned text.
        using (var reader = new StreamReader(stream))
        {
          return reader.ReadToEnd();
        }
      }
    }

    /// <summary>
    /// Parse an XML string (containing a manifest) and build a Manifest object model.
    /// </summary>
    /// <param name="manifestString">The string containing the manifest text</param>
    /// <returns>A Manifest object containing platforms, categories and releases</returns>
    public IManifest ParseFromString(string manifestString)
    {
      if (string.IsNullOrEmpty(manifestString))
      {
        throw new ArgumentNullException(nameof(manifestString));
      }

      IManifest manifest = null;

      Stream stream = Utils.GenerateStreamFromString(manifestString);

      try
      { manifest = this.Parse(stream); }
      finally
      { stream.Close(); }

      return manifest;
    }

    /// <summary>
    /// Parse an manifest file and build a Manifest object model.
    /// </summary>
    /// <param name="manifestFilename">File containing a manifest</param>
    /// <returns>A Manifest object containing platforms, categories and releases</returns>
    public IManifest ParseFromFile(string manifestFilename)
    {
      // A missing file is reported with the same exception type as an empty name.
      if (string.IsNullOrEmpty(manifestFilename) || !File.Exists(manifestFilename))
      {
        throw new ArgumentNullException(nameof(manifestFilename));
      }

      var xmlUrlResolver = new XmlUrlResolver();
      Uri newtitle = xmlUrlResolver.ResolveUri(null, manifestFilename);

      // The name is resolved as a URI, so relative paths resolve against the current directory.
      Stream stream = (Stream)xmlUrlResolver.GetEntity(newtitle, "", typeof(Stream));

      if (stream == null)
      {
        throw new XmlException(String.Format(
          Localization.ManifestParser_CantOpenManifest, manifestFilename));
      }

      IManifest manifest = null;
      try
      { manifest = this.Parse(stream); }
      finally
      { stream.Close(); }

      return manifest;
    }

    /// <summary>
    /// Parse an Manifest file and build a Manifest object model.
    /// </summary>
    /// <param name="manifest">An input stream to a manifest file</param>
    /// <returns>A Manifest object containing platforms, categories and releases</returns>
    public IManifest Parse(Stream manifest)
    {
      IManifest lManifest = null;

      // Cleared on each call so a stale reader from an earlier parse is never reused; the instance
      // is not safe for concurrent parsing.
      reader = null;

      if (manifest == null)
      {
        throw new ArgumentNullException(nameof(manifest));
      }

      if (reader == null)
      {
        // Rewinds seekable streams so a stream already read from is parsed from the start.
        if (manifest.CanSeek)
        {
          manifest.Position = 0;
        }
        reader = XmlReader.Create(manifest, settings);
      }

      try
      { lManifest = TryParse(); }
      finally
      { reader.Close(); }

      return lManifest;
    }

    private IOption GetDocumentsOption(IManifest manifest)
    {
      ICategory category = manifest.Categories.FirstOrDefault(c => c.Id == Constants.Categories.Sandbox);

      return category?.Options.FirstOrDefault(o => o.Name == "Documents");
    }

    private IManifest TryParse()
    {
      IManifest manifest = null;

      try
      {
        manifest = MugenXmlDataParser.Read<IManifest>(reader);
      }
      catch (MugenException)
      {
        throw;
      }
      catch (Exception ex)
      {
        // The reader is never null here, since Parse creates it first, so the wrap and rethrow
        // always happens.
        if (reader != null)
        {
          var xmlInfo = (IXmlLineInfo)reader;

          XmlException newEx;

          if (xmlInfo.HasLineInfo())
          {
            newEx = new XmlException(
              Localization.ManifestParser_XMLError,
              ex,
              xmlInfo.LineNumber,
              xmlInfo.LinePosition);
          }
          else
          {
            newEx = new XmlException(Localization.ManifestParser_ParseError, ex);
          }

          Logger.Instance.Log(newEx.ToString());

          throw newEx;
        }
      }

      return manifest;
    }
  }
}
