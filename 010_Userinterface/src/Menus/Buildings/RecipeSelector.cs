/*
 * Builds and drives the production menu shown for one building. It has an instance view with a
 * recipe wheel plus either a production queue or a parallel heap, and a hidden global view of
 * pooled work items grouped by building. OnPush stores the building and calls CreateSelector,
 * which rebuilds ContentContainer, creates the wheel and slot widgets and computes drop zones.
 * Stage-captured touch move and end events then drag a grabbed recipe icon; on release, or step by
 * step during a horizontal swipe, the point is resolved against drop zones and slots to call
 * DoAction on the building. Work-progress and upgrade events refresh or rebuild the widgets, and a
 * watch-ad button offers either a timer reduction or missing tool ingredients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Buildings.Productions;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game;
using static Game.Components.Gameplay.Utils.InteractableComponent;
using Game.Components.Gameplay.Utils;
using Game.Components.Graphics;
using Game.Components.Map;
using Game.Components.PlayerProfile;
using Game.Components.Utils;
using Game.Data;
using Game.Data.Generic;
using Game.Tutorial.Menu;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game.Utils.Extensions;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Bridges;
using UserInterface.Bridges.Inventory;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.CarCenter;
using UserInterface.Menus.HUD;
using UserInterface.Utilities;
using UserInterface.Utilities.Anchored;
using UserInterface.Widgets;
using static Game.Utils.LocStringExtensions;

namespace UserInterface.Menus.Buildings
{
    /// <summary>
    /// Menu bound to a UI template. Handlers attached in OnAdded, CreateInstanceSelector and
    /// RegisterBaseListeners are detached again in OnRemoved and UnregisterBaseListeners.
    /// </summary>
    [UIAsset("Menus/UITemplates/production/recipe_selector.ui")]
    public class RecipeSelector : MenuBase
    {
        /// <summary>
        /// A rectangle in which dropping the grabbed recipe icon triggers an action. The index is
        /// the slot handed to DoAction; it stays -1 for the wheel zone and for the single
        /// whole-queue zone, and only heap slot zones carry a real slot number.
        /// </summary>
        private struct DropZone
        {
            public Rectangle rect { get; private set; }
            public int index { get; private set; }

            /// <summary>
            /// Leaving index at its default of -1 marks a zone that does not stand for one specific
            /// heap slot.
            /// </summary>
            public DropZone(Rectangle rect, int index = -1)
            {
                this.rect = rect;
                this.index = index;
            }
        };

        /// <summary>
        /// Global-view button for one building action, remembering that action and its list
        /// position. GActionCtrl_TouchTap makes it the current selection, which GSlotCtrl_TouchTap
        /// later applies to a slot.
        /// </summary>
        private class GActionItem : Button
        {
            #region CONSTANTS

            public const float ITEM_WIDTH = 50;
            public const float ITEM_HEIGHT = 50;

            #endregion
            #region PROPERTIES

            public IAction BuildingAction { get; set; }
            public int Index { get; set; }

            #endregion

            public GActionItem()
            {
                // The 50 by 50 bounds match the 50-unit cells of the vertical action grid in
                // CreateGlobalSelector.
                AnchorBounds = new Rectangle(0, 0, ITEM_WIDTH, ITEM_HEIGHT);
            }
        }

        /// <summary>
        /// Global-view column for one building, holding one GSlotItem per work queue position.
        /// GSlotCtrl_TouchTap walks up from a tapped slot to this column to learn which building to
        /// act on.
        /// </summary>
        private class GGroupItem : ContainerControl
        {
            #region CONSTANTS

            public const float ITEM_WIDTH = 50;
            public const float ITEM_HEIGHT = 150;

            #endregion
            #region PROPERTIES

            public CommonComponent Building { get; set; }
            public int Index { get; set; }

            #endregion
        }

        /// <summary>
        /// One queue position inside a GGroupItem; its Index is the slot number passed to DoAction.
        /// </summary>
        private class GSlotItem : ContainerControl
        {
            #region CONSTANTS

            public const float ITEM_HEIGHT = 50;

            #endregion
            #region PROPERTIES

            public int Index { get; set; }

            #endregion
        }

        /// <summary>
        /// Widgets and selection state of the global view. _gSelectedAction is null whenever no
        /// action is highlighted.
        /// </summary>
        private ScrollingList _gActionList;
        private ScrollingList _gGroupList;
        private GActionItem _gSelectedAction;
        private ContainerControl _instanceViewCtrl;
        private ContainerControl _globalViewCtrl;
        /// <summary>
        /// Rebuilt by RefreshDropZones. Entry 0 is always the wheel zone; any later entries are
        /// production zones (free heap slots, or the whole queue).
        /// </summary>
        private List<DropZone> _dropZones = new List<DropZone>();
        #region LayoutGlobal

        /// <summary>
        /// Both controls are recreated in CreateSelector, with the instance view visible and the
        /// global view hidden; ToggleView swaps them.
        /// </summary>
        private bool IsInstanceViewActive => _instanceViewCtrl.Visible;
        private bool IsGlobalViewActive => _globalViewCtrl.Visible;

        /// <summary>
        /// Lays out the global view as a 50-wide action column spanning the stage height on the
        /// left, and a 300-tall group list to its right. For a 1920 by 1080 stage, the action list
        /// is inner (0, 0, 50, 1080) and outer (0, -50, 50, 1130), so the outer area reaches 50
        /// above the inner. The group list is then (50, 0, 1870, 300), taking the stage width minus
        /// the action list width.
        /// </summary>
        private void CreateGlobalSelector(Rectangle stageBounds, ContainerControl parent)
        {
            Rectangle actionBounds = new Rectangle(0.0f, 0.0f, 50.0f, stageBounds.Height);
            Rectangle outer_actionBounds = new Rectangle(0.0f, actionBounds.Top - 50.0f, 50.0f, actionBounds.Height + 50);
            GridLayout actionListLayout = new GridLayout()
            {
                Orientation = GridLayout.GridLayoutOrientation.Vertical,
                CellWidth = 50,
                CellHeight = 50,
                HSpacing = 20.0f,
                VSpacing = 40,
                HAnchor = HorizontalAnchor.Right,
                VAnchor = VerticalAnchor.None
            };

            RectangleSprite globalActionBackgroundSprite = new RectangleSprite(actionBounds, Color32.Black, Color32.Black, 1.0f, -1, -1)
            {
                MouseEnabled = false,
                MouseChildren = false
            };

            _gActionList = new ScrollingList(typeof(GActionItem))
            {
                Name = "global_action_list",
                InnerBounds = actionBounds,
                OuterBounds = outer_actionBounds,
                Layout = actionListLayout,
                DebugMode = false
            };

            parent.AddChild(_gActionList);

            // The action list must be added and populated before the group bounds are computed,
            // because those bounds read _gActionList.Width.
            _GPopulateActionList(_gActionList);

            Rectangle groupBounds = new Rectangle(50, 0, stageBounds.Width - _gActionList.Width, 300);
            Rectangle outer_groupBounds = new Rectangle(50, 0, stageBounds.Width - _gActionList.Width, 300);
            GridLayout GroupListLayout = new GridLayout()
            {
                Orientation = GridLayout.GridLayoutOrientation.Horizontal,
                CellWidth = 50,
                CellHeight = 150,
                HSpacing = 40.0f,
                VSpacing = 20,
                HAnchor = HorizontalAnchor.Left,
                VAnchor = VerticalAnchor.None
            };

            _gGroupList = new ScrollingList()
            {
                Name = "global_group_list",
                InnerBounds = groupBounds,
                OuterBounds = outer_groupBounds,
                Layout = GroupListLayout,
                DebugMode = false
            };

            parent.AddChild(_gGroupList);

            _GPopulateGroupList(_gGroupList);
        }

        /// <summary>
        /// Fills the list lazily: the factory captures a snapshot of the building's actions, and
        /// ItemCount tells the list how many items to request. Actions added later are not shown
        /// until this runs again.
        /// </summary>
        private void _GPopulateActionList(ScrollingList parent)
        {
            List<IAction> actionList = _building.GetActions().ToList();
            parent.CreateItemFunction = (itemIndex, args) =>
             {
                 return _GPopulateActionList(actionList[itemIndex], itemIndex);
             };
            parent.ItemCount = actionList.Count;
        }

        /// <summary>
        /// Builds one action button whose size comes from the action image scaled to 0.3. It is
        /// hooked to the tap handler that selects it.
        /// </summary>
        private GActionItem _GPopulateActionList(IAction action, int index)
        {
            BitmapBase actionBitmap = new BitmapBase(action.Image, false, 50.0f, 50.0f)
            {
                MouseEnabled = false,
                Scale = Vector3.One * 0.3f
            };

            GActionItem item = new GActionItem()
            {
                Name = $"global_action_{index}",
                BackgroundSprite = actionBitmap,
                Width = actionBitmap.Width,
                Height = actionBitmap.Height,
                BuildingAction = action,
                Index = index
            };

            item.TouchMove += GActionCtrl_TouchMove;
            item.TouchTap += GActionCtrl_TouchTap;
            if (!action.IsEnabled)
            {
                // Disabled actions get a distinct colour transform. GActionCtrl_TouchTap also
                // refuses to select them.
                item.ColorTransform = new ColorTransform(Vector2.One, Vector2.Zero, Vector2.Zero, Vector2.One);
            }

            return item;
        }

        private void _GPopulateGroupList(ScrollingList parent)
        {
            // GroupBy keys on the building in Item1, so each group is one building together with
            // its pooled items, in order of first appearance. The list is fixed at this moment and
            // indexed by the factory below.
            List<IGrouping<CommonComponent, (CommonComponent, ItemsComponent.IItem)>> groupedSlots = CommonComponent.GetPooledWorkItems().GroupBy(pi => pi.Item1).ToList();
            parent.CreateItemFunction = (itemIndex, args) =>
             {
                 return _GPopulateGroupList(parent, groupedSlots[itemIndex].Key, groupedSlots[itemIndex].Select(i => i.Item2), itemIndex);
             };
            parent.ItemCount = groupedSlots.Count;
        }

        /// <summary>
        /// Builds one building column with a GSlotItem for every index below WorkQueueMaxCapacity.
        /// Indices at or above WorkQueueCapacity get the red background. Empty positions get the
        /// white one, and filled positions get white plus the token's wheel icon. Example: max
        /// capacity 5, capacity 3 and queue [A, null, B]: indices 0 and 2 are white with icons, 1
        /// is plain white, and 3 and 4 are red.
        /// </summary>
        private GGroupItem _GPopulateGroupList(DisplayObject parent, CommonComponent building, IEnumerable<ItemsComponent.IItem> items, int index)
        {
            GGroupItem group = new GGroupItem()
            {
                Name = $"global_group_{index}",
                Building = building,
                Index = index,
                Width = 50.0f,
                Height = parent.Height
            };


            List<Token> productionSlots = building.WorkQueue.ToList();
            ABitmapBase lastBitmap = null;
            for (int i = 0; i < building.WorkQueueMaxCapacity; i++)
            {
                GSlotItem item = new GSlotItem()
                {
                    Index = i
                };

                string associatedToken = null;
                string bg = null;
                if (i >= building.WorkQueueCapacity)
                {
                    bg = "Menus/assets/png/edit_mode/btn_red.png";
                }
                else if (productionSlots.TryGet(i, out Token token) && token == null)
                {
                    bg = "Menus/assets/png/edit_mode/btn_white.png";
                }
                else if (token != null)
                {
                    bg = "Menus/assets/png/edit_mode/btn_white.png";
                    associatedToken = token.ProductionWheelIcon;
                }

                // When no background applies, the GSlotItem is still added but stays empty, and
                // lastBitmap keeps pointing at the last drawn background. The next background
                // therefore stacks below that one.
                if (bg != null)
                {
                    ABitmapBase bgBitmap = new ABitmapBase(bg) { MouseEnabled = false, Scale = Vector3.One * 0.9f };
                    // An invisible button the size of the background catches taps on this position
                    // and routes them to GSlotCtrl_TouchTap.
                    AFancyButton button = CreateSimpleButton(bgBitmap.Width, bgBitmap.Height);

                    if (lastBitmap != null)
                    {
                        // Each background after the first hangs below the previous one with a
                        // 5-unit gap, which stacks the positions vertically.
                        bgBitmap.AnchorPoint = EAnchorPoint.Top;
                        bgBitmap.ParentAnchorPoint = EAnchorPoint.Bottom;
                        bgBitmap.AnchoredParent = lastBitmap;
                        bgBitmap.AnchorOffsetY = 5.0f;
                    }
                    button.AnchoredParent = bgBitmap;
                    button.Scale = Vector3.One * 0.9f;

                    button.TouchTap += GSlotCtrl_TouchTap;

                    item.AddChild(bgBitmap);
                    item.AddChild(button);
                    // Anchoring is resolved only after both children are in the item, and the
                    // bitmap goes first because the button is anchored to it.
                    bgBitmap.UpdateAnchoring();
                    button.UpdateAnchoring();
                    lastBitmap = bgBitmap;

                    if (associatedToken != null)
                    {
                        BitmapBase actionBitmap = new BitmapBase(associatedToken, false, 50.0f, 50.0f)
                        {
                            MouseEnabled = false,
                            Scale = new Vector3(0.5f, 0.5f, 0.5f)
                        };

                        bgBitmap.AddChild(actionBitmap);
                    }
                }

                group.AddChild(item);
            }

            return group;
        }


        private void GActionCtrl_TouchMove(object sender, TouchEventArgs touchEvent)
        {

        }

        /// <summary>
        /// Tapping toggles the selection. The old selection loses its highlight, tapping the
        /// already-selected item clears the selection, and tapping a disabled action also clears
        /// it. Only a newly accepted item gets the highlight transform.
        /// </summary>
        private void GActionCtrl_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            if (_gSelectedAction != null)
            {
                _gSelectedAction.ColorTransform = ColorTransform.Identity;
            }

            if (sender != _gSelectedAction && sender is GActionItem item && item.BuildingAction.IsEnabled)
            {
                _gSelectedAction = item;
            }
            else
            {
                _gSelectedAction = null;
            }

            if (_gSelectedAction != null)
            {
                _gSelectedAction.ColorTransform = new ColorTransform(Vector2.Zero, Vector2.One, Vector2.Zero, Vector2.One);
            }
        }

        /// <summary>
        /// Acts only while an action is selected. It walks from the tapped button up to its
        /// GSlotItem and then to the GGroupItem, and asks that column's building to run the
        /// selected action at the slot's index.
        /// </summary>
        private void GSlotCtrl_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            if (_gSelectedAction != null && sender is DisplayObject o && o?.GetParentOfType<GSlotItem>() is GSlotItem item && item?.GetParentOfType<GGroupItem>() is GGroupItem group)
            {
                group.Building.DoAction(_gSelectedAction.BuildingAction, item.Index);
            }
        }
        #endregion

        /// <summary>
        /// Template-bound parts. OnPush and CreateSelector use BuildingName, ReduceTimeText,
        /// WatchAdsButton, ContentContainer and the navigation buttons without null checks.
        /// </summary>
        [System.ComponentModel.Category("Sprites")]
        public TextBase BuildingName { get; set; }
        [System.ComponentModel.Category("Sprites")]
        public TextBase ReduceTimeText { get; set; }
        /// <summary>
        /// Navigation buttons to sibling buildings. CreateInstanceSelector wires them,
        /// EnableNavigation toggles them, and CreateBuildingNamePanel replaces them with its own
        /// buttons.
        /// </summary>
        [System.ComponentModel.Category("Sprites")]
        public FancyButton _nextButton { get; set; }
        [System.ComponentModel.Category("Sprites")]
        public FancyButton _previousButton { get; set; }
        [System.ComponentModel.Category("Sprites")]
        public ControlBase ContentContainer { get; set; }
        [System.ComponentModel.Category("Sprites")]
        public FancyButtonAnimated WatchAdsButton { get; set; }
        [System.ComponentModel.Category("Sprites")]
        public RectangleSprite BackgroundSprite { get; set; }



        /// <summary>
        /// Resolved on every access and null when the menu has no Root, which is why every use is
        /// null-conditional.
        /// </summary>
        private MenuInteractions _interactions => Root?.GetBridge<MenuInteractions>();
        protected BuildingComponent _building = null;
        protected BuildingComponent _nextBuilding = null;
        protected BuildingComponent _prevBuilding = null;
        /// <summary>
        /// Last seen WorkQueueCapacity. OnUpgrade compares against it to choose between a refresh
        /// and a full rebuild.
        /// </summary>
        private int _prodQueueLength = 0;
        /// <summary>
        /// Seconds accumulated by Advance since the last reset. Navigation is enabled once it
        /// reaches _enableNavigationDelay.
        /// </summary>
        private double _currentTime = 0.0;
        /// <summary>
        /// Set for non-production buildings, so that a successful drop pops the menu.
        /// </summary>
        private bool _closeMenuOnAction = false;
        /// <summary>
        /// When true, drop zones are painted onto _visualDropZone for inspection.
        /// </summary>
        private bool _drawDropZone = false;

        private RecipeWheel _wheel = null;
        private ProductionQueue _queue = null;
        private ProductionHeap _heap = null;
        protected RectangleSprite _blocker = null;
        /// <summary>
        /// Area, in Parent coordinates, where dragging the icon can start a swipe.
        /// CreateInstanceSelector sets it, and CreateSelector and RefreshDropZones widen it to the
        /// full stage width.
        /// </summary>
        private Rectangle _swipeZone;
        /// <summary>
        /// Icon currently being dragged. It is non-null only between GrabRecipe (or
        /// TryExecuteRecipe) and ReleaseRecipe.
        /// </summary>
        private RecipeIcon _currentRecipe = null;
        protected Ixtarex.Engine.UI.Flash.Display.Sprite _visualDropZone = null;
        /// <summary>
        /// Swipe distance, in global units, that counts as one drop: 10 for a heap and 100 for a
        /// queue.
        /// </summary>
        private float _minDistanceForDrop;
        /// <summary>
        /// Anchor point of the current swipe, or null when no swipe is in progress. DoSwipe moves
        /// it forward as drops are made.
        /// </summary>
        private Vector2? _startSwipe;
        private InventoryBridge _inventoryBridge;
        private HUDTrackerComponent _hudTracker;
        private FancyButton _watchAdsButton;

        /// <summary>
        /// Id of an action lacking ingredients, found by RefreshWatchAdsButtonObstruction and
        /// handed to the ad token reward.
        /// </summary>
        private string _recipeReqId;
        private GameAdsComponent _gameAdsComponent;
        private const float _enableNavigationDelay = 0.5f;
        /// <summary>
        /// Stage add and remove handlers are attached once here, so stage-level touch listeners are
        /// connected on every add and detached on every remove. NeedsAdvance makes Advance run.
        /// </summary>
        public RecipeSelector()
        {
            IsKeepingBelowVisible = true;
            AddedToStage += OnAdded;
            RemovedFromStage += OnRemoved;
            NeedsAdvance = true;
        }

        protected override void Init()
        {
            base.Init();
            // Captured once. While it is null, the ad button stays hidden and OnWatchAds starts no
            // ad.
            _gameAdsComponent = GameDll.World.GetGameAdsComponent();
        }

        /// <summary>
        /// For a production building, stores it as the timer-reduction target and plays the
        /// ReduceTimerRecipe ad. For a mine, sets a token reward for _recipeReqId and plays the
        /// ToolIngredients ad. Every menu above the HUD, this one included, is then popped whether
        /// or not an ad started.
        /// </summary>
        private void OnWatchAds()
        {
            if (_gameAdsComponent != null)
            {
                if (_building is ProductionComponent prodComp)
                {
                    _gameAdsComponent.ProductionBuildingForTimerReduction = prodComp;
                    _gameAdsComponent.IncentiveAdPlay(GameAdsComponent.AdUse.ReduceTimerRecipe);
                }
                else if (_building.Data.Type == Building.EType.MINE)
                {
                    _gameAdsComponent.TokenReward = new GameAdsComponent.TokenRewardInfo(_recipeReqId);
                    _gameAdsComponent.IncentiveAdPlay(GameAdsComponent.AdUse.ToolIngredients);
                }
            }

            MenuStack?.PopAllAbove(typeof(HUD.HUD));
        }

        /// <summary>
        /// Expects the push parameter to be a BuildingComponent; the mine branch reads
        /// _building.Data without a null check. A production building gets a selector only when it
        /// has any queue capacity. Its capacity is recorded for OnUpgrade, and its events are
        /// subscribed so the menu refreshes or rebuilds as work progresses.
        /// </summary>
        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);
            _building = e.Param as BuildingComponent;
            _hudTracker = GameApplication.Instance.World.EnumerateActiveComponents<HUDTrackerComponent>().FirstOrDefault();

            // ProductionComponent is tested first, so the mine test below only sees non-production
            // buildings.
            if (_building is ProductionComponent prod)
            {
                if (prod.WorkQueueMaxCapacity > 0)
                    CreateSelector(prod);

                _prodQueueLength = prod.WorkQueueCapacity;

                prod.OnWorkProgress += OnWorkProgress;
                prod.OnUpgradesChanged += OnUpgrade;
            }
            else if (_building.Data.Type == Building.EType.MINE)
            {
                CreateSelector(_building);
                // Mines get no sibling navigation. Hiding the ad button here overrides the
                // visibility that CreateSelector just computed for the mine.
                WatchAdsButton.Visible = false;
                _nextButton.Alpha = 0.16f;
                _previousButton.Alpha = 0.16f;
                _nextButton.onClick -= NextBuilding;
                _previousButton.onClick -= PrevBuilding;
                BuildingName.Text = _building.Data.Name;
                (BuildingName.Parent as ContainerControl)?.UpdateLayout();
            }
        }

        /// <summary>
        /// Every work progress event triggers a full Refresh of queue, heap, wheel, drop zones and
        /// ad button.
        /// </summary>
        private void OnWorkProgress(object s, EventArgs evt)
        {
            Refresh();
        }

        /// <summary>
        /// Hook for subclasses, called with the recipe's data and lock state when the wheel selects
        /// a recipe; empty here.
        /// </summary>
        protected virtual void OnRecipeSelected(IAction data, ELockState lockState)
        {
        }

        /// <summary>
        /// Hook for subclasses, called after a recipe icon is grabbed; empty here.
        /// </summary>
        protected virtual void OnRecipeGrabbed(IAction data)
        {
        }

        /// <summary>
        /// Drops any dragged recipe, then tells the tutorial interactions that this menu is hidden.
        /// It shows the background layer again and, for the View3d wheel, restores the freemium bar
        /// and its input. base.OnPop runs last.
        /// </summary>
        protected override void OnPop(object sender, EventArgs e)
        {
            ReleaseRecipe();
            _interactions?.StateChanged(Game.Tutorial.MenusTypes.RECIPE_SELECTOR, MenuInteractions.MenuStates.Hidden);
            if (Root != null)
            {
                Root.LayerBackground.Visible = true;
                if (GetWheelStyle(_building) == RecipeWheel.Style.View3d)
                {
                    Root.LayerFreemiumBar.Visible = true;
                    Root.LayerFreemiumBar.MouseChildren = Root.LayerFreemiumBar.MouseEnabled = true;
                }
            }

            base.OnPop(sender, e);
        }

        /// <summary>
        /// Touch end and move are captured at stage level, so a drag keeps being tracked outside
        /// this menu's own bounds. The inventory withdrawal prompt is watched so that a drag is
        /// cancelled when it appears.
        /// </summary>
        protected virtual void OnAdded(object sender, EventArgs e)
        {
            Stage.CaptureTouchEnd += OnTouchEnd;
            Stage.CaptureTouchMove += OnTouchMove;
            MouseEnabled = false;
            if (_interactions != null)
            {
                _interactions.Close[Game.Tutorial.MenusTypes.RECIPE_SELECTOR] += OnClose;
            }

            _inventoryBridge = Root?.GetBridge<InventoryBridge>();
            if (_inventoryBridge?.Inventory != null)
            {
                _inventoryBridge.Inventory.OnWithdrawalPrompt += OnWithdrawalPopup;
            }
        }

        /// <summary>
        /// Undoes what OnAdded and CreateInstanceSelector attached, clears the drag-over filter on
        /// the building, and drops any dragged recipe.
        /// </summary>
        protected virtual void OnRemoved(object sender, EventArgs e)
        {
            _building?.GetVisualStateOwner()?.ResetVisualFilter(VisualStateOwnerComponent.VisualFilter.RecipeDragOver);
            if (WatchAdsButton != null)
            {
                WatchAdsButton.onClick -= OnWatchAds;
            }

            Stage.CaptureTouchEnd -= OnTouchEnd;
            Stage.CaptureTouchMove -= OnTouchMove;

            // The execute handler is removed only on Android, matching the Android-only
            // subscription in CreateInstanceSelector.
            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android && _wheel != null)
            {
                _wheel.onExecuteRecipe -= TryExecuteRecipe;
            }
            ReleaseRecipe();

            if (_building is ProductionComponent prod)
            {
                prod.OnWorkProgress -= OnWorkProgress;
                prod.OnUpgradesChanged -= OnUpgrade;
            }

            // Tells the building's interaction events that its menu is no longer open.
            BuildingInteractionEventsComponent buildingEvents = HUD.TycoonHUDBase.BuildingEvents(_building?.GameObject);
            if (buildingEvents != null)
            {
                buildingEvents.Opened = false;
            }

            if (_inventoryBridge?.Inventory != null)
            {
                _inventoryBridge.Inventory.OnWithdrawalPrompt -= OnWithdrawalPopup;
            }

            if(_wheel != null)
            {
                _wheel.onSelectRecipe -= SelectRecipe;
            }
        }

        protected override void RegisterBaseListeners()
        {
            base.RegisterBaseListeners();

            // When the app regains focus, any grabbed recipe is released so the icon is not left
            // hanging.
            GameApplication.Instance.AppFocusGained += Instance_AppFocusGained;
        }

        private void Instance_AppFocusGained()
        {
            ReleaseRecipe();
        }

        /// <summary>
        /// Detaches the focus and tutorial close handlers, and clears every production-related
        /// tutorial control registered while the menu was up.
        /// </summary>
        protected override void UnregisterBaseListeners()
        {
            base.UnregisterBaseListeners();

            GameApplication.Instance.AppFocusGained -= Instance_AppFocusGained;
            if (_interactions != null)
            {
                _interactions.Close[Game.Tutorial.MenusTypes.RECIPE_SELECTOR] -= OnClose;
            }

            _interactions?.ClearRegisteredControl(Game.Tutorial.MenusTypes.PRODUCTION_SELL_ACC);

            _interactions?.ClearRegisteredControl(Game.Tutorial.MenusTypes.PRODUCTION_CARD);
            _interactions?.ClearRegisteredControl(Game.Tutorial.MenusTypes.PRODUCTION_SLOT);
            _interactions?.ClearRegisteredControl(Game.Tutorial.MenusTypes.PRODUCTION_SLOT_ADD);
            _interactions?.ClearRegisteredControl(Game.Tutorial.MenusTypes.PRODUCTION_SLOT_HEAP);
            _interactions?.ClearRegisteredControl(Game.Tutorial.MenusTypes.PRODUCTION_SLOT_USED);
            _interactions?.ClearRegisteredControl(Game.Tutorial.MenusTypes.PRODUCTION_SLOT_PROCESSING);
            _interactions?.ClearRegisteredControl(Game.Tutorial.MenusTypes.PRODUCTION_SLOT_EMPTY);
        }

        /// <summary>
        /// Requests another advance every frame. Once the accumulated time reaches 0.5 s,
        /// navigation is enabled on every frame after that. Example: with 0.016 s frames, 31 frames
        /// give 0.496 and 32 give 0.512, so the buttons become interactable on the 32nd frame after
        /// a reset.
        /// </summary>
        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            NeedsAdvance = true;
            _currentTime += dt.TotalSeconds;

            if (_currentTime >= _enableNavigationDelay)
            {
                EnableNavigation(true);
            }
        }

        private void SelectRecipe(Recipe recipe)
        {
            OnRecipeSelected(recipe.data, recipe.lockState);
        }

        /// <summary>
        /// Needs a Root to grab against. The swipe anchor is cleared, so a swipe only begins once
        /// the drag moves into _swipeZone.
        /// </summary>
        private void GrabRecipe(RecipeIcon recipe, Vector2 touchStagePos)
        {
            if (Root != null)
            {
                _currentRecipe = recipe;
                _currentRecipe.Grab(Root, Stage.LocalToGlobal(touchStagePos));
                _startSwipe = null;
                OnRecipeGrabbed(recipe.data);
                _hudTracker?.CustomEvent(Name, "GrabItem", HUDTrackerComponent.MenuEventType.SubScreenOpen);
            }
        }

        /// <summary>
        /// Does nothing when no icon is held, so the many callers (pop, remove, focus, withdrawal,
        /// touch end, execute) can call it freely. After a release the wheel's selection is cleared
        /// and its layout refreshed.
        /// </summary>
        private void ReleaseRecipe()
        {
            if (_currentRecipe != null)
            {
                _currentRecipe.Release();
                _currentRecipe = null;
                _wheel?.DeselectRecipe();
                _wheel?.UpdateLayout();
            }
        }

        /// <summary>
        /// A withdrawal prompt cancels the drag and recomputes the drop zones from the current slot
        /// state.
        /// </summary>
        private void OnWithdrawalPopup(InventoryComponent.IResolver resolver)
        {
            ReleaseRecipe();
            RefreshDropZones();
        }

        /// <summary>
        /// Only a primary touch that ends while an icon is held attempts a drop at the release
        /// point. Highlights and the drag-over filter are reset on every touch end, and passing
        /// Vector2.Zero ends hover on any slot that does not contain that point.
        /// </summary>
        private void OnTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            if (_currentRecipe != null && touchEvent.PrimaryTouch)
            {
                TryDoAction(touchEvent.GlobalPos);
                ReleaseRecipe();
            }

            _building?.GetVisualStateOwner()?.ResetVisualFilter(VisualStateOwnerComponent.VisualFilter.RecipeDragOver);
            _wheel?.UnHighlight();

            UpdateSlotHighlights(Vector2.Zero);
        }


        /// <summary>
        /// While a primary touch drags an icon, the icon follows the touch, the wheel and building
        /// highlight are updated, and a swipe may advance. Any other move clears the swipe anchor.
        /// </summary>
        private void OnTouchMove(object sender, TouchEventArgs touchEvent)
        {
            if (_currentRecipe != null && touchEvent.PrimaryTouch)
            {
                _currentRecipe.Move(Stage.LocalToGlobal(touchEvent.StagePos));
                UpdateBuildingHighlight();

                if (_startSwipe != null)
                {
                    // The angle from the +x axis decides direction: under 45 or over 135 counts as
                    // horizontal. Example: a move of (100, 20) from the anchor is about 11 and
                    // swipes, while (10, 100) is about 84 and cancels the swipe.
                    double angle = MenuUtils.AngleBetweenVectors(new Vector2(1, 0), touchEvent.GlobalPos - _startSwipe.Value);
                    if (angle < 45 || angle > 135) // Horizontal
                    {
                        DoSwipe(touchEvent.GlobalPos);
                    }
                    else
                    {
                        _startSwipe = null;
                    }
                }

                UpdateSlotHighlights(touchEvent.GlobalPos);

                // A new anchor is set only after the swipe step above, so the first move inside
                // the zone just records the start point.
                if (_startSwipe == null && _swipeZone.ContainsPoint(Parent.GlobalToLocal(touchEvent.GlobalPos)))
                {
                    _startSwipe = touchEvent.GlobalPos;
                }
            }
            else
            {
                _startSwipe = null;
            }
        }

        /// <summary>
        /// Gives hover feedback to slots under the point. Only non-interactable heap slots (tested
        /// on their background) and the queue's non-interactable main slot are checked, plus queued
        /// slots showing neither the empty nor the token sprite (tested on their Disabled sprite).
        /// </summary>
        private void UpdateSlotHighlights(Vector2 globalPos)
        {
            if (_heap != null)
            {
                foreach (ParallelSlot slot in _heap.Heap.Children)
                {
                    if (!slot.interactable)
                    {
                        if (slot.BackgroundSprite.WorldBounds.ContainsPoint(slot.GlobalToLocal(globalPos)))
                        {
                            slot.HoverStart();
                        }
                        else
                        {
                            slot.HoverEnd();
                        }
                    }
                }
            }

            if (_queue != null)
            {
                if (!_queue.MainSlot.interactable)
                {
                    if (_queue.MainSlot.BackgroundSprite.WorldBounds.ContainsPoint(_queue.MainSlot.GlobalToLocal(globalPos)))
                    {
                        _queue.MainSlot.HoverStart();
                    }
                    else
                    {
                        _queue.MainSlot.HoverEnd();
                    }
                }

                foreach (QueuedSlot slot in _queue.Queue.Children)
                {
                    if (!slot.interactable && !slot.EmptySprite.Visible && !slot.TokenSprite.Visible)
                    {
                        if (slot.Disabled.WorldBounds.ContainsPoint(slot.GlobalToLocal(globalPos)))
                        {
                            slot.HoverStart();
                        }
                        else
                        {
                            slot.HoverEnd();
                        }
                    }
                }
            }
        }

        private void UpdateBuildingHighlight()
        {
            // Zone 0 is the wheel zone. When the dragged icon's centre is inside it, the wheel is
            // highlighted and the building gets the drag-over visual filter; otherwise both are
            // cleared. It is only called while _currentRecipe is set.
            if (_dropZones.Count > 0 && _building != null)
            {
                Vector2 recipePos = _currentRecipe.IconCenterPos();
                if (_dropZones[0].rect.ContainsPoint(recipePos))
                {
                    _wheel?.Highlight();
                    _building.GetVisualStateOwner().SetVisualFilter(VisualStateOwnerComponent.VisualFilter.RecipeDragOver);
                }
                else
                {
                    _wheel?.UnHighlight();
                    _building.GetVisualStateOwner().ResetVisualFilter(VisualStateOwnerComponent.VisualFilter.RecipeDragOver);
                }
            }
        }

        /// <summary>
        /// Shared close handler, used by the blocker tap and by the tutorial close event.
        /// </summary>
        protected void OnClose(object sender, TouchEventArgs args)
        {
            CloseWindow();
        }


        private void CloseWindow()
        {
            MenuStack?.Pop();
        }

        /// <summary>
        /// Turns swipe length into whole drops. Example: with _minDistanceForDrop 100 and a
        /// 250-unit swipe, slotsSwiped is 2. TryDoAction runs at the anchor, the anchor moves 100
        /// along the swipe, and TryDoAction runs at the new anchor before it moves again. The
        /// leftover 50 stays between the final anchor and the touch, for the next move to use.
        /// </summary>
        private void DoSwipe(Vector2 currentPos)
        {
            Vector2 swipeVector = currentPos - _startSwipe.Value;
            Vector2 swipeDirection = swipeVector.GetNormalized();

            float swipeLength = swipeVector.Length;
            int slotsSwiped = (int)(swipeLength / _minDistanceForDrop);

            for (int i = 0; i < slotsSwiped; ++i)
            {
                TryDoAction(_startSwipe.Value);
                swipeLength -= _minDistanceForDrop;
                _startSwipe = _startSwipe + swipeDirection * _minDistanceForDrop;

            }
        }

        /// <summary>
        /// Android tap-to-execute path. It needs at least a production zone besides the wheel zone.
        /// It holds the recipe briefly and drops it at the centre of zone 1, converted to global
        /// coordinates, then releases it.
        /// </summary>
        private void TryExecuteRecipe(RecipeIcon recipe)
        {
            if (recipe == null || _dropZones.Count <= 1)
            {
                return;
            }

            _currentRecipe = recipe;
            TryDoAction(LocalToGlobal(_dropZones[1].rect.Center));
            ReleaseRecipe();
        }

        /// <summary>
        /// Resolves a drop in a fixed order. First, with production zones present, an icon centred
        /// on the wheel zone runs the action with that zone's index and stops. Mines accept only
        /// the wheel zone. Other buildings test heap or queue slots, then empty queued slots, and
        /// finally may show the queue-full text.
        /// </summary>
        private void TryDoAction(Vector2 point)
        {
            if (!(_currentRecipe != null && _building != null)) return; 
            if (_dropZones == null) return;


            if (_dropZones.Count > 1)
            {
                if (_dropZones[0].rect.ContainsPoint(_currentRecipe.IconCenterPos()))
                {
                    _hudTracker?.CustomEvent("StartProduction", "", HUDTrackerComponent.MenuEventType.SubScreenOpen);
                    _wheel?.BounceDashedCircle();
                    _building.DoAction(_currentRecipe.data, _dropZones[0].index);

                    if (_closeMenuOnAction)
                        CloseWindow();

                    return;
                }
            }

            if (_building.Data.Type == Building.EType.MINE)
            {
                if (_dropZones.Count > 0)
                {
                    if (_dropZones[0].rect.ContainsPoint(_currentRecipe.IconCenterPos()))
                    {
                        _hudTracker?.CustomEvent("StartProduction", "", HUDTrackerComponent.MenuEventType.SubScreenOpen);
                        _wheel?.BounceDashedCircle();
                        _building.DoAction(_currentRecipe.data, _dropZones[0].index);

                        if (_closeMenuOnAction)
                            CloseWindow();
                    }
                    else
                    {
                        return;
                    }
                }
            }

            else
            {
                // Candidate slots are the non-interactable ParallelSlot children of the heap
                // container for parallel buildings, or of the queue control otherwise. A slot is
                // hit when its background contains the point.
                List<DisplayObject> slots = IsParallel(_building) ? _heap.Heap.Children.Where(x => x is ParallelSlot ps && !ps.interactable).ToList() : _queue.Children.Where(x => x is ParallelSlot ps && !ps.interactable).ToList();
                if (slots.Count() != 0)
                {
                    for (int i = 0; i < slots.Count(); ++i)
                    {
                        if ((slots[i] as ParallelSlot).BackgroundSprite.WorldBounds.ContainsPoint(slots[i].GlobalToLocal(point)))
                        {
                            if (_drawDropZone)
                            {
                                DrawDropZone();
                            }

                            _hudTracker?.CustomEvent("StartProduction", "", HUDTrackerComponent.MenuEventType.SubScreenOpen);
                            // The slot index passed is the hit slot's position among all heap
                            // children when a heap exists, otherwise 0.
                            _building.DoAction(_currentRecipe.data, _heap != null ? _heap.Heap.GetChildIndex(slots[i]) : 0);
                            if (_closeMenuOnAction)
                                CloseWindow();
                            break;
                        }
                    }
                }

                if (_queue != null)
                {
                    List<DisplayObject> queueSlots = _queue.Queue.Children.Where(x => x is QueuedSlot && (x as QueuedSlot).IsEmpty).ToList();
                    for (int i = 0; i < queueSlots.Count(); ++i)
                    {
                        // A drop on an empty queued slot always passes slot index 1 to DoAction.
                        if ((queueSlots[i] as QueuedSlot).Released.WorldBounds.ContainsPoint(queueSlots[i].GlobalToLocal(point)))
                        {
                            _hudTracker?.CustomEvent("StartProduction", "", HUDTrackerComponent.MenuEventType.SubScreenOpen);
                            _building.DoAction(_currentRecipe.data, 1);

                            if (_closeMenuOnAction)
                                CloseWindow();
                            break;
                        }
                    }
                }

                // A single zone means only the wheel zone was added, as when a production building
                // has no free slot. A drop inside a 400 square centred on the wheel then shows the
                // queue-full message at mid-screen height. Example: wheel at (700, 200), 600 by
                // 600 → area (800, 300, 400, 400).
                if (_dropZones.Count == 1)
                {
                    float clickableSize = 400;
                    Rectangle clickableArea = new Rectangle(_wheel.X + (_wheel.AnchorBounds.Width - clickableSize) / 2, _wheel.Y + (_wheel.AnchorBounds.Height - clickableSize) / 2, clickableSize, clickableSize);
                    if (clickableArea.ContainsPoint(point))
                    {
                        Root.FloatingText.SendQueueFullText("menu.production_queue_full".LocString(), base.Stage.GlobalViewport.Height / 2);

                    }
                }
            }
        }

        /// <summary>
        /// Production buildings refresh the queue, heap, wheel actions, drop zones and timer ad
        /// button. Mines refresh only the ingredient ad button.
        /// </summary>
        private void Refresh()
        {
            if (_building is ProductionComponent prodUnit)
            {
                _queue?.Refresh(prodUnit, _interactions);
                _heap?.Refresh(prodUnit, _interactions);
                if (_wheel != null)
                {
                    _wheel.Refresh(_building.GetActions().ToList());
                    RefreshDropZones();
                }
                RefreshWatchAdsButton(prodUnit);
            }
            else if (_building.Data.Type == Building.EType.MINE)
            {
                RefreshWatchAdsButtonObstruction();
            }
        }

        private void FindProject(string projectId)
        {
        }

        /// <summary>
        /// Sets up a menu parameter with the car project and makes the main camera main. The iso
        /// camera selects the building whose Data.Id is "menu_collections". Root is read before
        /// CloseWindow, and the car center menu is pushed on its stack after this menu is popped.
        /// </summary>
        private void GotoCarCenter(string carProject)
        {
            MenuParams parameters = new MenuParams();
            parameters.carProjectId = carProject;

            Stage.World.Root.FindComponent<CameraComponent>(MenuUtils.MainCameraPath).Main = true;

            IsoCameraBehavior _cameraBehaviour = ((Component)Stage.World.MainCamera).GameObject.GetComponent<IsoCameraBehavior>();
            parameters.building = Stage.World.GetMap().GetBuildings().FirstOrDefault(b => b.Data.Id == "menu_collections");
            _cameraBehaviour.SelectInteractable(parameters.building, true);
            RootManager menuManager = Root;
            CloseWindow();
            menuManager.MenuStack.Push(typeof(CarCenterMenu), parameters);
        }

        /// <summary>
        /// For a production building, walks siblings through getNext until it finds a
        /// ProductionComponent with no pending pickups or comes back to the start. Coming back
        /// returns the first neighbour rather than the start. Example in a ring A→B→C→A from A: if
        /// B has pickups and C has none, C is returned; if both have pickups, B is returned. Other
        /// buildings just get the immediate neighbour.
        /// </summary>
        private BuildingComponent FindSibling(BuildingComponent refBuilding, Func<BuildingComponent, BuildingComponent> getNext)
        {
            BuildingComponent nextBuilding;
            nextBuilding = getNext.Invoke(refBuilding);
            var originalBuilding = nextBuilding;
            if (refBuilding is ProductionComponent)
            {
                while (nextBuilding != refBuilding)
                {
                    if (nextBuilding is ProductionComponent prodNextBuilding && prodNextBuilding.PickupQueueCount == 0)
                    {
                        return nextBuilding;
                    }

                    nextBuilding = getNext.Invoke(nextBuilding);
                }
            }

            return originalBuilding;
        }

        #region Layout

        /// <summary>
        /// Creates the wheel with the building's actions and centres it on the stage unless it is
        /// View3d. Example: stage width 1920 and wheel width 600 give X 660. Then come sibling
        /// navigation, the heap or queue, camera centring and finally the drop zones, which read
        /// the positions set up before them.
        /// </summary>
        private void CreateInstanceSelector(Rectangle stageBounds, ContainerControl parent)
        {
            _wheel = Create<RecipeWheel>();
            _wheel.SetContent(Stage, _building.GetActions().ToList(), _interactions, _inventoryBridge, Stage.World.GetPlayerProgression(), _building.GameObject, GetWheelStyle(_building));
            if (_wheel.WheelStyle != RecipeWheel.Style.View3d)
            {
                _wheel.X = stageBounds.X + stageBounds.Width / 2 - _wheel.Bounds.Width / 2;
                _wheel.Y = stageBounds.Y + (stageBounds.Height - _wheel.AnchorBounds.Height) / 2;
            }


            _wheel.onGrabRecipe += GrabRecipe;
            // Tap-to-execute is wired only on Android, where OnRemoved unwires it the same way.
            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
            {
                _wheel.onExecuteRecipe += TryExecuteRecipe;
            }

            _wheel.onFindProject += FindProject;
            _wheel.onSelectRecipe += SelectRecipe;
            parent.AddChild(_wheel);

            // buildings anchoring logic below
            if (IsProduction(_building))
            {
                ProductionComponent pc = _building as ProductionComponent;
                if (GetWheelStyle(_building) != RecipeWheel.Style.View3d)
                {
                    _nextBuilding = FindSibling(_building, b => b.GetNextSibling());
                    _prevBuilding = FindSibling(_building, b => b.GetPreviousSibling());

                    // Both neighbours equal to the building means no other candidate was found.
                    // The buttons are then dimmed to 0.16 and their handlers removed.
                    bool hasOnlyParentAsNextOrPrevious = _nextBuilding == _building && _prevBuilding == _building;

                    BuildingName.Text = _building.Data.Name;

                    if (!hasOnlyParentAsNextOrPrevious)
                    {
                        _nextButton.Alpha = 1;
                        _previousButton.Alpha = 1;
                        // Removing before adding keeps one handler each when CreateSelector
                        // runs again from OnUpgrade.
                        _nextButton.onClick -= NextBuilding;
                        _previousButton.onClick -= PrevBuilding;
                        _nextButton.onClick += NextBuilding;
                        _previousButton.onClick += PrevBuilding;
                    }
                    else
                    {
                        _nextButton.Alpha = 0.16f;
                        _previousButton.Alpha = 0.16f;
                        _nextButton.onClick -= NextBuilding;
                        _previousButton.onClick -= PrevBuilding;
                    }

                    (BuildingName.Parent as ContainerControl)?.UpdateLayout();
                }

                if (IsParallel(_building))
                {
                    // The heap is as wide as the stage for a car center and 1190 otherwise, 208
                    // tall, bottom-anchored with 48 bottom padding and centred horizontally. A
                    // 10-unit swipe step gives one drop per small movement across the narrow
                    // slots.
                    _heap = new ProductionHeap(_building.Data.Type == Building.EType.CAR_CENTER ? stageBounds.Width : 1190.0f, 208, pc, _interactions, (_building.Data.Type == Building.EType.CAR_CENTER));
                    _heap.VAnchor = VerticalAnchor.Bottom;
                    _heap.Padding = new Borders(0, 0, 48, 0);
                    parent.AddChild(_heap);
                    _heap.X = stageBounds.X + stageBounds.Width / 2 - _heap.AnchorBounds.Width / 2;
                    _minDistanceForDrop = 10;
                    _swipeZone = new Rectangle(_heap.X, _heap.Y, _heap.AnchorBounds.Width, _heap.AnchorBounds.Height);
                }
                else
                {
                    // The queue is 1710 wide and 180 tall, centred by its FullWidth and shifted
                    // 100 right. Example: stage 1920 with FullWidth 1710 → X = 960 - 855 + 100 =
                    // 205. Each swipe drop needs 100 units.
                    _queue = new ProductionQueue(1710.0f, 180, pc, _interactions);
                    _queue.VAnchor = VerticalAnchor.Bottom;
                    parent.AddChild(_queue);
                    _queue.X = stageBounds.X + stageBounds.Width * .5f - _queue.FullWidth * .5f + 100;
                    _minDistanceForDrop = 100;
                    _swipeZone = new Rectangle(_queue.X, _queue.Y, _queue.AnchorBounds.Width, _queue.AnchorBounds.Height);
                    _queue.Refresh(pc, _interactions);
                }
            }
            else
            {
                // Non-production buildings close the menu after a successful drop.
                _closeMenuOnAction = true;
            }

            IsoCameraBehavior _cameraBehaviour2 = ((Component)Stage.World.MainCamera).GameObject.GetComponent<IsoCameraBehavior>();
            // Except in RecipeSelector3d, the camera centres the building at the screen point from
            // WheelScreenPos.
            if (_cameraBehaviour2 != null && GetType() != typeof(RecipeSelector3d))
            {
                _cameraBehaviour2.CenterObjectAt(_building.GameObject, WheelScreenPos(stageBounds));
            }

            if (_drawDropZone)
            {
                _visualDropZone = new Ixtarex.Engine.UI.Flash.Display.Sprite();
                _visualDropZone.MouseChildren = _visualDropZone.MouseEnabled = false;
                ContentContainer.AddChild(_visualDropZone);
            }

            // Runs last because the zones are computed from the wheel, heap and queue positions
            // set above.
            RefreshDropZones();
        }

        /// <summary>
        /// An upgrade that leaves WorkQueueCapacity unchanged only refreshes. A changed capacity is
        /// recorded and the whole selector is rebuilt, so the slot widgets match. Example: capacity
        /// 3 → 4 triggers CreateSelector.
        /// </summary>
        private void OnUpgrade(BuildingComponent building)
        {
            ProductionComponent prod = building as ProductionComponent;
            if (_prodQueueLength == prod.WorkQueueCapacity)
            {
                Refresh();
            }
            else
            {
                _prodQueueLength = prod.WorkQueueCapacity;
                CreateSelector(building);
            }
        }

        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);
            Rectangle rootBounds = Parent.GlobalToLocal(Stage.GlobalViewport);
        }

        /// <summary>
        /// Rebuilds the whole content. It clears the old queue and heap, empties ContentContainer,
        /// adds a 0.05-alpha blocker over the safe area whose tap closes the menu, and creates the
        /// instance and global view containers sized to the viewport. It also sets up the ad button
        /// for the building type, creates the instance selector and lays it out.
        /// </summary>
        protected virtual void CreateSelector(BuildingComponent building)
        {
            _queue?.Clear();
            _heap?.Clear();
            ContentContainer.RemoveAllChildren();

            // Blocks every screen touches except for the building case.
            Rectangle rootBounds = Parent.GlobalToLocal(Stage.GlobalViewport);
            _blocker = new RectangleSprite(LocalViewport, Color32.FromARGB(0xFF000000), Color32.FromARGB(0xFF000000), 1.0f, -1, -1)
            {
                AnchorReference = AnchorReference.SafeArea,
                VAnchor = VerticalAnchor.Stretch,
                HAnchor = HorizontalAnchor.Stretch,
                Alpha = 0.05f
            };

            _blocker.TouchTap += OnClose;
            ContentContainer.AddChild(_blocker);

            _instanceViewCtrl = new ContainerControl();
            _instanceViewCtrl.AnchorBounds = rootBounds;
            _instanceViewCtrl.Visible = true;
            ContentContainer.AddChild(_instanceViewCtrl);

            _globalViewCtrl = new ContainerControl();
            _globalViewCtrl.AnchorBounds = rootBounds;
            _globalViewCtrl.Visible = false;
            ContentContainer.AddChild(_globalViewCtrl);

            // The button starts hidden; the refresh calls below decide whether it shows.
            WatchAdsButton.Visible = false;

            if (building is ProductionComponent productionComponent)
            {
                // Removing before adding keeps a single handler on the ad button across rebuilds.
                WatchAdsButton.onClick -= OnWatchAds;
                WatchAdsButton.onClick += OnWatchAds;
                WatchAdsButton.Label.Text = "menu.WATCH_AN_AD".LocString();
                // The reduction text is formatted with 30 as its argument.
                ReduceTimeText.Text = "menu.REDUCE_TIMER_BY".LocString(30);
                RefreshWatchAdsButton(productionComponent);
                WatchAdsButton.StartFocusAnimation(true);
            }
            else if (building.Data.Type == Building.EType.MINE)
            {
                WatchAdsButton.onClick -= OnWatchAds;
                WatchAdsButton.onClick += OnWatchAds;
                WatchAdsButton.Label.Text = "menu.WATCH_AN_AD".LocString();
                ReduceTimeText.Text = "menu.MENU_ADSCLEARING".LocString();
                RefreshWatchAdsButtonObstruction();
                WatchAdsButton.StartFocusAnimation(true);
            }

            CreateInstanceSelector(rootBounds, _instanceViewCtrl);
            UpdateLayout();
            // These run after UpdateLayout, so they use the laid-out Y of the heap or queue and
            // widen the swipe zone to the full stage width (148 tall for a queue).
            if (IsParallel(_building))
            {
                _swipeZone = new Rectangle(0, _heap.Y, Stage.Width, _heap.AnchorBounds.Height);
            }
            if (_queue != null)
            {
                _swipeZone = new Rectangle(0, _queue.Y, Stage.Width, 148);
            }
        }

        /// <summary>
        /// Shows the timer ad only when some work slot has a timer (FirstIndexTimeNotNull not -1),
        /// and either the ad is available with the player's level at least WatchAdsLevel, or the
        /// debug toggle is set. Example: ad available but level 5 against WatchAdsLevel 8 with
        /// debug off → hidden. A null production unit counts as no timer.
        /// </summary>
        private void RefreshWatchAdsButton(ProductionComponent productionUnit)
        {
            if (WatchAdsButton != null && Stage != null)
            {
                bool any = (productionUnit?.FirstIndexTimeNotNull() ?? -1) != -1;
                if (_gameAdsComponent != null)
                {
                    bool enabled = _gameAdsComponent.AdAvailable(GameAdsComponent.AdUse.ReduceTimerRecipe);
                    bool levelReached = (GameDll.World.GetPlayerProfile()?.Level ?? 0) >= _gameAdsComponent.WatchAdsLevel;
                    WatchAdsButton.Visible = (enabled && levelReached || MenuUtils.s_dbgToggleShowAdsButton) && any;
                    WatchAdsButton.StartFocusAnimation(WatchAdsButton.Visible);
                }
                else
                {
                    WatchAdsButton.Visible = false;
                }
            }
        }
        /// <summary>
        /// Checks each action for a CurrentQuantity below RequestedQuantity, keeping such an
        /// action's id for the ad reward. Visibility then follows the same availability, level and
        /// debug test as the timer button, with ToolIngredients. With no actions or no ad
        /// component, the button is hidden.
        /// </summary>
        private void RefreshWatchAdsButtonObstruction()
        {
            if (WatchAdsButton != null && Stage != null)
            {
                bool any = false;
                List<IAction> actions;
                actions = _building.GetActions().ToList();

                if (actions.Count() > 0)
                {
                    for (int i = 0; i < actions.Count(); i++)
                    {
                        any = actions[i].CurrentQuantity < actions[i].RequestedQuantity;
                        if (any)
                        {
                            _recipeReqId = actions[i].Id;
                        }
                    }

                    if (_gameAdsComponent != null)
                    {
                        bool enabled = _gameAdsComponent.AdAvailable(GameAdsComponent.AdUse.ToolIngredients);
                        bool levelReached = (GameDll.World.GetPlayerProfile()?.Level ?? 0) >= _gameAdsComponent.WatchAdsLevel;
                        WatchAdsButton.Visible = (enabled && levelReached || MenuUtils.s_dbgToggleShowAdsButton) && any;
                        WatchAdsButton.StartFocusAnimation(WatchAdsButton.Visible);
                        return;
                    }
                }

                WatchAdsButton.Visible = false;
            }
        }

        /// <summary>
        /// Returns a fixed fraction of the screen render target, 50% across and 52% down. Example:
        /// 1920 by 1080 → (960, 561.6).
        /// </summary>
        private Vector2 WheelScreenPos(Rectangle stageBounds)
        {
            Vector2 centreScreen = new Vector2(stageBounds.Width / 2.0f, stageBounds.Height / 2.0f);
            Vector2 localPos = Stage.GlobalToLocal(centreScreen);
            Vector2 ratio = new Vector2(0.5f, 0.52f);

            Vector2 screenSize = new Vector2(RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height);

            return ratio * screenSize;
        }

        #endregion

        #region Global Layout
        /// <summary>
        /// Only CommonComponent buildings can switch. Instance and global views swap visibility,
        /// and the background follows the instance view.
        /// </summary>
        private void ToggleView()
        {
            if (IsIndustrial(_building))
            {
                _instanceViewCtrl.Visible = !_instanceViewCtrl.Visible;
                _globalViewCtrl.Visible = !_globalViewCtrl.Visible;
                BackgroundSprite.Visible = _instanceViewCtrl.Visible;
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds zones from scratch and needs _wheel to exist. Zone 0 is a 400 square centred on
        /// the wheel. For View3d it is an 800 square starting 100 left of the wheel and centred
        /// vertically. With no free slots it stops there, leaving one zone.
        /// </summary>
        private void RefreshDropZones()
        {
            _dropZones.Clear();
            float squareSize = 400;

            // Wheel drop zone
            if (_wheel.WheelStyle == RecipeWheel.Style.View3d)
            {
                squareSize = 800;
                _dropZones.Add(new DropZone(new Rectangle(_wheel.X - 100, _wheel.Y + (_wheel.AnchorBounds.Height - squareSize) / 2, squareSize, squareSize)));
            }
            else
            {
                _dropZones.Add(new DropZone(new Rectangle(_wheel.X + (_wheel.AnchorBounds.Width - squareSize) / 2, _wheel.Y + (_wheel.AnchorBounds.Height - squareSize) / 2, squareSize, squareSize)));
            }

            // Production drop zone
            if (AvailableSlotCount(_building) == 0)
            {
                return;

            }

            if (IsProduction(_building))
            {
                ProductionComponent productionUnit = _building as ProductionComponent;
                if (IsParallel(_building))
                {
                    List<int> availaibleSlots = AvailableSlots(productionUnit);
                    foreach (int slot in availaibleSlots)
                    {
                        // One zone per free heap slot. Example: heap X 100, HSpacing 20, slotWidth
                        // 200, slot 2 → x = 100 - 20 + 2 × 220 = 520, spanning the heap's height.
                        _dropZones.Add(new DropZone(new Rectangle(_heap.X - _heap.HeapLayout.HSpacing + slot * (_heap.slotWidth + _heap.HeapLayout.HSpacing), _heap.Y, _heap.slotWidth, _heap.AnchorBounds.Height), slot));
                    }

                    _swipeZone = new Rectangle(0, _heap.Y, Stage.Width, _heap.AnchorBounds.Height);
                }
                else
                {
                    // A sequential queue gets one zone covering the whole queue, with index -1.
                    _dropZones.Add(new DropZone(new Rectangle(_queue.X, _queue.Y, _queue.AnchorBounds.Width, _queue.AnchorBounds.Height)));
                }
            }

            if (_drawDropZone)
            {
                DrawDropZone();
            }
        }

        /// <summary>
        /// Redraws every drop zone as a filled rectangle on a half-transparent overlay, clearing
        /// the previous drawing first.
        /// </summary>
        private void DrawDropZone()
        {
            _visualDropZone.Graphics.Clear();
            _visualDropZone.Graphics.LineStyle(Color32.Black, 0);
            _visualDropZone.Graphics.BeginFill(0);
            for (int i = 0; i < _dropZones.Count; ++i)
            {
                _visualDropZone.Graphics.DrawRect(_dropZones[i].rect);
            }

            _visualDropZone.Graphics.EndFill();
            _visualDropZone.Alpha = 0.5f;
        }

        /// <summary>
        /// Indices of empty entries in the work queue, only for parallel buildings; any other
        /// building gets an empty list. Example: queue [A, null, B, null] → [1, 3].
        /// </summary>
        private List<int> AvailableSlots(ProductionComponent productionUnit)
        {
            List<int> availaibleSlots = new List<int>();
            if (IsParallel(productionUnit))
            {
                List<Token> productionSlots = productionUnit.WorkQueue.ToList();
                for (int i = 0; i < productionSlots.Count; ++i)
                {
                    if (productionSlots[i] == null)
                    {
                        availaibleSlots.Add(i);
                    }
                }
            }

            return availaibleSlots;
        }

        /// <summary>
        /// Capacity minus occupied entries. Example: capacity 4 and queue [A, null, B] → 4 - 2 = 2.
        /// Non-production buildings always count as one free slot.
        /// </summary>
        private static int AvailableSlotCount(BuildingComponent building)
        {
            if (building is ProductionComponent prodBuilding)
            {
                int occupied = prodBuilding.WorkQueue.Where(o => o != null).ToList().Count;
                return prodBuilding.WorkQueueCapacity - occupied;
            }

            return 1;
        }

        private static bool IsIndustrial(BuildingComponent building)
        {
            return building is CommonComponent;
        }

        private static bool IsProduction(BuildingComponent building)
        {
            return building is ProductionComponent;
        }

        private static bool IsParallel(BuildingComponent building)
        {
            return (building as ProductionComponent)?.IsParallel ?? false;
        }

        /// <summary>
        /// Picks the wheel layout in order. Menu type "assembly_units" gives View3d. Missing data,
        /// a car center or a non-production building gives SingleItem. Every other building,
        /// casinos included, gives Curved.
        /// </summary>
        private static RecipeWheel.Style GetWheelStyle(BuildingComponent building)
        {
            if (building.Data != null && building.Data.MenuTypeID == "assembly_units")
                return RecipeWheel.Style.View3d;

            if (building.Data == null || building.Data.Type == Building.EType.CAR_CENTER || !IsProduction(building))
                return RecipeWheel.Style.SingleItem;

            if (building.Data.Type == Building.EType.CASINO)
                return RecipeWheel.Style.Curved;

            return RecipeWheel.Style.Curved;
        }

        /**********************************************************
        *
        * Creates the name panel for the buildings. 
        *
        **********************************************************/
        private Control CreateBuildingNamePanel(float width, float height, string name, string img, BuildingComponent nextBuilding, BuildingComponent previousBuilding, Ixtarex.Engine.UI.Flash.Display.Stage stage, bool noNextOrPrevious)
        {
            // The background art depends on navigation: the plain currency panel when there is
            // none, otherwise the navigation panel with 150-wide near-invisible buttons at its
            // right edge (next) and at x 0 (previous). This replaces the _nextButton and
            // _previousButton references.
            ContainerControl panel = new ContainerControl();
            panel.AnchorBounds = new Rectangle(0, 0, width, height);
            float buttonWidth = 150;

            NineSliceSprite panelBack;
            if (noNextOrPrevious)
            {
                panelBack = new NineSliceSprite("Menus/assets/png/" + Assets.Hud.bg_currency_keys, width, height, 0, 20, 0, 25);
            }
            else
            {
                panelBack = new NineSliceSprite("Menus/assets/png/" + Assets.wheelmenu.btn_building_next, width, height, 0, 102, 0, 102);
            }

            panel.AddChild(panelBack);

            if (!noNextOrPrevious)
            {
                _nextButton = CreateNextBuildingButton(buttonWidth, height);
                _nextButton.X = panelBack.X + panelBack.Width - _nextButton.Width;
                panel.AddChild(_nextButton);
                _previousButton = CreateNextBuildingButton(buttonWidth, height);
                panel.AddChild(_previousButton);
            }

            Textfield buildingName = new Textfield();
            buildingName.Width = panelBack.Width;
            buildingName.Height = height;
            buildingName.FontSize = 45;
            buildingName.FontName = "Raleway_SemiBoldItalic";
            buildingName.TextColor = 0xB7D4FF;
            buildingName.AntiSpillType = AntiSpillType.None;
            buildingName.Align = TextFormatAlign.CENTER;
            buildingName.VAlign = TextFormatVAlign.BOTTOM;
            // The name is drawn upper-cased for the current locale.
            buildingName.Text = name.ToLocalUpper();
            buildingName.MouseEnabled = false;
            panel.AddChild(buildingName);

            // Navigation starts disabled and the timer is reset, so Advance re-enables the buttons
            // after 0.5 s.
            EnableNavigation(false);
            _currentTime = 0;
            return panel;
        }

        /// <summary>
        /// Null-safe because the buttons may not exist for every building type.
        /// </summary>
        private void EnableNavigation(bool enabled)
        {
            if (_nextButton != null) _nextButton.interactable = enabled;
            if (_previousButton != null) _previousButton.interactable = enabled;
        }

        //Redirecting
        private void NextBuilding()
        {
            // Only redirects when a different sibling was found. Stage is read before CloseWindow
            // and handed to Redirector, which opens the sibling's own menu by its MenuID.
            if (_nextBuilding != _building)
            {
                Stage stage = Stage;
                CloseWindow();
                Redirector.Redirect(_nextBuilding.Data.MenuID, _nextBuilding, stage);
                _currentTime = 0;
            }
        }

        private void PrevBuilding()
        {
            // Same flow as NextBuilding, going to the previous sibling instead.
            if (_prevBuilding != _building)
            {
                Stage stage = Stage;
                CloseWindow();
                Redirector.Redirect(_prevBuilding.Data.MenuID, _prevBuilding, stage);
                _currentTime = 0;
            }
        }

        /**********************************************************
        *
        * Creates the next button for the buildings. 
        *
        **********************************************************/
        private FancyButton CreateNextBuildingButton(float width, float height)
        {
            // A nearly fully transparent rectangle serves as all three button states, so the
            // button keeps its size while only the panel art shows.
            RectangleSprite nextSprite = new RectangleSprite(new Rectangle(0, 0, width, height), Color32.Black, Color32.Black, 1.0f, -1, -1);
            nextSprite.Alpha = 0.00001f;
            return new FancyButton(nextSprite.Width, nextSprite.Height, nextSprite, nextSprite, nextSprite, 0);
        }

        private AFancyButton CreateSimpleButton(float width, float height)
        {
            // Same near-invisible construction, used for the tappable area over each global-view
            // slot background.
            RectangleSprite nextSprite = new RectangleSprite(new Rectangle(0, 0, width, height), Color32.Black, Color32.Black, 1.0f, -1, -1) { Alpha = 0.00001f };

            return new AFancyButton(nextSprite.Width, nextSprite.Height, nextSprite, nextSprite, nextSprite);
        }
    }
}
