/*
 * Wraps one store offer, which is either an offline store item or an IAP item, behind one view,
 * and adds game-level logic on top of it. CRMStoreItemData picks its source by casting the object
 * it is given, builds a GamePricingData at construction, and builds its bundle contents lazily
 * from the player's level. GameItemData owns one CRMStoreItemData. It reads settings from "#Tag"
 * prefixes in the offer's categories: priority, templates, icons, box size, groups, extra time and
 * downloadable assets. Template and asset downloads are started on demand and cached, and callers
 * that ask while a download is running are queued and notified when it finishes.
 */
using Game.Data;
using Game.Data.Extensions;
using Game.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using EngineOnline.Engine;
using static EngineOnline.Engine.IapStoreComponent.StoreData;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;

namespace Game.Components.CRM
{
    /// <summary>
    /// Both typed views below are casts of the same OriginalCRMData, so whichever cast succeeds
    /// decides every IsOffline branch in this class.
    /// </summary>
    public class CRMStoreItemData
    {
        public OfflineStoreItem OfflineStoreItem => OriginalCRMData as OfflineStoreItem;
        public ItemData ItemData => OriginalCRMData as ItemData;
        public object OriginalCRMData { get; private set; }

        public bool Visible => IsOffline ? !OfflineStoreItem.Hidden : !ItemData.Hidden;
        public bool IsOffline => OfflineStoreItem != null;
        public bool IsIAP => ItemData != null;
        public int? Remaining => IsOffline ? (OfflineStoreItem.Remaining) : ItemData.Remaining;
        public int? PurchasedCount => IsOffline ? (OfflineStoreItem.PurchasedCount) : ItemData.PurchasedCount;

        /// <summary>
        /// Null until Items is first read, then kept for the life of the object.
        /// </summary>
        private List<BundleItem> _items;
        
        /// <summary>
        /// The list is built only on the first read, from the source that IsOffline selects; later
        /// reads return the same list.
        /// </summary>
        public IReadOnlyList<BundleItem> Items
        {
            get
            {
                if (_items == null)
                {
                    if (IsOffline)
                    {
                        FillOfflineItemsList();
                    }
                    else
                    {
                        FillItemsList();
                    }
                }

                return _items;
            }            
        }

        public string Id
        {
            get
            {
                if (IsOffline) return OfflineStoreItem.Name;
                return ItemData.Id;
            }
        }


        public string Name 
        {
            get
            {
                if (IsOffline)
                {
                    // Offline items take their display name from a "#Title" category tag. A
                    // missing tag gives an empty string.
                    var val = GetTagData(GameItemData.TAG_BUNDLENAME);
                    return val?.LocString(false) ?? string.Empty;
                }
                else
                {
                    return ItemData.Name;
                }
            }
        } 

        public IReadOnlyList<string> Categories
        {
            get
            {
                if (IsOffline) return OfflineStoreItem.Categories; 
                return ItemData.Categories; 
            }
        } 
        
        public TimeSpan? RemainingTime
        {
            get
            {
                // Offline items have no remaining time of their own, so it is computed as the
                // promo end minus the current server time.
                if (IsOffline) return OfflineStoreItem.PromoEndDate - ServerTime.Now;
                return ItemData.RemainingTime;
            }
        }

        public bool IsSCPack
        {
            get
            {
                if (IsOffline) return false;
                return ItemData.IsSCPack();
            }
        }  
        
        public bool IsHCPack
        {
            get
            {
                if (IsOffline) return false;
                return ItemData.IsHCPack();               
            }
        }  
                
        public bool IsBundle
        {
            get
            {
                // Offline items are always treated as bundles and as premium; IAP items ask the
                // item data.
                if (IsOffline) return true;
                return ItemData.IsBundle();               
            }
        }

        public string Image
        {
            get
            {
                // Offline items carry no image, so GetIcon falls back to "/" for them when no icon
                // tag is set.
                if (IsOffline) return string.Empty; 
                return ItemData.Image;
            }
        } 
        
        public bool IsPremium 
        {
            get
            {
                if (IsOffline) return true; 
                return ItemData.IsPremium();
            }
        }  
        
