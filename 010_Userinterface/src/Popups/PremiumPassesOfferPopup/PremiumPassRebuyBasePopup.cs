/*
 * Shows a popup for an ended premium reward calendar, filled from the
 * PremiumPassRebuyBasePopupArgs passed to Show. When the offer is still on, it shows the
 * calendar's icon with a tooltip. Otherwise it lists the premium calendars the player can still
 * buy and turns the claim button into a link to the store's premium pass tab. While open, it dims
 * the popup layer with a half-transparent blocker that closes the popup on tap, and it turns off
 * the freemium bar's input; Hide undoes both and detaches the handlers Show attached.
 */
using System;
using System.Linq;
using Game;
using Game.Components.PlayerProfile;
using Game.Components.CRM;
using Game.Data;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using Game.Data.Generic;
using Game.Utils;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Popups.PremiumPassesOfferPopup.component;
using UserInterface.Utilities;

namespace UserInterface.Popups.PremiumPassesOfferPopup
{
    /// <summary>
    /// Input for the popup: the ended calendar's token, and whether its rebuy offer is still open,
    /// which picks between the rebuy and redirect layouts.
    /// </summary>
    public class PremiumPassRebuyBasePopupArgs
    {
        public Token            CalendarToken;
        public bool             OfferStillAvailable;
        public GameItemData     IAPItemData;
    }

