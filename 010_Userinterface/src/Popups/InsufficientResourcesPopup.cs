/*
 * Shows a popup when the player lacks the resources an operation needs, driven by the IResolver
 * passed in PopupData.Data. Show picks a CRM section ID from the resolver's context and builds one
 * of four layouts from the resolver's menu type: full, missing-only, repair or confirm. Every
 * layout creates a ResolverView, which does the actual work when the player cancels or confirms.
 * After that work is awaited, a fade-out tween calls Hide, which exits the CRM section, completes
 * the caller's Closed task and raises PopupClose. GetClosingArgs then reports whether the popup
 * was confirmed, closed, or entered with enough of the first token.
 */
using Game;
using Ixtarex.Engine.UI.Controls;
using Game.Components.CRM;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Buildings.Orders;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Components.Market;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Misc;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.VSS;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UserInterface.Assets;
using UserInterface.Bridges.Market;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Menus;
using UserInterface.Menus.CarCenter;
using UserInterface.Menus.Garage;
using UserInterface.Menus.Market;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Popups.Resolver;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using UserInterface.Widgets.FullWidthWindow;
using static Game.Components.Gameplay.Buildings.Generic.BuildingComponent;
using static Game.Components.PlayerProfile.InventoryComponent;
using static UserInterface.Config.Constants;
using UserInterface.Menus.Market.MarketSlotViewsStates;
using Engine = Ixtarex.Engine;

namespace UserInterface.Popups
{
    class InsufficientResourcesPopup : PopupBase, IFastAccess
    {
        //SETUP POPUP
        const float _hMargins = 70;
        /// <summary>
        /// Gap kept between a footer button's bottom edge and the window's bottom edge; the
        /// watch-ads buttons also use it as their top and bottom border.
        /// </summary>
        const float _vMargins = 30;
        /// <summary>
        /// Height held back under the ResolverView in the old-style window, so the confirm and
        /// watch-ads buttons fit below it.
        /// </summary>
        const float _footerHeight = 140; //button + watch ads button

        /// <summary>
        /// Each layout builds only one of these two windows: _popup for the full, missing-only and
        /// repair layouts, and _newUIpopup for the confirm layout. HidePopupAnim fades whichever is
        /// set, checking _popup first.
        /// </summary>
        private TopBarWindow _popup;
        private FullWidthAdaptableBaseWindow _newUIpopup;
        /// <summary>
        /// Assigned by CreatePopup or CreatePopupNewUI, and replaced when ShowAlternateCost
        /// rebuilds the layout.
        /// </summary>
        private ResolverView _resolverView;
        /// <summary>
        /// Locked while a cancel or confirm is awaited and while the window fades out, so a second
        /// tap cannot start another transaction.
        /// </summary>
        private FancyButton _confirmButton;

        /// <summary>
        /// Dim full-viewport rectangle that Show adds to the menu layer for certain top menus; Hide
        /// removes it again.
        /// </summary>
        private Engine.UI.Flash.Display.Sprite _menuBlocker;
        /// <summary>
        /// Set only by OnConfirmTransaction: true when the first original token's owned quantity
        /// covers its required quantity.
        /// </summary>
        private bool _hadEnough = false;
        /// <summary>
        /// Set by CancelTransaction, whatever triggered the cancel.
        /// </summary>
        private bool _wasClosed = false;
        /// <summary>
        /// Set by ConfirmTransaction and by OnWatchAds, even when the ad path ends up cancelling.
        /// </summary>
        private bool _wasConfirmed = false;

        /// <summary>
        /// The one running show or hide tween; it is killed before a new one starts and when the
        /// popup leaves the stage.
        /// </summary>
        private Tween _tween;
        /// <summary>
        /// CRM section entered in Show and exited in Hide; OnWatchAds and the layout builders also
        /// look for "EXPAND" and "CLEANING" in it to choose the ad use.
        /// </summary>
        private string _sectionID;

        private FancyButton _watchAdsButton;

        /// <summary>
        /// May be null; every ad check tests it before use.
        /// </summary>
        private Game.GameAdsComponent _gameAdsComponent;
        /// <summary>
        /// Rebuilt from scratch on each ad click, so entries from an earlier click never carry
        /// over.
        /// </summary>
        private List<TokenItemMissingInfo> _tokenItemMissingList = new List<TokenItemMissingInfo>();

        public InsufficientResourcesPopup() : base()
        {
            Name = "InsufficientResourcesPopup";
            // Removal from the stage stops any tween still running on this popup.
            RemovedFromStage += OnRemoved;
        }

        private void OnRemoved(object sender, System.EventArgs e)
        {
            if (_tween != null)
            {
                // The tween reference is cleared as well, so a later HidePopupAnim starts from a
                // clean state.
                _tween.Kill(false);
                _tween = null;
            }
        }