        public bool IsHCShop 
        {
            get
            {
                if (!IsOffline) return false; 
                return OfflineStoreItem.IsHCShopItem();
            }
        }

        public GamePricingData Pricing { get; private set; }
        private PlayerProfile.PlayerProfileComponent Profile { get; }
        /// <summary>
        /// Profile level used for the last build of _items; -1 means it has not been built yet.
        /// </summary>
        private int _lastLevelItems = -1;

        /// <summary>
        /// Pricing is resolved at construction from the source type; the profile is only used
        /// later, when Items is built.
        /// </summary>
        public CRMStoreItemData(object crmData, PlayerProfile.PlayerProfileComponent profile)
        {
            OriginalCRMData = crmData;

            if (IsOffline)
            {
                Pricing = DetectOfflinePricing(OfflineStoreItem);
            }
            else
            {
                Pricing = DetectPricing(ItemData);
            }

            Profile = profile;            
        }

        /// <summary>
        /// When there is no old price, the original price and display price fall back to the
        /// current ones. Example: Old 4.99 and Current 2.99 give OriginalPrice 4.99 and Price 2.99,
        /// which HasPricePromo reports as a promo.
        /// </summary>
        private GamePricingData DetectPricing(ItemData itemData)
        {
            var originalPriceData = itemData.Pricing;
            var ret = new GamePricingData()
            {
                OriginalPrice = (float)(originalPriceData.Old?.Price ?? originalPriceData.Current.Price),
                Price = (float)originalPriceData.Current.Price,              
                DisplayPrice = originalPriceData.Current.DisplayPrice,
                OriginalDisplayPrice = originalPriceData.Old?.DisplayPrice ?? originalPriceData.Current.DisplayPrice,
                Variation = originalPriceData.Variation
            };
            return ret;
        }
        /// <summary>
        /// Uses the first billing method of type "offline"; with none, the result is null, so
        /// Pricing can be null.
        /// </summary>
        private GamePricingData DetectOfflinePricing(OfflineStoreItem itemData)
        {
            var bilMeth = itemData?.BillingMethods?.FirstOrDefault(x => x.Type == "offline");
            if (bilMeth == null) return null;

            // The replaced price is the "before" price. Without one, the item price serves as both
            // original and current.
            var replPrice = bilMeth.ReplacedPrices?.FirstOrDefault();
            var itemPrice = bilMeth.ItemPrices?.FirstOrDefault();
            if (replPrice == null)
            {
                replPrice = itemPrice;
            }

            var ret = new GamePricingData()
            {
                Currency = replPrice.Currency.ToToken(),
                OriginalPrice = (float)replPrice.Price,
                Price = (float)(itemPrice?.Price ?? replPrice.Price),
            };
            
            // The variation is a fraction of the original price. Example: original 100 and price
            // 80 give (80-100)/100 = -0.2.
            ret.Variation = (double)((ret.Price - ret.OriginalPrice) / ret.OriginalPrice);
            // Display strings truncate to whole numbers, so a price of 80.9 shows as "80".
            ret.DisplayPrice = $"{(int)ret.Price}";
            ret.OriginalDisplayPrice = $"{(int)ret.OriginalPrice}";

            return ret;
        }

        /// <summary>
        /// Takes the first category that contains tagId anywhere and drops tagId.Length characters
        /// from its start, so it expects the tag as a prefix. Example: "#Prio5" with "#Prio" gives
        /// "5". A null tagId or no match gives null.
        /// </summary>
        public static string GetTagData(IReadOnlyList<string> categories, string tagId) 
        {
            var tag = tagId != null ? categories.Where(c => c.Contains(tagId)).FirstOrDefault() : null;
            if (!string.IsNullOrEmpty(tag))
            {
                return tag.Substring(tagId.Length);
            }
            return null;
        }

        /// <summary>
        /// Matching is by substring, so any category containing tagId counts.
        /// </summary>
        public static bool HasTag(IReadOnlyList<string> categories, string tagId)
        {
            var tag = categories.Where(c => c.Contains(tagId)).FirstOrDefault();
            return !string.IsNullOrEmpty(tag);
        }

        public string GetTagData(string tagId)
        {
            return GetTagData(Categories, tagId);
        }