    [Ixtarex.Engine.UI.Flash.Display.UIAsset("Menus/UITemplates/popup/crm/premium_pass_rebuy_base_popup.ui")]
    [Ixtarex.Engine.UI.Flash.Display.UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Popups\\PremiumPassesOfferPopup\\PremiumPassRebuyBasePopup.cs", "", 25)]
    public class PremiumPassRebuyBasePopup : PopupBase
    {
        private PremiumPassRebuyBasePopupArgs _data;
        private RectangleSprite _blocker;
        private BitmapBase Bg;
        private TextBase Title;
        private TextBase CalendarTitle;
        private TextBase Description;
        private IAPButton ClaimButton;
        private IAPButton CloseButton;
        private ContainerControl RebuyContainer;
        private ContainerControl RedirectContainer;

        /// <summary>
        /// Each of these is looked up by name on every access; the as-cast yields null when the
        /// child is missing or of another type.
        /// </summary>
        private RectangleSprite PreviousPriceLine
        {
            get { return RebuyContainer.GetChildByName("PreviousPriceLine") as RectangleSprite; }
        }

        private TextBase PreviousPrice
        {
            get { return RebuyContainer.GetChildByName("PreviousPrice") as TextBase; }
        }

        private BitmapBase TokenImage
        {
            get { return RebuyContainer.GetChildByName("TokenImage") as BitmapBase; }
        }

        /// <summary>
        /// Container in the redirect layout that receives one TokenImgWithTooltip per calendar
        /// still on offer.
        /// </summary>
        private ContainerControl AvailableCalendarContainer
        {
            get { return RedirectContainer.GetChildByName("AvailableCalendarContainer") as ContainerControl; }
        }

        public PremiumPassRebuyBasePopup()
        {
        }
        
        protected override void ElementsSetup()
        {
            base.ElementsSetup();

            // Centres the popup in the viewport: for a 1920x1080 viewport at Y 0 and an 800x600
            // anchor, X = 960 - 400 = 560 and Y = 0 + 540 - 300 = 240.
            var popupsSize = LocalViewport;
            NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f);
            X = popupsSize.Width * 0.5f - AnchorBounds.Width * 0.5f;
            Y = popupsSize.Y + popupsSize.Height * 0.5f - AnchorBounds.Height * 0.5f;

            // The blocker spans the popup layer's viewport in half-transparent black; it is only
            // created here and is put on the stage later by Show.
            var root = DisplayObjectUtilities.GetRoot(Stage);
            if (root != null)
            {
                _blocker = new RectangleSprite(root.LayerPopUps.LocalViewport, Color32.Black, Color32.Black);
                _blocker.Alpha = 0.5f;
            }
        }

        private void OnClose()
        {
            Hide();
        }

        private void OnTapOutside(object sender, TouchEventArgs touchEvent)
        {
            OnClose();
        }

        public override void Show(PopupData data)
        {
            base.Show(data);

            // The as-cast leaves _data null for any other payload type; neither layout is then
            // filled, and only the close wiring below runs.
            _data = data.Data as PremiumPassRebuyBasePopupArgs;
            if (_data != null)
            {
                // Redirect layout: the rebuy panel is hidden and made untouchable, so only the
                // list of other calendars is shown and tappable.
                if (!_data.OfferStillAvailable)
                {
                    RebuyContainer.Visible = false;
                    RebuyContainer.MouseEnabled = RebuyContainer.MouseChildren = false;
                    RedirectContainer.Visible = true;

                    CalendarTitle.Text = LocStringExtensions.LocString("menu.CALENDAR_ENDED", _data.CalendarToken.Name.ToUpperInvariant());
                    Title.Text = LocStringExtensions.LocString("menu.PREMIUM_CALENDAR_REACTIVATION");
                    ClaimButton.SetLabel(LocStringExtensions.LocString("menu.GO_TO_STORE"));
                    Description.Text = LocStringExtensions.LocString("menu.CALENDAR_LIST_AVAILABLE");
                    // Subscribed only in this branch, which is why Hide removes it only when
                    // OfferStillAvailable is false.
                    ClaimButton.onClick += RedirectToStore;
                    
                    // The store component is the first active GameIapStoreComponent in the world;
                    // when none is active, the list is left unfilled.
                    var crmMgr = Stage.World.EnumerateActiveComponents<GameIapStoreComponent>().FirstOrDefault();

                    if (crmMgr != null)
                    {
                        if (crmMgr?.PremiumBundle != null && crmMgr?.PremiumBundle.Count > 0)
                        {
                            var pprofile = GameDll.World.GetPlayerProfile();
                            var gameRwdCal = pprofile.GetComponent<GameRewardCalendarComponent>();

                            // Each premium bundle contributes the token of its first calendar-type
                            // item; e.g. with premium bundles A, B and C, where A and B are bought
                            // and B is the ended calendar, B and C are listed.
                            foreach (var gameBundleItemData in crmMgr.PremiumBundle)
                            {
                                if (!gameBundleItemData.CRMData.IsPremium)
                                {
                                    continue;
                                }

                                var token = gameBundleItemData.Items.Where(c => c.Token.Type == Token.EType.Calendar).FirstOrDefault().Token;
                                
                                //We want to show calendar if it's not purchased or if it's the CRM's calendar which ended
                                if (!gameRwdCal.IsAlreadyPurchased(token.ID) || token.ID == _data.CalendarToken.ID)
                                {
                                    // SetContent must come before AddChild, because
                                    // TokenImgWithTooltip reads its token when it is added to the
                                    // stage.
                                    var tokenImgWithTooltip = DisplayObject.Create<TokenImgWithTooltip>(typeof(TokenImgWithTooltip));

                                    tokenImgWithTooltip.SetContent(token);
                                    AvailableCalendarContainer.AddChild(tokenImgWithTooltip);
                                }
                                
                            }

                            // With nothing to offer, the popup closes at once, and the return
                            // skips the close-button, blocker and freemium-bar setup below.
                            if (AvailableCalendarContainer.NumChildren == 0)
                            {
                                OnClose();
                                return;
                            }

                            AvailableCalendarContainer.UpdateLayout();
                        }
                        else
                        {
                            // No premium bundles at all also closes the popup straight away.
                            OnClose();
                            return;
                        }
                    }
                }
                else
                {
                    // Rebuy layout: a tooltip hit zone is laid over the token image at its size
                    // and position, so touching the icon shows the token tooltip with its
                    // description.
                    TokenImage.Img = _data.CalendarToken.ProductionWheelIcon;
                    CalendarTitle.Text = LocStringExtensions.LocString("menu.CALENDAR_ENDED", _data.CalendarToken.Name.ToUpperInvariant());

                    var zone = new ToolTipHitZone(TokenImage.Width, TokenImage.Height, null, 0);

                    zone.X = TokenImage.X;
                    zone.Y = TokenImage.Y;
                    zone.TooltipData = new TokenToolTipData(_data.CalendarToken);
                    zone.TooltipData.ShowDesc = true;
                    AddChild(zone);
                }
            }
          
            CloseButton.onClick += OnClose;

            // A tap on the dimmed area outside the popup closes it.
            _blocker.TouchTap += OnTapOutside;

            var root = DisplayObjectUtilities.GetRoot(Stage);
            // Freemium bar input stays off while the popup is open; Hide turns it back on.
            root.LayerFreemiumBar.MouseChildren = root.LayerFreemiumBar.MouseEnabled = false;

            // Index 0 puts the blocker under every popup in the layer, so it dims and catches taps
            // only around them.
            root.LayerPopUps.AddChildAt(_blocker, 0);
        }

        /// <summary>
        /// Closes the popup first, then clears every menu above the HUD and opens the store on its
        /// premium pass tab.
        /// </summary>
        private void RedirectToStore()
        {
            var root = DisplayObjectUtilities.GetRoot(Stage);

            if (root != null)
            {
                OnClose();
                var args = new Menus.Store.StoreMenuArgs();
                args.SelectedTab = Menus.Store.StoreMenu.EStoreSection.PremiumPass;
                root.MenuStack.PopAllAbove(typeof(Menus.HUD.HUD));
                root.MenuStack.Push(typeof(Menus.Store.StoreMenu), args);
            }
        }

        /// <summary>
        /// Reverses Show: re-enables the freemium bar, removes the blocker and detaches the
        /// handlers before the base hide.
        /// </summary>
        public override void Hide()
        {
            var root = DisplayObjectUtilities.GetRoot(Stage);
            root.LayerFreemiumBar.MouseEnabled = root.LayerFreemiumBar.MouseChildren = true;
            root.LayerPopUps.RemoveChild(_blocker);
            CloseButton.onClick -= OnClose;
            if (!_data.OfferStillAvailable)
            {
                ClaimButton.onClick -= RedirectToStore;
            }
      
            _blocker.TouchTap -= OnTapOutside;

            base.Hide();
        }

        private void InitializeEvents()
        {
        }
    }
}