        /// <summary>
        /// Order matters: base.Show, the optional menu blocker, the audio cue, the tap catcher, the
        /// section choice, CRM entry, the layout, and finally the slide-in animation.
        /// </summary>
        public override void Show(PopupData data)
        {
            base.Show(data);

#warning This is hard-check for the given scene - by design (part of bug fix U17)
            // For these top menus the freemium bar is made visible and a dark rectangle at 0.7
            // alpha, covering this popup's viewport, is added to the menu layer.
            if ((Root.LayerMenus.GetMenusStack().Top is GarageMenu)
                    || (Root.LayerMenus.GetMenusStack().Top is RecipeSelector3d)
                    || (Root.LayerMenus.GetMenusStack().Top is RaceCareerMenu)
                    || (Root.LayerMenus.GetMenusStack().Top is CarCenterV2)
                        || (Root.LayerMenus.GetMenusStack().Top is Menus.Racing.TrialsMenu.TrialsRaceSelection))
            {
                Root.LayerFreemiumBar.Visible = true;
                _menuBlocker = new Engine.UI.Flash.Display.Sprite();
                (Root.LayerMenus as Engine.UI.Flash.Display.DisplayObjectContainer).AddChild(_menuBlocker);
                Utilities.Draw.DrawRectangle(this.LocalViewport, 0x152e43, _menuBlocker);
                _menuBlocker.Alpha = 0.7f;
            }

            // The component lookup may return null, in which case no sound plays.
            AudioGlobalActorComponent _audioGlobalActorComponent = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
            _audioGlobalActorComponent?.StartAction("Play_AE_pop_up_insufficient_ressources");

            Rectangle _bounds = LocalViewport;

            // A full-viewport sprite sits under the window, so a tap anywhere outside it cancels
            // the transaction. The confirm layout later raises its alpha to 0.6, turning it into a
            // visible dimmer.
            Engine.UI.Flash.Display.Sprite _invisibleButton = new Engine.UI.Flash.Display.Sprite();
            _invisibleButton.Alpha = 0.001f;

            this.AddChild(_invisibleButton);
            Utilities.Draw.DrawRectangle(_bounds, 0x111D3F, _invisibleButton);

            _invisibleButton.TouchTap += delegate (object sender, Engine.UI.Flash.Display.TouchEventArgs touchEvent)
            {
                CancelTransaction();
            };

            // Requires data.Data to implement IResolver; with any other value the as-cast yields
            // null and the next line throws.
            IResolver _resolver = data.Data as IResolver;
            EResolveMenu _menuType = _resolver.GetMenuType();

            // Defaults to the plain section. A Market reason with the Full menu switches to the
            // EXPAND section, and a Cleaning reason switches to CLEANING whatever the menu type;
            // every other reason keeps the default.
            _sectionID = "Popup_InsufficientResourcesPopup";

            if (_resolver.Context != null)
            {
                switch (_resolver.Context.Reason)
                {
                    case OperationContext.EReason.Market:
                        if (_menuType == EResolveMenu.Full)
                        {
                            _sectionID = "Popup_InsufficientResourcesPopup_EXPAND";
                        }
                        break;
                    case OperationContext.EReason.Cleaning:
                        _sectionID = "Popup_InsufficientResourcesPopup_CLEANING";
                        break;
                }
            }

            // Paired with the ExitSection call in Hide, which uses the same _sectionID.
            this.Stage.World.GetGameCRM()?.EnterSection(_sectionID);

            _gameAdsComponent = Game.GameDll.World.GetGameAdsComponent();

            // RideModificationPackage and Full share one layout. Any other menu type builds no
            // window, which leaves _confirmButton and _resolverView unset.
            switch (_menuType)
            {
                case EResolveMenu.RideModificationPackage:
                    CreateFullContentPopup(_resolver);
                    break;
                case EResolveMenu.Full:
                    CreateFullContentPopup(_resolver);
                    break;
                case EResolveMenu.MissingOnly:
                    CreateMissingOnlyPopup(_resolver);
                    break;
                case EResolveMenu.Confirm:
                    CreateConfirmPopup(_resolver);
                    _invisibleButton.Alpha = 0.6f;
                    break;
                case EResolveMenu.Repair:
                    CreateRepairPopup(_resolver);
                    break;
            }

            // Only animates the old-style window; the confirm layout starts its own animation in
            // CreateConfirmPopup.
            ShowPopupAnim();
        }

        protected override void AddBaseEventListeners()
        {
            base.AddBaseEventListeners();
            // A redirection to another screen while the popup is open is treated as a cancel.
            Redirector.OnRedirection += Redirector_OnRedirection;
        }

        protected override void RemoveBaseEventListeners()
        {
            // Only unsubscribes the redirection handler added in AddBaseEventListeners.
            Redirector.OnRedirection -= Redirector_OnRedirection;
        }

        /// <summary>
        /// Runs from the fade-out's completion, through ClosePopup.
        /// </summary>
        public override void Hide()
        {
#warning This is hard-check for the given scene - by design (part of bug fix U17)
            // For these top menus, Hide hides the freemium bar and removes and clears the blocker.
            // For the trials screen this happens only while its car details are visible.
            if ((Root.LayerMenus.GetMenusStack().Top is GarageMenu)
                    || (Root.LayerMenus.GetMenusStack().Top is RaceCareerMenu)
                    || (Root.LayerMenus.GetMenusStack().Top is CarCenterV2)
                        || ((Root.LayerMenus.GetMenusStack().Top is Menus.Racing.TrialsMenu.TrialsRaceSelection) && (Root.LayerMenus.GetMenusStack().Top as Menus.Racing.TrialsMenu.TrialsRaceSelection).CarDetails.Visible))
            {
                Root.LayerFreemiumBar.Visible = false;
                (Root.LayerMenus as Engine.UI.Flash.Display.DisplayObjectContainer).RemoveChild(_menuBlocker);
                _menuBlocker = null;
            }

            // Removes a blocker that Show added but the check above left in place.
            if (_menuBlocker != null)
            {
                (Root.LayerMenus as Engine.UI.Flash.Display.DisplayObjectContainer).RemoveChild(_menuBlocker);
            }

            Game.GameDll.World.GetGameCRM()?.ExitSection(_sectionID);

            // Completes the Closed task source so an awaiting caller resumes; TrySetResult returns
            // false instead of throwing if it is already completed.
            data?.Closed?.TrySetResult(true);
            // Raised after the Closed task completes, so listeners see the same end state.
            PopupClose?.Invoke(this);
        }

