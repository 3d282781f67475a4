/*
 * Turns inventory deposits and withdrawals, payments, bundle and gift collections and purchase
 * rewards into animated token displayers that fly between a world or screen position and a HUD
 * destination. Each displayer is added as a child and kept in a deposit or withdrawal list while
 * it plays, and its completion handler removes it. When a deposit lands, its completion picks a
 * HUD element to bump from the destination GetDestination chose. A storage bar and an event wallet
 * show while deposits fly: SetupStorageBar grows the bar's Offset, each matching landing shrinks
 * it, and both widgets hide when the deposit list empties. The lists and widgets are built on the
 * first add to the stage, so the Show methods and inventory handlers rely on that add having
 * happened; listeners are subscribed on every add and removed on every removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Components.CRM;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Utils;
using Game.Components.Map;
using Game.Components.PlayerProfile;
using Game.Components.Utils;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Extensions;
using Game.Data.Generic.Cells;
using Game.Data.MiniGameEvents;
using Game.Online;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Bridges.Inventory;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.Debug;
using UserInterface.Menus.EventMenu;
using UserInterface.Menus.FuelDepot;
using UserInterface.Menus.HUD;
using UserInterface.Popups;
using UserInterface.Popups.Ads;
using UserInterface.Utilities;

namespace UserInterface.Components.Info
{
    /// <summary>
    /// A non-interactive overlay sprite; every displayer, trail and bar it shows is one of its
    /// children.
    /// </summary>
    public class DepositWidthdrawDisplayer : Sprite
    {
        /// <summary>
        /// Raised through OnTokenDepositAnimDone after each deposit displayer lands, not just the
        /// last one.
        /// </summary>
        public delegate void CollectSingleTokenComplete();

        /// <summary>
        /// Raised through OnIAPTrailAllComplete only when the last pending purchase trail finishes.
        /// </summary>
        public delegate void IAPTrailAllComplete();

        public CollectSingleTokenComplete OnTokenDepositAnimDone;
        public IAPTrailAllComplete OnIAPTrailAllComplete;

        /// <summary>
        /// When false, the deposit and withdrawal handlers and the payment and collect Show methods
        /// return without creating displayers; ShowIAPCollect and ShowIAPCollectTrail do not check
        /// it.
        /// </summary>
        public bool Active { get; set; } = true;

        /// <summary>
        /// Step that, multiplied by an index or a list count, staggers the delays passed to each
        /// displayer's Show.
        /// </summary>
        private int delayBase;
        /// <summary>
        /// Deposit displayers still playing. OnTokenDisplayerDepositAnimDone removes each one, and
        /// an empty list hides the storage bar and event wallet. Null until the first add to the
        /// stage.
        /// </summary>
        private List<TokenDisplayerAnimated> _depositStack;
        /// <summary>
        /// Withdrawal displayers still playing, removed one by one in
        /// OnTokenDisplayerWithdrawAnimDone; a new displayer's CurrentIndex is this list's count at
        /// creation.
        /// </summary>
        private List<TokenDisplayerAnimated> _withdrawStack;
        /// <summary>
        /// Purchase trails still flying; when OnIAPCurrencyAnimDone empties it,
        /// OnIAPTrailAllComplete is raised.
        /// </summary>
        private List<CurrencyVfxSteer> _IAPTrailList;
        /// <summary>
        /// Taken from the stage on every add; popups, the menu stack and the freemium bar layer are
        /// all reached through it.
        /// </summary>
        private RootManager Root;
        /// <summary>
        /// The inventory instance whose events were subscribed, kept so RemoveBaseEventListener
        /// unsubscribes from that same object.
        /// </summary>
        private InventoryComponent _inventory;

        private SpecialEventWalletDestination _eventWallet;
        /// <summary>
        /// Its Offset holds the amount still flying toward the storage it shows: SetupStorageBar
        /// adds to it and each landing deposit for that storage subtracts its amount.
        /// </summary>
        private StorageAmountBar              _storageAmount;
        /// <summary>
        /// Pending delayed hide of the freemium bar. It is stopped when a new origin deposit shows
        /// the bar again, so the old timer cannot hide it during that deposit.
        /// </summary>
        private Tween                         _delayedHideFreemiumBar;

        /// <summary>
        /// Hooks stage add and removal, which do the setup and the event subscriptions.
        /// </summary>
        public DepositWidthdrawDisplayer() {
            AddedToStage   += OnAdded;
            RemovedFromStage += OnRemoved;
            // Neither the overlay nor its children catch pointer input.
            MouseChildren = MouseEnabled = false;
        }

        /// <summary>
        /// Destroys the displayers when a game load is requested. Each one's completion handler
        /// takes it off its stack, so the stacks are walked from the end.
        /// </summary>
        public void Clear() {
            if (_depositStack != null) {
                for (var i = _depositStack.Count - 1; i >= 0; i--) _depositStack[i].Destroy();
            }

            if (_withdrawStack != null) {
                for (var i = _withdrawStack.Count - 1; i >= 0; i--) _withdrawStack[i].Destroy();
            }
        }

        /// <summary>
        /// Ends every running deposit and withdrawal animation at once and hides the storage bar.
        /// Each list is walked from the end so the index stays valid if completing an entry removes
        /// it from its list.
        /// </summary>
        public void KillAllAnim() {
            if (_storageAmount != null) {
                _storageAmount?.KillAnimation();
                _storageAmount?.Hide();
            }

            if (_depositStack != null) {
                for (var i = _depositStack.Count - 1; i >= 0; i--) {
                    _depositStack[i].KillAnimation();
                    _depositStack[i].onAnimComplete(null);
                }
            }

            if (_withdrawStack != null) {
                for (var i = _withdrawStack.Count - 1; i >= 0; i--) {
                    _withdrawStack[i].KillAnimation();
                    _withdrawStack[i].onAnimComplete(null);
                }
            }
        }


        /// <summary>
        /// Unsubscribes on each removal, pairing with the subscription made on each add, so add and
        /// remove cycles do not pile up handlers.
        /// </summary>
        private void OnRemoved(object sender, EventArgs e) {
            RemoveBaseEventListener();
        }

        /// <summary>
        /// The lists and child widgets are built on the first add to the stage, and the listeners are
        /// subscribed again on every add.
        /// </summary>
        private void OnAdded(object sender, EventArgs e) {
            Root = Stage.GetRoot();

            // A null deposit list marks the first add; later adds keep the existing widgets and
            // lists.
            if (_depositStack == null) ElementsSetup();
            AddBaseEventListener();
        }

        /// <summary>
        /// Builds the three lists and the two hidden widgets, both anchored to the viewport's right
        /// edge; UpdateLocalBounds later recomputes the same paddings.
        /// </summary>
        private void ElementsSetup() {
            _depositStack   = new List<TokenDisplayerAnimated>();
            _withdrawStack  = new List<TokenDisplayerAnimated>();
            _IAPTrailList   = new List<CurrencyVfxSteer>();
            _eventWallet    = new SpecialEventWalletDestination{Name = "_eventWallet"};
            _eventWallet.MouseChildren = _eventWallet.MouseEnabled = false;

            AddChild(_eventWallet);
            
            var LBounds = LocalViewport;
            var SafePadd = PlatformInfo.GetSafeAreaInsets();
            _eventWallet.AnchorReference = AnchorReference.Viewport;
            _eventWallet.HAnchor    = HorizontalAnchor.RIGHT;
            _eventWallet.VAnchor    = VerticalAnchor.TOP;
            // The second border value is 20 plus the right safe-area inset, e.g. an inset of 44
            // gives 64.
            _eventWallet.Padding    = new Borders(0, 0 + 20 + SafePadd.Right, 250, 0);
            _eventWallet.RegisterX();
            _eventWallet.Visible = false;

            _storageAmount = Create<StorageAmountBar>();
            _storageAmount.Name = "storage_amount";
            
            _storageAmount.MouseChildren = _storageAmount.MouseEnabled = false;
            AddChild(_storageAmount);
            _storageAmount.AnchorReference = AnchorReference.Viewport;
            _storageAmount.HAnchor = HorizontalAnchor.RIGHT;
            _storageAmount.VAnchor = VerticalAnchor.CENTER;
            // The first border value is a tenth of the viewport height, e.g. 108 for a viewport
            // 1080 high.
            _storageAmount.Padding = new Borders((LBounds.Height * 0.1f), 0 + 20 + SafePadd.Right, 0, 0);

            _storageAmount.RegisterX();
            _storageAmount.Visible = false;
        }

        /// <summary>
        /// Repeats the ElementsSetup paddings on each bounds update, so a changed viewport height
        /// or safe-area inset moves both widgets before the base bounds are returned. Both widgets
        /// are used without a null check, so ElementsSetup must have run first.
        /// </summary>
        public override Rectangle UpdateLocalBounds() {
            var LBounds = LocalViewport;
            var SafePadd = PlatformInfo.GetSafeAreaInsets();
            _eventWallet.Padding    = new Borders(0, 0 + 20 + SafePadd.Right, 250, 0);
            _storageAmount.Padding = new Borders((LBounds.Height * 0.1f), 0 + 20 + SafePadd.Right, 0, 0);

            _eventWallet.RegisterX();
            _storageAmount.RegisterX();
            return base.UpdateLocalBounds();
        }

        /// <summary>
        /// Inventory subscription goes through SafeLoader.OnClientLoad and may happen after this
        /// call returns; the instance received is stored for the matching unsubscribe.
        /// </summary>
        private void AddBaseEventListener() {
            InventoryComponent.SafeLoader.OnClientLoad(
                (inv) => {
                    _inventory = inv;
                    inv.OnDeposit    += OnDeposit;
                    inv.OnWithdrawal += OnWithdrawal;
                }, null);

            // A game load request tears down all flying displayers through Clear.
            GameClientComponent.LoadRequested += OnLoadRequestedEvent;
        }

        private void OnLoadRequestedEvent(object sender, EventArgs e) {
            Clear();
        }

        /// <summary>
        /// The inventory client may not be loaded yet, so it is checked before unsubscribing.
        /// It is the one subscribed to: when a level ends, the inventory's SafeLoader is cleared
        /// before the stage removes this displayer.
        /// </summary>
        private void RemoveBaseEventListener() {
            InventoryComponent inv = _inventory;
            GameClientComponent.LoadRequested -= OnLoadRequestedEvent;

            if (inv != null) {
                inv.OnDeposit    -= OnDeposit;
                inv.OnWithdrawal -= OnWithdrawal;
            }
        }

        /// <summary>
        /// Routes a deposit down one of four paths. An inactive overlay shows nothing, and ad
        /// rewards show a claim popup. A deposit whose origin has a parent, while this overlay is
        /// on stage, gets per-token displayers from that origin. Anything else, for most reasons,
        /// goes through ShowCollectTokenList.
        /// </summary>
        private void OnDeposit(InventoryComponent.OperationContext context) {
            if (!Active) { }
            else if (context != null && context.Reason == InventoryComponent.OperationContext.EReason.Ads) {
                // Ad rewards show a claim popup for the first token only, so the context must hold
                // at least one token.
                var Data = new PopupData(typeof(PopupClaimAdsReward), null) {
                    Data = new PopupClaimAdsRewardArgs {
                        Token = context.Tokens[0].Token,
                        Quantity = context.Tokens[0].Amount,
                    },
                    HasTemplate = true,
                    closeOnBackButton = false,
                };

                Root.PopupManager.ShowPopup(Data);
            }
            else if (context?.Origin?.Parent != null && Stage != null) {
                Ixtarex.Engine.GameObject         go    = context.Origin;
                InteractableComponent              inter = go.FindComponent<InteractableComponent>();
                // Starts from the centre of the origin's map area when it is interactable,
                // otherwise from its world position.
                Vector3           buildingpos = inter == null ? context.Origin.WorldPosition : inter.MapArea.GetCenteredPositionVec();

                int               amount   = context.Tokens.Count;
                bool              bpRecive = false;
                var               inventory = GameDll.World.GetInventory();

                for (var i = 0; i < amount; i++) {
                    if (context.Tokens[i] != null && context.Tokens[i].Amount > 0) {
                        int tokenAmount = inventory.GetToken(context.Tokens[i].Token);
                        // These reasons may push a token past its storage cap, so the cap check
                        // below is bypassed and the displayer is told overflow is allowed.
                        bool isOverflow = context.Reason == InventoryComponent.OperationContext.EReason.MissionContractRefreshReward ||
                                          context.Reason == InventoryComponent.OperationContext.EReason.CalendarReward ||
                                          context.Reason == InventoryComponent.OperationContext.EReason.PlayerRewards || context.Reason == InventoryComponent.OperationContext.EReason.ClaimMission;

                        // A token animates if its storage is unlimited (-1), the reason allows
                        // overflow, or the amount minus this deposit fits the cap. E.g. cap 100,
                        // tokenAmount 105, deposit 10: 95 <= 100, so it animates; with tokenAmount
                        // 120, 110 > 100 and nothing is shown for it.
                        if (context.Tokens[i].Token.MaxStorageAmount == -1 || isOverflow || context.Tokens[i].Token.MaxStorageAmount > -1 && tokenAmount - context.Tokens[i].Amount <= context.Tokens[i].Token.MaxStorageAmount) {

                            // Blueprints animate only as mission rewards; any other blueprint
                            // deposit takes the popup path instead.
                            if (context.Tokens[i].Token.Type != Game.Data.Token.EType.Blueprint || context.Reason == InventoryComponent.OperationContext.EReason.MissionReward) {

                                HUDTrackerUtils.Tracker?.CustomEvent("DepositAnimStart", "", HUDTrackerComponent.MenuEventType.MenuOpen, 0);

                                var tokenDisplayer = new TokenDisplayerAnimated {
                                        IsDeposit = true,
                                        CurrentIndex = _depositStack.Count
                                };
                                tokenDisplayer.AnimationDone += OnTokenDisplayerDepositAnimDone;
                                AddChild(tokenDisplayer);

                                // A zero position is treated as none, and the displayer starts
                                // from the centre of this overlay's local bounds, mapped through
                                // the parent to global coordinates.
                                if (buildingpos != Vector3.Zero)
                                {
                                    tokenDisplayer.BuildingPosition = buildingpos;
                                }
                                else {
                                    Rectangle     lbounds     = LocalBounds;
                                    Vector2        centerlocal = new Vector2(lbounds.X + (lbounds.Width * 0.5f), lbounds.Y + (lbounds.Height * 0.5f));
                                    Vector2        centerworld = ((DisplayObject)Parent).LocalToGlobal(centerlocal);
                                    tokenDisplayer.StartingPosition = centerworld;
                                }

                                tokenDisplayer.refreshDataFromToken(context.Tokens[i].Token, context.Tokens[i].Amount, false);

                                // The destination decides what bumps when the displayer lands in
                                // OnTokenDisplayerDepositAnimDone.
                                tokenDisplayer.Destination = GetDestination(context.Tokens[i].Token);
                                tokenDisplayer.ContextAllowOverflow = isOverflow;

                                _depositStack.Add(tokenDisplayer);
                                // Delays are staggered by the token's index i within this deposit,
                                // plus 0.01; with step d the third token starts at 2d + 0.01.
                                tokenDisplayer.Show(delayBase * i + 0.01f);
                            } else {
                                // Finds the car that uses this blueprint; the popup is skipped
                                // when the player's progression shows that car already at its max
                                // rank.
                                var car = Cars.Table.Where(c => c.BlueprintToken != null && c.BlueprintToken.Id == context.Tokens[i].Token.Id).FirstOrDefault();

                                var alreadyMaxed = false;
                                if (car != null) {
                                    var ci = GameDll.World.GetPlayerProgression().CarInfos.Where(c => c.Data.Id == car.Id).FirstOrDefault();

                                    if (ci != null) {
                                        alreadyMaxed = ci.Rank == ci.Data.MaxRank;
                                    }
                                }

                                // Set even when no popup appears, so SetupStorageBar stops at the
                                // first blueprint token instead of showing it in the event wallet.
                                bpRecive = true;

                                if (!alreadyMaxed) {
                                    //Bluepprint popup
                                    var popupData = new BluePrintRewardPopupArgs {
                                        item = context.Tokens[i]
                                    };
                                    Root?.PopupManager.ShowPopup(new PopupData(typeof(BluePrintRewardPopup), popupData));
                                }
                            }
                        }
                    }
                }

                // Runs after the loop over every token of the deposit, including tokens that got
                // no displayer, such as those over their cap.
                SetupStorageBar(context.Tokens, bpRecive);

                // A debug menu on top of the stack is popped whenever an origin deposit is shown.
                if (Root?.MenuStack.Top is DebugMenu)
                    Root.MenuStack.Pop();

                // The freemium bar is shown without input only if the top menu asks for it and it
                // is hidden; any pending delayed hide is stopped first so the new deposit keeps it
                // up.
                if (Root != null && (Root.MenuStack.Top as MenuBase)?.ShowFreemiumBarOnDeposit == true && Root.LayerFreemiumBar.Visible == false) {
                    _delayedHideFreemiumBar?.Stop();
                    Root.LayerFreemiumBar.MouseChildren = Root.LayerFreemiumBar.MouseEnabled = false;
                    Root.LayerFreemiumBar.Visible = true;
                }
            }
            else if (context != null) {
                // When there is no origin, DailyReward and UpgradeCrateReward deposits show no
                // animation here, nor does a deposit that lands while a purchase freezes the HUD:
                // the purchase's recap popup shows it.
                if (context.Reason != InventoryComponent.OperationContext.EReason.CalendarReward && 
                    context.Reason != InventoryComponent.OperationContext.EReason.UpgradeCrateReward &&
                    !(Root.MenuStack.GetMenuByType(typeof(HUD)) is HUD hud && hud.IsUpdateFrozen)) {

                    // A mission claim whose first token is a blueprint shows nothing here.
                    if (context.Tokens.Count > 0 && context.Tokens[0].Token.Type == Game.Data.Token.EType.Blueprint && context.Reason == InventoryComponent.OperationContext.EReason.ClaimMission) {
                        return;
                    }
                    else {
                        // Same overflow reasons as the origin branch minus CalendarReward, which
                        // never reaches this point.
                        var isOverflow = context.Reason == InventoryComponent.OperationContext.EReason.ClaimMission ||
                                          context.Reason == InventoryComponent.OperationContext.EReason.MissionContractRefreshReward ||
                                          context.Reason == InventoryComponent.OperationContext.EReason.PlayerRewards;
                        // A null building makes the list overload start every displayer from the
                        // overlay's viewport centre.
                        ShowCollectTokenList(context.Tokens, null, isOverflow);
                    }
                }
            }
        }
        /// <summary>
        /// Splits a purchased amount into trails of s tokens each, where s is amount divided by the
        /// count from MenuUtils.GetTrailCount with integer division. E.g. amount 10 with 3 trails:
        /// s = 3, giving trails of 3, 3, 3 and 1 with indices 0 to 3, so more trails can be made
        /// than the count returned.
        /// </summary>
        public void ShowIAPCollect(Token token, int amount, Vector2 startPosition, Vector2 endPosition, bool addToCurrentAmount = true) {
            var currentTokenAmount = amount;

            var totalTokenAmount = 0;

            var trailCount = MenuUtils.GetTrailCount(token.Id, amount);

            // No trails are made for a count of zero or less, which also keeps the division below
            // from dividing by zero.
            if (trailCount <= 0) return;

            var s = (int)Math.Round((double)(amount / trailCount));

            while (currentTokenAmount > 0) {
                var size = currentTokenAmount > s ? s : currentTokenAmount;
                // With addToCurrentAmount false each trail carries 0, but the amount still sets
                // how many trails are made.
                if (!addToCurrentAmount) size = 0;

                ShowIAPCollectTrail(token, size, startPosition, endPosition, totalTokenAmount);

                totalTokenAmount++;
                currentTokenAmount = currentTokenAmount - s;
            }
        }


        public void ShowIAPCollectTrail(Token token, int amount, Vector2 startPosition, Vector2 endPosition, int index) {
            var trail = DisplayObject.CreateFromFile("Menus/UITemplates/iap/iap_trails.ui") as CurrencyVfxSteer;
            AddChild(trail);
            trail.AnimationDone += OnIAPCurrencyAnimDone;
            _IAPTrailList.Add(trail);
            trail.SetContent(token, amount, startPosition, endPosition, index);
        }

        /// <summary>
        /// Removes the finished trail and bumps the HUD button for hard currency, soft currency or
        /// keys by the trail's amount; other tokens are only removed. When the list empties,
        /// OnIAPTrailAllComplete is raised.
        /// </summary>
        private void OnIAPCurrencyAnimDone(CurrencyVfxSteer item) {
            item.AnimationDone -= OnIAPCurrencyAnimDone;
            _IAPTrailList.RemoveAt(_IAPTrailList.IndexOf(item));

            // For those three currencies the HUD must be in the menu stack, as the cast result is
            // used without a null check.
            var hud = Root.MenuStack.GetMenuByType(typeof(HUD)) as HUD;
            if (item.Token.Id == UserInterface.Config.Constants.CURRENCYID_HARD)
                hud.PlayHCButtonAnimation(item.Amount);
            else if (item.Token.Id == UserInterface.Config.Constants.CURRENCYID_SOFT)
                hud.PlayCoinsButtonAnimation(item.Amount);
            else if (item.Token.Id == UserInterface.Config.Constants.CURRENCYID_KEYS)
                hud.PlayKeysButtonAnimation(item.Amount, true);

            if (_IAPTrailList.Count == 0) OnIAPTrailAllComplete?.Invoke();
        }


        /// <summary>
        /// Starts one withdrawal displayer at a screen position. Its delay uses the list count
        /// after adding, so even the first one waits a full step: d + 0.01.
        /// </summary>
        public void ShowSingleTokenPayement(Game.Data.Token token, int amount, Vector2 StartPosition) {
            if (!Active) return;
            if (amount <= 0) return;

            var tokenDisplayer = new TokenDisplayerAnimated();
            tokenDisplayer.StartingPosition = StartPosition;
            tokenDisplayer.CurrentIndex     = _withdrawStack.Count;
            tokenDisplayer.AnimationDone    += OnTokenDisplayerWithdrawAnimDone;
            AddChild(tokenDisplayer);
            tokenDisplayer.refreshDataFromToken(token, amount, true);
            _withdrawStack.Add(tokenDisplayer);
            tokenDisplayer.Show(_withdrawStack.Count * delayBase + 0.01f);
        }

        /// <summary>
        /// Shows one withdrawal displayer per token with a positive amount, starting at the
        /// origin's map area centre or else at the screen centre.
        /// </summary>
        private void OnWithdrawal(InventoryComponent.OperationContext context) {
            if (!Active) return;
            if (context == null) return;
            if (Stage == null) return;

            Ixtarex.Engine.GameObject         go    = context.Origin;
            InteractableComponent              inter = go?.FindComponent<InteractableComponent>();
            MapComponent.Area                  area  = inter?.MapArea;
            // Null when the origin is missing or has no interactable map area.
            Vector3?          buildingpos = area?.GetCenteredPositionVec();

            // Centre of the global viewport, e.g. (960, 540) for 1920 by 1080.
            var       screenCenter = new Vector2(Stage.GlobalViewport.Width * 0.5f, Stage.GlobalViewport.Height * 0.5f);
            int       amount       = context.Tokens.Count;

            for (var i = 0; i < amount; i++) {
                if (context.Tokens[i] != null && context.Tokens[i].Amount > 0) {
                    HUDTrackerUtils.Tracker?.CustomEvent("WithdrawalAnimStart", "", HUDTrackerComponent.MenuEventType.MenuOpen, 0);

                    var tokenDisplayer = new TokenDisplayerAnimated();
                    tokenDisplayer.CurrentIndex  = _withdrawStack.Count;
                    tokenDisplayer.AnimationDone += OnTokenDisplayerWithdrawAnimDone;
                    AddChild(tokenDisplayer);

                    // Under the event car upgrade menu the building position is ignored and
                    // displayers start from the screen centre.
                    if (buildingpos != null && !(Root.MenuStack.Top is EventCarUpgradeMenu)) 
                    {
                        tokenDisplayer.BuildingPosition = buildingpos.Value;
                    }
                    else 
                    {
                        tokenDisplayer.StartingPosition = screenCenter;
                    }
                    
                    tokenDisplayer.refreshDataFromRecipeToken(context.Tokens[i]);
                    _withdrawStack.Add(tokenDisplayer);
                    tokenDisplayer.Show(delayBase * i + 0.01f);
                }
            }
        }

        /// <summary>
        /// Shows the list of resources pulled from a player in order to pay for something
        /// </summary>
        public void ShowPayement(ITokenTable List, BuildingComponent building) {
            if (!Active) return;
            
            // The building must have an InteractableComponent; every payment displayer starts from
            // the centre of its map area.
            var buildingpos = building.GameObject.FindComponent<InteractableComponent>().MapArea.GetCenteredPositionVec();

            int amount = List.Count;

            // Null entries and zero amounts are skipped, but each delay still uses i, so skipped
            // entries leave gaps in the stagger.
            for (var i = 0; i < amount; i++) {
                if (List[i] != null && List[i].Amount > 0) {
                    
                    HUDTrackerUtils.Tracker?.CustomEvent("WithdrawalAnimStart", "", HUDTrackerComponent.MenuEventType.MenuOpen, 0);

                    var tokenDisplayer = new TokenDisplayerAnimated();
                    tokenDisplayer.CurrentIndex  = _withdrawStack.Count;
                    tokenDisplayer.AnimationDone += OnTokenDisplayerWithdrawAnimDone;
                    AddChild(tokenDisplayer);
                    tokenDisplayer.BuildingPosition = buildingpos;

                    tokenDisplayer.refreshDataFromRecipeToken(List[i] as RecipeToken);
                    _withdrawStack.Add(tokenDisplayer);
                    tokenDisplayer.Show(delayBase * i + 0.01f);
                }
            }

        }

        /// <summary>
        /// Collects gift items from one screen position. The storage bar is set up before any
        /// displayer exists, and every displayer is allowed to overflow.
        /// </summary>
        public void ShowCollectTokenList(List<GiftItemInstance> List, Vector2 startPosition) {
            if (!Active) return;

            var amount = List.Count;

            SetupStorageBar(List);

            for (var i = 0; i < amount; i++) {
                if (List[i].Quantity > 0) {
                    HUDTrackerUtils.Tracker?.CustomEvent("DepositAnimStart", "", HUDTrackerComponent.MenuEventType.MenuOpen, 0);

                    var tokenDisplayer = new TokenDisplayerAnimated {
                        IsDeposit = true,
                        CurrentIndex = _depositStack.Count
                    };
                    tokenDisplayer.AnimationDone += OnTokenDisplayerDepositAnimDone;
                    AddChild(tokenDisplayer);
                    tokenDisplayer.StartingPosition = startPosition;
                    tokenDisplayer.refreshDataFromToken(List[i].TokenId.ToToken(), List[i].Quantity);
                    tokenDisplayer.Destination = GetDestination(List[i].TokenId.ToToken());
                    _depositStack.Add(tokenDisplayer);
                    tokenDisplayer.ContextAllowOverflow = true;
                    tokenDisplayer.Show(delayBase * i + 0.01f);
                }
            }
        }
        /// <summary>
        /// Same as the gift overload, but for bundle items whose token is already resolved.
        /// </summary>
        public void ShowCollectTokenList(List<BundleItem> List, Vector2 startPosition) {
            if (!Active) return;

            var amount = List.Count;

            SetupStorageBar(List);

            for (var i = 0; i < amount; i++) {
                if (List[i].Quantity > 0) {
                    HUDTrackerUtils.Tracker?.CustomEvent("DepositAnimStart", "", HUDTrackerComponent.MenuEventType.MenuOpen, 0);

                    var tokenDisplayer = new TokenDisplayerAnimated {
                        IsDeposit = true,
                        CurrentIndex = _depositStack.Count
                    };
                    tokenDisplayer.AnimationDone += OnTokenDisplayerDepositAnimDone;
                    AddChild(tokenDisplayer);
                    tokenDisplayer.StartingPosition = startPosition;
                    tokenDisplayer.refreshDataFromToken(List[i].Token, List[i].Quantity);
                    tokenDisplayer.Destination = GetDestination(List[i].Token);
                    tokenDisplayer.ContextAllowOverflow = true;
                    _depositStack.Add(tokenDisplayer);
                    tokenDisplayer.Show(delayBase * i + 0.01f);
                }
            }
        }

        /// <summary>
        /// Collects a token table from a building's map area centre, or from the overlay's viewport
        /// centre when building is null; overflow is allowed only when the caller says so.
        /// </summary>
        public void ShowCollectTokenList(ITokenTable List, BuildingComponent building, bool contextAllowsOverflow = false) {
            if (!Active) return;

            var amount = List.Count;

            SetupStorageBar(List);

            var buildingpos = Vector3.Zero;
            if (building != null) {
                buildingpos = building.GameObject.FindComponent<InteractableComponent>().MapArea.GetCenteredPositionVec();
            }

            for (var i = 0; i < amount; i++) {
                if (List[i] != null && List[i].Amount > 0) {
                    HUDTrackerUtils.Tracker?.CustomEvent("DepositAnimStart", "", HUDTrackerComponent.MenuEventType.MenuOpen, 0);

                    var tokenDisplayer = new TokenDisplayerAnimated{
                        IsDeposit = true,
                        CurrentIndex = _depositStack.Count
                    };
                    tokenDisplayer.AnimationDone += OnTokenDisplayerDepositAnimDone;
                    AddChild(tokenDisplayer);

                    if (buildingpos != Vector3.Zero) {
                        tokenDisplayer.BuildingPosition = buildingpos;
                    } else {
                        Rectangle     lbounds     = LocalViewport;
                        Vector2        localPosition = new Vector2(lbounds.X + (lbounds.Width * 0.5f), lbounds.Y + (lbounds.Height * 0.5f));
                        Vector2        worldPosition = ((DisplayObject)Parent).LocalToGlobal(localPosition);
                        tokenDisplayer.StartingPosition = worldPosition;
                    }

                    tokenDisplayer.refreshDataFromToken(List[i].Token, List[i].Amount, false);
                    tokenDisplayer.Destination = GetDestination(List[i].Token);
                    tokenDisplayer.ContextAllowOverflow = contextAllowsOverflow;
                    _depositStack.Add(tokenDisplayer);

                    // The delay step shrinks as the deposit list grows: d below 5 displayers, d /
                    // 2 from 5 to 7, d / 3 from 8 on, all integer division. It is multiplied by
                    // the list count, which includes displayers from earlier calls. E.g. d 6 with
                    // 6 in the list: 6 / 2 * 6 + 0.01 = 18.01.
                    var waitDepositCount = 3;
                    if (_depositStack.Count < 5) {
                        waitDepositCount = 1;
                    } else if (_depositStack.Count < 8) {
                        waitDepositCount = 2;
                    }

                    tokenDisplayer.Show(delayBase / waitDepositCount * _depositStack.Count + 0.01f);
                }
            }
        }

        /// <summary>
        /// Collects one token from a screen position; as in ShowSingleTokenPayement, the first
        /// displayer waits a full step.
        /// </summary>
        public void ShowCollectSingleToken(Game.Data.Token token, int amount, Vector2 StartPosition) {
            if (!Active) return;
            if (amount <= 0) return;

            HUDTrackerUtils.Tracker?.CustomEvent("DepositAnimStart", "", HUDTrackerComponent.MenuEventType.MenuOpen, 0);

            SetupStorageBar(token, amount);

            var tokenDisplayer = new TokenDisplayerAnimated{
                IsDeposit = true,
                StartingPosition = StartPosition,
                CurrentIndex = _depositStack.Count
            };

            tokenDisplayer.AnimationDone += OnTokenDisplayerDepositAnimDone;
            AddChild(tokenDisplayer);
            tokenDisplayer.refreshDataFromToken(token, amount);

            tokenDisplayer.Destination = GetDestination(token);
            _depositStack.Add(tokenDisplayer);
            tokenDisplayer.Show(_depositStack.Count * delayBase + 0.01f);
        }


        /// <summary>
        /// Shows the storage bar for the first token that has a storage and adds to its Offset the
        /// quantities of tokens bound for that same storage. If the bar is already shown, its
        /// storage is kept. E.g. bar on storage A, list of 5 for storage B then 3 for A: B is not
        /// counted, Offset grows by 3.
        /// </summary>
        private void SetupStorageBar(List<GiftItemInstance> List, bool wasBlueprintSHow = false) {
            var inventoryProfile = GameDll.World.GetInventoryProfile() ?? Root?.GetBridge<InventoryBridge>()?.Inventory;
            var cur = "";
            var amo = 0;

            if (_storageAmount.IsShown) cur = _storageAmount.StorageId;

            for (var i = 0; i < List.Count; i++) {
                Token token = List[i].TokenId.ToToken();
                // Storage info for the token's storage building; a token with no storage building
                // gets null.
                var si = token.StorageBuildingID == null ? null : inventoryProfile.__StorageInfos.Where(s => s.Key == token.StorageBuildingID.Value).FirstOrDefault().Value;

                if (cur == "" && si != null) {
                    cur =  token.StorageBuildingID.Value;
                    amo += List[i].Quantity;
                    _storageAmount.Show(si, cur);
                }
                else if (si != null && cur == token.StorageBuildingID.Value) {
                    amo += List[i].Quantity;
                }

                // && binds tighter than ||, so the no-storage condition applies only to event
                // tokens; blueprint currency and blueprint tokens go to the wallet regardless.
                if (List[i].TokenId == Constants.BLUEPRINT_CURRENCY || token.Type == Game.Data.Token.EType.Blueprint || token.EventType != Game.Data.MiniGameEvents.EEventType.UNKNOWN && si == null) {
                    // When the caller already handled a blueprint, the first blueprint ends the
                    // whole loop, so later tokens neither count toward the bar nor reach the
                    // wallet.
                    if (token.Type == Game.Data.Token.EType.Blueprint && wasBlueprintSHow) break;
                    _eventWallet.Show(token);
                }
            }

            // Nothing is added when the bar was hidden and no token had a storage.
            if (cur != "") _storageAmount.Offset += amo;
        }

        /// <summary>
        /// Same walk as the gift overload, over bundle items.
        /// </summary>
        private void SetupStorageBar(List<BundleItem> List, bool wasBlueprintSHow = false) {
            var inventoryProfile = GameDll.World.GetInventoryProfile() ?? Root?.GetBridge<InventoryBridge>()?.Inventory;
            var cur = "";
            var amo = 0;

            if (_storageAmount.IsShown) cur = _storageAmount.StorageId;

            for (var i = 0; i < List.Count; i++) {
                var si = List[i].Token.StorageBuildingID == null ? null : inventoryProfile.__StorageInfos.Where(s => s.Key == List[i].Token.StorageBuildingID.Value).FirstOrDefault().Value;

                if (cur == "" && si != null) {
                    cur =  List[i].Token.StorageBuildingID.Value;
                    amo += List[i].Quantity;
                    _storageAmount.Show(si, cur);
                }
                else if (si != null && cur == List[i].Token.StorageBuildingID.Value) {
                    amo += List[i].Quantity;
                }

                if (List.ElementAt(i).Token.ID == Constants.BLUEPRINT_CURRENCY || List.ElementAt(i).Token.Type == Game.Data.Token.EType.Blueprint
                    || List.ElementAt(i).Token.EventType != Game.Data.MiniGameEvents.EEventType.UNKNOWN && si == null) {
                    if (List.ElementAt(i).Token.Type == Game.Data.Token.EType.Blueprint && wasBlueprintSHow) break;
                    _eventWallet.Show(List.ElementAt(i).Token);
                }
            }

            if (cur != "") _storageAmount.Offset += amo;
        }

        /// <summary>
        /// Same walk over a token table, with one more rule: an event token without a storage is
        /// not sent to the wallet when it is fuel.
        /// </summary>
        private void SetupStorageBar(ITokenTable List, bool wasBlueprintSHow = false) {
            var inventoryProfile = GameDll.World.GetInventoryProfile() ?? Root?.GetBridge<InventoryBridge>()?.Inventory;
            var cur = "";
            var amo = 0;

            if (_storageAmount.IsShown) cur = _storageAmount.StorageId;

            for (var i = 0; i < List.Count; i++) {
                var si = List[i].Token.StorageBuildingID == null ? null : inventoryProfile.__StorageInfos.Where(s => s.Key == List[i].Token.StorageBuildingID.Value).FirstOrDefault().Value;
            
                if (cur == "" && si != null) {
                    cur =  List[i].Token.StorageBuildingID.Value;
                    amo += List[i].Amount;
                    _storageAmount.Show(si, cur);
                }
                else if (si != null && cur == List[i].Token.StorageBuildingID.Value) {
                    amo += List[i].Amount;
                }

                if (List.ElementAt(i).Token.ID == Constants.BLUEPRINT_CURRENCY || List.ElementAt(i).Token.Type == Game.Data.Token.EType.Blueprint
                    || List.ElementAt(i).Token.EventType != Game.Data.MiniGameEvents.EEventType.UNKNOWN && si == null && List.ElementAt(i).Token.Id != Constants.CURRENCYID_FUEL) {
                    if (List.ElementAt(i).Token.Type == Game.Data.Token.EType.Blueprint && wasBlueprintSHow) break;
                    _eventWallet.Show(List.ElementAt(i).Token);
                }
            }

            if (cur != "") _storageAmount.Offset += amo;
        }

        /// <summary>
        /// Single-token version: it ignores which storage the bar already shows, calls Show for the
        /// token's own storage whenever one exists, then adds the amount.
        /// </summary>
        private void SetupStorageBar(Game.Data.Token token, int amount) {
            var inventoryProfile = GameDll.World.GetInventoryProfile() ?? Root?.GetBridge<InventoryBridge>()?.Inventory;
            var cur = "";
            var amo = 0;

            var si = token.StorageBuildingID == null ? null : inventoryProfile.__StorageInfos.Where(s => s.Key == token.StorageBuildingID.Value).FirstOrDefault().Value;

            if (cur == "" && si != null) {
                cur =  token.StorageBuildingID.Value;
                amo += amount;
                _storageAmount.Show(si, cur);
            }


            if (cur != "") _storageAmount.Offset += amo;
        }

        /// <summary>
        /// Picks what to bump when a deposit lands. Special-event tokens bump the event menu's
        /// progress icon when they are its score token, else the event wallet. A token of the
        /// storage the bar shows bumps the bar. Everything else bumps a HUD button, the shop or the
        /// fuel depot, by destination.
        /// </summary>
        private void OnTokenDisplayerDepositAnimDone(TokenDisplayerAnimated tokenDisplayer) {
            HUDTrackerUtils.Tracker?.CustomEvent("DepositAnimEnd", "", HUDTrackerComponent.MenuEventType.MenuOpen, 0);
            var inventoryProfile = GameDll.World.GetInventoryProfile() ?? Root?.GetBridge<InventoryBridge>()?.Inventory;
            var si = inventoryProfile.GetStorageForToken(tokenDisplayer.Token);
            if (tokenDisplayer.Destination == TokenDisplayerAnimated.DestinationType.SpecialEvent) {
                if (Root.MenuStack.GetMenuByType(typeof(HUD)) is HUD hud && Root.MenuStack.Top is EventMenu em && em.CurrentEvent?.ScoreToken == tokenDisplayer.Token)
                    em.ProgressBarIconBump();
                else
                    _eventWallet.Bump();
            }
            else if (si != null && tokenDisplayer.Destination == 0 && si.Data.ID == _storageAmount.StorageId) {
                _storageAmount.Bump();
                _storageAmount.Offset -= tokenDisplayer.TokenAmount;
            }
            else {
                // Only reached with the HUD in the menu stack; without it nothing is bumped.
                if (Root.MenuStack.GetMenuByType(typeof(HUD)) is HUD hud) {
                    if (tokenDisplayer.Destination == TokenDisplayerAnimated.DestinationType.Shop)
                    {
                        hud.PlayShopAnim();
                    }
                    else if (tokenDisplayer.Destination == TokenDisplayerAnimated.DestinationType.Fuel)
                    {
                        // Fuel bumps the fuel depot menu only if that menu is in the menu stack.
                        if (Root.MenuStack.GetMenuByType(typeof(FuelDepotMenu)) is FuelDepotMenu fdm)
                        {
                            fdm.BumpFuel(tokenDisplayer.TokenAmount);
                        }
                    }
                    else if (tokenDisplayer.Destination == TokenDisplayerAnimated.DestinationType.Keys)
                    {
                        hud.PlayKeysButtonAnimation(tokenDisplayer.TokenAmount, tokenDisplayer.ContextAllowOverflow);

                    }
                    else if (tokenDisplayer.Destination == TokenDisplayerAnimated.DestinationType.HardCurrency) {
                        hud.PlayHCButtonAnimation(tokenDisplayer.TokenAmount);
                    }
                    else if (tokenDisplayer.Destination == TokenDisplayerAnimated.DestinationType.SoftCurrency) {
                        hud.PlayCoinsButtonAnimation(tokenDisplayer.TokenAmount);
                    }
                    else
                    {
                        // This fallback bumps the XP button for every remaining destination,
                        // storage tokens that missed the bar included, except the token with ID
                        // currencies_racexp.
                        if(tokenDisplayer.Token.ID != "currencies_racexp")
                            hud.PlayXpButtonAnimation(tokenDisplayer.TokenAmount);
                    }
                }
            }

            tokenDisplayer.AnimationDone -= OnTokenDisplayerDepositAnimDone;
            // The displayer must still be in the list: IndexOf returns -1 otherwise, and
            // RemoveAt(-1) throws.
            _depositStack.RemoveAt(_depositStack.IndexOf(tokenDisplayer));

            // The last landing hides the bar and the wallet and schedules TryHideFreemium after a
            // delay of 420; an origin deposit that shows the bar again stops that call.
            if (_depositStack.Count == 0) {
                _storageAmount.Hide();
                _delayedHideFreemiumBar = Tween.DelayedCall(420f, TryHideFreemium);
            }

            if (_depositStack.Count == 0) _eventWallet.Hide();

            // Raised for every landed displayer, after it has left the list.
            OnTokenDepositAnimDone?.Invoke();
        }

        /// <summary>
        /// Hides the freemium bar and gives it back its input only if the menu now on top still
        /// asks for it on deposit; otherwise the bar is left as it is.
        /// </summary>
        private void TryHideFreemium(object sender) {
            var uiBase = Root?.MenuStack?.Top as MenuBase;
            if (uiBase != null && uiBase.ShowFreemiumBarOnDeposit) {
                Root.LayerFreemiumBar.MouseChildren = Root.LayerFreemiumBar.MouseEnabled = true;
                Root.LayerFreemiumBar.Visible = false;
            }
        }

        /// <summary>
        /// Withdrawals bump nothing; the displayer is only unhooked and dropped from its list.
        /// </summary>
        private void OnTokenDisplayerWithdrawAnimDone(TokenDisplayerAnimated tokenDisplayer) {
            HUDTrackerUtils.Tracker?.CustomEvent("WithdrawalAnimEnd", "", HUDTrackerComponent.MenuEventType.MenuOpen, 0);

            tokenDisplayer.AnimationDone -= OnTokenDisplayerWithdrawAnimDone;
            _withdrawStack.RemoveAt(_withdrawStack.IndexOf(tokenDisplayer));
        }

        /// <summary>
        /// Checks run in order and the first match wins. Fuel returns Fuel before the event check,
        /// and an event token that has a storage skips SpecialEvent and ends as StorageBar unless
        /// its ID is a currency or XP.
        /// </summary>
        private TokenDisplayerAnimated.DestinationType GetDestination(Game.Data.Token token) {
            var       inventoryProfile = GameDll.World.GetInventoryProfile() ?? Root?.GetBridge<InventoryBridge>()?.Inventory;
            StorageComponent si       = inventoryProfile.GetStorageForToken(token);

            // Tower tokens go to the shop before any other rule.
            if (token.Type == Game.Data.Token.EType.Tower)
                return TokenDisplayerAnimated.DestinationType.Shop;

            if (token.Type         == Game.Data.Token.EType.Blueprint || token.ID == Constants.BLUEPRINT_CURRENCY)
                return TokenDisplayerAnimated.DestinationType.SpecialEvent;

            if (token.ID == Constants.CURRENCYID_FUEL)
                return TokenDisplayerAnimated.DestinationType.Fuel;

            if (token.EventType != EEventType.UNKNOWN && si == null)
                return TokenDisplayerAnimated.DestinationType.SpecialEvent;

            if (token.ID == Constants.CURRENCYID_KEYS)
                return TokenDisplayerAnimated.DestinationType.Keys;

            if (token.ID == Constants.CURRENCYID_SOFT)
                return TokenDisplayerAnimated.DestinationType.SoftCurrency;

            if (token.ID == Constants.CURRENCYID_HARD)
                return TokenDisplayerAnimated.DestinationType.HardCurrency;

            if (token.ID == "playerxp_xp")
                return TokenDisplayerAnimated.DestinationType.XP;

            // Anything left, including tokens with no storage at all, goes to the storage bar.
            return TokenDisplayerAnimated.DestinationType.StorageBar;
        }
    }
}