        public bool HasTag(string tagStr)
        {
            return HasTag(Categories, tagStr);
        }

        /// <summary>
        /// Rebuilds only when the list is null or the profile level changed. With no profile, the
        /// level counts as 1.
        /// </summary>
        private void FillOfflineItemsList()
        {
            var currLevel = Profile?.Level ?? 1;
            if (_items == null || currLevel != _lastLevelItems)
            {
                _items = new List<BundleItem>();
                if (OfflineStoreItem.BundleItems != null)
                {
                    foreach (var item in OfflineStoreItem.BundleItems)
                    {
                        // Offline bundles report their "before" amount as ReplacedQuantity, while
                        // IAP bundles call it OldQuantity; both feed the same merge.
                        AddStoreItem(item.Item, item.Quantity, item.ReplacedQuantity);
                    }
                }

                _lastLevelItems = currLevel;
            }
        }

        private void FillItemsList()
        {
            var currLevel = Profile?.Level ?? 1;
            if (_items == null || currLevel != _lastLevelItems)
            {
                _items = new List<BundleItem>();
                if (ItemData.BundleItems != null)
                {
                    foreach (var item in ItemData.BundleItems)
                    {
                        AddStoreItem(item.Item, item.Quantity, item.OldQuantity);
                    }
                }

                _lastLevelItems = currLevel;
            }
        }

        /// <summary>
        /// Resolves one bundle entry into a token and merges it into _items. Names that are not
        /// tokens are looked up as level-based progression content.
        /// </summary>
        private void AddStoreItem(string tokenName, int quantity, int? replacedQuantity)
        {
            var token = tokenName.ToToken();
            if (token == null)
            {
                // A name that is not a direct token may name a list of BundleProgressionContent
                // rows keyed by player level.
                var itemTokenList = GameDatabase.FindList<BundleProgressionContent>(tokenName);
                if (itemTokenList != null)
                {
                    // With no profile this is null, and a lifted comparison with null is false. No
                    // row is then chosen, the token stays null and the entry is dropped.
                    var currLevel = Profile?.Level;

                    // Picks the row with the highest Level not above the player's. Example: rows
                    // at levels 1, 5 and 10 with the player at level 7 select the level-5 row.
                    var progressiveData = itemTokenList
                        .OrderBy(x => x.Level)
                        .Where(x => x.Level <= currLevel)
                        .LastOrDefault();

                    if (progressiveData != null)
                    {
                        token = progressiveData.Token?.ToToken();
                        quantity = progressiveData.Amount;
                        // A replaced quantity from the offer is overwritten with the progression
                        // amount, so such entries show no bonus.
                        if (replacedQuantity.HasValue)
                        {
                            replacedQuantity = quantity;
                        }
                    }
                }
            }
            var newQ = quantity;
            // Without a replaced quantity, old equals new, meaning no quantity bonus.
            var oldQ = replacedQuantity != null ? replacedQuantity.Value : newQ;            

            // Entries with the same token merge into one by adding quantities.
            var existingIdx = _items.FindIndex(item => item.Token == token);
            if (existingIdx >= 0)
            {
                var existingItem = _items[existingIdx];
                existingItem.AddQuantity(newQ, oldQ);
                // Writing the element back keeps the change in the list whether BundleItem is a
                // value type or a reference type.
                _items[existingIdx] = existingItem;
            }
            else if (token != null)
            {
                _items.Add(new BundleItem(token, newQ, oldQ, true));
            }
        }
    }

    /// <summary>
    /// Tag constants below are prefixes matched inside category strings; the text after the prefix
    /// is the tag's value.
    /// </summary>
    public abstract class GameItemData
    {
        public static string SCName = "currencies_softcurrency";
        public static string HCName = "currencies_hardcurrency";