        /// <summary>
        /// Hands this popup to MenuUtils.UnloadImages when the garbage collector finalizes it.
        /// </summary>
        ~InsufficientResourcesPopup()
        {
            MenuUtils.UnloadImages(this);
        }

        /// <summary>
        /// Fades the active window to alpha 0.01 over 450 with a quartic ease-in. Its OnComplete
        /// calls ClosePopup, so Hide runs only once the fade ends.
        /// </summary>
        private void HidePopupAnim()
        {
            Ixtarex.Engine.UI.Flash.Display.DisplayObject target = _popup ?? (Ixtarex.Engine.UI.Flash.Display.DisplayObject)_newUIpopup;

            _tween?.Kill();
            _tween = Tween.To(target, 450f,
                               new Ixtarex.Engine.UI.Animation.TweenProperties(new { Alpha = 0.01f }, 0.0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseIn)
                               {
                                   OnComplete = ClosePopup
                               }
                               );

            // The confirm button stays locked while the popup fades out, keeping the lock set by
            // Cancel and Confirm.
            _confirmButton.interactable = false;
        }

        /// <summary>
        /// Matches the tween's OnComplete signature and forwards to Hide.
        /// </summary>
        private void ClosePopup(object obj)
        {
            this.Hide();
        }

        /// <summary>
        /// Slides the old-style window in from the left while fading it in. For example, a window
        /// at X 300 starts at 180 and tweens back to 300 as alpha rises to 1.
        /// </summary>
        private void ShowPopupAnim()
        {
            if (_popup != null)
            {
                _popup.Alpha = 0.00001f;
                float startX = _popup.X;
                _popup.X -= _popup.X * 0.4f;
                _tween?.Kill();
                _tween = Tween.To(_popup, 450f,
                                   new Ixtarex.Engine.UI.Animation.TweenProperties(new { Alpha = 1.0f, X = startX }, 0.0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut)
                                   );
            }
        }

        private void Redirector_OnRedirection()
        {
            this.CancelTransaction();
        }

        /// <summary>
        /// Entry point for every way out: close button, back key, outside tap, redirection, OnFind
        /// and a failed ad attempt. The awaited cancel resumes on the captured context, so
        /// HidePopupAnim runs on the UI thread.
        /// </summary>
        public async void CancelTransaction()
        {
            _confirmButton.interactable = false;
            _wasClosed = true;

            // The view is null only when Show built no layout; the window still fades out.
            if (_resolverView != null)
            {
                await _resolverView.CancelTransactionAsync().ConfigureAwait(true);
            }

            HidePopupAnim();
        }

        public override void OnBackKeyPress()
        {
            this.CancelTransaction();
        }

        /// <summary>
        /// Missing-only path: the player accepts every alternate cost shown before the transaction
        /// is confirmed.
        /// </summary>
        private void ConfirmMissionOnlyTransaction()
        {
            _resolverView.AgreeOnEverything();
            ConfirmTransaction();
        }

        /// <summary>
        /// Confirm-layout path. For example, a requirement of 5 with 7 owned sets _hadEnough to
        /// true, and 5 with 3 owned sets it to false. The player then agrees to pay the shortfall
        /// in hard currency before confirming.
        /// </summary>
        private void OnConfirmTransaction()
        {
            int ownedQuantity = 0;
            int requiredQuantity = 0;

            _resolverView.Resolver.GetOriginalToken(0, out requiredQuantity, out ownedQuantity);

            this._hadEnough = requiredQuantity <= ownedQuantity;

            _resolverView.AgreeOnHardCurrency();
            ConfirmTransaction();
        }

        /// <summary>
        /// Marks the popup as confirmed before awaiting the view, so GetClosingArgs reports a
        /// confirmation even when the fade is still running.
        /// </summary>
        private async void ConfirmTransaction()
        {
            _wasConfirmed = true;
            _confirmButton.interactable = false;
            await _resolverView.ConfirmTransactionAsync().ConfigureAwait(true);
            HidePopupAnim();
        }

        /// <summary>
        /// Clears this popup's children, the old window among them, and builds the missing-only
        /// layout in their place. That layout reassigns _popup, _resolverView and _confirmButton.
        /// </summary>
        private void ShowAlternateCost(IResolver resolver)
        {
            RemoveAllChildren();
            CreateMissingOnlyPopup(resolver);
        }

        /// <summary>
        /// Raised by ResolverView whenever the player changes a choice; it keeps the expand button
        /// enabled only while the transaction is possible.
        /// </summary>
        private void UpdateConfirmButton(IResolver resolver)
        {
            _confirmButton.interactable = resolver.CanDoTransaction();
        }

