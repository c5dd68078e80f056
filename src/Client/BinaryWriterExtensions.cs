/*
 * Writes null strings as empty, since BinaryWriter.Write rejects null.
 */
using System.IO;

namespace Seltalia.Client {
  internal static class BinaryWriterExtensions {
    public static void WriteSafe(this BinaryWriter w, string value) {
      w.Write(value ?? string.Empty);
    }
  }
}
