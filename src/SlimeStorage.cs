/*
 * Writes each slime's data as a file in the app's data folder, and packs and unpacks it as
 * Base64-encoded gzip so it can travel in a link. SaveSlime must run first, because
 * GetBase64CompressedSlimeData reads that file back by slimeName.
 */
using UnityEngine;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

// A slime's saved data, by slimeName: the data version (three bytes), then its UUID
public static class SlimeStorage {
  public static readonly byte[] currentVersion = { 2, 3, 0 };


  public static string VerToStr(byte[] ver) {
    return string.Join(".", ver);
  }


  public static byte[] StrToVer(string str) {
    var parts = str.Split('.');
    if (parts.Length != 3) {
      throw new FormatException("Malformed version: " + str);
    }
    // Each part must parse as a byte from 0 to 255, or byte.Parse throws; "2.31" has only two
    // parts and is refused above.
    return parts.Select(byte.Parse).ToArray();
  }


  public static int VerToNum(params byte[] ver) {
    // Packs the three bytes into one number that compares in version order: 2.3.0 gives 2<<16 |
    // 3<<8 | 0 = 131840. The array needs at least three bytes.
    return ver[0] << 16 | ver[1] << 8 | ver[2];
  }


  static string SlimePath(string slimeName) {
    return Path.Combine(Application.persistentDataPath, slimeName + ".slime");
  }


  public static void SaveSlime(Slimer slimer) {
    File.WriteAllBytes(SlimePath(slimer.slimeName), currentVersion.Concat(Encoding.UTF8.GetBytes(slimer.slimeUUID)).ToArray());
  }


  public static string GetBase64CompressedSlimeData(string slimeName) {
    var compressed = new MemoryStream();
    using (var gzip = new GZipStream(compressed, CompressionMode.Compress)) {
      gzip.Write(File.ReadAllBytes(SlimePath(slimeName)));
    }
    return Convert.ToBase64String(compressed.ToArray());
  }


  // Makes the data slimer's current, unsaved slime; throws on data that is not such
  public static void CreateSlimeFromBase64Compressed(string data, Slimer slimer) {
    var bytes = new MemoryStream();
    using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(data)), CompressionMode.Decompress)) {
      gzip.CopyTo(bytes);
    }
    // Only the length is checked, so the version bytes are skipped. Whatever follows them becomes
    // the UUID as UTF-8, and exactly three bytes give an empty UUID.
    if (bytes.Length < currentVersion.Length) {
      throw new InvalidDataException("Slime data has no version");
    }
    slimer.slimeName = null;
    slimer.uiElement = null;
    slimer.slimeUUID = Encoding.UTF8.GetString(bytes.ToArray(), currentVersion.Length, (int)bytes.Length - currentVersion.Length);
  }
}