        #region Main menus
        /// <summary>
        /// The title and description depend on whether the resolver can already complete the
        /// transaction. If it cannot, the expand button starts disabled until an onResolverChanged
        /// update enables it.
        /// </summary>
        private void CreateFullContentPopup(IResolver resolver)
        {
            bool resolverCanDoTransaction = false;
            this.Name = "FullPopup";

            if (resolver.CanDoTransaction())
            {
                CreatePopup(1260, 800, "menu.expand_popup_title".LocString(), "menu.expand_popup_desc".LocString(), resolver, EResolveMenu.Full);
                resolverCanDoTransaction = true;
            }
            else
            {
                string insufficientResourcesMessage = "menu.insufficient_resources_message".LocString(true);
                CreatePopup(1260, 800, "menu.insufficient_resources".LocString(), insufficientResourcesMessage, resolver, EResolveMenu.Full);
            }

            // Centred horizontally. For example, a window 1260 wide and a button 350 wide give X =
            // 455; Y keeps _vMargins below the button.
            _confirmButton = MenuUtils.CreateNineSliceButton(350, 90, "Menus/assets/png/" + common.btn_generique_green, "menu.EXPAND".LocString(), 40, 0x3A3532, TextFormatAlign.Center, null, 0, 0, 20, false, true);
            _confirmButton.interactable = resolverCanDoTransaction;
            _confirmButton.X = (_popup.AnchorBounds.Width - _confirmButton.AnchorBounds.Width) / 2;
            _confirmButton.Y = _popup.AnchorBounds.Height - _confirmButton.AnchorBounds.Height - _vMargins;
            _popup.AddChild(_confirmButton);

            _watchAdsButton = MenuUtils.CreateWatchAdsButton(285, 95, "Menus/assets/png/ads_menu/ads_button.png", new Borders(0, _vMargins, 0, _vMargins), "menu.MENU_ADSSTORAGE".LocString());
            // Starts at the window's centre plus half the confirm button's width, which is the
            // confirm button's right edge, so it sits directly to its right.
            _watchAdsButton.X = (_popup.AnchorBounds.Width / 2) + (_confirmButton.AnchorBounds.Width / 2);
            _watchAdsButton.Y = _popup.AnchorBounds.Height - _watchAdsButton.AnchorBounds.Height - _vMargins;
            _watchAdsButton.RemoveChild(_watchAdsButton.additionalContent);
            _popup.AddChild(_watchAdsButton);
            // Hidden and inactive unless the checks below pass.
            _watchAdsButton.interactable = false;
            _watchAdsButton.Visible = false;

            // Offered only in the EXPAND section, and only when the transaction cannot proceed. A
            // missing profile counts as level 0, and a missing level threshold counts as 0.
            if (_gameAdsComponent != null && _sectionID.Contains("EXPAND") && !resolver.CanDoTransaction())
            {
                bool adAvailable = _gameAdsComponent?.AdAvailable(Game.GameAdsComponent.AdUse.ToolExpansionArea) ?? false;
                bool playerProfileLevelReqFulfilled = (Game.GameDll.World.GetPlayerProfile()?.Level ?? 0) >= (_gameAdsComponent?.WatchAdsLevel ?? 0);

                // The debug toggle in MenuUtils forces the button on regardless of ad availability
                // or player level.
                if ((adAvailable && playerProfileLevelReqFulfilled) || MenuUtils.s_dbgToggleShowAdsButton)
                {
                    _watchAdsButton.interactable = true;
                    _watchAdsButton.Visible = true;
                }
            }

            // Handlers are attached even while the ads button is hidden; it cannot be tapped until
            // it is shown.
            _watchAdsButton.onClick += OnWatchAds;
            _confirmButton.onClick += ConfirmTransaction;
            _resolverView.onResolverChanged += UpdateConfirmButton;
        }

        /// <summary>
        /// Collects every original token whose required quantity exceeds the owned quantity. It
        /// picks one of them at random as a one-unit ad reward, plays the ad for the current
        /// section's use, and confirms. With no ads component, or nothing short, it cancels
        /// instead.
        /// </summary>
        private void OnWatchAds()
        {
            _wasConfirmed = true;
            if (_gameAdsComponent is Game.GameAdsComponent)
            {
                _tokenItemMissingList.Clear();
                for (int i = 0; i < _resolverView.Resolver.Count; i++)
                {
                    int requiredQuantity;
                    int ownedQuantity;
                    Token token = _resolverView.Resolver.GetOriginalToken(i, out requiredQuantity, out ownedQuantity);

                    // For example, with three tokens where only indices 0 and 2 are short, the
                    // list holds two entries and Next(2) picks one of them.
                    if (requiredQuantity > ownedQuantity)
                    {
                        TokenItemMissingInfo tokenItemMissingInfo = new TokenItemMissingInfo();
                        tokenItemMissingInfo.index = i;
                        tokenItemMissingInfo.token = token;
                        _tokenItemMissingList.Add(tokenItemMissingInfo);
                    }

                }

                if (_tokenItemMissingList.Count > 0)
                {
                    System.Random r = new System.Random();
                    int index = r.Next(_tokenItemMissingList.Count);

                    _gameAdsComponent.TokenReward = new Game.GameAdsComponent.TokenRewardInfo(_tokenItemMissingList[index].token.Id, 1);
                    // EXPAND maps to ToolExpansionArea and CLEANING to ClearingTool; any other
                    // section maps to ToolIncreaseStorage.
                    if (_sectionID.Contains("EXPAND"))
                        _gameAdsComponent.IncentiveAdPlay(Game.GameAdsComponent.AdUse.ToolExpansionArea);
                    else
                        _gameAdsComponent.IncentiveAdPlay(_sectionID.Contains("CLEANING") ? Game.GameAdsComponent.AdUse.ClearingTool : Game.GameAdsComponent.AdUse.ToolIncreaseStorage);

                    // The transaction is confirmed right after the ad is started, not after it
                    // finishes.
                    ConfirmTransaction();
                    return;
                }
            }
            CancelTransaction();
        }