        public static string TAG_PRIO = "#Prio";
        public static string TAG_POPUP_TEMPLATE = "#PopupTemplate";
        public static string TAG_HUD_TEMPLATE = "#HudTemplate";
        public static string TAG_STORE_TEMPLATE = "#StoreTemplate";
        public static string TAG_CARD_BG = "#CardBg";
        public static string TAG_ICON = "#Icon";
        public static string TAG_HUDICON = "#HUDIcon";
        public static string TAG_REDIRECT = "#Redirect";
        public static string TAG_ASSET = "#Asset";
        public static string TAG_GROUP = "#Group";
        public static string TAG_GROUP_SIZE = "#SizeGroup";
        /// <summary>
        /// Value format is a number followed by a unit letter, for w, d, h and m, as parsed by
        /// NextBundleRemainingTime.
        /// </summary>
        public static string TAG_EXTRA_TIME = "#ExtraTime"; //1h 59m

        public static string TAG_BUNDLENAME = "#Title";

        public static string TAG_BOXSIZE = "#Box";
        public static string TAG_HAS_HUD_NOTIFICATION = "#HUD"; //include HUD notification
        public static string TAG_IS_STORAGE_UPGRADE = "#StorageUpgrade";
        public static string TAG_MOST_PURCHASE = "#MostPurchase";
        public static string TAG_VIP = "#VIP";
        public static string TAG_HC_SHOP = "#hcshop";

        public static string TAG_SLOT = "#slot";
        public static string TAG_COMMON = "#common";
        public static string TAG_RARE = "#rare";
        public static string TAG_EPIC = "#epic";
        public static string TAG_LEGENDARY = "#legendary";

        /// <summary>
        /// Each of these is created on the first call of its Menu*Path method that sees an "Iris:"
        /// template, then reused.
        /// </summary>
        public IrisAsset IrisPopupTemplate { get; protected set; } = null;
        public IrisAsset IrisHudTemplate { get; private set; } = null;
        public IrisAsset IrisStoreTemplate { get; private set; } = null;

        public enum BundleBoxSize
        {
            Small,
            Medium,
            Large
        };

        /// <summary>
        /// Built on the first GetRedirection call and cached, even when its type is not valid.
        /// </summary>
        RedirectData Redirection = null;

        /// <summary>
        /// Promo state is fixed at construction, and reading it builds Items. Calling MenuPopupPath
        /// here starts any Iris popup download early.
        /// </summary>
        public GameItemData(object crmData, GameCRMAssetsComponent assetManager, PlayerProfile.PlayerProfileComponent profile, bool wasPromoSeen)
        {
            AssetManager = assetManager;
            CRMData = new CRMStoreItemData(crmData, profile);
            IsNewPromo = HasPromo() && !wasPromoSeen;
            MenuPopupPath();
        }

        public bool IsOffline => CRMData?.IsOffline ?? false;
        public bool IsNewPromo { get; internal set; }
        public string Id => CRMData?.Id;
        /// <summary>
        /// IAP ids lose their last "_" suffix, so "pack_gems_2" gives "pack_gems". An id with no
        /// "_" is returned whole, and offline ids are returned unchanged.
        /// </summary>
        public string BaseId
        {
            get
            {
                if (CRMData?.IsOffline ?? false)
                    return CRMData?.Id ?? "";

                int strPlace = Id.LastIndexOf('_');
                return strPlace == -1 ? Id : Id.Substring(0, strPlace);
            }
        }
        public GameCRMAssetsComponent AssetManager { get; internal set; }
        public GamePricingData Pricing => CRMData?.Pricing;
        public CRMStoreItemData CRMData { get; protected set; }

        public virtual TimeSpan? RemainingTime => CRMData?.RemainingTime;
        public IReadOnlyList<BundleItem> Items => CRMData?.Items;

        public bool Visible => CRMData?.Visible ?? true;
        public int? Remaining => CRMData?.Remaining;
        public int? PurchasedCount => CRMData?.PurchasedCount;
        public BundleBoxSize BoxSize => GetBoxSize();
        
        public string Name 
        { 
            get
            {
                var strName = CRMData?.Name;
                // For car bundles, the name of the first blueprint's car is localized and passed
                // into the localized bundle name.
                if (IsSpecialCarBundle())
                {
                    var bundleCar = Items.Where(i => i.Token.Type == Token.EType.Blueprint).FirstOrDefault().Token;
                    if (bundleCar?.IsValid ?? false)
                    {
                        var carId = bundleCar.ToCarBP().CarID;
                        var carName = Game.Data.Cars.Cars.Table.Where(c => c.Id == carId).FirstOrDefault()?.Token?.ToCar()?.LongName ?? "";
                        return strName.LocString(carName.LocString(false));
                    }
                }
                return CRMData?.Name;
            }
        }

