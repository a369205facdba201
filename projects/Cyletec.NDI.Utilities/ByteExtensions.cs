/*
 * Tests whether a byte array starts with 'P', 'K', 3, 4; null or shorter arrays give false.
 */
namespace Cyletec.NDI.Utilities {
  public static class ByteExtensions {
    public const int ZipHeaderSize = 4;

    public static bool IsZipHeader(this byte[] fewBytes) {
      if (fewBytes == null || fewBytes.Length < ZipHeaderSize) {
        return false;
      }
      return fewBytes[0] == 'P' && fewBytes[1] == 'K' && fewBytes[2] == 3 && fewBytes[3] == 4;
    }
  }
}