        /// <summary>
        /// Shows the hard-currency alternative: the pay button totals the alternate cost of every
        /// resolver entry that has one.
        /// </summary>
        private void CreateMissingOnlyPopup(IResolver resolver)
        {
            string insufficientResourcesMessage = "menu.insufficient_resources_message".LocString(true);

            CreatePopup(1150, 620, "menu.insufficient_resources".LocString(), insufficientResourcesMessage, resolver, EResolveMenu.MissingOnly);

            // After the loop, token holds the last alternate token found. At least one entry must
            // have an alternate, because the pay button reads token's icon.
            Token token = null;
            int totalHC = 0;
            {
                int abc = 0;
                EResolveState state;
                abc = 0;
                int requiredQuantity = default,
                                ownedQuantity = default;
                // For example, if entries 0 and 2 have alternates requiring 30 and 45, totalHC is
                // 75 and token is entry 2's alternate.
                while (abc < resolver.Count)
                {
                    if (!resolver.HasAlternateToken(abc)) { ++abc; continue; }
                    token = resolver.GetAlternateToken(abc, out requiredQuantity, out ownedQuantity, out state);
                    totalHC += requiredQuantity;
                    ++abc;
                }
            }

            // The pay button shows the alternate token's icon with totalHC formatted by LocNumber.
            _confirmButton = MenuUtils.CreatePayButton(390, 100, out TextWithIcon costText, token.ProductionWheelIcon, "common/btn_generique_green.png", 40, _vMargins, true);
            costText.SetText(totalHC.LocNumber(), 2000);

            _confirmButton.X = (_popup.AnchorBounds.Width - _confirmButton.AnchorBounds.Width) / 2;
            _confirmButton.Y = _popup.AnchorBounds.Height - _confirmButton.AnchorBounds.Height - _vMargins;

            _confirmButton.onClick += ConfirmMissionOnlyTransaction;
            _popup.AddChild(_confirmButton);

            // The watch-ads option is offered only when the first original token is not the key
            // token.
            Token firstToken = _resolverView.Resolver.GetOriginalToken(0, out var requiredQuantityFirstToken, out var ownedQuantityFirstToken);

            if (firstToken.Id != Token.KeyToken.Id)
            {
                // The label and the ad use follow the section: CLEANING uses the clearing text,
                // and every other section uses the storage text.
                string message = _sectionID.Contains("CLEANING") ? "menu.MENU_ADSCLEARING".LocString() : "menu.MENU_ADSSTORAGE".LocString();
                _watchAdsButton = MenuUtils.CreateWatchAdsButton(285, 105, "Menus/assets/png/ads_menu/ads_button.png", new Borders(0, _vMargins, 0, _vMargins), message);
                _watchAdsButton.X = (_popup.AnchorBounds.Width / 2) + (_confirmButton.AnchorBounds.Width / 2);
                _watchAdsButton.Y = _popup.AnchorBounds.Height - _watchAdsButton.AnchorBounds.Height - _vMargins;
                _watchAdsButton.RemoveChild(_watchAdsButton.additionalContent);
                _popup.AddChild(_watchAdsButton);
                _watchAdsButton.interactable = false;
                _watchAdsButton.Visible = false;

                if (_gameAdsComponent != null)
                {
                    // Uses the same ad mapping as OnWatchAds' non-EXPAND branch, so the ad checked
                    // here is the one played later.
                    bool adAvailable = _gameAdsComponent.AdAvailable(_sectionID.Contains("CLEANING") ? Game.GameAdsComponent.AdUse.ClearingTool : Game.GameAdsComponent.AdUse.ToolIncreaseStorage);
                    bool playerProfileLevelReqFulfilled = (Game.GameDll.World.GetPlayerProfile()?.Level ?? 0) >= (_gameAdsComponent?.WatchAdsLevel ?? 0);

                    if ((adAvailable && playerProfileLevelReqFulfilled) || MenuUtils.s_dbgToggleShowAdsButton)
                    {
                        _watchAdsButton.interactable = true;
                        _watchAdsButton.Visible = true;
                    }
                }

                _watchAdsButton.onClick += OnWatchAds;
            }
        }

        /// <summary>
        /// Which click handler is attached depends on CanDoTransaction at build time; it is not
        /// checked again on click.
        /// </summary>
        private void CreateRepairPopup(IResolver resolver)
        {
            CreatePopup(1150, 620, "menu.repair".LocString(), "menu.pay_to_repair".LocString(), resolver, EResolveMenu.Repair);
            this.Name = "RepairPopup";

            _confirmButton = MenuUtils.CreateNineSliceButton(390, 100, "Menus/assets/png/" + common.btn_generique_green, "menu.BUY".LocString(), 40, 0x3A3532, TextFormatAlign.Center, null, 0, 0, 20, false, true);
            _confirmButton.X = (_popup.AnchorBounds.Width - _confirmButton.AnchorBounds.Width) / 2;
            _confirmButton.Y = _popup.AnchorBounds.Height - _confirmButton.AnchorBounds.Height - _vMargins;
            _popup.AddChild(_confirmButton);

            if (resolver.CanDoTransaction())
            {
                _confirmButton.onClick += ConfirmTransaction;
            }
            else
            {
                // When the player cannot pay, a profile that skips hard-currency confirmation
                // accepts every alternate cost and confirms at once. Otherwise the layout switches
                // to the missing-only view so the alternate cost is shown first.
                _confirmButton.onClick += delegate ()
                {
                    if (Game.GameDll.World.GetPlayerProfile().HasSkipHCSpendConfirmation)
                    {
                        _resolverView.AgreeOnEverything();
                        ConfirmTransaction();
                    }
                    else
                    {
                        ShowAlternateCost(resolver);
                    }
                };
            }
        }

