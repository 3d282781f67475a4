/*
 * Converts a string to gzip-compressed UTF-8 bytes and back again; Decompress reverses Compress.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Portal.Common {

  public static class CompressionUtils {

    public static byte[] Compress(string str) {
      byte[] plain = Encoding.UTF8.GetBytes(str);
      using (var source = new MemoryStream(plain)) {
        using (var packed = new MemoryStream()) {
          using (var gzip = new GZipStream(packed, CompressionMode.Compress)) {
            source.CopyTo(gzip);
          }
          // ToArray runs only after the GZipStream is disposed, because disposing flushes the last
          // block and the gzip footer into packed.
          return packed.ToArray();
        }
      }
    }

    public static string Decompress(byte[] bytes) {
      using (var packed = new MemoryStream(bytes)) {
        using (var unpacked = new MemoryStream()) {
          // Input that is not valid gzip data throws InvalidDataException.
          using (var gzip = new GZipStream(packed, CompressionMode.Decompress)) {
            gzip.CopyTo(unpacked);
          }
          return Encoding.UTF8.GetString(unpacked.ToArray());
        }
      }
    }

  }
}