        /// <summary>
        /// Reads "#Prio" as an integer. A missing or unparsable value gives 0, because TryParse
        /// writes 0 on failure. Example: "#Prio10" gives 10.
        /// </summary>
        public int MenuPriority()
        {
            var prio = 0;
            var tagData = CRMData?.GetTagData(TAG_PRIO);
            if (!string.IsNullOrEmpty(tagData))
            {
                int.TryParse(tagData, out prio);
            }

            return prio;
        }

        /// <summary>
        /// An Iris template that is still fetching counts as present but not ready.
        /// </summary>
        public bool HasPopupTemplate => !string.IsNullOrEmpty(MenuPopupPath()) || IsDownloadingIrisPopupTemplate;       
        public bool IsPopupTemplateReady => !string.IsNullOrEmpty(MenuPopupPath());       
        public bool IsDownloadingIrisPopupTemplate => IrisPopupTemplate != null && IrisPopupTemplate.State == IrisAsset.EAssetState.Fetching;

        /// <summary>
        /// Returns a usable path, or null while an Iris template is still downloading. Once the
        /// Iris asset exists, later calls only register the callback and check whether it is done,
        /// without reading the tag again.
        /// </summary>
        public string MenuPopupPath(Action<bool, IrisAsset> irisCallback = null)
        {
            if (IrisPopupTemplate != null)
            {
                IrisPopupTemplate.RegisterCallback(irisCallback);
                return IrisPopupTemplate.IsDone ? IrisPopupTemplate.AssetPath : null;
            }
            
            var templateName = CRMData?.GetTagData(TAG_POPUP_TEMPLATE);
            if (!string.IsNullOrEmpty(templateName))
            {
                if (templateName.StartsWith("Iris:"))
                {
                    IrisPopupTemplate = new IrisAsset(AssetManager, templateName.Substring("Iris:".Length), irisCallback);
                    return IrisPopupTemplate.IsDone ? IrisPopupTemplate.AssetPath : null;
                }
                else
                {
                    // Plain template names are relative to a fixed popup folder.
                    return "Menus/UITemplates/popup/crm/" + templateName;
                }                
            }

            return null;
        }

        public bool HasHudTemplate => !string.IsNullOrEmpty(MenuHudPath()) || IsDownloadingIrisHudTemplate;
        public bool IsHudTemplateReady => !string.IsNullOrEmpty(MenuHudPath());        
        public bool IsDownloadingIrisHudTemplate => IrisHudTemplate != null && IrisHudTemplate.State == IrisAsset.EAssetState.Fetching;

        /// <summary>
        /// Same flow as MenuPopupPath, with the HUD tag, the HUD asset field and the HUD
        /// notification folder.
        /// </summary>
        public string MenuHudPath(Action<bool, IrisAsset> irisCallback = null)
        {
            if (IrisHudTemplate != null)
            {
                IrisHudTemplate.RegisterCallback(irisCallback);
                return IrisHudTemplate.IsDone ? IrisHudTemplate.AssetPath : null;
            }

            var templateName = CRMData?.GetTagData(TAG_HUD_TEMPLATE);
            if (!string.IsNullOrEmpty(templateName))
            {
                if (templateName.StartsWith("Iris:"))
                {
                    IrisHudTemplate = new IrisAsset(AssetManager, templateName.Substring("Iris:".Length), irisCallback);
                    return IrisHudTemplate.IsDone ? IrisHudTemplate.AssetPath : null;
                }
                else
                {
                    return "Menus/UITemplates/iap/hud_notif/extension/" + templateName;
                }                
            }

            return null;
        }

        public bool HasStoreTemplate => !string.IsNullOrEmpty(MenuStorePath()) || IsDownloadingIrisStoreTemplate;
        public bool IsStoreTemplateReady => !string.IsNullOrEmpty(MenuStorePath());        
        public bool IsDownloadingIrisStoreTemplate => IrisStoreTemplate != null && IrisStoreTemplate.State == IrisAsset.EAssetState.Fetching;

