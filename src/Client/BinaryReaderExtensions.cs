/*
 * Lets ParsePacket read optional trailing fields: each method returns the BinaryReader's value, or
 * the given default when the read throws for any reason, such as at the end of a payload.
 */
using System.IO;

namespace Seltalia.Client {
  internal static class BinaryReaderExtensions {
    public static bool TryReadBoolean(this BinaryReader r, bool defaultValue = false) {
      try {
        return r.ReadBoolean();
      } catch {
      }
      return defaultValue;
    }

    public static int TryReadInt32(this BinaryReader r, int defaultValue = -1) {
      try {
        return r.ReadInt32();
      } catch {
      }
      return defaultValue;
    }

    public static float TryReadSingle(this BinaryReader r, float defaultValue = -1) {
      try {
        return r.ReadSingle();
      } catch {
      }
      return defaultValue;
    }

    public static string TryReadString(this BinaryReader r, string defaultValue = "") {
      try {
        return r.ReadString();
      } catch {
      }
      return defaultValue;
    }
  }
}
