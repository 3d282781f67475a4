/*
 * Loads a ban's asset table from a JSON file once, then narrows it to the entry for the ban's text
 * id.
 */
using Ixtarex.Engine;
using Ixtarex.Util;
using EngineOnline.OnlinePlatform;
using Newtonsoft.Json.Linq;

namespace EngineOnline.Engine
{
    public static class BannedFromExtension
    {
        public static void LoadBanAssetsFromFile(this BannedFrom ban, World world)
        {
            try
            {
                if (ban.BanAssets != null)
                    return;
                // If the formatter is null, the folder part is null and the concatenation yields
                // just the asset name plus ".json".
                string filePath = world.GetLocalizationFormatter()?.TablesLocation + ban.AssetName + ".json";
                if (TalrolinStream.Exists(filePath))
                {
                    string fileContents = AssetStream.ReadAllText(filePath);
                    ban.BanAssets = Json.LoadObject(fileContents);
                    if (ban.BanAssets != null)
                    {
                        JToken banAsset;
                        // With no entry for the text id, BanAssets keeps the whole file's object;
                        // a non-object entry makes the as cast set it to null.
                        if (ban.BanAssets.TryGetValue(ban.TextId, out banAsset))
                        {
                            ban.BanAssets = banAsset as JObject;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
            }
        }
    }
}
