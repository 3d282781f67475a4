/*
 * Holds debug switches that decide whether IAP and Facebook features are removed, build-type
 * checks based on the platform id, GZip compression of UTF-8 strings, and two path and string
 * helpers. The removal switches take effect only on device builds unless ForceRemoveEvenOnPC is
 * set.
 */
using Ixtarex.Util;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Diagnostics;
using System;
using System.Text;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO;

namespace Game.Utils
{
  public static class GameUtils
  {
    public delegate void PromptCallBack(bool success);
    
    private static bool _isRemovingIAP = false;
    private static bool _isRemovingFacebook = false;
    
    [Debug("Debug")]
    public static bool IsForcingRetailBuild { get; set; } = false;
    
    [Debug("Debug")]
    public static bool ForceRemoveEvenOnPC { get; set; } = false;
    
    [Debug("Debug")]
    public static bool IsRemovingIAP 
    { 
      // Example: with _isRemovingIAP true on platform id 0, the getter returns false unless
      // ForceRemoveEvenOnPC is also true.
      get { return (IsDeviceBuild() || ForceRemoveEvenOnPC) && _isRemovingIAP; } 
      set { _isRemovingIAP = value; }
    }
    
    [Debug("Debug")]
    public static bool IsRemovingFacebook
    {
      get { return (IsDeviceBuild() || ForceRemoveEvenOnPC) && _isRemovingFacebook; }
      set { _isRemovingFacebook = value; }
    }

    public static bool IsDeviceBuild()
    {
      // Platform id 0 counts as a non-device build; any other id counts as a device.
      return GameApplication.Instance.PlatformId != 0;
    }
    
    public static bool IsRetailBuild()
    {
      // IsForcingRetailBuild makes this true on any platform, even in a development build.
      return (!PlatformInfo.IsDevelopment() && IsDeviceBuild()) || IsForcingRetailBuild;
    }

    public static byte[] Compress(string str)
    {
      byte[] data = System.Text.Encoding.UTF8.GetBytes(str);
      using (var inputStream = new MemoryStream(data))
      {
        using (var outputStream = new MemoryStream())
        {
          // The GZip stream must be disposed before the output is read, because disposal writes
          // the remaining compressed data and trailer; ToArray still works on the closed
          // MemoryStream.
          using (var zipInputStream = new GZipStream(outputStream, CompressionMode.Compress))
          {
            inputStream.CopyTo(zipInputStream);
          }
          return outputStream.ToArray();
        }
      }
    }
    
    public static string Decompress(byte[] bytes)
    {
      using (var ms = new MemoryStream(bytes))
        return GameUtils.Decompress(ms);
    }
    
    public static string Decompress(Stream sourceStream)
    {
      using (var outputStream = new MemoryStream())
      {
        // Disposing the GZip stream also closes sourceStream, so callers cannot reuse that stream
        // afterwards.
        using (var zipInputStream = new GZipStream(sourceStream, CompressionMode.Decompress))
        {
          zipInputStream.CopyTo(outputStream);
        }
        
        return Encoding.UTF8.GetString(outputStream.ToArray());
      }
    }
    
    public static string GetBakedDataPath(string path, string ext)
    {
      // Example: "Data\\items.json" with ext "bin" becomes "Baked/Data/items.bin"; backslashes
      // from Path.Combine are normalized to forward slashes.
      return Path.Combine("Baked", Path.ChangeExtension(path, ext)).Replace("\\", "/");
    }
    
    public static string RemoveDots(this string text)
    {
      string str = text;
      // Each pass removes the first remaining dot, so "1.2.3" becomes "123".
      while (str.IndexOf('.') != -1)
        str = str.Remove(str.IndexOf('.'), 1);
      return str;
    }
  }
}
