/*
 * Loads a ban's JSON asset table once per BannedFrom and narrows the cached object to the entry
 * keyed by the ban's TextId.
 */
using System;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
    public static class BannedFromExtension
    {
        public static void LoadBanAssetsFromFile(this BannedFrom ban, World world)
        {
            // Returns at once when BanAssets is already set, and any exception is swallowed.
            try
            {
                if (ban.BanAssets != null)
                    return;

                // When no localization formatter exists, the null location concatenates as empty,
                // so the path becomes AssetName plus ".json".
                var path = LocalizationFormatterExtensions.GetLocalizationFormatter(world)?.TablesLocation + ban.AssetName + ".json";
                if (TalrolinStream.Exists(path))
                {
                    var text = AssetStream.ReadAllText(path);
                    ban.BanAssets = Util.Json.LoadObject(text);
                    if(ban.BanAssets != null)
                    {
                        JToken banAssets;
                        // If TextId is absent, the whole file object stays cached. If its value is
                        // not a JObject, the as cast stores null, so a later call loads again.
                        if(ban.BanAssets.TryGetValue(ban.TextId, out banAssets))
                        {
                            ban.BanAssets = banAssets as JObject;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
