/*
 * Holds one news item and its optional image asset. FetchAssets requests an IrisAsset for
 * AssetName; when it completes, the archive is scanned for the first .jpg or .png entry, which is
 * extracted beside the archive and stored in Image, and then OnAssetReady is raised. AssetPath
 * stays null until the asset reports that it is done.
 */
using Game.Components.CRM;
using Game.Utils;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Game
{
    public class NewsFeedInstance
    {
        static string[] ValidExtentions = new string[]
        {
            ".jpg"  ,  ".png"
        };

        public event Action<bool, NewsFeedInstance> OnAssetReady;

        public string NewsID { get; set; } = "";
        public DateTime CreatedDateTime { get; set; } = DateTime.MinValue;
        public DateTime EndDateTime { get; set; } = DateTime.MinValue;
        public bool IsPinned { get; set; } = false;

        public string Title { get; set; } = "";
        public string Video { get; set; } = "";
        public string AssetName { get; set; } = "";
        public string Redirection { get; set; } = "";
        public string Text { get; set; } = "";
        public string AssetPath { get => (irisAsset?.IsDone ?? false ? irisAsset.AssetPath : null); }
        public string BackgroundImage { get; set; } = "";
        public string Image { get; set; } = "";
        public bool ShowOnLaunch { get; set; } = false;
        public bool ForceExpireNews { get; set; } = false;

        IrisAsset irisAsset = null;

        /// <summary>
        /// The asset is stored even on failure; OnAssetReady fires only when loading succeeded and
        /// extraction returned true, and then always with true.
        /// </summary>
        private void IrisAssetReady(bool success, IrisAsset asset)
        {
            irisAsset = asset;
            if (success)
            {
                if (ExtractAsset(irisAsset.AssetPath))
                {
                    OnAssetReady?.Invoke(success, this);
                }
            }
        }

        /// <summary>
        /// Returns true once the archive has been opened and scanned, even if no image entry is
        /// found; any exception gives false. If a file with the target name already exists, it is
        /// reused rather than extracted again.
        /// </summary>
        bool ExtractAsset(string assetPath)
        {
            bool result = false;
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(assetPath))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        var extension = Path.GetExtension(entry.Name);
                        var isValidExtension = ValidExtentions.Contains(extension);

                        if (isValidExtension)
                        {
                            // For example, an archive at news.zip with an entry pic.png gives an
                            // Image of news.zip.png.
                            Image = assetPath + extension;
                            if (!File.Exists(Image))
                            {
                                entry.ExtractToFile(Image);
                            }
                            break;
                        }
                    }
                    result = true;
                }
            }
            catch (Exception)
            {
            }

            return result;
        }


        public void FetchAssets(GameCRMAssetsComponent assetManager)
        {
            // An empty AssetName clears any earlier asset, so AssetPath returns null.
            if (string.IsNullOrEmpty(AssetName))
            {
                irisAsset = null;
                return;
            }

            irisAsset = new IrisAsset(assetManager, AssetName, IrisAssetReady);
        }
    }
}