        /// <summary>
        /// Builds the confirm layout in the new-UI window. The runtime type of Context.OtherReason
        /// picks the title, description and artwork; the branches are tested in order and the first
        /// match wins. The defaults are the hard-currency spend texts, with the description built
        /// from requiredQuantity.
        /// </summary>
        private void CreateConfirmPopup(IResolver resolver)
        {
            Token token = resolver.GetOriginalToken(0, out var requiredQuantity, out var ownedQuantity);

            var reason = resolver.Context.OtherReason;
            string img = null;
            string title = "menu.HC_SPEND_CONFIRMATION_TITLE".LocString();
            string desc = "menu.HC_SPEND_CONFIRMATION_MESSAGE".LocString(requiredQuantity);
            BitmapBase frameImg = null;
            BitmapBase deleteButton = null;
            Menus.Market.MarketSlotViewsStates.OfferPreview offerPreview = null;
            // Every piece of artwork is 240 high, and stacked elements are separated by 48.
            float imgSize = 240;
            float spacing = 24 * 2;
            string tooltipBtnText = "";

            this.Name = "ConfirmPopup";
            Controls.TextBase littleOrb = null;

            Game.Data.Building buildingReason;
            // A building's image comes from a matching entry, by ID, in the separate building
            // table when one exists; otherwise it uses the building's own shop image.
            if ((buildingReason = reason as Game.Data.Building) != null)
            {
                title = "menu.SPEED_UP".LocString();
                desc = "menu.FINISH_CONSTRUCTION".LocString();
                Game.Data.Misc.ObfuscatedBuilding obuildingReason = ObfuscatedBuildings.Table.Where(ob => ob.ID == buildingReason.ID).FirstOrDefault();

                if (obuildingReason != null)
                {
                    img = obuildingReason.ObfuscatedShopImagePath;
                }
                else
                {
                    img = buildingReason.ShopImagePath;
                }
                
            }
            else if (reason is Token)
            {
                // A token reason means a production speed-up, shown with that token's wheel icon.
                var _t = reason as Token;
                title = "menu.SPEED_UP".LocString();
                desc = "menu.COMPLETE_PRODUCTION".LocString();
                img = _t.ProductionWheelIcon;
            }
            else if (reason is BuildingComponent.IUpgradeInfo)
            {
                // A slot upgrade shows the highlight frame with an orb numbered Bonus + 1; for
                // example, Bonus 2 shows "3". img is then cleared so the main image stays blank
                // over the frame.
                var _info = reason as BuildingComponent.IUpgradeInfo;
                int idx = _info.Data.Index;
                title = "menu.ADD_A_SLOT".LocString().ToLocalUpper();
                desc = "menu.ADDITIONAL_PRODUCTION".LocString();
                img = wheelmenu.img_bottom_slot_highlight;

                frameImg = new BitmapBase();
                frameImg.Img = img;
                frameImg.Height = imgSize;
                // Copying ScaleY into ScaleX keeps the frame's aspect ratio after its height is
                // fixed at 240.
                frameImg.ScaleX = frameImg.ScaleY;

                littleOrb = new Controls.TextBase();
                littleOrb.Text = (_info.Bonus + 1).ToString();
                littleOrb.FontFamily = Constants.GreaseFont.saira_bold;
                littleOrb.FontSize = 65;
                littleOrb.Size = new Engine.Vector2(243, 62);
                littleOrb.TextColor = 0x1E2B53;

                img = "";
            }
            else if (reason is MarketComponent.RemoveOfferReason)
            {
                // Removing a market deal shows a preview of that deal, built from the reason's
                // JSON data, with a red cancel icon over it and a tooltip on the pay button.
                title = "menu.REMOVE_DEAL".LocString();
                desc = "menu.REMOVE_THIS_DEAL".LocString();
                MarketComponent.RemoveOfferReason removeReason = (MarketComponent.RemoveOfferReason)reason;
                Offer signature = new Offer(removeReason.data as Newtonsoft.Json.Linq.JObject, (EngineOnline.OnlinePlatform.Credential)null, true, null);
                offerPreview = new Menus.Market.MarketSlotViewsStates.OfferPreview(new MarketSlot() { offer = signature });
                deleteButton = new BitmapBase(UserInterface.Assets.edit_mode.icon_cancel, false, 50, 50);
                img = "";
                tooltipBtnText = "menu.REMOVE_DEAL".LocString();
            }
            else if (reason is OrderComponent.SkipOrderReason)
            {
                // The owner's type picks the artwork and texts; any owner not listed falls back to
                // the truck-order refresh.
                var _t = reason as OrderComponent.SkipOrderReason;

                if (_t.owner is TimedModularComponent)
                {
                    img = shop.shop_timedmodular_boat_orders;
                    title = "menu.RETURN".LocString();
                    desc = "menu.RETURN_SHIP".LocString();
                }
                else if (_t.owner is GarageComponent)
                {
                    img = shop.shop_atomic_part_orders;
                    title = "menu.SKIP_DELAY".LocString();
                    desc = "menu.SKIP_NEXT_DELAY".LocString();
                }
                else if (_t.owner is FuelDepotComponent)
                {
                    img = UserInterface.Assets.speed_control.speed_control_helmet_shop;
                    title = "event.SKIP_FUEL_TIMER_TITLE".LocString();
                    desc = "event.SKIP_FUEL_TIMER_DESC".LocString();
                }
                else
                {
                    img = UserInterface.Assets.orders.icon_truck;
                    title = "menu.REFRESH_THE_TRUCK_ORDER_TITLE".LocString();
                    desc = "menu.REFRESH_THE_TRUCK_ORDER".LocString();
                }
            }
            else if (reason is AtomicComponent.SkipSharedCooldownReason)
            {
                img = orders.icon_truck;
                title = "menu.RETURN".LocString();
                desc = "menu.RETURN_TRUCK".LocString();
            }
            else if (reason is GameBundleItemData)
            {
                // A bundle item leaves the image blank; an animated token view is placed in the
                // same spot further down.
                img = "";
            }
            else if (resolver.Context.Reason == OperationContext.EReason.CRM && resolver.Context.UniqueID == null)
            {
                // A CRM reason with no unique ID is a selection refresh.
                img = blueprint_shop.blueprint_refresh;
                title = "menu.REFRESH_NOW".LocString();
                desc = "menu.REFRESH_SELECTION".LocString();
            }
            else
            {
                // Fallback: the first original token's own icon with the default spend texts.
                img = token.ProductionWheelIcon;
            }

            // The window must exist before the placement below, since every Y is measured from the
            // bottom of its description.
            CreatePopupNewUI(820, 500, title, desc, resolver, EResolveMenu.Confirm);

            // The frame sits one spacing below the description. The white 65-square and the orb
            // text are added on top, and the text is pushed 66 further down.
            if (frameImg != null)
            {
                frameImg.AnchorReference = Engine.UI.Layout.AnchorReference.Parent;
                frameImg.HAnchor = Engine.UI.Layout.HorizontalAnchor.Center;
                frameImg.Y = _newUIpopup.Description.Y + _newUIpopup.Description.TextHeight + spacing;
                _newUIpopup.content.AddChild(frameImg);

                if (littleOrb != null)
                {
                    var mc = new RectangleSprite(65, 65, Engine.Color32.White, Engine.Color32.White, 0, 8, 8);
                    mc.EnableAntiAliasing = true;
                    mc.AnchorReference = Engine.UI.Layout.AnchorReference.Parent;
                    mc.HAnchor = Engine.UI.Layout.HorizontalAnchor.Center;
                    mc.VAnchor = Engine.UI.Layout.VerticalAnchor.Center;
                    mc.Padding = new Borders(10, 0, 0, 0);

                    _newUIpopup.content.AddChild(mc);

                    _newUIpopup.content.AddChild(littleOrb);
                    littleOrb.Y = _newUIpopup.Description.Y + _newUIpopup.Description.TextHeight + spacing;
                    littleOrb.Y += 66;
                    littleOrb.X = frameImg.X;
                }
            }

            if (offerPreview != null)
            {
                // Centres the preview horizontally; with content 820 wide and a preview 300 wide,
                // X is 260.
                offerPreview.X = _newUIpopup.content.AnchorBounds.Width * 0.5f - (offerPreview.Width * 0.5f);
                offerPreview.Y = _newUIpopup.Description.Y + _newUIpopup.Description.TextHeight + spacing;
                _newUIpopup.content.AddChild(offerPreview);
            }

            // deleteButton is only created together with offerPreview, so the preview's size is
            // available here.
            if (deleteButton != null)
            {
                deleteButton.Width = offerPreview.Width * 0.5f;
                deleteButton.ScaleY = deleteButton.ScaleX;
                UserInterface.Utilities.Colorize.Tint(deleteButton, 0xE14B65, 1);
                // Half the preview's width, aligned to its top edge, and overhanging the preview's
                // right edge by a fifth of its own width.
                deleteButton.X = offerPreview.X + offerPreview.Width - deleteButton.Width * 0.8f;
                deleteButton.Y = offerPreview.Y;
                _newUIpopup.content.AddChild(deleteButton);
            }

            // congrats image
            BitmapBase congratsImgBmp = new BitmapBase();
            // Always added, even when img is empty, because the pay button's Y below is derived
            // from its position and height.
            congratsImgBmp.Img = img;
            congratsImgBmp.Height = imgSize;
            congratsImgBmp.ScaleX = congratsImgBmp.ScaleY;
            congratsImgBmp.AnchorReference = Engine.UI.Layout.AnchorReference.Parent;
            congratsImgBmp.HAnchor = Engine.UI.Layout.HorizontalAnchor.Center;
            _newUIpopup.content.AddChild(congratsImgBmp);
            congratsImgBmp.Y = _newUIpopup.Description.Y + _newUIpopup.Description.TextHeight + spacing;

            if (reason is GameBundleItemData)
            {
                // The bundle's first CRM item is shown in a 240-square animated token view, laid
                // over the blank image at the same Y.
                IAPTokenView tokenView = Engine.UI.Flash.Display.DisplayObject.CreateFromFile("Menus/UITemplates/iap/iap_token_view.ui") as IAPTokenView;

                tokenView.HasX = true;
                tokenView.HasAnimation = true;
                tokenView.ShowQuantity = false;

                tokenView.AnchorReference = Engine.UI.Layout.AnchorReference.Parent;
                tokenView.HAnchor = Engine.UI.Layout.HorizontalAnchor.Center;
                tokenView.Y = congratsImgBmp.Y;

                _newUIpopup.content.AddChild(tokenView);
                tokenView.ContainerWidth = tokenView.ContainerHeight = imgSize;
                var item = (reason as GameBundleItemData).CRMData.Items.FirstOrDefault();
                tokenView.SetContent(item);
                tokenView.StartAnimation();
            }

            const float payButtonHeight = 80;
            const float payButtonVMargin = 56;

            // create pay button
            if (_confirmButton == null)
            {
                // The pay label is the required quantity followed by the token icon scaled to 56;
                // with no icon it is just the number, such as "120 ".
                string payString = null;
                {
                    string vIcon = token.ProductionWheelIcon != null ? MenuUtils.GetHtmlScaledIcon(token.ProductionWheelIcon, 56) : string.Empty;
                    payString = string.Concat(requiredQuantity.LocNumber(), " ", vIcon);
                }

                _confirmButton = MenuUtils.CreateNewUIPayButton(
                                                                    payString,
                                                                    tooltipBtnText,
                                                                    400,
                                                                    payButtonHeight,
                                                                    0x63FF58,
                                                                    payButtonVMargin
                                                                );
            }

            _confirmButton.Name = "PayButton";
            _confirmButton.AnchorReference = Engine.UI.Layout.AnchorReference.Parent;
            _confirmButton.HAnchor = Engine.UI.Layout.HorizontalAnchor.Center;
            // Placed one spacing below the image; the focus animation assumes CreateNewUIPayButton
            // returned a FancyButtonAnimated.
            _confirmButton.Y = congratsImgBmp.Y + congratsImgBmp.Height + spacing;
            _newUIpopup.content.AddChild(_confirmButton);
            (_confirmButton as FancyButtonAnimated).StartFocusAnimation(true);

            // With a slot frame, the image is centred vertically inside the frame and the button
            // moves to 32 below the frame.
            if (frameImg != null)
            {
                congratsImgBmp.Y = frameImg.Y + (frameImg.Height * 0.5f - congratsImgBmp.Height * 0.5f);
                _confirmButton.Y = frameImg.Y + frameImg.Height + 32;
            }

            // For merchandising offers the close button confirms instead of cancelling, so closing
            // the popup still goes through OnConfirmTransaction.
            if (resolver.Context.Reason == OperationContext.EReason.CRM_MERCHANDISING)
            {
                _newUIpopup.closeButton.onClick -= CancelTransaction;
                _newUIpopup.closeButton.onClick += OnConfirmTransaction;
            }

            // Routes through OnConfirmTransaction, which records _hadEnough and accepts the
            // hard-currency payment.
            _confirmButton.onClick += OnConfirmTransaction;

            // The new-UI window plays its own entry animation, since ShowPopupAnim skips it.
            _newUIpopup.PlayAnim();
        }

