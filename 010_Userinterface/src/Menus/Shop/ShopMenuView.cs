/*
 * Shows shop item reports in a scrolling list of ShopItemDetailed rows, filling each displayed row
 * from _shopItems by its data index through the ItemData event. It tracks two highlights. The
 * tutorial highlight is set on the row sprite for a building id. The redirect highlight goes
 * through the menu_shop control registration. Scrolling turns both off when it starts and back on
 * when it stops, and SetContent turns the tutorial highlight off before swapping data and on again
 * after, because the row holding that building can change. ShopMenuArg carries a tab id, a
 * building id and a highlight flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game;
using Game.Data;
using Game.Utils;
using UserInterface.Controls;
using UserInterface.Menus.ProductionCoodinator;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Game.Tutorial;

namespace UserInterface.Menus.Shop
{
	public class ShopMenuArg
	{
		public string tabID = string.Empty;
		public string buildingID = string.Empty;
		public bool DoHighlight = true;
	}

	
	internal class ShopDetailedView : Control
	{
		public delegate void OnGrabBuilding(BuildingIcon building, Vector2 touchStagePos);

		public OnGrabBuilding onGrabBuilding;

		/// <summary>
		/// Backing data for the list: a row's data index is its index here, and OnBuildingData
		/// reads it directly.
		/// </summary>
		private List<ShopUtils.ShopItemReport> _shopItems = new List<ShopUtils.ShopItemReport>();

		private ScrollingList _listView;
		private UserInterface.Bridges.MenuInteractions _interactions;
		/// <summary>
		/// Building id for the redirect highlight; null or empty means none is active.
		/// </summary>
		private string _redirectHighlight;
		/// <summary>
		/// Building id for the tutorial highlight; null or empty means none is active.
		/// </summary>
		private string _tutorialHighlight;

		private const float _itemsVSpacing = 10;

		public ShopDetailedView(float width, float height, UserInterface.Bridges.MenuInteractions interactions)
		{
			_interactions = interactions;
			AnchorBounds = new Rectangle(0, 0, width, height);
			ShopItemDetailed.width = width;

			VerticalLayout lo = new VerticalLayout
			{
				VSpacing = _itemsVSpacing,
				HAnchor = HorizontalAnchor.RIGHT,
				VAnchor = VerticalAnchor.TOP,
			};

			var innerBounds = new Rectangle(0, 0, width, height);
			// The outer bounds reach two item heights past each edge of the inner bounds: with
			// height H and item height h they run from -2h to H + 2h.
			var scrollBounds = new Rectangle(0, -ShopItemDetailed.height* 2, width, height + ShopItemDetailed.height* 4);

			// Mask for scrolling list
			RectangleSprite mask = new RectangleSprite(new Rectangle(0, 0, width, height))
			{
				MouseEnabled = false,
				MouseChildren = false
			};

			// The list creates ShopItemDetailed rows and raises ItemData so this view can fill
			// each one.
			_listView = new ScrollingList(typeof(ShopItemDetailed))
			{
				Layout = lo,
				InnerBounds = innerBounds,
				OuterBounds = scrollBounds,
				Mask = mask
			};
			_listView.AddChild(mask);
			_listView.ItemData += OnBuildingData;
			_listView.MoveBegin += OnMoveBegin;
			_listView.MoveEnd += OnMoveEnd;

			AddChild(_listView);

		}

		public void SetContent(List<ShopUtils.ShopItemReport> shopItems)
		{
			// Turn the highlight off on the row found in the old data before that data is
			// replaced.
			if(!string.IsNullOrEmpty(_tutorialHighlight))
			{
				var itemInList = _listView.GetItemByDataIndex(_shopItems.FindIndex(i => i.building.Id == _tutorialHighlight));
				_interactions.Highlight(itemInList as Sprite, false, UserInterface.Bridges.HighlightPriority.prio_tutorial);
			}
			
			_shopItems = shopItems;
			// The scroll position is saved and restored around the count change, so new content
			// keeps the current scroll offset.
			var initialPos = _listView.Position;
			_listView.ItemCount = _shopItems.Count;
			_listView.Position = initialPos;
			
			// Registration is replaced with only the rows now on screen.
			_interactions.ClearRegisteredControl(MenusTypes.menu_shop, null);
			_interactions.RegisterControl(MenusTypes.menu_shop, _listView.GetDisplayedItems());
		
			if(!string.IsNullOrEmpty(_tutorialHighlight))
			{
				var itemInList = _listView.GetItemByDataIndex(_shopItems.FindIndex(i => i.building.Id == _tutorialHighlight));
				_interactions.Highlight(itemInList as Sprite, true, UserInterface.Bridges.HighlightPriority.prio_tutorial);
			}
		}

		public void SetTutorialHighlight(string building)
		{
			_tutorialHighlight = building;

			if(!string.IsNullOrEmpty(_tutorialHighlight))
			{
				var itemInList = _listView.GetItemByDataIndex(_shopItems.FindIndex(i => i.building.Id == _tutorialHighlight));
				_interactions.Highlight(itemInList as Sprite, true, UserInterface.Bridges.HighlightPriority.prio_tutorial);
			}
		}

		public void ResetTutorialHighlight()
		{
			if(!string.IsNullOrEmpty(_tutorialHighlight))
			{
				var itemInList = _listView.GetItemByDataIndex(_shopItems.FindIndex(i => i.building.Id == _tutorialHighlight));
				_interactions.Highlight(itemInList as Sprite, false, UserInterface.Bridges.HighlightPriority.prio_tutorial);
			}

			_tutorialHighlight = null;
		}

		/// <summary>
		/// FindIndex gives -1 when the building is not in the list, and that value is still
		/// assigned to Value.
		/// </summary>
		public void GoToBuilding(string building, bool showHighlight = true)
		{
			_redirectHighlight = building;
			_listView.Value = _shopItems.FindIndex(i => i.building.Id == building);
			// The redirect highlight is reset here and turned on for the shown items when requested;
			// if the list scrolls, OnMoveEnd turns it on again once the scroll stops.
			_interactions.Highlight(MenusTypes.menu_shop, false, UserInterface.Bridges.HighlightPriority.prio_redirect, _redirectHighlight);
			if(showHighlight)
			{
				_interactions.RegisterControl(MenusTypes.menu_shop, _listView.GetDisplayedItems());
				_interactions.Highlight(MenusTypes.menu_shop, true, UserInterface.Bridges.HighlightPriority.prio_redirect, _redirectHighlight);
			}
			else
			{
				// Clearing the id stops OnMoveEnd from turning the highlight back on after a later
				// scroll.
				_redirectHighlight = null;
			}
				
		}

		public void ResetRedirectionHighlight()
		{
			if(!string.IsNullOrEmpty(_redirectHighlight))
			{
				_interactions.Highlight(MenusTypes.menu_shop, false, UserInterface.Bridges.HighlightPriority.prio_redirect, _redirectHighlight);
				_redirectHighlight = null;
			}
		}

		/// <summary>
		/// The tutorial highlight is only dropped while scrolling when the list holds more than six
		/// items. With six or fewer it stays on.
		/// </summary>
		private void OnMoveBegin(object sender, Ixtarex.Engine.UI.Input.MoveEventArgs e)
		{
			if(!string.IsNullOrEmpty(_redirectHighlight))
			{
				_interactions.Highlight(MenusTypes.menu_shop, false, UserInterface.Bridges.HighlightPriority.prio_redirect, _redirectHighlight);
				_interactions.ClearRegisteredControl(MenusTypes.menu_shop, null);
			}

			if(!string.IsNullOrEmpty(_tutorialHighlight) && _shopItems.Count > 6)
			{
				var itemInList = _listView.GetItemByDataIndex(_shopItems.FindIndex(i => i.building.Id == _tutorialHighlight));
				_interactions.Highlight(itemInList as Sprite, false, UserInterface.Bridges.HighlightPriority.prio_tutorial);
				_interactions.ClearRegisteredControl(MenusTypes.menu_shop, null);
			}
		}

		/// <summary>
		/// Mirrors OnMoveBegin: registration is rebuilt from the rows now on screen before each
		/// highlight is turned back on.
		/// </summary>
		private void OnMoveEnd(object sender, Ixtarex.Engine.UI.Input.MoveEventArgs e)
		{
			if(!string.IsNullOrEmpty(_redirectHighlight))
			{
				_interactions.RegisterControl(MenusTypes.menu_shop, _listView.GetDisplayedItems());
				_interactions.Highlight(MenusTypes.menu_shop, true, UserInterface.Bridges.HighlightPriority.prio_redirect, _redirectHighlight);
			}

			if(!string.IsNullOrEmpty(_tutorialHighlight) && _shopItems.Count > 6)
			{
				var itemInList = _listView.GetItemByDataIndex(_shopItems.FindIndex(i => i.building.Id == _tutorialHighlight));
				_interactions.RegisterControl(MenusTypes.menu_shop, _listView.GetDisplayedItems());
				_interactions.Highlight(itemInList as Sprite, true, UserInterface.Bridges.HighlightPriority.prio_tutorial);
			}
		}

		/// <summary>
		/// Returns an eager array over every data index. An entry is null wherever the returned
		/// item is not a ShopItemDetailed.
		/// </summary>
		public IEnumerable<ShopItemDetailed> GetItems()
		{
			return Enumerable.Range(0, _listView.ItemCount)
			                 .Select(i => _listView.GetItemByDataIndex(i) as ShopItemDetailed)
			                 .ToArray();
		}

		/// <summary>
		/// Scrolling is stopped before the grab is forwarded, and nothing is forwarded if no
		/// handler is set.
		/// </summary>
		private void OnGrab(BuildingIcon building, Vector2 touchStagePos)
		{
			_listView.StopMoving();
			onGrabBuilding?.Invoke(building, touchStagePos);
		}

		/// <summary>
		/// Fills the recycled row with the report at its data index and passes OnGrab, so grabs
		/// from any row go through this view.
		/// </summary>
		void OnBuildingData(object sender, ListViewItemEventArgs e)
		{
			ShopUtils.ShopItemReport report = _shopItems[e.ItemIndex];

			(e.DisplayItem as ShopItemDetailed)?.SetContent(report, OnGrab);

		}

	}
}
