/*
 * Shows a horizontally scrolling list of race track pieces, split into tabs by sub-menu type, and
 * lets the player drag a piece out of the list to preview placing it. SetContent creates the
 * scrolling list and the tabs on its first call, selects the first tab and rebuilds the data.
 * Refresh fills _trackList from the inventory bridge, and ApplyFilter narrows it to the selected
 * tab and sets the list's item count; the list then asks OnTrackPieceData to fill each view. The
 * same rebuild runs on inventory token changes and on leaving edit mode, through handlers hooked
 * while on stage. A touch on a piece arms OnTouchMove, which fires onItemPreview once the drag is
 * long enough and at a large enough angle.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using System.Collections.Generic;
using System.Linq;
using Game.Components.Gameplay;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Utils.Extensions;
using UserInterface.Bridges.Inventory;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Utilities;
using static UserInterface.Utilities.ShopUtils;
using Game.Utils;

namespace UserInterface.Menus.GroundPainting.Components
{
    [UIAsset("Menus/UITemplates/edit_mode/track_mode.ui")]
    [UIDesigner]
    public class RaceTrackList : ContainerControl
    {
        public delegate void OnItemPreview(RaceTrackPieceView raceTrackPiece, Vector2 pos);

        /// <summary>
        /// Called with the touched piece and the current stage position once a drag qualifies as a
        /// grab; if it is null, the grab only stops move tracking.
        /// </summary>
        public OnItemPreview onItemPreview;

        public NineSliceSprite Bg
        {
            get { return bg; }
        }

        /// <summary>
        /// Compared with the value MenuUtils.AngleBetweenVectors returns for (0,1) and the drag
        /// vector; a drag is grabbed only at or above it.
        /// </summary>
        public float MinAngleForGrab { get; set; } = 125f;

        ContainerControl _tabContainer;
        RaceTrackTabButton _selectedButton;
        List<RaceTrackTabButton> _buttonList;
        List<ShopItemReport> _trackList;
        List<ShopItemReport> _filteredTrackList;
        ScrollingList _trackPieceListView;
        RaceTrackPieceView _currentTrackPiece;
        Vector2 _startTouch;
        /// <summary>
        /// Minimum drag length in stage units before the angle is tested; CreateTabs also subtracts
        /// it from the background width when sizing the tabs.
        /// </summary>
        const float _minDistanceForGrab = 40;

        NineSliceSprite bg;
        NineSliceSprite top;
        ImageSprite arrow_left;
        ImageSprite arrow_right;


        public RaceTrackList()
        {
            // Subscriptions follow stage attachment because both handlers reach their services
            // through Stage.World.
            AddedToStage += AddListener;
            RemovedFromStage += RemoveListener;

        }

        void RemoveListener(object sender, System.EventArgs e)
        {
            // Without a stage there is no World to look the services up in, so the method returns
            // at once.
            if (base.Stage == null)
                return;

            LayoutManagement layout = base.Stage.World.GetLayoutManagement();
            InventoryComponent inventory = base.Stage.World.GetInventory();

            if (inventory != null)
                inventory.OnTokenChanged -= OnInventoryChange;

            if (layout != null)
                layout.OnExitEditMode -= OnExit;
        }

        /// <summary>
        /// Any token change, whatever its quantities or reason, rebuilds the whole list through
        /// SetContent, which also resets the selection to the first tab.
        /// </summary>
        void OnInventoryChange(Token token, int oldQuantity, int newQuantity, InventoryComponent.OperationContext.EReason reason)
        {
            SetContent();
        }

        void OnExit(LayoutManagement.MoveResult result, Building buildingData)
        {
            SetContent();
        }

        void AddListener(object sender, System.EventArgs e)
        {
            LayoutManagement layout = Stage.World.GetLayoutManagement();
            layout.OnExitEditMode += OnExit;

            InventoryComponent inventory = Stage.World.GetInventory();

            if (inventory != null)
            {
                inventory.OnTokenChanged += OnInventoryChange;
            }

        }
        /// <summary>
        /// The list is created before the tabs because CreateTabs places the tab container at the
        /// list's child index. Each call resets the selection and replaces both data lists, so
        /// Refresh and ApplyFilter must not run before the first call.
        /// </summary>
        public void SetContent()
        {
            if (_trackPieceListView == null)
                CreateList();

            if (_tabContainer == null)
                CreateTabs();

            //defaulte first mode
            UnSelectAll();
            // Needs at least one tab, so the racing menu table must have at least one sub-menu
            // type.
            _buttonList.ElementAt(0).Selected = true;
            _selectedButton = _buttonList.ElementAt(0);

            _trackList = new List<ShopItemReport>();
            _filteredTrackList = new List<ShopItemReport>();
            Refresh();
        }

        /// <summary>
        /// Each building path adds exactly one report. With no root bridge or inventory, _trackList
        /// stays empty and the filter leaves the list with no items.
        /// </summary>
        public void Refresh()
        {
            _trackList.Clear();

            var bridge = DisplayObjectUtilities.GetRoot(Stage)?.GetBridge<InventoryBridge>();

            var inventory = bridge?.Inventory;

            if (inventory != null)
            {
                var buildingList = Game.Data.Buildings.Paths.ToList();
                for (int i = 0; i < buildingList.Count; i++)
                {
                    ShopItemReport item = ShopUtils.GetInventoryItemReport(buildingList[i],Stage, inventory);
                    // A building with none owned gets its shop report, which carries the price,
                    // instead of its inventory report.
                    if (item.amountOwned == 0)
                    {
                        item = ShopUtils.GetShopItemReport(buildingList[i], Stage, inventory);
                        _trackList.Add(item);
                    }
                    else
                    {
                        _trackList.Add(item);
                    }
                }
            }

            ApplyFilter();
        }

        void CreateList()
        {
            HorizontalLayout layout = new HorizontalLayout()
            {
                HAnchor = HorizontalAnchor.LEFT,
                VAnchor = VerticalAnchor.TOP
            };

            // The inner bounds leave 150 units of the background width unused, and both bounds
            // exclude the height of the top bar.
            Rectangle innerBounds = new Rectangle(0, 0, Bg.Width - 150, Bg.Height - top.Height);
            Rectangle outerBounds = new Rectangle(0, 0, Bg.Width, Bg.Height - top.Height);
            // The mask ignores mouse input so that touches reach the pieces beneath it.
            SkewedMask mask = new SkewedMask(1236, 250, 45)
            {
                Name = "SkewedMask",
                X = 15,
                MouseChildren = false,
                MouseEnabled = false
            };

            _trackPieceListView = new ScrollingList(typeof(RaceTrackPieceView))
            {
                Layout = layout,
                CreateItemFunction = CreateItem,
                InnerBounds = innerBounds,
                OuterBounds = outerBounds,
                Mask = mask
            };

            _trackPieceListView.X = 80;
            _trackPieceListView.Y = top.Height + 10;

            _trackPieceListView.TouchBegin += OnTouchBegin;
            _trackPieceListView.ItemData += OnTrackPieceData;

            _trackPieceListView.AddChild(mask);
            arrow_left.Visible = false;
            arrow_right.Visible = false;
            // Inserted at the left arrow's index, so the list sits just below that arrow in draw
            // order.
            AddChildAt(_trackPieceListView, GetChildIndex(arrow_left));

            // Touch end is captured for the whole stage, so a drag that ends outside the list
            // still stops move tracking and clears IsAddingTrackPiece.
            base.Stage.CaptureTouchEnd += OnTouchEnd;
        }

        void OnTouchBegin(object sender, TouchEventArgs touchEvent)
        {
            // A drag starts only on a piece view and only while layout management has no selected
            // object; it records the start position that OnTouchMove measures from.
            if (touchEvent.Target is RaceTrackPieceView && base.Stage.World.GetLayoutManagement()?.SelectedObject == null)
            {
                base.Stage.World.GetLayoutManagement().IsAddingTrackPiece = true;
                _startTouch = touchEvent.StagePos;
                _currentTrackPiece = touchEvent.Target as RaceTrackPieceView;
                base.Stage.CaptureTouchMove += OnTouchMove;
            }
        }

        void OnTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            if (base.Stage != null)
            {
                base.Stage.CaptureTouchMove -= OnTouchMove;
                base.Stage.World.GetLayoutManagement().IsAddingTrackPiece = false;
            }
        }

        void OnTouchMove(object sender, TouchEventArgs touchEvent)
        {
            // With the 40-unit threshold, a move of (30, 20) from the start (length about 36) is
            // ignored, while (30, 40) (length 50) goes on to the angle test.
            if (touchEvent.PrimaryTouch && (touchEvent.StagePos - _startTouch).Length >= _minDistanceForGrab)
            {
                double angle = MenuUtils.AngleBetweenVectors(new Vector2(0.0f, 1f), (touchEvent.StagePos - _startTouch));

                if (angle >= MinAngleForGrab)
                {
                    // Unsubscribing before the notification makes the preview fire once per touch.
                    // IsAddingTrackPiece stays true until OnTouchEnd.
                    base.Stage.CaptureTouchMove -= OnTouchMove;
                    Vector2 stagePos = touchEvent.StagePos;
                    if (onItemPreview != null)
                        onItemPreview(_currentTrackPiece, stagePos);
                }
            }
        }

        void OnTrackPieceData(object sender, ListViewItemEventArgs e)
        {
            RaceTrackPieceView pieceView = (e.DisplayItem) as RaceTrackPieceView;
            // ItemIndex indexes the filtered list, whose count ApplyFilter set as the list's
            // ItemCount.
            pieceView.SetContent(_filteredTrackList.ElementAt(e.ItemIndex));
        }

        /// <summary>
        /// Each slot gets a new piece view with no content; OnTrackPieceData fills it later.
        /// </summary>
        DisplayObject CreateItem(int itemIndex, params object[] args)
        {
            return Create<RaceTrackPieceView>();
        }
        void CreateTabs()
        {
            _buttonList = new List<RaceTrackTabButton>();
            _tabContainer = new ContainerControl();
            AddChild(_tabContainer);
            // Re-adding the container at the scrolling list's index places it just below the list
            // in draw order, so CreateList must have run first.
            AddChildAt(_tabContainer, GetChildIndex(_trackPieceListView));
           
            _tabContainer.TouchTap += OnSelectTab;
            _tabContainer.X = 45f;
            _tabContainer.Y = 6f;

            var menu = MenuTypesRacing.Table.ElementAt(0);
            // Example: a background 1040 wide with four sub-menu types gives (1040 - 40) / 4 = 250
            // per tab.
            float buttonWidth = (Bg.Width - _minDistanceForGrab) / menu.SubMenuTypes.Count();
            for (int i = 0; i < menu.SubMenuTypes.Count(); i++)
            {
                RaceTrackTabButton button = Create<RaceTrackTabButton>();
                button.ButtonWidth = buttonWidth;
                button.Text = menu.SubMenuTypes.ElementAt(i).MenuNameID.LocString();
                button.Filter = menu.SubMenuTypes.ElementAt(i).SubMenuTypeID;
                _tabContainer.AddChild(button);
                // Buttons overlap by 43.5 units; if a button's Width is 250, they start at 0,
                // 206.5, 413 and so on.
                button.X = i * (button.Width - 43.5f);
                _buttonList.Add(button);
            }

        }
        /// <summary>
        /// A tap on any button in the container clears the other buttons, selects the tapped one
        /// and applies the filter again.
        /// </summary>
        void OnSelectTab(object sender, TouchEventArgs touchEvent)
        {
            UnSelectAll();
            RaceTrackTabButton selectedMode = touchEvent.Target as RaceTrackTabButton;
            selectedMode.Selected = true;
            _selectedButton = selectedMode;
            ApplyFilter();
        }

        void ApplyFilter()
        {
            // Keeps only pieces whose sub-menu type matches the selected tab and that are flagged
            // ShowInShop; the item count then sets how many views the list fills.
            _filteredTrackList = _trackList.Where(sr => sr.building.SubMenuTypeID == _selectedButton.Filter &&  sr.building.ShowInShop).ToList();
            _trackPieceListView.ItemCount = _filteredTrackList.Count();
        }

        void UnSelectAll()
        {
            for (int i = 0; i < _buttonList.Count(); i++)
            {
                _buttonList.ElementAt(i).Selected = false;
            }
        }

        void InitializeEvents()
        {
        }
    }
}
