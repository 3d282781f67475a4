/*
 * Shows the shop's buildings as a scrolling two-column grid of thumbnails and keeps two kinds of
 * highlight in step with it. SetContent swaps the item list while keeping the scroll position.
 * OnBuildingData fills each thumbnail from _shopItems by index as the list asks for data. Tutorial
 * and redirect highlights are taken off when scrolling starts and put back on the visible items
 * when it stops, and the visible items are registered with MenuInteractions again. A grab on a
 * thumbnail stops the scrolling and is passed on through onGrabBuilding.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Input;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine;
using Ixtarex.Aspects;
using Game.Tutorial;
using Ixtarex.Engine.UI;

namespace UserInterface.Menus.Shop
{
    using static Utilities.ShopUtils;
    using Bridges;
    

    [FastAccess]
    class ShopThumbnailView : Control
    {
        const int _columns = 2;
        const float _itemsHSpacing = 10;
        const float _itemsVSpacing = 10;

        private List<ShopItemReport> _shopItems = new List<ShopItemReport>();
        private ScrollingList _listView;
        private MenuInteractions _interactions;
        /// <summary>
        /// The building Id marked by GoToBuilding; null or empty means no redirect highlight is
        /// active.
        /// </summary>
        private string _redirectHighlight;
        /// <summary>
        /// The building Id marked for the tutorial; null or empty means none, and each highlight
        /// call looks it up by index in _shopItems.
        /// </summary>
        private string _tutorialHighlight;

        public delegate void OnGrabBuilding(BuildingIcon building, Vector2 touchStagePos);
        /// <summary>
        /// Called by OnGrab after scrolling stops, with the grabbed icon and the touch position on
        /// the stage.
        /// </summary>
        public OnGrabBuilding onGrabBuilding;

        public ShopThumbnailView(float width, float height, MenuInteractions interactions)
		{
            _interactions = interactions;
            AnchorBounds = new Rectangle(0, 0, width, height);

            // Writes a static width that all thumbnails share: two columns plus one gap fill the
            // view, e.g. width 300 gives (300-10)/2 = 145 per cell.
            ShopItemThumbnail.width = (width - _itemsHSpacing) / _columns;

            var layout = new GridLayout()
            {
                Orientation = GridLayout.GridLayoutOrientation.Horizontal,
                CellWidth = ShopItemThumbnail.width,
                CellHeight= ShopItemThumbnail.height,
                VSpacing  = _itemsVSpacing,
                HSpacing  = _itemsHSpacing,
                HAnchor   = HorizontalAnchor.Center,
                VAnchor   = VerticalAnchor.Center
            };

            var listViewBounds = new Rectangle(0, 0, width, height);
            var mask =  new RectangleSprite(new Rectangle(0, 0, width, height), Color32.Black, Color32.Black, 1, -1, -1);
            mask.MouseEnabled = mask.MouseChildren = false;
            _listView = new ScrollingList(typeof(ShopItemThumbnail))
            {
                Layout      = layout,
                InnerBounds = listViewBounds, // - the part that is shown
                OuterBounds = new Rectangle(0, -ShopItemThumbnail.height * 2, width, height + ShopItemThumbnail.height * 4), // - the maximum size that can be reached by scrolling
                Mask        = mask
            };

            _listView.AddChild(mask);

            _listView.ItemData += OnBuildingData;
            _listView.MoveBegin += OnMoveBegin;
            _listView.MoveEnd  += OnMoveEnd;

			AddChild(_listView);
		}

        public void SetContent(List<ShopItemReport> shopItems)
        {
            // Removes the highlight using the item's index in the old list, before _shopItems is
            // replaced.
            if (!string.IsNullOrEmpty(_tutorialHighlight))
            {
                var displayObject = _listView.GetItemByDataIndex(_shopItems.FindIndex(i => i.building.Id == _tutorialHighlight));
                _interactions.Highlight(displayObject as Ixtarex.Engine.UI.Flash.Display.Sprite, false, HighlightPriority.prio_tutorial, false);
            }

            _shopItems = shopItems;
            // Reads the scroll position before ItemCount changes and sets it again afterwards, so
            // the view keeps its scroll offset across a content change.
            var position = _listView.Position;
            _listView.ItemCount = _shopItems.Count;
            _listView.Position = position;

            // Replaces the registered controls with the items now on screen.
            _interactions.ClearRegisteredControl(MenusTypes.MENU_SHOP_CATEGORY_SLIDE, null);
            _interactions.RegisterControl(MenusTypes.MENU_SHOP_CATEGORY_SLIDE, _listView.GetDisplayedItems());

            // Puts the highlight back using the item's index in the new list.
            if (!string.IsNullOrEmpty(_tutorialHighlight))
            {
                var displayObject = _listView.GetItemByDataIndex(_shopItems.FindIndex(i => i.building.Id == _tutorialHighlight));
                _interactions.Highlight(displayObject as Ixtarex.Engine.UI.Flash.Display.Sprite, true, HighlightPriority.prio_tutorial, false);
            }
        }

        public void SetTutorialHighlight(string building)
        {
            // Stored even when empty, so a later SetContent or scroll stop knows whether to
            // highlight.
            _tutorialHighlight = building;

            if (!string.IsNullOrEmpty(_tutorialHighlight))
            {
                var displayObject = _listView.GetItemByDataIndex(_shopItems.FindIndex(i => i.building.Id == _tutorialHighlight));
                _interactions.Highlight(displayObject as Ixtarex.Engine.UI.Flash.Display.Sprite, true, HighlightPriority.prio_tutorial, false);
            }
        }

        public void ResetTutorialHighlight()
        {
            if (!string.IsNullOrEmpty(_tutorialHighlight))
            {
                var displayObject = _listView.GetItemByDataIndex(_shopItems.FindIndex(i => i.building.Id == _tutorialHighlight));
                _interactions.Highlight(displayObject as Ixtarex.Engine.UI.Flash.Display.Sprite, false, HighlightPriority.prio_tutorial, false);
            }

            _tutorialHighlight = null;
        }

        public void GoToBuilding(string building, bool showHighlight = true)
        {
            _redirectHighlight = building;
            // The list scrolls to the building's index in _shopItems; FindIndex gives -1 if no
            // item has that Id.
            _listView.Value = _shopItems.FindIndex(i => i.building.Id == building);

            _interactions.Highlight(MenusTypes.MENU_SHOP_CATEGORY_SLIDE, true, HighlightPriority.prio_redirect, _redirectHighlight);
        }

        public void ResetRedirectionHighlight()
        {
            if (!string.IsNullOrEmpty(_redirectHighlight))
            {
                _interactions.Highlight(MenusTypes.MENU_SHOP_CATEGORY_SLIDE, false, HighlightPriority.prio_redirect, _redirectHighlight);
                _redirectHighlight = null;
            }
        }

        private void OnMoveBegin(object sender, MoveEventArgs e)
        {
            // While the list moves, the redirect highlight and the registered controls are
            // cleared, because the visible items are changing.
            if (!string.IsNullOrEmpty(_redirectHighlight))
            {
                _interactions.Highlight(MenusTypes.MENU_SHOP_CATEGORY_SLIDE, false, HighlightPriority.prio_redirect, _redirectHighlight);
                _interactions.ClearRegisteredControl(MenusTypes.MENU_SHOP_CATEGORY_SLIDE, null);
            }

            // The tutorial highlight is cleared only when there are more than six items; with six
            // or fewer it stays on during a move.
            if (!string.IsNullOrEmpty(_tutorialHighlight) && _shopItems.Count > 6)
            {
                var displayObject = _listView.GetItemByDataIndex(_shopItems.FindIndex(i => i.building.Id == _tutorialHighlight));
                _interactions.Highlight(displayObject as Ixtarex.Engine.UI.Flash.Display.Sprite, false, HighlightPriority.prio_tutorial, false);
                _interactions.ClearRegisteredControl(MenusTypes.MENU_SHOP_CATEGORY_SLIDE, null);
            }
        }

        private void OnMoveEnd(object sender, MoveEventArgs e)
        {
            if (!string.IsNullOrEmpty(_redirectHighlight))
            {
                // Registers the items now visible before highlighting, so the highlight targets
                // the items on screen after scrolling.
                _interactions.RegisterControl(MenusTypes.MENU_SHOP_CATEGORY_SLIDE, _listView.GetDisplayedItems());
                _interactions.Highlight(MenusTypes.MENU_SHOP_CATEGORY_SLIDE, true, HighlightPriority.prio_redirect, _redirectHighlight);
            }

            if (!string.IsNullOrEmpty(_tutorialHighlight))
            {
                var displayObject = _listView.GetItemByDataIndex(_shopItems.FindIndex(i => i.building.Id == _tutorialHighlight));
                _interactions.RegisterControl(MenusTypes.MENU_SHOP_CATEGORY_SLIDE, _listView.GetDisplayedItems());
                _interactions.Highlight(displayObject as Ixtarex.Engine.UI.Flash.Display.Sprite, true, HighlightPriority.prio_tutorial, false);
            }
        }

        public IEnumerable<ShopItemThumbnail> GetItems()
        {
            // ToArray makes a snapshot; an entry is null where the item at that index is not a
            // ShopItemThumbnail.
            return Enumerable.Range(0, _listView.ItemCount).Select(i => _listView.GetItemByDataIndex(i) as ShopItemThumbnail).ToArray();
        }

        private void OnGrab(BuildingIcon building, Vector2 touchStagePos)
        {
            // Stops scrolling first so the list stays still while the icon is dragged.
            _listView.StopMoving();
            onGrabBuilding?.Invoke(building, touchStagePos);
        }

        private void OnBuildingData(object sender, ListViewItemEventArgs e)
        {
            // ItemIndex indexes _shopItems, so it depends on ItemCount having been set from this
            // list in SetContent.
            var building = _shopItems[e.ItemIndex];

            // Passes OnGrab to the thumbnail so that grabs come back here and stop the scrolling.
            if (e.DisplayItem is ShopItemThumbnail thumbnail)
                thumbnail.SetContent(building, OnGrab, null);
        }
    }
}