        #endregion

        #region CreatePopup

        /// <summary>
        /// Old-style window: a centred TopBarWindow, then a description field, then the
        /// ResolverView in the space between the description and the footer.
        /// </summary>
        private void CreatePopup(float width, float height, string title, string desc, IResolver resolver, EResolveMenu menuType)
        {
            _popup = new TopBarWindow(title, TopBarWindow.Style.Popup);
            _popup.HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.Center;
            _popup.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.Center;
            _popup.closeButton.onClick += CancelTransaction;
            AddChild(_popup);

            Textfield description = new Ixtarex.Engine.UI.Flash.Text.Textfield();
            description.FontName = "rajdhani_semibold";
            description.TextColor = 0x34424E;
            // The description takes 87% of the content width and is centred; for example, content
            // 1000 wide gives a field 870 wide at X 65.
            description.Width = _popup.content.AnchorBounds.Width * 0.87f;
            description.X = (_popup.content.AnchorBounds.Width - description.Width) / 2.0f;
            description.Height = _popup.topBar.AnchorBounds.Height * 1.5f - 15;
            description.Align = TextFormatAlign.Center;
            description.VAlign = TextFormatVAlign.Top;
            description.AntiSpillType = AntiSpillType.None;
            description.FontSize = 40;
            description.Multiline = true;
            description.Leading = -10;
            description.Text = desc;
            _popup.content.AddChild(description);

            // For example, content 600 high with a 105-high description leaves 600 - 105 - 140 + 5
            // = 360 for the view, which is placed 10 below the description.
            _resolverView = new ResolverView(_popup.content.AnchorBounds.Width, _popup.content.AnchorBounds.Height - description.Height - _footerHeight + 5);
            _resolverView.SetContent(resolver, menuType);
            _resolverView.Y = description.Y + description.Height + 10;
            // Asking where to find a token redirects there and cancels this popup.
            _resolverView.onFind += OnFind;
            _popup.content.AddChild(_resolverView);
        }