        /// <summary>
        /// Same flow as MenuPopupPath, with the store tag, the store asset field and the IAP
        /// template folder.
        /// </summary>
        public string MenuStorePath(Action<bool, IrisAsset> irisCallback = null)
        {
            if (IrisStoreTemplate != null)
            {
                IrisStoreTemplate.RegisterCallback(irisCallback);
                return IrisStoreTemplate.IsDone ? IrisStoreTemplate.AssetPath : null;
            }

            var templateName = CRMData?.GetTagData(TAG_STORE_TEMPLATE);
            if (!string.IsNullOrEmpty(templateName))
            {
                if (templateName.StartsWith("Iris:"))
                {
                    IrisStoreTemplate = new IrisAsset(AssetManager, templateName.Substring("Iris:".Length), irisCallback);
                    return IrisStoreTemplate.IsDone ? IrisStoreTemplate.AssetPath : null;
                }
                else
                {
                    return "Menus/UITemplates/iap/" + templateName;                    
                }                
            }

            return null;
        }

        public string MenuCardBg() => CRMData?.GetTagData(TAG_CARD_BG);

        public bool HasHUDNotification() => CRMData?.HasTag(TAG_HAS_HUD_NOTIFICATION) ?? false;

        /// <summary>
        /// Decided by token type only: any blueprint makes a car bundle, and any building makes a
        /// decoration bundle.
        /// </summary>
        public bool IsSpecialCarBundle() => Items.Where(i => i.Token.Type == Token.EType.Blueprint).Any();
        public bool IsDecorationBundle() => Items.Where(i => i.Token.Type == Token.EType.Buildings).Any();
        public bool IsStorageUpgradeBundle() => CRMData?.HasTag(TAG_IS_STORAGE_UPGRADE) ?? false;
        public bool IsMostPurchase() => CRMData?.HasTag(TAG_MOST_PURCHASE) ?? false;

        public bool IsSCPack() => CRMData?.IsSCPack ?? false;
        public bool IsHCPack() => CRMData?.IsHCPack ?? false;
        public bool IsBundle() => CRMData?.IsBundle ?? false;
        public bool IsHCShop() => CRMData?.IsHCShop ?? false;

        /// <summary>
        /// A promo is either a lower current price or at least one item with bonus quantity.
        /// </summary>
        public bool HasPromo() => HasPricePromo() || HasAnyQuantityPromo();

        public bool HasPricePromo()
        {
            return Pricing != null && Pricing.OriginalPrice > Pricing.Price;
        }

        public bool HasAnyQuantityPromo()
        {
            return Items.Where(i => i.HasBonusQuantity).Any();
        }

        public bool HasQuantityPromo(int itemIdx)
        {
            // An index past the end gives false instead of throwing.
            return Items.Count > itemIdx && Items[itemIdx].HasBonusQuantity;
        }

        public int GetItemQuantity(Token token) => GetItemQuantity(token?.Id);

        public int GetItemQuantity(string itemName)
        {
            // Adds up the quantities of every entry whose token id matches; no match gives 0.
            return Items.Where(i => i.Token.Id == itemName).Select(i => i.Quantity).Sum();
        }

        public string GetIcon()
        {
            var iconTag = CRMData?.GetTagData(TAG_ICON);
            // Without an icon tag, the offer image is used. An icon tag gets ".png" appended.
            return string.IsNullOrEmpty(iconTag) ? "/" + CRMData.Image : "/" + iconTag + ".png";
        }

        public string GetHUDIcon()
        {
            var iconTag = CRMData?.GetTagData(TAG_HUDICON);
            return string.IsNullOrEmpty(iconTag) ? null : "/" + iconTag + ".png";
        }        

        public bool HasRedirection => GetRedirection() != null;

        /// <summary>
        /// The tag value, possibly null, is handed to RedirectData, and only a result of valid type
        /// is returned.
        /// </summary>
        public RedirectData GetRedirection()
        {
            if (Redirection == null)
            {
                var redirData = CRMData?.GetTagData(TAG_REDIRECT);
                Redirection = new RedirectData(redirData, this);
            }

            return Redirection.IsValidType ? Redirection : null;
        }

