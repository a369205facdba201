/*
 * Stores a manifest as gzip-compressed protobuf bytes, decoding a new object on each read and
 * re-encoding on each write.
 */
using System;
using System.IO;
using System.IO.Compression;
using ProtoBuf;
using ManifestModel = Cyletec.NDI.Common.Manifest.Model.Manifest;

namespace Cyletec.NDI.Common.Manifests
{
    public class ManifestEntry
    {
        private byte[] compressedData;

        public ManifestModel Manifest
        {
            get
            {
                if (compressedData == null)
                {
                    return null;
                }
                // Edits to the returned manifest are not kept unless it is assigned back.
                using (var output = new MemoryStream(compressedData))
                using (var zip = new GZipStream(output, CompressionMode.Decompress, true))
                {
                    return Serializer.Deserialize<ManifestModel>(zip);
                }
            }
            set
            {
                // Assigning null keeps the previously stored bytes rather than clearing them.
                if (value == null) return;
                using (var output = new MemoryStream())
                {
                    // The gzip stream is disposed before ToArray so its final block reaches
                    // output, and leaveOpen keeps output readable afterwards.
                    using (var zip = new GZipStream(output, CompressionMode.Compress, true))
                    {
                        Serializer.Serialize(zip, value);
                    }
                    output.Flush();
                    compressedData = output.ToArray();
                }
            }
        }

        public Exception Exception { get; set; }

        /// <summary>
        /// This is the compressed byte count, or 0 when nothing is stored.
        /// </summary>
        public int Size => compressedData?.Length ?? 0;
    }
}