        /// <summary>
        /// Confirm layout window: title and description are uppercased, and the ResolverView has a
        /// fixed height of 256, 32 below the description.
        /// </summary>
        private void CreatePopupNewUI(float width, float height, string title, string desc, IResolver resolver, EResolveMenu menuType)
        {
            _newUIpopup = FullWidthAdaptableBaseWindow.Create<FullWidthAdaptableBaseWindow>() as FullWidthAdaptableBaseWindow;
            AddChild(_newUIpopup);

            _newUIpopup.Title.Text = title.ToUpper();
            _newUIpopup.Description.Text = desc.ToUpper();
            _newUIpopup.closeButton.onClick += CancelTransaction;

            _resolverView = new ResolverView(_newUIpopup.content.AnchorBounds.Width, 256);
            _resolverView.SetContent(resolver, menuType);
            _resolverView.Y = _newUIpopup.Description.Y + _newUIpopup.Description.Height + 32;
            _resolverView.onFind += OnFind;
            _newUIpopup.content.AddChild(_resolverView);
        }

        /// <summary>
        /// Redirects first, then cancels so the transaction is released before the player leaves.
        /// </summary>
        private void OnFind(Token token)
        {
            MenuUtils.RedirectFromToken(token, Stage);
            this.CancelTransaction();
        }
        #endregion

        /// <summary>
        /// Packs the three flags into InssuficientClosingArgs. A cancel reports wasClosed, a
        /// confirm or ad reports wasConfirmed, and hadEnough stays false unless the confirm
        /// layout's pay path ran.
        /// </summary>
        public override PopupEventArgs GetClosingArgs()
        {
            var args = new PopupEventArgs();
            args.type = typeof(InsufficientResourcesPopup);
            args.data = new InssuficientClosingArgs();
            (args.data as InssuficientClosingArgs).wasConfirmed = _wasConfirmed;
            (args.data as InssuficientClosingArgs).wasClosed = _wasClosed;
            (args.data as InssuficientClosingArgs).hadEnough = _hadEnough;
            return args;
        }
    }
}
