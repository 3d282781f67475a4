/*
 * Builds and runs an in-app purchase bundle popup. Show picks a content template from the bundle's
 * menu path, its car items or its pack-storage items, then wires the template's events to the
 * purchase, info and close handlers. It passes in the bundle plus other store packs in the same
 * bundle group and subscribes to the store's purchase results. Advance keeps checking the bundle's
 * remaining time and hides the popup when that time reaches zero. Hide detaches the content events
 * and Destroy detaches the info window and store handlers. The FastAccess region reads and writes
 * the four private fields through numeric tokens.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game;
using Game.Components.CRM;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Utils.Extensions;
using UserInterface.Widgets;
using UserInterface.Components.Generic;
using UserInterface.Popups.IAPBundlePopup.Component;
using System;
using System.Linq;
using System.Collections.Generic;
using Ixtarex.DeltaDNA;
using EngineOnline.Engine;
using System.Runtime.CompilerServices;

namespace UserInterface.Popups.IAPBundlePopup
{
    public class IAPPopup : PopupBase, IFastAccess
    {
        /// <summary>
        /// Half-transparent black rectangle made in ElementsSetup over the viewport; tapping it
        /// hides the popup.
        /// </summary>
        private RectangleSprite _blocker;
        /// <summary>
        /// Only assigned in Show after the IAPHCShopDealsPopup early return, so it stays null for
        /// that subclass and Hide checks for that.
        /// </summary>
        private IAPPopupContentBase _popupContent;
        /// <summary>
        /// Purchase result handlers are attached to this store in Show and detached in Destroy.
        /// </summary>
        private GameIapStoreComponent _store;
        private InfoWindow _infoWindow;
        /// <summary>
        /// Built lazily on the first GetIAPPopupFastToken call.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        public IAPPopup()
        {
        }

        public override void Show(PopupData data)
        {
            base.Show(data);
            // For IAPHCShopDealsPopup only the base setup runs: no template, info window, store
            // handlers or "seen" event.
            if (this is IAPHCShopDealsPopup)
            {
                return;
            }

            // Read with an as-cast, so any data other than GameBundleItemData gives null here.
            GameBundleItemData bundle = data.Data as GameBundleItemData;
            _store = Stage.World.EnumerateActiveComponents<GameIapStoreComponent>().FirstOrDefault();

            Rectangle viewport = LocalViewport;
            AnchorBounds = viewport;
            // Template priority: a non-empty menu path wins, then any car item, then more than one
            // PACK_STORAGE item, then the multiple-pack template. For example, no path, no cars
            // and exactly one PACK_STORAGE item falls through to multiple_pack_base_template
            // because the count must exceed 1.
            string popupPath = bundle.MenuPopupPath();
            var carItemBundle = bundle.Items.Where(bi => bi.Token.Type == Token.EType.Cars).ToList();
            bool hasCar = carItemBundle.Count > 0;
            if (popupPath != "" && popupPath != null)
            {
                _popupContent = DisplayObject.CreateFromFile(popupPath) as IAPPopupContentBase;
            }
            else if (hasCar)
            {
                _popupContent = DisplayObject.CreateFromFile("Menus/UITemplates/popup/crm/car_blueprint_pack_base_template.ui") as IAPPopupContentBase;
            }
            else
            {
                var packStorageItemBundle = bundle.Items.Where(bi => bi.Token.Type == Token.EType.PACK_STORAGE).ToList();
                bool hasPackStorageItem = packStorageItemBundle.Count > 1;
                if (hasPackStorageItem)
                {
                    _popupContent = DisplayObject.CreateFromFile("Menus/UITemplates/popup/crm/storage_upgrade_pack_base_template.ui") as IAPPopupContentBase;
                }
                else
                {
                    _popupContent = DisplayObject.CreateFromFile("Menus/UITemplates/popup/crm/multiple_pack_base_template.ui") as IAPPopupContentBase;
                }
            }
            AddChild(_popupContent);
            // Anchors the content to the popup's centre; AnchorBounds was set to the viewport
            // above.
            _popupContent.AnchorReference = AnchorReference.Parent;
            _popupContent.HAnchor = HorizontalAnchor.Center;
            _popupContent.VAnchor = VerticalAnchor.Middle;

            _popupContent.OnPurchaseClick += OnPurchaseClick;
            _popupContent.OnInfoClick += OnInfoClick;
            // OnPremiumInfoClick is combined with Delegate.Combine instead of +=, and Hide removes
            // the same handler with Delegate.Remove.
            _popupContent.OnPremiumInfoClick = (Action<GameBundleItemData, Dictionary<string, GameRewardCalendarComponent.CalendarReward>, bool>)Delegate.Combine(_popupContent.OnPremiumInfoClick, new Action<GameBundleItemData, Dictionary<string, GameRewardCalendarComponent.CalendarReward>, bool>(OnPremiumInfoClick));
            if (_popupContent.CloseButton != null)
            {
                _popupContent.CloseButton.onClick += OnClose;
            }
            // Both the close button's onClick and the content's own close event lead to OnClose,
            // and Hide unsubscribes both.
            _popupContent.OnCloseButtonClick += OnClose;

            if (bundle != null)
            {
                List<GameBundleItemData> listBundle = new List<GameBundleItemData>();
                var items = Stage.World.EnumerateActiveComponents<GameIapStoreComponent>().FirstOrDefault().PackBundle;
                listBundle.Add(bundle);
                // Adds the store packs whose BundleGroupId matches the shown bundle's, skipping
                // group -1 and the shown bundle's own Id. Example: shown pack A in group 3, store
                // packs A(3), B(3), C(-1) gives [A, B], with the shown bundle always first.
                var subList = items.Where(pack => pack.BundleGroupId() != -1 && pack.BundleGroupId() == bundle.BundleGroupId() && bundle.Id != pack.Id).ToList();
                listBundle.AddRange(subList);
                _popupContent.SetContent(listBundle);
            }

            // These handlers outlive Hide and are only removed in Destroy.
            _store.OnStorePurchaseCompleted += OnPuchaseComplete;
            _store.PurchaseFailed += OnPurchaseFailed;

            // A purchase from the info window goes through the same OnPurchaseClick as the
            // content's buy buttons.
            _infoWindow = new InfoWindow();
            _infoWindow.OnPurchase += OnPurchaseClick;
            _infoWindow.Visible = false;
            AddChild(_infoWindow);

            TrackNativePopup("seen");

            _popupContent.PlayAnim();
        }

        public override void OnBackKeyPress()
        {
            // The back key first closes an open info window, and only when none is open does it
            // fall through to the base behaviour.
            if (_infoWindow.Visible == true)
            {
                _infoWindow.Visible = false;
                return;
            }
            base.OnBackKeyPress();
        }

        private void UpdateTime()
        {
            // NextBundleRemainingTime takes priority over CRMData.RemainingTime. A non-zero time
            // keeps NeedsAdvance true so Advance keeps calling this. Zero hides the popup, and no
            // time at all just stops the updates.
            GameBundleItemData Element = data.Data as GameBundleItemData;
            if (Element.NextBundleRemainingTime() != null)
            {
                if (Element.NextBundleRemainingTime().Value.TotalMilliseconds != 0)
                {
                    NeedsAdvance = true;
                }
                else
                {
                    NeedsAdvance = false;
                    Hide();
                    return;
                }
            }
            else if (Element.CRMData.RemainingTime != null)
            {
                // A missing value counts as 0.0 milliseconds, which would hide the popup.
                if ((Element.CRMData.RemainingTime.HasValue ? Element.CRMData.RemainingTime.GetValueOrDefault().TotalMilliseconds : 0.0) != 0)
                {
                    NeedsAdvance = true;
                }
                else
                {
                    NeedsAdvance = false;
                    Hide();
                    return;
                }
            }
            else
            {
                NeedsAdvance = false;
            }
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            // Runs after the base advance, so the expiry check sees the current frame's state.
            UpdateTime();
        }

        private void OnPuchaseComplete(object sender, GameIapStoreComponent.GamePurchaseCompletedArg e)
        {
            // Only a successful purchase logs and closes; a failure is logged by OnPurchaseFailed
            // and the popup stays open.
            if (e.Success)
            {
                TrackNativePopup("purchase");
                Hide();
            }
        }

        private void OnPurchaseFailed(object sender, IapStoreComponent.PurchaseFailedArgs e)
        {
            // Guarded because TrackNativePopup reads Stage.World; the failure result's enum name
            // becomes the popupAction.
            if (Stage != null)
            {
                TrackNativePopup(e.Result.ToString());
            }
        }

        protected override void Destroy(object sender, EventArgs e)
        {
            if (_infoWindow != null)
            {
                // The info window is unhooked before base.Destroy, and the store handlers after
                // it.
                _infoWindow.OnPurchase -= OnPurchaseClick;
            }
            base.Destroy(sender, e);

            if (_store != null)
            {
                _store.OnStorePurchaseCompleted -= OnPuchaseComplete;
                _store.PurchaseFailed -= OnPurchaseFailed;
            }
        }

        private void OnInfoClick(GameItemData bundle)
        {
            // Shown before SetContent, so the window is visible while its content is being filled.
            _infoWindow.Visible = true;
            _infoWindow.SetContent(bundle);
        }

        private void OnPremiumInfoClick(GameBundleItemData bundle, Dictionary<string, GameRewardCalendarComponent.CalendarReward> dictionary, bool isAlreadyPurchase)
        {
            _infoWindow.Visible = true;
            _infoWindow.SetContent(bundle, dictionary, isAlreadyPurchase);
        }

        private async void OnPurchaseClick(GameItemData bundle)
        {
            if (Stage != null)
            {
                // Records a flowIAP click event with the product Id before starting the purchase.
                GameEvent ge = new GameEvent("flowIAP")
                .AddPlayerProgress(Stage.World.GetPlayerProfile())
                .AddParam("actionIAP", "Click On Button")
                .AddParam("locationIAP", "IAPPopup")
                .AddParam("productID", bundle.Id);
                Singleton<DDNA>.Instance?.RecordEvent(ge);
    
                LoadingScreen loadingScreen = (Root as RootAction).LoadingScreen;
    
                // The loading screen is shown only when the bundle's pricing has no currency, and
                // it is not hidden in this method.
                if (bundle.Pricing.Currency == null)
                {
                    loadingScreen.Show();
                }
                try
                {
                    // Uses the store's own cancellation token; a cancelled purchase is swallowed
                    // here and leaves the popup as it is.
                    await _store.BuyItem(bundle, _store.CancellationToken);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private void OnClose()
        {
            // The close event is logged before Hide detaches the content handlers.
            TrackNativePopup("close");
            Hide();
        }

        protected override void ElementsSetup()
        {
            base.ElementsSetup();
            Rectangle viewport = LocalViewport;
            // Sized to LocalViewport as it is when ElementsSetup runs.
            _blocker = new RectangleSprite(viewport, Color32.Black, Color32.Black, 1.0f, -1f);
            _blocker.Name = "_blocker";
            _blocker.Alpha = 0.5f;
            _blocker.TouchTap += OnBlocker;
            AddChild(_blocker);
        }

        private void OnBlocker(object sender, TouchEventArgs touchEvent)
        {
            Hide();
        }

        public override void Hide()
        {
            // Checked because IAPHCShopDealsPopup never sets _popupContent.
            if (_popupContent != null)
            {
                _popupContent.OnPurchaseClick -= OnPurchaseClick;
                if (_popupContent.CloseButton != null)
                {
                    _popupContent.CloseButton.onClick -= OnClose;
                }
                _popupContent.OnInfoClick -= OnInfoClick;
                _popupContent.OnPremiumInfoClick = (Action<GameBundleItemData, Dictionary<string, GameRewardCalendarComponent.CalendarReward>, bool>)Delegate.Remove(_popupContent.OnPremiumInfoClick, new Action<GameBundleItemData, Dictionary<string, GameRewardCalendarComponent.CalendarReward>, bool>(OnPremiumInfoClick));
                _popupContent.OnCloseButtonClick -= OnClose;
            }
            base.Hide();
        }

        private void TrackNativePopup(string popupAction)
        {
            // Builds a popUps event with the fixed popupID "IAPPopup". It requires a non-null
            // Stage, and the ?. skips recording when there is no DDNA instance.
            GameEvent ge = new GameEvent("popUps")
            .AddPlayerProgress(Stage.World.GetPlayerProfile())
            .AddParam("popupAction", popupAction)
            .AddParam("popupID", "IAPPopup")
            .AddParam("redirectLocation", "")
            .AddParam("popupType", "native popup");
            Singleton<DDNA>.Instance?.RecordEvent(ge);
        }

        #region FastAccess
        /// <summary>
        /// Level 0 means a field of this class; any other level is handed to the base class one
        /// level down. Tokens 1 to 4 must match the map in GetIAPPopupFastToken, and any other token throws.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
            }
            else
            {
                switch (token)
                {
                    case 1:
                        {
                            // Each value is hard-cast, so a value of the wrong type throws
                            // InvalidCastException.
                            _blocker = (RectangleSprite)value;
                            break;
                        }
                    case 2:
                        {
                            _popupContent = (IAPPopupContentBase)value;
                            break;
                        }
                    case 3:
                        {
                            _store = (GameIapStoreComponent)value;
                            break;
                        }
                    case 4:
                        {
                            _infoWindow = (InfoWindow)value;
                            break;
                        }
                    default:
                        throw new FastAccessException(token);
                }
            }
        }
        /// <summary>
        /// Uses the same token numbers as SetFastValue and GetIAPPopupFastToken, so all three must change together.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            object result;
            if (level != 0)
            {
                // The level counts down by one for each base class until it reaches the class that
                // owns the token.
                result = base.GetFastValueAtLevel(token, level - 1);
            }
            else
            {
                switch (token)
                {
                    case 1:
                        {
                            result = _blocker;
                            break;
                        }
                    case 2:
                        {
                            result = _popupContent;
                            break;
                        }
                    case 3:
                        {
                            result = _store;
                            break;
                        }
                    case 4:
                        {
                            result = _infoWindow;
                            break;
                        }
                    default:
                        throw new FastAccessException(token);
                }
            }
            return result;
        }
        /// <summary>
        /// Synchronized locks the whole static method, so concurrent first calls cannot build the
        /// map twice.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected new static int GetIAPPopupFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>() {
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPPopup", "_blocker"), 1 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPPopup", "_popupContent"), 2 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPPopup", "_store"), 3 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPPopup", "_infoWindow"), 4 },
            };
            // Keys not found here go to PopupBase with level + 1. A key found here gets its level
            // packed into bits 24 and up, so _store at level 2 becomes 3 | (2 << 24) = 33554435.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out var result))
                result = PopupBase.GetPopupBaseFastToken(fastTokenKey, level + 1);
            else
                result |= (level << 24);
            return result;
        }
        #endregion
    }
}