        /// <summary>
        /// Parsing ignores case. Without a tag, or when parsing fails, the size is Small, which is
        /// also the enum's zero value.
        /// </summary>
        BundleBoxSize GetBoxSize()
        {
            var boxSize = BundleBoxSize.Small;
            var boxSizeTag = CRMData?.GetTagData(TAG_BOXSIZE);
            if (!string.IsNullOrEmpty(boxSizeTag))
            {
                Enum.TryParse(boxSizeTag, true, out boxSize);
            }

            return boxSize;
        }

        public enum EAssetState
        {
            NoAsset = 0,
            NeetToDownload = 1,
            Downloading = 2,
            DownloadSuccess = 3,
            DownloadWithError = 4
        }

        /// <summary>
        /// Checks in order: no asset tag, never requested, download running, all downloaded, and
        /// otherwise an error.
        /// </summary>
        public EAssetState AssetDownloadState 
        {
            get
            {
                return !HasAsset ? EAssetState.NoAsset :
                        _irisAssets == null ? EAssetState.NeetToDownload :
                        _isDownloadingAssets ? EAssetState.Downloading :
                        HasSucessfullyDownloadAllAssets ? EAssetState.DownloadSuccess :
                        EAssetState.DownloadWithError;
            }
        }

        /// <summary>
        /// Null means GetAsset has not run yet; after GetAsset it is a list, possibly empty.
        /// </summary>
        List<IrisAsset> _irisAssets = null;
        /// <summary>
        /// Callers waiting on a running download; OnAllAssetsDownloaded invokes and empties it.
        /// </summary>
        List<Action<bool, List<IrisAsset>>> _irisAssetDownloadCallbacks = new List<Action<bool, List<IrisAsset>>>();
        bool _isDownloadingAssets = false;

        public bool HasSucessfullyDownloadAllAssets 
        {
            get
            {
                // Fetches that return no asset are not added to the list, so one failure makes the
                // count fall short and the result false. Items without an asset tag count as
                // successful.
                return HasAsset ? (_irisAssets?.Count == AssetPaths().Count &&
                                    !_irisAssets.Where(ia => ia.State != IrisAsset.EAssetState.Downloaded).Any()) :
                                    true;
            }
        }

        public bool HasAsset => AssetPaths()?.Count > 0;

        /// <summary>
        /// The "#Asset" value holds several paths separated by "|". Example: "#Assetfoo|bar" gives
        /// ["foo", "bar"].
        /// </summary>
        public List<string> AssetPaths()
        {
            var tag = CRMData?.GetTagData(TAG_ASSET);
            return string.IsNullOrEmpty(tag) ? null : tag.Split('|').ToList();
        }

        /// <summary>
        /// Starts downloading all tagged assets on the first call and reports each caller once the
        /// whole set has finished.
        /// </summary>
        public void GetAsset(Action<bool, List<IrisAsset>> callback = null)
        {
            if (_irisAssets != null)
            {
                // While fetching, the callback is queued; after fetching, it is answered at once
                // with the stored result.
                if (_isDownloadingAssets)
                {
                    if(callback != null) 
                        _irisAssetDownloadCallbacks.Add(callback);
                }
                else
                {
                    callback?.Invoke(_irisAssets.Count == AssetPaths()?.Count && !_irisAssets.Where(ia => ia.State != IrisAsset.EAssetState.Downloaded).Any() , _irisAssets);
                }                
                return;
            }

            var assetManager = AssetManager;
            if (!HasAsset || assetManager == null)
            {
                // With nothing to fetch or no asset manager, an empty list marks the request as
                // done, so later calls answer from it.
                _irisAssets = _irisAssets ?? new List<IrisAsset>();
                callback?.Invoke(false, _irisAssets);
                return;
            }

            var paths = AssetPaths();
            // Counts down once per fetch callback, whether it succeeds or not. HasAsset guarantees
            // at least one path, so the count starts above zero.
            var waitingCnt = paths.Count;

            _irisAssets = new List<IrisAsset>();
            _isDownloadingAssets = true;

            if (callback != null)
                _irisAssetDownloadCallbacks.Add(callback);

            foreach (var assetPath in paths)
            {
                MoreAsync.FireAndForgetTask(assetManager.FetchAsset(assetPath, (success, newAsset) =>
                {
                    if (newAsset != null)
                    {
                        // Assets are added in completion order, not in path order.
                        _irisAssets.Add(newAsset);
                    }

                    if (--waitingCnt <= 0)
                    {
                        OnAllAssetsDownloaded();
                    }
                }));
            }
        }

        /// <summary>
        /// Clears the busy flag before notifying, so callbacks that call GetAsset get an immediate
        /// answer.
        /// </summary>
        private void OnAllAssetsDownloaded()
        {
            _isDownloadingAssets = false;
            bool success = HasSucessfullyDownloadAllAssets;
            // Iterates over a copy so that callbacks which queue new callbacks do not change the
            // list being enumerated.
            foreach (var callback in new List<Action<bool, List<IrisAsset>>>(_irisAssetDownloadCallbacks))
            {
                callback?.Invoke(success, _irisAssets);
            }
            _irisAssetDownloadCallbacks.Clear();
        }

        /// <summary>
        /// Returns -1 for non-bundles. For a bundle with a missing or unparsable "#Group", TryParse
        /// leaves 0.
        /// </summary>
        public int BundleGroupId()
        {
            var groupId = -1;
            if (IsBundle())
            {
                var tag = CRMData?.GetTagData(TAG_GROUP);
                int.TryParse(tag, out groupId);
            }
            return groupId;
        }

        /// <summary>
        /// The group size is read only for bundles in a positive group, and otherwise stays -1.
        /// </summary>
        public int BundleGroupForceCnt()
        {
            var groupCnt = -1;
            if (IsBundle() && BundleGroupId() > 0)
            {
                var tag = CRMData?.GetTagData(TAG_GROUP_SIZE);
                int.TryParse(tag, out groupCnt);
            }
            return groupCnt;
        }

        /// <summary>
        /// Adds the "#ExtraTime" duration to the remaining time. Example: "1h 59m" adds 60 + 59 =
        /// 119 minutes. It returns null when there is no remaining time, no tag, or a total of 0.
        /// </summary>
        public TimeSpan? NextBundleRemainingTime()
        {
            var rTime = RemainingTime;
            if (rTime != null)
            {
                var extraTime = CRMData?.GetTagData(TAG_EXTRA_TIME);

                int totalMinutes = 0;

                if (!string.IsNullOrEmpty(extraTime))
                {
                    // Each lookup consumes the text up to its unit, so units must appear in the
                    // order w, d, h, m.
                    totalMinutes += GetTimeIntVal(ref extraTime, extraTime.IndexOf('w')) * 7 * 24 * 60;
                    totalMinutes += GetTimeIntVal(ref extraTime, extraTime.IndexOf('d')) * 24 * 60;
                    totalMinutes += GetTimeIntVal(ref extraTime, extraTime.IndexOf('h')) * 60;
                    totalMinutes += GetTimeIntVal(ref extraTime, extraTime.IndexOf('m'));

                    if(totalMinutes > 0)
                        return RemainingTime + new TimeSpan(0, totalMinutes, 0);
                }
            }
            return null;
        }

        /// <summary>
        /// Parses the text before idx and removes it, together with the unit letter, from
        /// extraTime. A unit that is missing or comes first gives 0 and leaves the text unchanged.
        /// Leading spaces, as in " 59", parse fine.
        /// </summary>
        int GetTimeIntVal(ref string extraTime, int idx)
        {
            if (idx > 0)
            {
                var str = extraTime.Substring(0, idx);
                extraTime = extraTime.Substring(idx + 1);

                if (int.TryParse(str, out var val))
                    return val;
            }
            return 0;
        }


    }

    /// <summary>
    /// Currency is set only by the offline path; the IAP path leaves it null.
    /// </summary>
    public class GamePricingData
    {
        public Token Currency { get; set; }
        public float Price { get; set; }
        public float OriginalPrice { get; set; }
        public double? Variation { get; set; }
        public string DisplayPrice { get; set; }
        public string OriginalDisplayPrice { get; set; }
    }
}
